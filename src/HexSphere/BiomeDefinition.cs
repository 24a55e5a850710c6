// A biome: its surface material, allowed tile heights and the populator that decorates its tiles.
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    public class BiomeDefinition : ScriptableObject
    {
        [field: SerializeField] public Material SurfaceMaterial { get; private set; }
        [field: SerializeField] public Vector2Int BiomeHeightRange { get; private set; }
        [field: SerializeField] public BiomePopulator Populator { get; private set; }
    }
}
