// Build mode: entering and leaving, hover validation, placing at a rotation, removing, costs and refunds.
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using ZenleVia.PlanetFactory;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.UnityUtils.Input;

namespace PlanetFactory.Tests
{
    /// <summary>
    /// Drives build mode through a hosted test game the way a player would. Enter starts the host
    /// and switches build mode on, Hover aims the camera rig at a tile, and Press sends one click
    /// of an input action. Each helper runs frames so that validation and the server's handling
    /// finish before the asserts. Enter fills the static build and res fields that the helpers
    /// read, so every test calls it first.
    /// </summary>
    public class BuildModeTests
    {
        /// <summary>
        /// Set by Enter and read by the helpers; because they are static, each test replaces the
        /// values left by the previous one.
        /// </summary>
        static BuildMode build;
        static PlayerResources res;

        // Host, switch the camera to free flight (its rig then stays where it is put), press the build toggle.
        static void Enter()
        {
            TestGame.StartHost();
            build = TestGame.HostPlayer.GetComponent<BuildMode>();
            res = TestGame.HostPlayer.PlayerResources;
            CameraManager.Instance.ToggleMode();
            Press("ToggleBuildMode");
        }

        /// <summary>
        /// The first empty tile in TilesLookup's order, looked up again on each read, so after a
        /// placement it yields a different tile.
        /// </summary>
        static HexTile FreeTile => TestGame.HostPlanet.HexSphere.TilesLookup.Values.First(t => !t.HasContent);

        static void Press(string action)
        {
            // Press and release are both queued before the single frame runs, so each call makes
            // one complete click.
            InputManager.Instance[action].Press();
            InputManager.Instance[action].Release();
            TestGame.Run(1);
        }

        // Points the camera rig at the tile from outside the planet, the mouse at the screen centre.
        static void Hover(HexTile tile)
        {
            // Twenty units out along the tile's normal and looking straight back down it, so the
            // ray through the screen centre points at the tile.
            CameraManager.Instance.transform.SetPositionAndRotation(tile.WorldPosition + tile.Normal * 20f,
                Quaternion.LookRotation(-tile.Normal, tile.WorldRotation * Vector3.forward));
            Mouse.current.position.Set(new Vector2(Screen.width / 2f, Screen.height / 2f));
            TestGame.Run(2);
        }

        static MiningDrill[] Miners(HexTile tile) => tile.Contents.OfType<MiningDrill>().ToArray();
        /// <summary>
        /// Includes inactive objects, so a hidden ghost preview is counted too.
        /// </summary>
        static MiningDrill[] AllMiners => Object.FindObjectsByType<MiningDrill>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        static int Ore => res.GetResourceCount(ItemID.IronOre);

        [Fact]
        public void ToggleEntersAndLeavesBuildMode()
        {
            Enter();
            var stack = TestGame.HostPlayer.GetComponent<PlayerActionStack>();
            // Entering pushes build mode as the current action and selects the miner first.
            Assert.Same(build, stack.CurrentAction);
            Assert.True(build.enabled);
            Assert.Equal(TileContentID.Miner, build.CurrentStructureData.ID);
            Assert.True(InputManager.Instance["Action_Primary"].enabled);
            Assert.Equal("Miner (Ghost)", Assert.Single(AllMiners).name);

            // Leaving pops the action, disables primary input and removes the ghost; entering
            // again makes one ghost, not a second.
            Press("ToggleBuildMode");
            Assert.Null(stack.CurrentAction);
            Assert.False(build.enabled);
            Assert.False(InputManager.Instance["Action_Primary"].enabled);
            Assert.Empty(AllMiners);

            Press("ToggleBuildMode");
            Assert.Single(AllMiners);
        }

        [Fact]
        public void HoverValidatesFreeOccupiedAndDisallowedTiles()
        {
            Enter();
            var tile = FreeTile;
            Hover(tile);
            Assert.True(build.IsValidPlacement);

            Press("Action_Primary");
            // The same tile is now occupied, so it fails validation.
            Hover(tile);
            Assert.False(build.IsValidPlacement);

            // FreeTile now skips the occupied tile and returns another one.
            Hover(FreeTile);
            Assert.True(build.IsValidPlacement);

            // Silos are allowed on desert tiles only.
            HexTile Free(string biome) => TestGame.HostPlanet.HexSphere.Tiles.First(t => !t.HasContent && t.Data.Biome.name == biome);
            build.SelectStructure(TileContentID.RocketSilo);
            Hover(Free("Desert"));
            Assert.True(build.IsValidPlacement);
            Hover(Free("Grassland"));
            Assert.False(build.IsValidPlacement);
        }

        [Fact]
        public void ClickPlacesFacingTheRotatedNeighbourAndPays()
        {
            Enter();
            var tile = FreeTile;
            int ore = Ore;
            Hover(tile);
            // From the starting facing, two Rotate presses must leave FacingNeighborIndex at 2.
            Press("Rotate");
            Press("Rotate");
            Press("Action_Primary");

            var miner = Assert.Single(Miners(tile));
            Assert.True(miner.IsSpawned);
            Assert.Equal(2, miner.FacingNeighborIndex);
            // This is the direction to neighbour 2, flattened onto the tile's plane; a dot above
            // 0.999 allows about 2.6 degrees between it and the miner's forward.
            Vector3 toNeighbour = Vector3.ProjectOnPlane(tile.Neighbors[2].WorldPosition - tile.WorldPosition, tile.Normal).normalized;
            Assert.True(Vector3.Dot(miner.transform.forward, toNeighbour) > 0.999f);
            Assert.Equal(tile.WorldPosition, miner.transform.position);
            // A miner costs 5 iron ore.
            Assert.Equal(ore - 5, Ore);
        }

        [Fact]
        public void TooFewResourcesPlaceNothing()
        {
            Enter();
            var tile = FreeTile;
            Hover(tile);
            Assert.True(build.IsValidPlacement);

            // Emptied after the last validation: the click still goes out, the server refuses it.
            res.ClearResources();
            Press("Action_Primary");
            Assert.Empty(Miners(tile));
            // With the resources gone, validation now fails as well, and a further click places
            // nothing.
            Assert.False(build.IsValidPlacement);
            Press("Action_Primary");
            Assert.Empty(Miners(tile));
        }

        [Fact]
        public void SecondaryClickRemovesRefundsHalfAndFreesTheTile()
        {
            Enter();
            var tile = FreeTile;
            int ore = Ore;
            Hover(tile);
            Press("Action_Primary");
            // The secondary click on the tile that is still hovered removes the miner.
            Press("Action_Secondary");

            Assert.Empty(Miners(tile));
            Assert.False(tile.HasContent);
            Assert.Equal(ore - 5 + 2, Ore); // 2.5 rounds to 2
            Hover(tile);
            Assert.True(build.IsValidPlacement);
        }

        [Fact]
        public void SameRulesAreRefusedOnAnOccupiedTileEvenWhenValidationLags()
        {
            Enter();
            var tile = FreeTile;
            Hover(tile);
            int ore = Ore;
            // Two clicks in one frame: the second still sees the last valid answer, the server refuses it.
            InputManager.Instance["Action_Primary"].Press();
            InputManager.Instance["Action_Primary"].Release();
            Press("Action_Primary");

            // Only the first click placed and paid; the second was refused at no cost.
            Assert.Single(Miners(tile));
            Assert.Equal(ore - 5, Ore);
            // The refused copy is thrown away: only the placed miner and the ghost are left.
            Assert.Equal(2, AllMiners.Length);
        }

        [Fact]
        public void SelectedStructureCoexistsWithADepositAndOnlyItIsRemoved()
        {
            Enter();
            // A tile whose single content is a resource deposit.
            var tile = TestGame.HostPlanet.HexSphere.TilesLookup.Values.First(t => t.Contents.Count == 1 && t.Contents[0] is ResourceFeature);
            build.SelectStructure(TileContentID.ItemSink);
            int ore = Ore;
            Hover(tile);
            Assert.Empty(AllMiners); // the ghost is now the item sink's
            Assert.True(build.IsValidPlacement);
            Press("Action_Primary");
            // The sink is added after the deposit, at index 1, and costs 3 iron ore.
            Assert.IsType<ItemSink>(tile.Contents[1]);
            Assert.Equal(ore - 3, Ore);

            // The first secondary click removes the sink. The second finds only the deposit,
            // leaves it, and refunds nothing, as the single refund below shows. The refunds of 2.5
            // to 2 and 1.5 to 2 both fit round-half-to-even.
            Press("Action_Secondary");
            Press("Action_Secondary");
            Assert.IsType<ResourceFeature>(Assert.Single(tile.Contents));
            Assert.Equal(ore - 3 + 2, Ore); // 1.5 rounds to 2
        }
    }
}
