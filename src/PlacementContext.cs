using ZenleVia.PlanetFactory.HexSphere.Tiles;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    ///  <see cref="PlacementContext"/> holds the necessary context an
    ///  <see cref="ITileContent"/> needs to properly initialize after it is placed on a tile.
    /// </summary>
    public record class PlacementContext
    {
        /// <summary>
        /// The tile the <see cref="ITileContent"/> was placed on.
        /// </summary>
        public HexTile Tile { get; init; }
        /// <summary>
        /// The <see cref="ITileContent"/> that was placed on the tile.
        /// </summary>
        public ITileContent Content { get; init; }
        /// <summary>
        /// The index of the facing direction of the <see cref="ITileContent"/> relative to the tile's own neighbors.
        /// </summary>
        public int FacingNeighborIndex { get; init; }

        /// <summary>
        /// Record with init-only properties, so copies with changes go through `with` expressions,
        /// and equality compares all three values.
        /// </summary>
        public PlacementContext(HexTile Tile, ITileContent Content, int FacingNeighborIndex)
        {
            this.Tile = Tile;
            this.Content = Content;
            this.FacingNeighborIndex = FacingNeighborIndex;
        }

        /// <summary>
        /// Allows positional unpacking, for example `var (tile, content, facing) = ctx;`.
        /// </summary>
        public void Deconstruct(out HexTile Tile, out ITileContent Content, out int FacingNeighborIndex)
        {
            Tile = this.Tile;
            Content = this.Content;
            FacingNeighborIndex = this.FacingNeighborIndex;
        }
    }
}
