// Asset holding one tile content's data (listed by the TileContentDatabase).
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    public class TileContentDefinition : ScriptableObject
    {
        public TileContentData Value;
    }
}
