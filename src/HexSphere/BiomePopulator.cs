// Places a resource feature on a share of a biome's tiles, the same on every peer for one seed.
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    public class BiomePopulator : ScriptableObject
    {
        [SerializeField, Range(0f, 1f)] private float chance = 0.25f;
        [SerializeField] private ResourceFeature featurePrefab;

        public virtual void Populate(HexTile tile, NetworkPlanet planet, System.Random rng)
        {
            // One draw per tile whatever the outcome, so the rng sequence stays the same.
            if (rng.NextDouble() >= chance || featurePrefab == null)
                return;

            var feature = Instantiate(featurePrefab, planet.transform);
            feature.transform.localPosition = tile.LocalPosition;
            feature.transform.rotation = tile.WorldRotation;
            feature.ParentTile = tile;
            tile.AddContent(feature);
        }
    }
}
