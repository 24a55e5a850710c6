// Database of every placeable tile content (Resources/TileContentDatabase).
namespace ZenleVia.PlanetFactory.Databases
{
    public class TileContentDatabase : Database<TileContentDatabase, TileContentID, TileContentData, TileContentDefinition>
    {
        /// <summary>
        /// Thin alias for GetData. It returns null for any ID without a definition, including None
        /// unless an entry uses it.
        /// </summary>
        public TileContentData GetStructureByID(TileContentID id) => GetData(id);

        protected override TileContentData GetDefinitionData(TileContentDefinition definition) => definition.Value;

        protected override TileContentID GetID(TileContentData data) => data.ID;
    }
}
