/*
 * Placement rules asset in which CanPlace decides whether content may go on a tile by biome and
 * required contents, and CanCoexist decides whether it may share a tile with existing content.
 * Both rely on IsBiomeAllowed and HasRequiredContent, where an empty or unset list allows
 * everything. Subclasses extend CanPlace, as IOPlacementRules does.
 */
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using System.Linq;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    [CreateAssetMenu(fileName = "new PlacementRules", menuName = "PlanetFactory/PlacementRules", order = 1)]
    public class PlacementRules : ScriptableObject
    {
        [Header("Rules")]
        [SerializeField] private BiomeDefinition[] allowedBiomes;
        [SerializeField] private PlacementRules[] blockedRules;

        [Header("Tile Requirements")]
        [SerializeField]
        [ZenleVia.UnityUtils.Common.Attributes.InfoBox("At least one of these contexts must exist on the tile to return true")]
        private TileContentDefinition[] requiredContents;

        [SerializeField]
        private bool blocksTile = true;

        [SerializeField]
        private bool blocksSameType = true;

        public virtual bool CanPlace(PlacementContext ctx)
        {
            // A destroyed tile rejects placement before its data is read.
            if (ctx.Tile.IsDestroyed)
                return false;

            var biomeOk = IsBiomeAllowed(ctx.Tile.Data.Biome);
            var contentsOk = HasRequiredContent(ctx.Tile);

            return biomeOk && contentsOk;
        }

        /// <summary>
        /// Tile blocking applies only when both rules set blocksTile, and is waived when this asset
        /// has required contents that the other content's tile holds. Same-type blocking compares
        /// the rules asset by reference.
        /// </summary>
        public virtual bool CanCoexist(ITileContent self, ITileContent other)
        {
            // Content without rules never conflicts.
            if (other == null || other.PlacementRules == null)
                return true;

            // If we require a content and the other tile has it, allow ourselves!
            if (!(other.ParentTile is not null && requiredContents is { Length: > 0 } && HasRequiredContent(other.ParentTile)))
            {
                // If blocksTile set and the other rule also indicates blocking, disallow
                if (blocksTile && other.PlacementRules.blocksTile)
                    return false;
            }

            // If blocksSameType set and rules ref matches, disallow
            if (blocksSameType && other.PlacementRules == this)
                return false;

            // Blocked rules check by rules type
            if (blockedRules != null && blockedRules.Length > 0)
            {
                foreach (var blocked in blockedRules)
                {
                    // This matches by runtime class, not by asset, so listing any IOPlacementRules
                    // asset blocks every IOPlacementRules asset, whatever its settings.
                    if (other.PlacementRules.GetType() == blocked.GetType())
                        return false;
                }
            }

            return true;
        }

        public bool IsBiomeAllowed(BiomeDefinition biome)
        {
            if (allowedBiomes == null || allowedBiomes.Length == 0) return true;
            return allowedBiomes.Contains(biome);
        }

        public bool HasRequiredContent(HexTile tile)
        {
            if (requiredContents == null || requiredContents.Length == 0) 
                return true; // No requirements specified, so always allowed.

            // Only contents implementing INetworkedTileContent count, and one ID match with any
            // required definition is enough.
            var contentsAsNetworked = tile.Contents.OfType<INetworkedTileContent>();
            return requiredContents.Any(contentDef =>
                contentsAsNetworked.Any(c => c.ID == contentDef.Value.ID));
        }
    }
}
