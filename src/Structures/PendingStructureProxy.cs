// Tile content standing in for a structure that is not built yet; blocks nothing.
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class PendingStructureProxy : MonoBehaviour, ITileContent
    {
        [field: SerializeField] public TileContentID StructureID { get; set; }

        public PlacementRules PlacementRules => null;
        public HexTile ParentTile { get; set; }

        public void OnRemove() { }

        public bool CanCoexist(ITileContent self, ITileContent other) => true;
    }
}
