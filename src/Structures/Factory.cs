// Base class of production structures that turn input items into products.
namespace ZenleVia.PlanetFactory
{
    public abstract class Factory : ProductionStructure
    {
    }
}
