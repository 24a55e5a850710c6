// A component of the player object that NetworkPlayer initializes on spawn.
namespace ZenleVia.PlanetFactory
{
    public interface INetworkPlayerComponent
    {
        void Initialize(NetworkPlayer player);
    }
}
