// A natural resource deposit on a tile, which resource collectors mine.
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class ResourceFeature : MonoBehaviour, ITileContent
    {
        [field: SerializeField] public ItemDefinition ResourceItem { get; private set; }
        [field: SerializeField] public float Richness { get; private set; } = 1f;
        [field: SerializeField] public PlacementRules PlacementRules { get; private set; }
        public HexTile ParentTile { get; set; }

        // Nothing to undo: whoever removes a feature destroys its object.
        public void OnRemove() { }

        // A destroyed feature leaves its tile (ClearAllContents only destroys it).
        private void OnDestroy() => ParentTile?.RemoveContent(this);

        public bool CanCoexist(ITileContent self, ITileContent other)
            => PlacementRules == null || PlacementRules.CanCoexist(self, other);
    }
}
