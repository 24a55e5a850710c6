// Identifiers of the tile contents in the TileContentDatabase.
namespace ZenleVia.PlanetFactory.Databases
{
    public enum TileContentID
    {
        None = 0,
        Miner = 1,
        ProcessingFactory = 2,
        ItemSink = 3,
        RocketSilo = 4,
        PowerGenerator = 5
    }
}
