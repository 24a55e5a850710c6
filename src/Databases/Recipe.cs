// A production recipe: input stacks turned into one output stack.
using System;

namespace ZenleVia.PlanetFactory.Databases
{
    [Serializable]
    public struct Recipe
    {
        public ItemStack[] inputItems;
        public ItemStack outputItem;
        public float baseProductionTime;
    }
}
