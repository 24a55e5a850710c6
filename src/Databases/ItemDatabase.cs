// Database of every item (Resources/ItemDatabase).
using System;

namespace ZenleVia.PlanetFactory.Databases
{
    public class ItemDatabase : Database<ItemDatabase, ItemID, ItemData, ItemDefinition>
    {
        /// <summary>
        /// Linear, case-insensitive ordinal scan. The first match wins among duplicate names, and
        /// null is returned if there is none.
        /// </summary>
        public ItemData GetItemByName(string name)
        {
            foreach (var data in AllData)
            {
                if (string.Equals(data.Name, name, StringComparison.OrdinalIgnoreCase))
                    return data;
            }
            return null;
        }

        /// <summary>
        /// Returns the definition's own Value object, so every lookup shares that instance.
        /// </summary>
        protected override ItemData GetDefinitionData(ItemDefinition definition) => definition.Value;

        protected override ItemID GetID(ItemData data) => data.ItemID;
    }
}
