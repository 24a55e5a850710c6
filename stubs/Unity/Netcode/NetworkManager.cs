// Stand-in for Unity Netcode: NetworkManager for one process (remote clients come through a stand-in-only call).
using System;
using System.Collections.Generic;
using Unity.Netcode.Transports.UTP;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkConfig
    {
        public NetworkTransport NetworkTransport;
        public byte[] ConnectionData = Array.Empty<byte>();
        public bool ConnectionApproval;
    }

    public class NetworkClient { }

    public class NetworkSpawnManager
    {
        public readonly Dictionary<ulong, NetworkObject> SpawnedObjects = new Dictionary<ulong, NetworkObject>();
        internal ulong LastObjectId;
    }

    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;

        public struct ConnectionApprovalRequest
        {
            public ulong ClientNetworkId;
            public byte[] Payload;
        }

        public class ConnectionApprovalResponse
        {
            public bool Approved;
            public bool CreatePlayerObject;
            public uint? PlayerPrefabHash;
            public string Reason;
        }

        public static NetworkManager Singleton { get; private set; }

        public NetworkConfig NetworkConfig = new NetworkConfig();
        public Action<ConnectionApprovalRequest, ConnectionApprovalResponse> ConnectionApprovalCallback;

        public event Action<bool> OnServerStopped;
        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;

        private readonly Dictionary<ulong, NetworkClient> connectedClients = new Dictionary<ulong, NetworkClient>();
        private ulong lastClientId;

        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public bool IsListening { get; private set; }
        public bool ShutdownInProgress { get; private set; }
        public ulong LocalClientId { get; private set; }
        public string DisconnectReason { get; private set; }
        public NetworkSpawnManager SpawnManager { get; } = new NetworkSpawnManager();
        public IReadOnlyDictionary<ulong, NetworkClient> ConnectedClients => connectedClients;

        static NetworkManager()
        {
            Engine.Resetting += () => Singleton = null;
        }

        private void OnEnable() => Singleton = this;

        private void OnDestroy()
        {
            if (Singleton == this) Singleton = null;
        }

        public bool StartHost() => StartServerOrHost(true);
        public bool StartServer() => StartServerOrHost(false);

        private bool StartServerOrHost(bool host)
        {
            if (IsListening) return false;
            Begin(true, host);
            foreach (NetworkObject obj in FindObjectsByType<NetworkObject>(FindObjectsSortMode.None))
            {
                if (obj.IsSpawned) continue;
                obj.Spawn();
                obj.IsSceneObject = true;
            }
            if (!host) return true;

            ConnectionApprovalResponse response = Approve(ServerClientId, NetworkConfig.ConnectionData);
            if (!response.Approved)
            {
                DisconnectReason = response.Reason;
                Shutdown();
            }
            return IsListening;
        }

        /// <summary>No server exists in this stand-in: the client is turned away at the end of the frame.</summary>
        public bool StartClient()
        {
            if (IsListening) return false;
            Begin(false, true);
            Engine.FrameEnded += FailClientConnection;
            return true;
        }

        private void Begin(bool server, bool client)
        {
            IsServer = server;
            IsClient = client;
            IsListening = true;
            LocalClientId = ServerClientId;
            DisconnectReason = null;
            lastClientId = ServerClientId;
            SpawnManager.LastObjectId = 0;
        }

        private void FailClientConnection()
        {
            Engine.FrameEnded -= FailClientConnection;
            if (this == null || !IsClient || IsServer) return;

            var data = (NetworkConfig.NetworkTransport as UnityTransport)?.ConnectionData;
            DisconnectReason = $"[Transport] Failed to connect to {data?.Address}:{data?.Port}: no server is reachable.";
            IsClient = IsListening = false;
            OnClientDisconnectCallback?.Invoke(LocalClientId);
        }

        /// <summary>STAND-IN-ONLY: a remote client (next id: 1, 2, ...) asks to connect; approval decides.</summary>
        public ConnectionApprovalResponse ConnectRemoteClient(byte[] payload, out ulong clientId)
        {
            clientId = 0;
            if (!IsServer)
                return new ConnectionApprovalResponse { Reason = "[Transport] No server is listening." };
            clientId = ++lastClientId;
            return Approve(clientId, payload);
        }

        // No callback means the client is approved.
        private ConnectionApprovalResponse Approve(ulong clientId, byte[] payload)
        {
            bool noCallback = !NetworkConfig.ConnectionApproval || ConnectionApprovalCallback == null;
            var response = new ConnectionApprovalResponse { Approved = noCallback };
            if (!noCallback) ConnectionApprovalCallback.Invoke(new ConnectionApprovalRequest { ClientNetworkId = clientId, Payload = payload }, response);
            if (!response.Approved) return response;

            connectedClients[clientId] = new NetworkClient();
            OnClientConnectedCallback?.Invoke(clientId);
            return response;
        }

        /// <summary>Drops a remote client; the objects it still owns are destroyed.</summary>
        public void DisconnectClient(ulong clientId, string reason = null)
        {
            // Netcode for GameObjects throws NotServerException when this is called off the
            // server, but this stub returns silently. The reason argument is never used here,
            // while the real call passes it on to the disconnected client.
            if (!IsServer || clientId == LocalClientId || !connectedClients.Remove(clientId)) return;
            OnClientDisconnectCallback?.Invoke(clientId);
            foreach (NetworkObject obj in new List<NetworkObject>(SpawnManager.SpawnedObjects.Values))
            {
                if (obj.OwnerClientId != clientId || !obj.IsSpawned) continue;
                obj.Despawn(true);
            }
        }

        public void Shutdown(bool discardMessageQueue = false)
        {
            Engine.FrameEnded -= FailClientConnection;
            // The discardMessageQueue argument is ignored. Shutdown also finishes inside this call
            // and raises its events right away, while in Netcode for GameObjects it completes
            // during a later update.
            if (!IsListening || ShutdownInProgress) return;
            ShutdownInProgress = true;
            bool wasServer = IsServer, wasClient = IsClient, wasHost = IsHost;

            foreach (NetworkObject obj in new List<NetworkObject>(SpawnManager.SpawnedObjects.Values))
                if (obj.IsSpawned) obj.Despawn(!obj.IsSceneObject);
            connectedClients.Clear();
            IsServer = IsClient = IsListening = false;

            if (wasClient) OnClientDisconnectCallback?.Invoke(LocalClientId);
            if (wasServer) OnServerStopped?.Invoke(wasHost);
            ShutdownInProgress = false;
        }
    }
}
