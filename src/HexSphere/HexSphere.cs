/*
 * Builds a hex-tiled planet surface from a seeded random source. GenerateComponent gets tile data
 * from HexSphereGenerator, scores each tile with three noise fields, assigns biomes and stepped
 * heights, and wraps each tile in a HexTile keyed by ID. It then orders each tile's neighbors,
 * groups tiles into cubic chunks by center position, and starts a coroutine that runs biome
 * populators a batch at a time. RefreshTileVisuals only marks chunks dirty; LateUpdate rebuilds
 * them and hands the new meshes to their colliders. InitializeComponent should run before
 * GenerateComponent, because tiles are created with whatever planet reference is stored at that
 * moment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZenleVia.UnityUtils.Common;
using ZenleVia.UnityUtils.Common.Attributes;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    public class HexSphere : NetworkBehaviour, IPlanetComponent
    {
        /// <summary>
        /// Stored by GenerateComponent and drawn from again by biome assignment and by every
        /// populator, so the sequence of calls on it decides which terrain and props a seed yields.
        /// </summary>
        public System.Random Rng { get; private set; }

        public IReadOnlyDictionary<int, Tiles.HexTile> TilesLookup => tilesLookup;
        public IEnumerable<Tiles.HexTile> Tiles => tilesLookup.Values;

        [Header("Generation Settings")]
        [Range(0, 10)][SerializeField] private int subdivisions = 3;
        [field: SerializeField] public float Radius { get; private set; } = 5f;
        /// <summary>
        /// Edge length of the cubic grid cells that group tiles, in the same space as tile centers.
        /// For example, size 3 puts center (4, -1, 7) in cell (1, -1, 2).
        /// </summary>
        [SerializeField] private float chunkSize = 3f;

        [Header("Biomes")]
        [SerializeField] private BiomeEntry[] biomes = Array.Empty<BiomeEntry>();
        /// <summary>
        /// Heights are whole levels times this value; level 3 at 0.5 gives a height of 1.5.
        /// </summary>
        [SerializeField] private float stepHeight = 0.5f;

        [Header("Terrain Noise")]
        [InlineInspector][SerializeField] private NoiseProfile noiseProfile;

        [SerializeField] private Material innerSphereMat;

        /// <summary>
        /// Keyed by grid cell, so one chunk exists per cell that holds at least one tile center.
        /// </summary>
        private readonly Dictionary<Vector3Int, HexSphereChunk> chunks = new();
        /// <summary>
        /// Filled only in InitializeChunks, so LateUpdate updates colliders only for chunks made
        /// there.
        /// </summary>
        private readonly Dictionary<HexSphereChunk, MeshCollider> chunkColliders = new();
        /// <summary>
        /// Scratch buffers reused by GetClosestChunks; the list it returns is cleared and refilled
        /// by the next call.
        /// </summary>
        private readonly List<HexSphereChunk> chunkCandidates = new();
        private readonly List<float> candidateDistances = new();

        private Transform chunksParent;
        private HexSphereGenerator generator;
        private Dictionary<int, Tiles.HexTile> tilesLookup;
        private NetworkPlanet planet;

        // Cache for biome materials
        private List<BiomeDefinition> usedBiomesCache;
        /// <summary>
        /// Maps a biome to its material and submesh slot, in the same order as usedBiomesCache.
        /// </summary>
        private Dictionary<BiomeDefinition, int> biomeToIndex;
        /// <summary>
        /// Each list is in tile ID order, so the same rng state picks the same tile for the same
        /// generated sphere.
        /// </summary>
        private Dictionary<BiomeDefinition, List<Tiles.HexTile>> tilesByBiome;

        public void InitializeComponent(NetworkPlanet planet) => this.planet = planet;

        public Tiles.HexTile GetTile(int id)
        {
            tilesLookup.TryGetValue(id, out var tile);
            return tile;
        }

        /// <summary>
        /// Returns a random tile of the specified biome.
        /// </summary>
        public Tiles.HexTile GetRandomTileOfBiome(BiomeDefinition biome, System.Random rng)
        {
            // Null before PrepareTiles has built the groups, and also for a biome that no tile
            // uses.
            if (tilesByBiome == null || !tilesByBiome.TryGetValue(biome, out var biomeTiles) || biomeTiles.Count == 0)
            {
                return null;
            }

            int index = rng.Next(biomeTiles.Count);
            return biomeTiles[index];
        }

        public bool TryGetTile(int id, out Tiles.HexTile tile)
            => tilesLookup.TryGetValue(id, out tile);

        public void GenerateComponent(System.Random rng, bool isServer)
        {
            this.Rng = rng;

            // Each Next(-10000, 10000) call yields a value from -10000 to 9999. The order of these
            // nine draws fixes which offsets each field gets, so reordering them changes the
            // terrain for a given seed.
            Vector3 heightOffset = new Vector3(rng.Next(-10000, 10000), rng.Next(-10000, 10000), rng.Next(-10000, 10000));
            Vector3 temperatureOffset = new Vector3(rng.Next(-10000, 10000), rng.Next(-10000, 10000), rng.Next(-10000, 10000));
            Vector3 humidityOffset = new Vector3(rng.Next(-10000, 10000), rng.Next(-10000, 10000), rng.Next(-10000, 10000));
            var noiseOffsets = (heightOffset, temperatureOffset, humidityOffset);


            // Create a container for chunks
            chunksParent = new GameObject("Chunks").transform;
            // Passing false keeps the new object's local transform, so chunks share the planet's
            // local space, which is the space tile positions are in.
            chunksParent.SetParent(transform, false);

            tilesLookup = new();
            generator = new HexSphereGenerator();
            var tileDataList = generator.Generate(subdivisions, Radius);

            PrepareTiles(tileDataList, noiseOffsets);

            // Build neighbor relationships (tile.Neighbors must be populated!)
            foreach (var tile in tilesLookup.Values)
            {
                // This loop needs every tile already in tilesLookup, because neighbor IDs are
                // resolved through it.
                var ordered = GetOrderedNeighbors(tile);
                tile.SetNeighbors(ordered);
            }

            // Chunks are built after neighbors are set, because wall geometry looks up the tile
            // sharing each edge through tile.Neighbors.
            InitializeChunks();
            GenerateInnerSphere();

            // Population is spread over several frames instead of blocking this call.
            StartCoroutine(PopulateCoroutine());
        }

        private void InitializeChunks()
        {
            chunks.Clear();

            // Find all unique biomes used in the sphere
            usedBiomesCache = tilesLookup.Values.Select(t => t.Data.Biome).Distinct().ToList();

            // Create materials for each biome
            Material[] biomeMaterials = new Material[usedBiomesCache.Count];
            biomeToIndex = new Dictionary<BiomeDefinition, int>();

            for (int i = 0; i < usedBiomesCache.Count; i++)
            {
                // Material slot i is drawn by submesh i, which RebuildMesh fills with tiles whose
                // biome has index i.
                biomeMaterials[i] = usedBiomesCache[i].SurfaceMaterial;
                biomeToIndex[usedBiomesCache[i]] = i;
            }

            // Assign tiles to chunks
            foreach (var tile in tilesLookup.Values)
            {
                Vector3Int chunkCoord = GetChunkCoordinate(tile.Data.CenterPosition);

                if (!chunks.TryGetValue(chunkCoord, out var chunk))
                {
                    // Every chunk gets the same material array, so submesh indices mean the same
                    // biome in all chunks.
                    chunk = CreateChunk(chunkCoord, biomeMaterials);
                    chunks.Add(chunkCoord, chunk);
                }

                chunk.AddTile(tile);
            }

            // Final mesh build + collider for each chunk
            foreach (var chunk in chunks.Values)
            {
                // Builds the chunk's mesh, because AddTile left the chunk dirty.
                chunk.RebuildMesh();

                // Only chunks present now get a collider; LateUpdate hands it each rebuilt mesh.
                var mc = chunk.gameObject.AddComponent<MeshCollider>();
                mc.sharedMesh = chunk.Mesh;
                chunkColliders[chunk] = mc;
            }
        }

        private HexSphereChunk CreateChunk(Vector3Int coord, Material[] mats)
        {
            var go = new GameObject($"Chunk_{coord}");
            go.transform.SetParent(chunksParent, false);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            // Chunks take the sphere's layer, so layer-based raycasts and masks treat them like
            // the sphere.
            go.layer = gameObject.layer;

            var chunk = go.AddComponent<HexSphereChunk>();
            chunk.Initialize(this, materials: mats);
            return chunk;
        }

        private Vector3Int GetChunkCoordinate(Vector3 pos)
        {
            // FloorToInt rounds toward negative infinity, so with size 3, -0.5 falls in cell -1
            // rather than 0.
            return new Vector3Int(
                Mathf.FloorToInt(pos.x / chunkSize),
                Mathf.FloorToInt(pos.y / chunkSize),
                Mathf.FloorToInt(pos.z / chunkSize)
            );
        }

        public List<BiomeDefinition> GetUsedBiomes()
        {
            // Returns the same list instance that chunks index into; it stays null until
            // InitializeChunks runs.
            return usedBiomesCache;
        }

        public int GetBiomeIndex(BiomeDefinition biome)
        {
            // A biome with no slot falls back to index 0, so its tiles are drawn in the first
            // submesh.
            return biomeToIndex.TryGetValue(biome, out int index) ? index : 0;
        }

        /// <summary>
        /// Marks the tile's own chunk dirty, and any other chunk holding one of its neighbors. A
        /// neighbor's side walls depend on this tile's height, so those chunks need a rebuild too.
        /// </summary>
        public void RefreshTileVisuals(Tiles.HexTile tile)
        {
            Vector3Int coord = GetChunkCoordinate(tile.Data.CenterPosition);

            if (chunks.TryGetValue(coord, out var chunk))
                chunk.IsDirty = true;

            foreach (var neighbor in tile.Neighbors)
            {
                Vector3Int neighborCoord = GetChunkCoordinate(neighbor.Data.CenterPosition);
                if (neighborCoord != coord && chunks.TryGetValue(neighborCoord, out var neighborChunk))
                    neighborChunk.IsDirty = true;
            }
        }

        /// <summary>
        /// Rebuilds at most once per frame, however many refreshes marked a chunk dirty.
        /// RebuildMesh destroys the old mesh, so the collider must be given the new one.
        /// </summary>
        private void LateUpdate()
        {
            foreach (var chunk in chunks.Values)
            {
                if (chunk.IsDirty)
                {
                    chunk.RebuildMesh();
                    if (chunkColliders.TryGetValue(chunk, out var mc))
                        mc.sharedMesh = chunk.Mesh;
                }
            }
        }

        // Prepares tiles: assigns noise, height, and biome — but no geometry
        private void PrepareTiles(List<TileData> tileDataList, (Vector3, Vector3, Vector3) noiseOffsets)
        {
            // Returning here leaves tilesLookup empty and tilesByBiome null.
            if (biomes == null || biomes.Length == 0)
            {
                Debug.LogError("No biomes defined!");
                return;
            }

            NoiseSettings heightNoise = noiseProfile.HeightNoise;
            heightNoise.offset = noiseOffsets.Item1;

            NoiseSettings temperatureNoise = noiseProfile.TemperatureNoise;
            temperatureNoise.offset = noiseOffsets.Item2;

            NoiseSettings humidityNoise = noiseProfile.MoistureNoise;
            humidityNoise.offset = noiseOffsets.Item3;

            // Height scale is the largest upper height bound among the configured biomes, and
            // never less than 1.
            int maxPossibleHeight = Mathf.Max(1, biomes.Max(b => b.Biome.BiomeHeightRange.y));

            // Evaluate noise
            Dictionary<TileData, float> heightNoiseValues = new(tileDataList.Count);
            Dictionary<TileData, float> temperatureNoiseValues = new(tileDataList.Count);
            Dictionary<TileData, float> humidityNoiseValues = new(tileDataList.Count);

            foreach (var tileData in tileDataList)
            {
                Vector3 normalized = tileData.CenterPosition.normalized;
                float h = Noise.Evaluate(normalized, heightNoise);
                float t = Noise.Evaluate(normalized, temperatureNoise);
                float hum = Noise.Evaluate(normalized, humidityNoise);

                // Maps raw noise from [-strength, strength] onto [0, 1] and clamps values outside
                // that range. With strength 2, a raw value of 1 becomes 0.75.
                heightNoiseValues[tileData] = Mathf.InverseLerp(-heightNoise.strength, heightNoise.strength, h);
                temperatureNoiseValues[tileData] = Mathf.InverseLerp(-temperatureNoise.strength, temperatureNoise.strength, t);
                humidityNoiseValues[tileData] = Mathf.InverseLerp(-humidityNoise.strength, humidityNoise.strength, hum);
            }

            // Assign biomes
            BiomeAssigner.AssignBiomesWithPercentages(tileDataList, biomes, temperatureNoiseValues, humidityNoiseValues, Rng);

            // Compute height and create logical tiles
            foreach (var tileData in tileDataList)
            {
                var biome = tileData.Biome;
                int minH = biome.BiomeHeightRange.x;
                int maxH = biome.BiomeHeightRange.y;
                // Scales noise to the global level range, then clamps it to the biome's own range.
                // For example, noise 0.6 with a maximum of 11 gives 6; a biome range of (2, 4)
                // clamps that to 4, and with stepHeight 0.5 the height becomes 2.0.
                float rawHeight = Mathf.Clamp(heightNoiseValues[tileData] * (maxPossibleHeight - 1), minH, maxH);
                tileData.Height = Mathf.RoundToInt(rawHeight) * stepHeight;

                // Create logical tile — but no mesh yet
                var tile = new Tiles.HexTile(tileData, planet);
                // Dictionary.Add throws if two tiles share an ID.
                tilesLookup.Add(tileData.ID, tile);
            }

            // Group tiles by biome for efficient lookup
            tilesByBiome = new Dictionary<BiomeDefinition, List<Tiles.HexTile>>();
            // Sorting by ID makes each biome's list independent of the lookup's enumeration order.
            foreach (var tile in tilesLookup.Values.OrderBy(t => t.Data.ID))
            {
                var biome = tile.Data.Biome;
                if (!tilesByBiome.TryGetValue(biome, out var list))
                {
                    list = new List<Tiles.HexTile>();
                    tilesByBiome[biome] = list;
                }
                list.Add(tile);
            }
        }

        private IEnumerator PopulateCoroutine()
        {
            // Counts every tile, with or without a populator. With 120 tiles, the coroutine yields
            // after the 50th and the 100th, and the last 20 run in the third frame.
            int batchSize = 50;
            int count = 0;

            foreach (var tile in tilesLookup.Values)
            {
                if (tile.Data.Biome != null && tile.Data.Biome.Populator != null)
                {
                    tile.Data.Biome.Populator.Populate(tile, planet, Rng);
                }

                if (++count >= batchSize)
                {
                    count = 0;
                    yield return null;
                }
            }
        }

        private void GenerateInnerSphere()
        {
        }
        /// <summary>
        /// Sorts a tile's live neighbors by signed angle around its outward normal, measured from
        /// the first neighbor. Each offset is first projected onto the tile's tangent plane. The
        /// reference neighbor gets angle 0 and so comes first, and a tile with no live neighbors
        /// gets an empty array.
        /// </summary>
        public Tiles.HexTile[] GetOrderedNeighbors(Tiles.HexTile tile)
        {
            Vector3 center = tile.Data.CenterPosition;
            Vector3 normal = center.normalized;

            Tiles.HexTile[] neighbors = GetNeighbors(tile);

            // Choose a reference neighbor (first non-null)
            var refTile = neighbors.FirstOrDefault(n => n != null);
            if (refTile == null) return new Tiles.HexTile[0];

            Vector3 refDir = Vector3.ProjectOnPlane(refTile.Data.CenterPosition - center, normal).normalized;

            var ordered = neighbors
                .OrderBy(neighbor =>
                {
                    Vector3 toNeighbor = Vector3.ProjectOnPlane(neighbor.Data.CenterPosition - center, normal).normalized;
                    float angle = Vector3.SignedAngle(refDir, toNeighbor, normal);
                    // Turns signed angles into [0, 360), so that -90 becomes 270 and sorts after
                    // +90.
                    return (angle + 360f) % 360f; // Normalize to 0–360 for CW
                })
                .ToArray();

            return ordered;
        }

        /// <summary>
        /// Breadth-first search over NeighbourIds. It maps each tile within maxDepth hops to its
        /// shortest hop count and leaves out the start tile. With maxDepth 2, direct neighbors map
        /// to 1 and their own further neighbors map to 2.
        /// </summary>
        public Dictionary<Tiles.HexTile, int> GetNeighborsWithDepth(Tiles.HexTile tile, int maxDepth)
        {
            var resultSet = new Dictionary<Tiles.HexTile, int>();

            if (tile == null || maxDepth <= 0)
                return resultSet;

            var visited = new HashSet<int>();
            var queue = new Queue<(Tiles.HexTile tile, int depth)>();

            visited.Add(tile.Data.ID);
            queue.Enqueue((tile, 0));

            while (queue.Count > 0)
            {
                var (currentTile, currentDepth) = queue.Dequeue();

                // Tiles at maxDepth are recorded but not expanded further.
                if (currentDepth >= maxDepth)
                    continue;

                foreach (int neighborId in currentTile.Data.NeighbourIds)
                {
                    // An ID is marked visited even when the tile is missing or destroyed. The
                    // search never reaches past destroyed tiles, and never includes them.
                    if (visited.Add(neighborId) && // returns true if added (i.e. not visited)
                        tilesLookup.TryGetValue(neighborId, out var neighborTile) &&
                        !neighborTile.IsDestroyed)
                    {
                        int neighborDepth = currentDepth + 1;
                        resultSet[neighborTile] = neighborDepth;
                        queue.Enqueue((neighborTile, neighborDepth));
                    }
                }
            }

            return resultSet;
        }

        /// <summary>
        /// For depth above 1, the result holds every tile within that many hops, not only the outer
        /// ring, and it is not in angular order.
        /// </summary>
        public Tiles.HexTile[] GetNeighbors(Tiles.HexTile tile, int depth = 1)
        {
            if (tile == null || depth <= 0)
                return Array.Empty<Tiles.HexTile>();

            // Fast path for depth == 1
            if (depth == 1)
            {
                var directNeighbors = new List<Tiles.HexTile>();
                foreach (int id in tile.Data.NeighbourIds)
                {
                    if (tilesLookup.TryGetValue(id, out var neighbor) && !neighbor.IsDestroyed)
                        directNeighbors.Add(neighbor);
                }
                return directNeighbors.ToArray();
            }

            // For depth > 1, use the recursive method but return array
            var neighborsWithDepth = GetNeighborsWithDepth(tile, depth);
            return neighborsWithDepth.Keys.ToArray();
        }

        /// <summary>
        /// Keeps up to depth chunks, replacing the farthest one whenever a closer chunk turns up.
        /// It compares squared distances from each chunk's object center. The result is unsorted,
        /// and it holds every chunk when there are fewer than depth.
        /// </summary>
        private List<HexSphereChunk> GetClosestChunks(Vector3 worldPosition, int depth)
        {
            chunkCandidates.Clear();
            candidateDistances.Clear();

            // Find the closest chunks to the given position
            foreach (var chunk in chunks.Values)
            {
                float distance = (TransformUtils.GetObjectCenter(chunk.transform) - worldPosition).sqrMagnitude;

                // If we don't have depth closest chunks yet, add this one
                if (chunkCandidates.Count < depth)
                {
                    chunkCandidates.Add(chunk);
                    candidateDistances.Add(distance);
                }
                else
                {
                    // Find the chunk with maximum distance in our candidates
                    int maxDistanceIndex = 0;
                    float maxDistance = candidateDistances[0];
                    for (int i = 1; i < candidateDistances.Count; i++)
                    {
                        if (candidateDistances[i] > maxDistance)
                        {
                            maxDistance = candidateDistances[i];
                            maxDistanceIndex = i;
                        }
                    }

                    // If current chunk is closer, replace the farthest candidate
                    if (distance < maxDistance)
                    {
                        chunkCandidates[maxDistanceIndex] = chunk;
                        candidateDistances[maxDistanceIndex] = distance;
                    }
                }
            }

            return chunkCandidates;
        }

        public Tiles.HexTile GetClosestTile(Vector3 worldPosition)
        {
            if (tilesLookup == null || tilesLookup.Count == 0)
                return null;

            // Find the 3 closest chunks to the clicked position
            var closestChunks = GetClosestChunks(worldPosition, 3);

            // Find the closest tile to the hit point
            var chunkTiles = new List<Tiles.HexTile>();
            foreach (var chunk in closestChunks)
                chunkTiles.AddRange(chunk.Tiles);

            if (chunkTiles.Count == 0)
                return null;

            // Convert world position to planet-local space
            Vector3 localPos = transform.InverseTransformPoint(worldPosition);
            Vector3 localPosNormalized = localPos.normalized;

            // Find the tile whose center is most aligned with the ray direction
            Tiles.HexTile closestTile = null;
            // Starts below -1, the smallest possible dot product of unit vectors, so the first
            // tile is always accepted.
            float maxDot = -2f;

            foreach (var tile in chunkTiles)
            {
                Vector3 tileDirection = tile.Data.CenterPosition.normalized;
                // The largest dot product means the smallest angle as seen from the planet's
                // center. Tile height plays no part in the choice.
                float dot = Vector3.Dot(localPosNormalized, tileDirection);

                if (dot > maxDot)
                {
                    maxDot = dot;
                    closestTile = tile;
                }
            }

            return closestTile;
        }
    }

}
