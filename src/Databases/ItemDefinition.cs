// Asset holding one item's data (listed by the ItemDatabase).
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    public class ItemDefinition : ScriptableObject
    {
        public ItemData Value;

        public ItemID ItemID => Value.ItemID;
    }
}
