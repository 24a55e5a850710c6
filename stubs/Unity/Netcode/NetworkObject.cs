// Stand-in for Unity Netcode: NetworkObject, NetworkBehaviour and the RPC attribute types.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    /// <summary>
    /// Imitates Netcode's spawning and RPC routing inside one process; unlike Netcode, SendTo has
    /// just four targets and the three Spawn methods ignore destroyWithScene.
    /// </summary>
    public enum SendTo { Owner, Server, NotServer, Everyone }

    // The weaver reads the target from the attribute's constructor argument.
    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public RpcAttribute(SendTo target) { }
    }

    public struct RpcReceiveParams
    {
        public ulong SenderClientId;
    }

    // Every RPC here comes from the process itself: the sender is 0, the host/server.
    public struct RpcParams
    {
        public RpcReceiveParams Receive;
    }

    public class NetworkObject : MonoBehaviour
    {
        private NetworkManager manager;
        private List<NetworkBehaviour> behaviours = new List<NetworkBehaviour>();
        internal bool IsSceneObject;

        public ulong NetworkObjectId { get; private set; }
        public ulong OwnerClientId { get; private set; }
        public bool IsSpawned { get; private set; }
        public bool IsOwner => NetworkManager.Singleton != null && OwnerClientId == NetworkManager.Singleton.LocalClientId;

        public void Spawn(bool destroyWithScene = false) => SpawnInternal(NetworkManager.ServerClientId);
        public void SpawnWithOwnership(ulong clientId, bool destroyWithScene = false) => SpawnInternal(clientId);
        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false) => SpawnInternal(clientId);

        private void SpawnInternal(ulong ownerClientId)
        {
            NetworkManager nm = NetworkManager.Singleton;
            if (nm == null || !nm.IsServer)
                throw new InvalidOperationException("Only the server can spawn NetworkObjects.");
            if (IsSpawned)
                throw new InvalidOperationException($"{name} is already spawned.");

            manager = nm;
            NetworkObjectId = ++nm.SpawnManager.LastObjectId;
            OwnerClientId = ownerClientId;
            IsSpawned = true;
            nm.SpawnManager.SpawnedObjects[NetworkObjectId] = this;

            behaviours = new List<NetworkBehaviour>();
            CollectBehaviours(transform);
            foreach (NetworkBehaviour behaviour in behaviours)
                Notify(behaviour.OnNetworkSpawn);
        }

        /// <summary>The behaviours of this object and its children, but not those under a nested NetworkObject.</summary>
        private void CollectBehaviours(Transform node)
        {
            if (node != transform && node.GetComponent<NetworkObject>() != null) return;
            behaviours.AddRange(node.GetComponents<NetworkBehaviour>());
            foreach (Transform child in node) CollectBehaviours(child);
        }

        private static void Notify(Action callback)
        {
            try { callback(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        public void Despawn(bool destroy = true)
        {
            if (!IsSpawned) return;
            DespawnInternal();
            if (destroy) Destroy(gameObject);
        }

        private void DespawnInternal()
        {
            IsSpawned = false;
            manager.SpawnManager.SpawnedObjects.Remove(NetworkObjectId);
            foreach (NetworkBehaviour behaviour in behaviours)
                Notify(behaviour.OnNetworkDespawn);
        }

        // A spawned object destroyed without Despawn is despawned here, as Netcode does.
        private void OnDestroy()
        {
            if (IsSpawned) DespawnInternal();
        }

        /// <summary>
        /// Netcode's TrySetParent can refuse and return false, for instance when the parent has no
        /// NetworkObject; this stub always reparents and returns true.
        /// </summary>
        public bool TrySetParent(Transform parent, bool worldPositionStays = true)
        {
            transform.SetParent(parent, worldPositionStays);
            return true;
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>(true);

        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public bool IsClient => NetworkManager != null && NetworkManager.IsClient;
        public bool IsOwner => NetworkObject != null && NetworkObject.IsOwner;
        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;
        public ulong OwnerClientId => NetworkObject != null ? NetworkObject.OwnerClientId : NetworkManager.ServerClientId;
        public ulong NetworkObjectId => NetworkObject != null ? NetworkObject.NetworkObjectId : 0;

        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
        public virtual void OnDestroy() { }

        /// <summary>STAND-IN-ONLY: called by the RPC weaver first thing in every [Rpc] method; false skips the body.</summary>
        public bool RpcShouldRun(SendTo target)
        {
            switch (target)
            {
                case SendTo.Server:
                    return IsServer;
                case SendTo.NotServer:
                    return !IsServer && IsClient;
                case SendTo.Owner:
                    return IsOwner;
                default:
                    return true;
            }
        }
    }
}
