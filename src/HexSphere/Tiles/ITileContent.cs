// Anything that sits on a hex tile: a structure, a resource feature, a pending proxy.
using ZenleVia.PlanetFactory.HexSphere.Tiles;

// In ZenleVia.PlanetFactory (not ...Tiles) because PlanetContentManager uses it without a
// using for the Tiles namespace.
namespace ZenleVia.PlanetFactory
{
    public interface ITileContent
    {
        PlacementRules PlacementRules { get; }
        HexTile ParentTile { get; }
        void OnRemove();
        bool CanCoexist(ITileContent self, ITileContent other);
    }
}
