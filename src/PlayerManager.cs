// Server-side bookkeeping of connected players: gives each one a planet and a player object, and finds them again.
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class PlayerManager : MonoBehaviour
    {
        /// <summary>
        /// Cached by Awake or by the first lookup; the getter returns null outside play mode
        /// instead of searching the scene.
        /// </summary>
        private static PlayerManager _instance;
        public static PlayerManager Instance
        {
            get
            {
                if (!Application.isPlaying)
                    return null;

                if (_instance == null)
                {
                    // When no PlayerManager exists this stays null, so each later call searches
                    // the scene again.
                    _instance = FindFirstObjectByType<PlayerManager>();
                }
                return _instance;
            }
        }

        [field: SerializeField] public NetworkPlanet PlanetPrefab { get; set; }
        [field: SerializeField] public NetworkPlayer PlayerPrefab { get; set; }
        /// <summary>
        /// Distance along world x between planets: with 30, the third connecting client's planet
        /// sits at x = 60.
        /// </summary>
        [SerializeField] private float planetSpacing = 30f;

        private readonly Dictionary<ulong, PlayerInfo> players = new();
        /// <summary>
        /// Created without a seed, so planet seeds come from the runtime rather than a fixed value.
        /// </summary>
        private readonly System.Random seedRandom = new();
        /// <summary>
        /// Only ever grows, so a disconnect leaves its slot empty rather than free for the next
        /// client.
        /// </summary>
        private int nextPlanetSlot;

        private void Awake()
        {
            _instance = this;

            // Subscribed before the session starts, so this runs before other connected handlers
            // (AdminManager reads the PlayerInfo recorded here).
            if (NetworkManager.Singleton != null)
            {
                NetworkManager.Singleton.OnClientConnectedCallback += OnClientConnected;
                NetworkManager.Singleton.OnClientDisconnectCallback += OnClientDisconnected;
            }
        }

        private void OnDestroy()
        {
            if (NetworkManager.Singleton != null)
            {
                NetworkManager.Singleton.OnClientConnectedCallback -= OnClientConnected;
                NetworkManager.Singleton.OnClientDisconnectCallback -= OnClientDisconnected;
            }
        }

        private void OnClientConnected(ulong clientId)
        {
            // Only the server records players and spawns their objects.
            if (!NetworkManager.Singleton.IsServer)
                return;

            // Without a cached entry, payload stays default and the player is recorded with
            // default identity fields.
            ApprovedConnectionsCache.Approved.TryGetValue(clientId, out JoinPayload payload);
            players[clientId] = new PlayerInfo { ClientId = clientId, UserID = payload.UserID, Username = payload.Username };

            // Each planet gets its own slot along the x axis, far enough apart not to overlap.
            NetworkPlanet planet = Instantiate(PlanetPrefab, Vector3.right * planetSpacing * nextPlanetSlot++, Quaternion.identity);
            // Next() gives a non-negative int; it is written before spawning so the spawn's
            // OnNetworkSpawn generates from it.
            planet.Seed = seedRandom.Next();
            // Spawning runs NetworkPlanet.OnNetworkSpawn here on the server, before the player
            // position below reads HexSphere.Radius.
            planet.NetworkObject.SpawnWithOwnership(clientId);

            // Three units above the sphere's radius along world up: a planet at x = 60 with radius
            // 10 puts the player at (60, 13, 0).
            Vector3 spawnPosition = planet.transform.position + Vector3.up * (planet.HexSphere.Radius + 3f);
            NetworkPlayer player = Instantiate(PlayerPrefab, spawnPosition, Quaternion.identity);
            player.NetworkObject.SpawnAsPlayerObject(clientId);
        }

        private void OnClientDisconnected(ulong clientId)
        {
            // Removed before the server check, so clients also drop any entry they hold.
            players.Remove(clientId);

            if (!NetworkManager.Singleton.IsServer)
                return;

            NetworkPlayer player = GetPlayer(clientId);
            // Despawn(true) also destroys the object; the IsSpawned check skips objects already
            // despawned.
            if (player != null && player.IsSpawned)
                player.NetworkObject.Despawn(true);

            NetworkPlanet planet = GetPlayerPlanet(clientId);
            if (planet != null && planet.IsSpawned)
                planet.NetworkObject.Despawn(true);
        }

        public NetworkPlayer GetPlayer(ulong clientId) => FindOwned<NetworkPlayer>(clientId);

        public PlayerInfo? GetPlayerInfo(ulong clientId) => players.TryGetValue(clientId, out PlayerInfo info) ? info : null;

        /// <summary>
        /// A live view of the dictionary: enumerating it while a client connects or disconnects
        /// throws.
        /// </summary>
        public IEnumerable<PlayerInfo> GetAllPlayerInfo() => players.Values;

        public NetworkPlanet GetPlayerPlanet(ulong clientId) => FindOwned<NetworkPlanet>(clientId);

        public NetworkPlanet GetLocalPlayerPlanet() => GetPlayerPlanet(NetworkManager.Singleton.LocalClientId);

        /// <summary>
        /// The first spawned object owned by the client that carries a T.
        /// </summary>
        private static T FindOwned<T>(ulong clientId) where T : NetworkBehaviour
        {
            NetworkManager networkManager = NetworkManager.Singleton;
            if (networkManager == null || networkManager.SpawnManager == null)
                return null;

            // Linear scan of every spawned object; the planet and player both belong to the
            // client, so the component type picks which one is returned.
            foreach (NetworkObject networkObject in networkManager.SpawnManager.SpawnedObjects.Values)
            {
                if (networkObject.OwnerClientId == clientId && networkObject.TryGetComponent(out T component))
                    return component;
            }
            return null;
        }
    }
}
