// Structures placed through build mode on the host: mining, processing, sink, silo, energy, IO placement, conveyor items.
using System.Linq;
using TMPro;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using Xunit;
using ZenleVia.PlanetFactory;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;

namespace PlanetFactory.Tests
{
    /// <summary>
    /// Each test starts a fresh host through TestGame.StartHost, so planet contents, player
    /// resources and energy state begin anew per test, and the helpers below act on whichever host
    /// was started last.
    /// </summary>
    public class StructureTests
    {
        /// <summary>
        /// Four frames of this step make one second of game time, which the expected counts below
        /// rely on.
        /// </summary>
        const float Dt = 0.25f;

        // As a player's build mode does: the server RPC instantiates, validates, pays and places.
        static T Place<T>(TileContentID id, HexTile tile, int rotation = 0) where T : Component
        {
            // Placement goes through the host player's BuildMode, and one frame is then run so the
            // placement takes effect before the tile is inspected.
            TestGame.HostPlayer.GetComponent<BuildMode>().Place(id, tile, rotation);
            TestGame.Run(1, Dt);
            // A rejected placement leaves no content of type T, so SingleOrDefault returns null,
            // which the silo test asserts; more than one match would throw.
            return tile.Contents.OfType<T>().SingleOrDefault();
        }

        /// <summary>
        /// The tile under the first resource feature the planet's content manager lists, evaluated
        /// anew on each use.
        /// </summary>
        static HexTile OreTile => TestGame.HostPlanet.ContentManager.GetContentsOfType<ResourceFeature>().First().ParentTile;
        /// <summary>
        /// The first empty tile with the given neighbor count and, if named, biome; placed content
        /// makes later calls pick other tiles, and First throws when nothing matches.
        /// </summary>
        static HexTile Free(int sides = 6, string biome = null)
            => TestGame.HostPlanet.HexSphere.Tiles.First(t => !t.HasContent && t.Neighbors.Count == sides && (biome == null || t.Data.Biome.name == biome));
        /// <summary>
        /// Reads the text of the first TextMeshPro under the structure.
        /// </summary>
        static string Status(Component c) => c.GetComponentInChildren<TextMeshPro>().text;
        /// <summary>
        /// The host player's iron ore count, read before and after rejected placements to show
        /// nothing was paid.
        /// </summary>
        static int Ore => TestGame.HostPlayer.PlayerResources.GetResourceCount(ItemID.IronOre);

        [Fact]
        public void MinerOnOreTileMinesAtItsRateShowsStatusAndGivesWhatItHolds()
        {
            TestGame.StartHost();
            var miner = Place<MiningDrill>(TileContentID.Miner, OreTile);
            TestGame.Run(7, Dt);    // 8 frames of 0.25s at full power: richness 1 gives one ore a second
            Assert.Equal("Status: Working\nStored: 2", Status(miner));
            // PullItem gives at most what is stored: asking for 1 yields 1, asking for 5 yields
            // the single one left, and a third pull is empty.
            Assert.Equal(new ItemStack(ItemID.IronOre, 1), miner.PullItem(1));
            Assert.Equal(new ItemStack(ItemID.IronOre, 1), miner.PullItem(5));
            Assert.Equal(ItemStack.Empty(), miner.PullItem(5));

            TestGame.Run(60, 1f);   // the output stops at the ore's stack size
            Assert.Equal("Output full", Status(miner));
            // After a minute, storage sits at 50, and one pull of 99 takes all of it.
            Assert.Equal(50, miner.PullItem(99).quantity);

            // This tile comes from Free, which only picks tiles without content, so it cannot be
            // the ore tile.
            var bare = Place<MiningDrill>(TileContentID.Miner, Free());
            TestGame.Run(8, Dt);
            Assert.Equal("Cannot produce here", Status(bare));
            Assert.Equal(ItemStack.Empty(), bare.PullItem(1));
        }

        [Fact]
        public void FactoryTurnsPushedOreIntoAPlateAfterTheRecipeTime()
        {
            TestGame.StartHost();
            var factory = Place<ProcessingFactory>(TileContentID.ProcessingFactory, Free());
            var plate = new ItemStack(ItemID.IronPlate, 1);
            Assert.Equal(plate, factory.PushItem(plate));   // not of its categories
            // PushItem returns what it could not take: the plate comes back whole, and of 60 ore,
            // 10 come back, so 50 are held.
            Assert.Equal(new ItemStack(ItemID.IronOre, 10), factory.PushItem(new ItemStack(ItemID.IronOre, 60)));

            // With the frame run in Place, 1.75s have passed, which is short of the recipe time,
            // so no plate is ready.
            TestGame.Run(7, Dt);
            Assert.Equal(ItemStack.Empty(), factory.PullItem(5));
            TestGame.Run(1, Dt);    // 2s
            Assert.Equal(plate, factory.PullItem(5));

            // Its last ore used up, the input slot is empty again and the factory has no recipe.
            var one = Place<ProcessingFactory>(TileContentID.ProcessingFactory, Free());
            // A single ore is taken fully, leaving nothing returned.
            Assert.Equal(0, one.PushItem(new ItemStack(ItemID.IronOre, 1)).quantity);
            TestGame.Run(1, Dt);
            Assert.Equal("Status: Working\nStored: 0", Status(one));
            TestGame.Run(8, Dt);
            // After 2.25s in all, the one ore is used and the factory reports no recipe.
            Assert.Equal("No valid recipe", Status(one));
        }

        [Fact]
        public void SinkTakesAnything()
        {
            TestGame.StartHost();
            var sink = Place<ItemSink>(TileContentID.ItemSink, Free());
            // Each push of 500 returns an empty leftover.
            foreach (var id in new[] { ItemID.IronOre, ItemID.IronPlate, ItemID.Rocket })
                Assert.Equal(ItemStack.Empty(), sink.PushItem(new ItemStack(id, 500)));
        }

        [Fact]
        public void SiloStoresRocketsUpToCapacityAndGivesBackTheRest()
        {
            TestGame.StartHost();
            int ore = Ore;
            Assert.Null(Place<RocketSilo>(TileContentID.RocketSilo, Free(5, "Desert")));   // six inputs need six sides
            Assert.Null(Place<RocketSilo>(TileContentID.RocketSilo, Free(6, "Grassland")));   // silos stand on desert only
            // Both rejected placements left the ore count unchanged.
            Assert.Equal(ore, Ore);

            var silo = Place<RocketSilo>(TileContentID.RocketSilo, Free(6, "Desert"));
            // Capacity traced as 10: 7 fit, the next 5 leave 2 over, the following 1 comes back
            // whole, and ore is refused whole.
            Assert.Equal(ItemStack.Empty(), silo.PushItem(new ItemStack(ItemID.Rocket, 7)));
            Assert.Equal(new ItemStack(ItemID.Rocket, 2), silo.PushItem(new ItemStack(ItemID.Rocket, 5)));
            Assert.Equal(new ItemStack(ItemID.Rocket, 1), silo.PushItem(new ItemStack(ItemID.Rocket, 1)));
            Assert.Equal(new ItemStack(ItemID.IronOre, 3), silo.PushItem(new ItemStack(ItemID.IronOre, 3)));

            Assert.True(silo.TryGetRockets(ItemID.Rocket, out var stored));   // both pushes in one entry
            Assert.Equal(10, stored.quantity);
            silo.RemoveRockets(ItemID.Rocket, 8);
            silo.TryGetRockets(ItemID.Rocket, out stored);
            // 10 stored minus 8 removed leaves 2.
            Assert.Equal(2, stored.quantity);
            Assert.False(silo.TryGetRockets(ItemID.IronOre, out _));
        }

        [Fact]
        public void ConsumersPastProductionSlowMiningAndAGeneratorRestoresIt()
        {
            TestGame.StartHost();
            var energy = TestGame.HostPlanet.EnergyManager;
            for (int i = 0; i < 3; i++) Place<ProcessingFactory>(TileContentID.ProcessingFactory, Free());
            var miner = Place<MiningDrill>(TileContentID.Miner, OreTile);
            Assert.Equal(0.5f, energy.SatisfactionRatio);   // base 10 against 4 x 5
            // Net energy is 10 produced minus 20 consumed.
            Assert.Equal(-10f, energy.CurrentEnergyPerSecond);

            TestGame.Run(15, Dt);   // 4s at half speed
            Assert.Equal(2, miner.PullItem(99).quantity);
            Assert.Equal("Low Power: 50% Speed", Status(miner));

            Place<PowerGenerator>(TileContentID.PowerGenerator, Free());
            // Net +10 means the generator adds 20, and satisfaction stays at 1 rather than going
            // above it.
            Assert.Equal(1f, energy.SatisfactionRatio);
            Assert.Equal(10f, energy.CurrentEnergyPerSecond);
            TestGame.Run(8, Dt);
            // Only the start of the status is checked, since the stored count shown after it
            // varies.
            Assert.StartsWith("Status: Working", Status(miner));
        }

        [Fact]
        public void IOPlacementPutsOutputOnTheFacingSideSpreadsInputsAndSpawnsPorts()
        {
            TestGame.StartHost();
            var tile = Free();
            var factory = Place<ProcessingFactory>(TileContentID.ProcessingFactory, tile, 2);
            // Rotation 2 puts the output on neighbor 2 and the single input three sides away on
            // neighbor 5; the ports list the output first.
            Assert.Equal(new[] { tile.Neighbors[2] }, factory.OutputTiles);
            Assert.Equal(new[] { tile.Neighbors[5] }, factory.InputTiles);
            Assert.Equal(new[] { true, false }, factory.GetComponentsInChildren<ConnectionPort>().Select(p => p.IsOutput));

            tile = Free();   // no output: the input takes the facing side, clamped into range
            Assert.Equal(new[] { tile.Neighbors[5] }, Place<ItemSink>(TileContentID.ItemSink, tile, 9).InputTiles);

            tile = Free(6, "Desert");
            var silo = Place<RocketSilo>(TileContentID.RocketSilo, tile, 1);
            Assert.Empty(silo.OutputTiles);
            // The silo has no output, so whatever the rotation, every neighbor is an input and six
            // input ports spawn.
            Assert.Equal(tile.Neighbors.ToHashSet(), silo.InputTiles.ToHashSet());
            Assert.Equal(6, silo.GetComponentsInChildren<ConnectionPort>().Count(p => !p.IsOutput));
        }

        [Fact]
        public void ConveyorItemSurvivesNetworkSerialization()
        {
            var item = new NetworkConveyorItem { Stack = new ItemStack(ItemID.IronPlate, 7), Progress = 0.3f, EntryOffset = new Vector3(1, 2, 3) };
            var writer = new FastBufferWriter(64, Allocator.Temp);
            // The item is written into a 64-byte buffer and read back from a copy of its bytes.
            writer.WriteValueSafe(item);
            new FastBufferReader(writer.ToArray(), Allocator.Temp).ReadValueSafe(out NetworkConveyorItem read);
            Assert.Equal(item, read);
            Assert.Equal(item.Stack, read.Stack);
            // A copy that differs only in Progress compares unequal, so Progress takes part in
            // equality.
            Assert.NotEqual(item, read with { Progress = 0.4f });
        }
    }
}
