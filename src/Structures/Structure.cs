// Base class of every placeable structure (a networked tile content).
namespace ZenleVia.PlanetFactory
{
    public abstract class Structure : NetworkTileContentBase, IStructure
    {
        protected virtual void Awake() { }

        protected virtual void Update() { }
    }
}
