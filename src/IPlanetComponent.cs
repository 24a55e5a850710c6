// A part of a planet that NetworkPlanet initializes, generates from its seed and network-initializes on spawn.
namespace ZenleVia.PlanetFactory
{
    public interface IPlanetComponent
    {
        void InitializeComponent(NetworkPlanet planet);

        void GenerateComponent(System.Random rng, bool isServer) { }

        void NetworkInitializeComponent(NetworkPlanet planet, bool isServer) { }
    }
}
