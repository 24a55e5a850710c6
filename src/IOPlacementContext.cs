/*
 * Carries a placement request plus its ordered output and input tiles, and exposes the first of
 * each as primary, or null when the list is empty.
 */
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using System.Collections.Generic;

namespace ZenleVia.PlanetFactory
{
    public record IOPlacementContext(HexTile Tile, ITileContent Content, int FacingNeighborIndex, IReadOnlyList<HexTile> Outputs, IReadOnlyList<HexTile> Inputs) : PlacementContext(Tile, Content, FacingNeighborIndex)
    {
        public HexTile PrimaryOutput => Outputs.Count > 0 ? Outputs[0] : null;
        public HexTile PrimaryInput => Inputs.Count > 0 ? Inputs[0] : null;
    }
}
