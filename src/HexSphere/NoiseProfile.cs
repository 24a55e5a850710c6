// The noise fields a planet's terrain is generated from.
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    public class NoiseProfile : ScriptableObject
    {
        public NoiseSettings HeightNoise = new();
        public NoiseSettings TemperatureNoise = new();
        public NoiseSettings MoistureNoise = new();
    }
}
