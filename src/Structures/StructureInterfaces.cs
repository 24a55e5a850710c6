// Interfaces of networked tile contents and structures: identity, energy, item transfer, conveyors.
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Every Structure implements this through IStructure, so each has a TileContentID besides its
    /// tile-content members.
    /// </summary>
    public interface INetworkedTileContent : ITileContent
    {
        TileContentID ID { get; }
    }

    /// <summary>
    /// Adds no members; it marks which networked tile contents are structures.
    /// </summary>
    public interface IStructure : INetworkedTileContent
    {
    }

    /// <summary>
    /// PowerGenerator implements it and registers with its planet's EnergyManager while placed.
    /// </summary>
    public interface IEnergyProvider
    {
        float EnergyProductionPerSecond { get; }
    }

    public interface IEnergyConsumer
    {
        float EnergyDemandPerSecond { get; }
        /// <summary>
        /// Unlike the demand, this is writable from outside the consumer.
        /// </summary>
        float EnergySatisfactionRatio { get; set; }
    }

    public interface IItemHandler
    {
        /// <summary>Returns what was not taken.</summary>
        ItemStack PushItem(ItemStack incomingStack);
    }

    public interface IItemProvider
    {
        ItemStack PullItem(int amount);
    }

    public interface IConveyorConnectable
    {
        float ConveyorConnectDistance { get; }
    }
}
