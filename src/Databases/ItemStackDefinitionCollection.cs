// Asset holding a list of item stacks (e.g. a player's starting resources).
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    public class ItemStackDefinitionCollection : ScriptableObject
    {
        public ItemStack[] ItemStacks;
    }
}
