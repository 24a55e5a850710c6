// Planet: generation, tiles, biomes, resource features, atmosphere, look-ups, the content registry.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using ZenleVia.PlanetFactory;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.UnityUtils.Common;
using ZenleVia.Util.UniTerminal;

namespace PlanetFactory.Tests
{
    /// <summary>
    /// The tests generate the host planet and check its tile grid, biomes, meshes and seeded
    /// features, and the content registry that ties tile contents to the planet.
    /// </summary>
    public class PlanetTests
    {
        /// <summary>
        /// Minimal tile content whose coexistence answer is set by the test through Allows, so each
        /// direction of the coexistence check can be made to fail on its own.
        /// </summary>
        class Content : ITileContent
        {
            public bool Allows = true;
            public PlacementRules PlacementRules => null;
            public HexTile ParentTile => null;
            public void OnRemove() { }
            /// <summary>
            /// Ignores both arguments and answers with Allows.
            /// </summary>
            public bool CanCoexist(ITileContent self, ITileContent other) => Allows;
        }

        static NetworkPlanet Planet => TestGame.HostPlanet;
        static HexSphere Sphere => Planet.HexSphere;
        static BiomeDefinition Biome(string name) => Resources.Load<BiomeDefinition>("Biomes/" + name);
        /// <summary>
        /// IDs of the tiles that hold any content, in tile order; two planets with the same
        /// features give equal arrays.
        /// </summary>
        static int[] FeatureTiles(HexSphere s) => s.Tiles.Where(t => t.HasContent).Select(t => t.Data.ID).ToArray();

        [Fact]
        public void HostPlanetHas642TilesWithOrderedNeighbours()
        {
            TestGame.StartHost();
            // IDs run from 0 to 641 with no gaps. 642 is 10 x 64 + 2, the cell count of a geodesic
            // sphere whose icosahedron edges are split into 8, and such a sphere has exactly 12
            // five-sided cells.
            Assert.Equal(Enumerable.Range(0, 642), Sphere.TilesLookup.Keys.OrderBy(i => i));
            Assert.Equal(12, Sphere.Tiles.Count(t => t.Neighbors.Count == 5));
            foreach (var t in Sphere.Tiles)
            {
                Assert.InRange(t.Neighbors.Count, 5, 6);
                // Consecutive neighbours must themselves be neighbours, so each tile's neighbour
                // list runs round the tile in order, wrapping from last to first.
                for (int i = 0; i < t.Neighbors.Count; i++)
                    Assert.Contains(t.Neighbors[(i + 1) % t.Neighbors.Count].Data.ID, t.Neighbors[i].Data.NeighbourIds);
            }
        }

        [Fact]
        public void EveryBiomeHasItsShareAndStepsWithinItsRange()
        {
            TestGame.StartHost();
            // The two biomes split all the tiles: 385 + 257 = 642.
            Assert.Equal(385, Sphere.Tiles.Count(t => t.Data.Biome == Biome("Grassland")));
            Assert.Equal(257, Sphere.Tiles.Count(t => t.Data.Biome == Biome("Desert")));
            foreach (var t in Sphere.Tiles)
            {
                // Heights come in steps of 0.5: a height of 1.5 gives 3 steps, which must be a
                // whole number within the biome's height range.
                float steps = t.Data.Height / 0.5f;
                Assert.Equal(Mathf.Round(steps), steps);
                Assert.InRange(steps, t.Data.Biome.BiomeHeightRange.x, t.Data.Biome.BiomeHeightRange.y);
            }
        }

        [Fact]
        public void EveryChunkHasAMeshAndColliderThatRaycastsHit()
        {
            TestGame.StartHost();
            var chunks = Planet.GetComponentsInChildren<HexSphereChunk>();
            // The chunks' tile counts add up to all 642 tiles, and each chunk's collider uses the
            // very mesh it renders.
            Assert.Equal(642, chunks.Sum(c => c.Tiles.Count));
            Assert.All(chunks, c => Assert.Same(c.Mesh, c.GetComponent<MeshCollider>().sharedMesh));
            var tile = Sphere.GetTile(200);
            // A ray from 10 units above tile 200, cast straight down its normal, must hit the
            // planet and land on that tile.
            var from = tile.WorldPosition + tile.Normal * 10f;
            Assert.True(Physics.Raycast(from, -tile.Normal, out var hit));
            Assert.Same(tile, Sphere.GetClosestTile(hit.point));

            // A raised tile rebuilds its chunk: the old mesh is destroyed and the collider takes the new one.
            var chunk = chunks.Single(c => c.Tiles.Contains(tile));
            var old = chunk.Mesh;
            tile.Data.Height += 2f;
            Sphere.RefreshTileVisuals(tile);
            TestGame.Run(1);
            // Unity's overloaded equality makes a destroyed mesh compare equal to null.
            Assert.True(old == null);
            Assert.Same(chunk.Mesh, chunk.GetComponent<MeshCollider>().sharedMesh);
            Assert.True(Physics.Raycast(from, -tile.Normal, out var raised));
            // The same ray now stops 2 units sooner, matching the 2 added to the height.
            Assert.Equal(hit.distance - 2f, raised.distance, 3);
        }

        [Fact]
        public void ResourceFeaturesArriveOverFramesOnPopulatedBiomes()
        {
            // Resets and restarts the engine, so feature placement is watched from its first run.
            Engine.Reset();
            Engine.Start();
            TestGame.Run(1);
            int first = Planet.ContentManager.GetContentCount<ResourceFeature>();
            TestGame.Run(20);
            var features = Planet.ContentManager.GetContentsOfType<ResourceFeature>().ToList();
            // Fewer features exist after one run than after 21, so placement is spread over runs;
            // every feature sits on a grassland tile, at that tile's world position.
            Assert.InRange(first, 0, features.Count - 1);
            Assert.All(features, f => Assert.Same(Biome("Grassland"), f.ParentTile.Data.Biome));
            Assert.All(features, f => Assert.Equal(f.ParentTile.WorldPosition, f.transform.position));
        }

        [Fact]
        public void SameSeedGivesTheSamePlanetAndAnotherSeedAnother()
        {
            TestGame.StartHost();
            NetworkPlanet Spawn(int seed, float x)
            {
                // The extra planets are placed 100 and 200 units along x so they do not overlap
                // the host planet, and the seed is set before spawning.
                var p = Object.Instantiate(PlayerManager.Instance.PlanetPrefab, Vector3.right * x, Quaternion.identity);
                p.Seed = seed;
                p.NetworkObject.Spawn();
                return p;
            }
            var same = Spawn(Planet.Seed, 100f).HexSphere;
            var other = Spawn(Planet.Seed + 1, 200f).HexSphere;
            TestGame.Run(20);
            // The same seed reproduces each tile's biome and height, in order, and the same
            // feature tiles; the next seed changes the feature tiles.
            Assert.Equal(Sphere.Tiles.Select(t => (t.Data.Biome, t.Data.Height)), same.Tiles.Select(t => (t.Data.Biome, t.Data.Height)));
            Assert.Equal(FeatureTiles(Sphere), FeatureTiles(same));
            Assert.NotEqual(FeatureTiles(Sphere), FeatureTiles(other));
            // Closest-tile look-up also works on a planet away from the origin.
            Assert.Same(same.GetTile(200), same.GetClosestTile(same.GetTile(200).WorldPosition));
        }

        [Fact]
        public void AtmosphereIsScaledToTheRadius()
        {
            TestGame.StartHost();
            var renderer = Planet.transform.Find("Atmosphere").GetComponent<MeshRenderer>();
            // The atmosphere object is scaled to 12, twice its radius of 6, around a planet radius
            // of 5 passed in the property block.
            Assert.Equal(Vector3.one * 12f, renderer.transform.localScale);
            var block = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(block);
            Assert.Equal(5f, block.GetFloat("_PlanetRadius"));
            Assert.Equal(6f, block.GetFloat("_AtmosphereRadius"));
        }

        [Fact]
        public void TileLookUps()
        {
            TestGame.StartHost();
            var tile = Sphere.GetTile(100);
            // IDs stop at 641, so 642 gives null.
            Assert.Null(Sphere.GetTile(642));
            var rng = new System.Random(1);
            // A seeded System.Random makes the nine picks repeatable; each must be a desert tile,
            // and a biome that no tile uses gives null.
            for (int i = 0; i < 9; i++) Assert.Same(Biome("Desert"), Sphere.GetRandomTileOfBiome(Biome("Desert"), rng).Data.Biome);
            Assert.Null(Sphere.GetRandomTileOfBiome(ScriptableObject.CreateInstance<BiomeDefinition>(), rng));

            // Maps each tile within two steps to its depth; the centre tile is not in it.
            var ring = Sphere.GetNeighborsWithDepth(tile, 2);
            Assert.Equal(tile.Neighbors.OrderBy(n => n.Data.ID), ring.Where(p => p.Value == 1).Select(p => p.Key).OrderBy(n => n.Data.ID));
            // Depth 1 holds the direct neighbours: a hexagon has 6 of them and 12 at depth 2, 18
            // in all, while a pentagon has 5 and 10, 15 in all.
            Assert.Equal(tile.Neighbors.Count == 6 ? 18 : 15, ring.Count);
            // Depth 0 gives no tiles.
            Assert.Empty(Sphere.GetNeighbors(tile, 0));

            var chunk = Planet.GetComponentsInChildren<HexSphereChunk>().First(c => c.Tiles.Contains(tile));
            var mesh = chunk.Mesh;
            tile.Data.Height++;
            Sphere.RefreshTileVisuals(tile);
            TestGame.Run(1);
            // Raising the height by one and refreshing gives the chunk a new mesh with a vertex at
            // the tile's local position.
            Assert.NotSame(mesh, chunk.Mesh);
            Assert.Contains(chunk.Mesh.vertices, v => (v - tile.LocalPosition).magnitude < 1e-4f);
        }

        [Fact]
        public void RegistryCountsByTypeIdAndTileAndClearsAll()
        {
            TestGame.StartHost();
            var registry = Planet.ContentManager;
            // Takes the first empty tile, so placement does not clash with generated features.
            var tile = Sphere.Tiles.First(t => !t.HasContent);
            var buildMode = TestGame.HostPlayer.GetComponent<BuildMode>();
            buildMode.Place(TileContentID.PowerGenerator, tile, 0);
            // A second placement on the same tile is refused, leaving one generator by ID, by type
            // and on the tile.
            buildMode.Place(TileContentID.PowerGenerator, tile, 0);
            Assert.Single(registry.GetContentById(TileContentID.PowerGenerator));
            Assert.Equal(1, registry.GetContentCount<PowerGenerator>());
            Assert.Single(registry.GetContentsOfType<PowerGenerator>(tile.Data.ID));

            UniTerminal.Execute("ListTileContents");
            // The listing is shown in a popup; carriage returns are stripped so the check holds
            // for either line ending.
            Assert.Contains($"Tile {tile.Data.ID}:\n  - PowerGenerator (ID: PowerGenerator, Name: Power Generator)", PopupHelper.Current.Message.Replace("\r", ""));

            registry.ClearAllContents();
            // One run after clearing, the registry is empty and no tile holds content.
            TestGame.Run(1);
            Assert.Empty(registry.AllContents);
            Assert.All(Sphere.Tiles, t => Assert.False(t.HasContent));
        }

        [Fact]
        public void TileContentsMustCoexistBothWaysAndRegisterWithThePlanet()
        {
            TestGame.StartHost();
            var tile = Sphere.Tiles.First(t => !t.HasContent);
            var a = new Content();
            tile.AddContent(a);
            Assert.Equal(1, Planet.ContentManager.GetContentCount<Content>());
            // The new content refuses to coexist, so the tile refuses it.
            Assert.False(tile.CanHoldContent(new Content { Allows = false }));
            a.Allows = false;
            // Now the existing content refuses, and the tile refuses again: both sides must allow.
            Assert.False(tile.CanHoldContent(new Content()));
            a.Allows = true;
            Assert.True(tile.CanHoldContent(new Content()));
            // Fills the list with contents of that type and returns how many there are, here the
            // one added.
            Assert.Equal(1, tile.GetContentsOfType(new List<Content>()));
            tile.RemoveContent(a);
            Assert.False(tile.HasContent);
            // Removing content from the tile also removes it from the planet's registry.
            Assert.Equal(0, Planet.ContentManager.GetContentCount<Content>());
        }
    }
}
