// Gives every tile a biome, splitting the tiles by climate in the entries' percentages.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    public static class BiomeAssigner
    {
        // Tiles are ordered from cold and dry to hot and wet (temperature + humidity, ties by ID);
        // each entry in turn takes Percentage % of all tiles (rounded), the last entry the rest.
        // rng is unused: the split depends on the noise fields only.
        public static void AssignBiomesWithPercentages(List<TileData> tiles, BiomeEntry[] biomes,
            Dictionary<TileData, float> temperature, Dictionary<TileData, float> humidity, System.Random rng)
        {
            var ordered = tiles.OrderBy(t => temperature[t] + humidity[t]).ThenBy(t => t.ID).ToList();
            int next = 0;
            for (int i = 0; i < biomes.Length; i++)
            {
                int count = i == biomes.Length - 1
                    ? ordered.Count - next
                    : Mathf.Min(ordered.Count - next, Mathf.RoundToInt(ordered.Count * biomes[i].Percentage / 100f));
                for (int j = 0; j < count; j++)
                    ordered[next++].Biome = biomes[i].Biome;
            }
        }
    }
}
