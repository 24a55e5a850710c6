// Parameters of one layered noise field (see Noise.Evaluate).
using System;
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    [Serializable]
    public class NoiseSettings
    {
        public float strength = 1f;
        public float frequency = 1f;
        public float roughness = 2f;
        public float persistence = 0.5f;
        public int octaves = 4;
        public Vector3 offset;
    }
}
