// Start: hosting, a server, joining, approval, disconnects, admins, the console.
using System;
using System.Reflection;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ZenleVia.PlanetFactory;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.UnityUtils.Common;
using ZenleVia.Util.Networking;
using ZenleVia.Util.UniTerminal;

namespace PlanetFactory.Tests
{
    /// <summary>
    /// Tests start a host, a server or a client and check connection approval, player and planet
    /// bookkeeping, disconnect handling and admin rights.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// Connects a simulated remote client with the given payload and returns the approval
        /// response, along with the new client ID.
        /// </summary>
        static NetworkManager.ConnectionApprovalResponse Join(byte[] payload, out ulong id)
            => NetworkManager.Singleton.ConnectRemoteClient(payload, out id);

        /// <summary>
        /// Iron ore held by the given client's player, used to see whether a console line changed
        /// anything.
        /// </summary>
        static int Ore(ulong clientId) => PlayerManager.Instance.GetPlayer(clientId).PlayerResources.GetResourceCount(ItemID.IronOre);

        [Fact]
        public void HostStartsWithAPlayerOnAGeneratedPlanet()
        {
            TestGame.StartHost();

            Assert.True(NetworkManager.Singleton.IsHost);
            var player = TestGame.HostPlayer;
            // The host's client ID is 0, the server client ID in Netcode, and the host owns the
            // first planet.
            Assert.Equal(0ul, TestGame.HostPlanet.OwnerClientId);
            Assert.Same(TestGame.HostPlanet, player.PlayerPlanet);
            Assert.NotEmpty(TestGame.HostPlanet.HexSphere.TilesLookup);
        }

        [Fact]
        public void ConsoleTakesDefaultsAndRefusesBadLines()
        {
            TestGame.StartHost();
            int ore = Ore(0);

            // The item name is matched without regard to case, and the quantity defaults to 1.
            UniTerminal.Execute("add_resource ironore");
            Assert.Equal(ore + 1, Ore(0));
            Assert.Contains("invalid value 'many' for quantity", TestGame.Capture(() => UniTerminal.Execute("add_resource IronOre many")));
            Assert.Contains("missing argument internalItemName", TestGame.Capture(() => UniTerminal.Execute("add_resource")));
            Assert.Contains("Unknown command: build_everything", TestGame.Capture(() => UniTerminal.Execute("build_everything")));
            // None of the three refused lines changed the ore count.
            Assert.Equal(ore + 1, Ore(0));
        }

        [Fact]
        public void RemotePlayerJoinsWithItsOwnPlanetAndIsForgottenOnDisconnect()
        {
            TestGame.StartHost();

            Assert.True(Join(TestGame.Payload(Guid.NewGuid(), "Alice"), out ulong id).Approved);
            // The new player's info, player object and planet are looked up after five runs.
            TestGame.Run(5);
            Assert.Equal("Alice", PlayerManager.Instance.GetPlayerInfo(id).Value.Username.ToString());
            NetworkPlanet planet = PlayerManager.Instance.GetPlayerPlanet(id);
            Assert.NotEqual(TestGame.HostPlanet, planet);
            // The remote planet is generated with the same 642 tiles as the host's.
            Assert.Equal(642, planet.HexSphere.TilesLookup.Count);
            Assert.Same(planet, PlayerManager.Instance.GetPlayer(id).PlayerPlanet);

            NetworkManager.Singleton.DisconnectClient(id);
            // Disconnecting drops the client's info, player and planet at once and leaves the host
            // player in place.
            Assert.Null(PlayerManager.Instance.GetPlayerInfo(id));
            Assert.Null(PlayerManager.Instance.GetPlayer(id));
            Assert.Null(PlayerManager.Instance.GetPlayerPlanet(id));
            Assert.NotNull(TestGame.HostPlayer);
        }

        [Fact]
        public void ApprovalRefusesBadRequestsAndRenamesAClash()
        {
            TestGame.StartHost();
            // A name field claiming 70 bytes: more than a FixedString64Bytes holds, so reading it fails.
            byte[] overLong = TestGame.Payload(Guid.NewGuid(), "x");
            overLong[16] = 70;

            // Each refused request comes back with its own reason: no payload, a name of only
            // spaces, and a name that cannot be read.
            Assert.Equal("Payload is empty.", Join(null, out _).Reason);
            Assert.Equal("Invalid username.", Join(TestGame.Payload(Guid.NewGuid(), "   "), out _).Reason);
            Assert.Equal("Error during approval process.", Join(overLong, out _).Reason);
            // A second connection with the host's own user ID is refused, and no client or player
            // info is kept for it.
            var refused = Join(TestGame.Payload(UserCredentials.UserID, "Bob"), out ulong sameUser);
            Assert.False(refused.Approved);
            Assert.Equal("UserID already connected.", refused.Reason);
            Assert.False(NetworkManager.Singleton.ConnectedClients.ContainsKey(sameUser));
            Assert.Null(PlayerManager.Instance.GetPlayerInfo(sameUser));

            // A name that differs from the host's only in case counts as a clash: it is approved
            // but renamed with an underscore and four digits.
            Assert.True(Join(TestGame.Payload(Guid.NewGuid(), UserCredentials.Username.ToUpperInvariant()), out ulong clash).Approved);
            Assert.Matches($"^{UserCredentials.Username.ToUpperInvariant()}_\\d{{4}}$", PlayerManager.Instance.GetPlayerInfo(clash).Value.Username.ToString());
        }

        [Fact]
        public void GracefulDisconnectGoesToTheMenuWithoutAPopup()
        {
            TestGame.StartHost();

            string said = TestGame.Capture(() =>
            {
                NetworkManager.Singleton.GetComponent<ClientConnectionHandler>().Disconnect();
                TestGame.Run(2);
            });
            // The capture holds everything printed, so no "[Popup]" line means no popup was
            // raised.
            Assert.DoesNotContain("[Popup]", said);
            Assert.Equal((int)SceneIndexes.MainMenu, SceneManager.GetActiveScene().buildIndex);
            Assert.Null(PlayerManager.Instance);
            // The graceful flag is back to false afterwards, so it does not carry over to a later
            // disconnect.
            Assert.False(DisconnectMessageHandler.IsGracefulDisconnect);
        }

        [Fact]
        public void LostConnectionShowsTheFriendlyReason()
        {
            TestGame.StartHost();

            // Shutting down without the handler counts as a lost connection and shows the friendly
            // message in a popup; pressing false closes it.
            NetworkManager.Singleton.Shutdown();
            TestGame.Run(2);
            Assert.Equal((int)SceneIndexes.MainMenu, SceneManager.GetActiveScene().buildIndex);
            Assert.Equal("The connection to the server was lost.", PopupHelper.Current.Message);
            PopupHelper.Press(false);
            Assert.Null(PopupHelper.Current);
        }

        [Fact]
        public void ClientWithNoServerEndsInThePopupWithItsFullReason()
        {
            // Starts as a client against an address where nothing listens.
            TestGame.Launch("client", "127.0.0.1", "7777");

            Assert.False(NetworkManager.Singleton.IsClient);
            Assert.Equal((int)SceneIndexes.MainMenu, SceneManager.GetActiveScene().buildIndex);
            Assert.Equal("Disconnected", PopupHelper.Current.Title);
            Assert.Equal("The connection was closed by the remote host.", PopupHelper.Current.Message);
            // Pressing true on the popup replaces the short message with the full transport
            // reason; pressing false then closes it.
            PopupHelper.Press(true);
            Assert.Equal("[Transport] Failed to connect to 127.0.0.1:7777: no server is reachable.", PopupHelper.Current.Message);
            PopupHelper.Press(false);
            Assert.Null(PopupHelper.Current);
        }

        [Fact]
        public void ServerHasNoPlayerOfItsOwnAndItsFirstPlayerIsAdmin()
        {
            TestGame.Launch("server");

            Assert.True(NetworkManager.Singleton.IsServer);
            Assert.False(NetworkManager.Singleton.IsHost);
            // A dedicated server has no player for client 0.
            Assert.Null(PlayerManager.Instance.GetPlayer(0));
            Assert.True(Join(TestGame.Payload(Guid.NewGuid(), "Alice"), out ulong first).Approved);
            Assert.True(Join(TestGame.Payload(Guid.NewGuid(), "Bob"), out ulong second).Approved);
            Assert.NotNull(PlayerManager.Instance.GetPlayer(first));
            var admins = UnityEngine.Object.FindFirstObjectByType<AdminManager>();
            // The first player to join is made admin; the second is not.
            Assert.True(admins.IsAdmin(first));
            Assert.False(admins.IsAdmin(second));
        }

        [Fact]
        public void HostIsAdminPromotesOthersAndCannotBeDemoted()
        {
            TestGame.StartHost();
            var admins = UnityEngine.Object.FindFirstObjectByType<AdminManager>();
            Join(TestGame.Payload(Guid.NewGuid(), "Alice"), out ulong alice);

            // The host is admin from the start, and other players can be promoted and demoted.
            Assert.True(admins.IsAdmin(0));
            Assert.False(admins.IsAdmin(alice));
            admins.SetAdmin(alice, true);
            Assert.True(admins.IsAdmin(alice));
            admins.SetAdmin(alice, false);
            Assert.False(admins.IsAdmin(alice));
            // Demoting the host has no effect.
            admins.SetAdmin(0, false);
            Assert.True(admins.IsAdmin(0));

            // Nothing in the game writes the synced cheats flag yet; its change reaches the console.
            var cheats = (NetworkVariable<bool>)typeof(AdminManager).GetField("networkedCheatsEnabled", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(admins);
            cheats.Value = true;
            // Setting the synced value is mirrored into UniTerminal.CheatsEnabled in both
            // directions.
            Assert.True(UniTerminal.CheatsEnabled);
            cheats.Value = false;
            Assert.False(UniTerminal.CheatsEnabled);
        }
    }
}
