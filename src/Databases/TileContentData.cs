// Static data of one tile content: its prefab and what placing it costs.
using System;

namespace ZenleVia.PlanetFactory.Databases
{
    [Serializable]
    public class TileContentData
    {
        public TileContentID ID;
        public string DisplayName;
        public NetworkTileContentBase Prefab;
        public ItemStack[] PlacementCosts = Array.Empty<ItemStack>();
    }
}
