// A biome of a planet with its share of the tiles, in percent (0..100).
using System;

namespace ZenleVia.PlanetFactory.HexSphere
{
    [Serializable]
    public class BiomeEntry
    {
        public BiomeDefinition Biome;
        public float Percentage;
    }
}
