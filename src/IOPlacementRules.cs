/*
 * Adds I/O checks for IOStructure content on top of the base biome and required-content checks:
 * there must be at least one output tile when outputs are needed, and enough non-null input tiles.
 */
using System.Linq;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    [CreateAssetMenu(fileName = "FactoryPlacementRules", menuName = "PlanetFactory/FactoryPlacementRules", order = 2)]
    public class IOPlacementRules : PlacementRules
    {
        public override bool CanPlace(PlacementContext ctx)
        {
            // Checked here because the base CanPlace reads ctx.Tile without a null guard.
            if (ctx == null) return false;
            if (!base.CanPlace(ctx)) return false;

            // If context is IOPlacementContext validate I/O
            if (ctx is IOPlacementContext ioCtx)
            {
                var content = ioCtx.Content as IOStructure;
                if (content != null)
                {
                    // Outputs is tested first because PrimaryOutput reads Outputs.Count and would
                    // throw on null.
                    if (content.OutputTileCount > 0 && (ioCtx.Outputs == null || ioCtx.PrimaryOutput == null))
                        return false;
                    if (content.InputTileCount > 0)
                    {
                        if (ioCtx.Inputs == null || ioCtx.Inputs.Any(t => t == null))
                            return false;
                        if (ioCtx.Inputs.Count < content.InputTileCount)
                            return false;
                    }
                }
            }

            return true;
        }
    }
}
