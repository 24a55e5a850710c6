// Item category flags; IO structures accept items sharing a category with their mask.
using System;

namespace ZenleVia.PlanetFactory.Databases
{
    [Flags]
    public enum ItemCategories
    {
        None = 0,
        Resource = 1,
        Processed = 2,
        Rocket = 4
    }
}
