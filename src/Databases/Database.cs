// Base of the definition databases: a Resources asset named after its class, indexing its definitions' data by ID.
using System.Collections.Generic;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// The self-referencing TDatabase parameter gives each derived database its own static cache
    /// and the Resources asset name to load. AllData and the ID index are built lazily on first
    /// use.
    /// </summary>
    public abstract class Database<TDatabase, TID, TData, TDefinition> : ScriptableObject
        where TDatabase : Database<TDatabase, TID, TData, TDefinition>
        where TData : class
        where TDefinition : ScriptableObject
    {
        [SerializeField] protected TDefinition[] definitions;

        /// <summary>
        /// Static per closed generic type, so ItemDatabase and TileContentDatabase cache
        /// separately.
        /// </summary>
        private static TDatabase instance;
        private List<TData> allData;
        private Dictionary<TID, TData> byID;

        // Reloaded when the cached asset was destroyed.
        public static TDatabase Instance
        {
            get
            {
                // Resources.Load returns null when no asset has the class name, so Instance can be
                // null.
                if (instance == null)
                    instance = Resources.Load<TDatabase>(typeof(TDatabase).Name);
                return instance;
            }
        }

        public IReadOnlyList<TData> AllData
        {
            get
            {
                // Built once. Null definitions are skipped, and later edits to definitions are not
                // picked up.
                if (allData == null)
                {
                    allData = new List<TData>();
                    if (definitions != null)
                    {
                        foreach (var definition in definitions)
                        {
                            if (definition != null)
                                allData.Add(GetDefinitionData(definition));
                        }
                    }
                }
                return allData;
            }
        }

        public TData GetData(TID id)
        {
            // If two entries share an ID, the later one overwrites the earlier.
            if (byID == null)
            {
                byID = new Dictionary<TID, TData>();
                foreach (var data in AllData)
                    byID[GetID(data)] = data;
            }
            // An unknown ID returns null rather than throwing.
            return byID.TryGetValue(id, out var result) ? result : null;
        }

        protected abstract TData GetDefinitionData(TDefinition definition);

        protected abstract TID GetID(TData data);
    }
}
