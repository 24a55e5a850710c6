// Item identifiers of the game's items.
namespace ZenleVia.PlanetFactory.Databases
{
    public enum ItemID
    {
        None = 0,
        IronOre = 1,
        IronPlate = 2,
        Rocket = 3
    }
}
