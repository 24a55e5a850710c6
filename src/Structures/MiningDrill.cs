// The miner: a resource collector that produces the ore of its tile's resource feature.
namespace ZenleVia.PlanetFactory
{
    public class MiningDrill : ResourceCollector
    {
    }
}
