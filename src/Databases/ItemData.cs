// Static data of one item.
using System;

namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// Serialized inline inside an ItemDefinition asset. MaxStackSize starts at 100 unless set.
    /// </summary>
    [Serializable]
    public class ItemData
    {
        public ItemID ItemID;
        public string Name;
        public int MaxStackSize = 100;
        public ItemCategories Categories;
    }
}
