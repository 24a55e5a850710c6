/*
 * Keeps a planet-wide registry of tile contents in three structures: a set of every registered
 * content, a count per concrete runtime type, and an index from TileContentID to the networked
 * contents with that ID. RegisterContent and UnregisterContent keep the three in step, ignoring
 * duplicate adds and unknown removes. InitializeComponent has to run before the per-tile query,
 * because that query reads the planet's HexSphere through the stored reference. ClearAllContents
 * tears every content down, and a console command shows each tile's contents in a popup.
 */
using ZenleVia.UnityUtils.Common;
using System.Collections.Generic;
using System;
using System.Linq;

namespace ZenleVia.PlanetFactory
{
    public class PlanetContentManager : IPlanetComponent
    {
        public IReadOnlyCollection<ITileContent> AllContents => allContents;

        private readonly HashSet<ITileContent> allContents = new HashSet<ITileContent>();
        private readonly Dictionary<Type, int> typeCounts = new Dictionary<Type, int>();
        private readonly Dictionary<Databases.TileContentID, HashSet<INetworkedTileContent>> byStructureID = new Dictionary<Databases.TileContentID, HashSet<INetworkedTileContent>>();
        private NetworkPlanet planet;

        public int GetContentCount<T>() where T : ITileContent
        {
            // Counts are keyed by exact runtime type (content.GetType()), so asking for a base
            // class or interface returns 0 unless T is itself the concrete type, unlike
            // GetContentsOfType, which matches with is.
            return typeCounts.TryGetValue(typeof(T), out int count) ? count : 0;
        }

        public IEnumerable<INetworkedTileContent> GetContentById(Databases.TileContentID id)
        {
            // Hands out the live set rather than a copy, so registering or unregistering content
            // with this ID while a caller enumerates it makes the HashSet enumerator throw; an
            // unknown ID yields an empty array.
            return byStructureID.TryGetValue(id, out var set) ? set : Array.Empty<INetworkedTileContent>();
        }

        /// <summary>
        /// Returns ALL contents on the planet of the specified type.
        /// </summary>
        public IEnumerable<T> GetContentsOfType<T>() where T : ITileContent
        {
            // Lazily scans every registered content on each enumeration, so the cost grows with
            // the whole planet and not with the number of matches.
            foreach (var content in allContents)
            {
                if (content is T typedContent)
                {
                    yield return typedContent;
                }
            }
        }

        /// <summary>
        /// Returns the contents of the specified type only on the specified tile.
        /// </summary>
        public IEnumerable<T> GetContentsOfType<T>(int tileId) where T : ITileContent
        {
            // Reads the tile's own Contents rather than this manager's registry; a tile ID the
            // sphere does not know yields an empty sequence.
            var tile = planet.HexSphere.GetTile(tileId);
            if (tile == null)
            {
                yield break;
            }

            foreach (var content in tile.Contents)
            {
                if (content is T typedContent)
                {
                    yield return typedContent;
                }
            }
        }

        /// <summary>
        /// Only empties the structures: unlike ClearAllContents it calls no OnRemove and despawns
        /// or destroys nothing.
        /// </summary>
        public void InitializeComponent(NetworkPlanet planet)
        {
            this.planet = planet;

            allContents.Clear();
            typeCounts.Clear();
            byStructureID.Clear();
        }

        public void RegisterContent(ITileContent content)
        {
            // HashSet.Add returns false for an instance already present, so the type count and ID
            // index are bumped only once per instance.
            if (!allContents.Add(content))
            {
                return;
            }

            Type type = content.GetType();
            // For example, registering two contents of one type in turn sets its count to 1 and
            // then 2.
            typeCounts[type] = typeCounts.TryGetValue(type, out int count) ? count + 1 : 1;

            if (content is INetworkedTileContent networked)
            {
                // The bucket for an ID is created on the first networked content carrying it.
                if (!byStructureID.TryGetValue(networked.ID, out var set))
                {
                    byStructureID[networked.ID] = set = new HashSet<INetworkedTileContent>();
                }

                set.Add(networked);
            }
        }

        public void UnregisterContent(ITileContent content)
        {
            // Removing something never registered returns here, so counts cannot be decremented
            // for it.
            if (!allContents.Remove(content))
            {
                return;
            }

            Type type = content.GetType();
            if (typeCounts.TryGetValue(type, out int count))
            {
                count--;
                // Dropping the key at zero keeps only types with live contents, and
                // GetContentCount falls back to 0 for the rest.
                if (count <= 0)
                {
                    typeCounts.Remove(type);
                }
                else
                {
                    typeCounts[type] = count;
                }
            }

            if (content is INetworkedTileContent networked
                && byStructureID.TryGetValue(networked.ID, out var set))
            {
                set.Remove(networked);
                // Emptied buckets are removed so GetContentById returns the empty array, not an
                // empty set.
                if (set.Count == 0)
                {
                    byStructureID.Remove(networked.ID);
                }
            }
        }

        public void ClearAllContents()
        {
            // Iterates a snapshot, so allContents can change during the loop without breaking the
            // enumeration.
            var all = allContents.ToList();

            foreach (var content in all)
            {
                content.OnRemove();

                // Network behaviours are despawned, with their object destroyed, only on the
                // server and only if spawned; other MonoBehaviours have their GameObject
                // destroyed, and any other content gets only OnRemove.
                if (content is Unity.Netcode.NetworkBehaviour networked)
                {
                    if (Unity.Netcode.NetworkManager.Singleton.IsServer && networked.IsSpawned)
                    {
                        networked.NetworkObject.Despawn(true);
                    }
                }
                else if (content is UnityEngine.MonoBehaviour mono)
                {
                    UnityEngine.Object.Destroy(mono.gameObject);
                }
            }

            // Cleared explicitly afterwards, so the registry ends empty whether or not the
            // removals unregistered themselves.
            allContents.Clear();
            typeCounts.Clear();
            byStructureID.Clear();
        }

        /// <summary>
        /// Uses the local player's planet and lists tiles in ascending ID; networked contents show
        /// their ID and database display name ("unknown" when no data), others "not networked", and
        /// tiles without contents "(empty)".
        /// </summary>
        [ZenleVia.Util.UniTerminal.ConsoleCommand("ListTileContents", "Lists all tile contents on the planet.")]
        private static void PopupTileContentsCommand()
        {
            var planet = PlayerManager.Instance.GetLocalPlayerPlanet();
            if (planet == null)
                return;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            foreach (var tile in planet.HexSphere.Tiles.OrderBy(t => t.Data.ID))
            {
                int tileID = tile.Data.ID;
                var componentList = tile.Contents ?? Enumerable.Empty<ITileContent>();
                sb.AppendLine($"Tile {tileID}:");

                bool anyComponents = false;
                foreach (var component in componentList)
                {
                    anyComponents = true;

                    string id = "not networked";
                    string name = "not networked";
                    string typeName = component.GetType().Name;

                    if (component is INetworkedTileContent networked)
                    {
                        id = networked.ID.ToString();
                        var data = Databases.Database<Databases.TileContentDatabase, Databases.TileContentID, Databases.TileContentData, Databases.TileContentDefinition>.Instance.GetData(networked.ID);
                        name = data?.DisplayName ?? "unknown";
                    }

                    sb.AppendLine($"  - {typeName} (ID: {id}, Name: {name})");
                }

                if (!anyComponents)
                    sb.AppendLine("  (empty)");

                sb.AppendLine("--------------------------");
            }

            PopupHelper.ShowPopup("Tile Contents", sb.ToString());
        }
    }
}
