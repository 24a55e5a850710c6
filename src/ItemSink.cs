using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// With no output, the single input is placed on the facing side itself.
    /// </summary>
    public class ItemSink : IOStructure
    {
        public override int InputTileCount => 1;    // Only one input, no output
        public override int OutputTileCount => 0;

        // Accepts and discards everything pushed into it.
        public override ItemStack PushItem(ItemStack incomingStack)
        {
            // Returns nothing left over, so every push counts as fully taken. Categories are not
            // checked, and the buffers are never filled.
            return ItemStack.Empty();
        }
    }
}
