// Start: hosting, joining, approval, disconnects, admins, the console.
using Unity.Netcode;
using UnityEngine;
using Xunit;
using ZenleVia.PlanetFactory;

namespace PlanetFactory.Tests
{
    public class StartTests
    {
        [Fact]
        public void HostStartsWithAPlayerOnAGeneratedPlanet()
        {
            TestGame.StartHost();

            Assert.True(NetworkManager.Singleton.IsHost);
            var player = TestGame.HostPlayer;
            Assert.NotNull(player);
            Assert.Equal(642, TestGame.HostPlanet.HexSphere.TilesLookup.Count);
            Assert.True(player.PlayerResources.GetResourceCount(ZenleVia.PlanetFactory.Databases.ItemID.IronOre) > 0);
        }
    }
}
