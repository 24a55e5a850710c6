/*
 * Keeps a server-side map of user IDs to admin flags and copies a networked cheat flag into the
 * terminal's cheat setting. On spawn, every peer listens for changes to the cheat flag, and the
 * server also listens for client connections. The first connecting client whose player info is
 * available becomes admin. Admin changes are sent to the server through an RPC that first checks
 * that the sender is an admin.
 */
using System;
using System.Collections.Generic;
using ZenleVia.Util.UniTerminal;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class AdminManager : NetworkBehaviour
    {
        /// <summary>
        /// Keyed by user ID rather than client ID. It is written only in server-side paths, so on a
        /// pure client it stays empty and IsAdmin returns false.
        /// </summary>
        private readonly Dictionary<Guid, bool> adminStatus = new();
        /// <summary>
        /// Starts false and is not written anywhere in this class; peers only react to changes
        /// through OnCheatsChanged.
        /// </summary>
        private readonly NetworkVariable<bool> networkedCheatsEnabled = new(false);

        private bool CheatsEnabled
        {
            get => UniTerminal.CheatsEnabled;
            set => UniTerminal.CheatsEnabled = value;
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            // Subscribed before the server check so that clients and the server both apply
            // changes.
            networkedCheatsEnabled.OnValueChanged += OnCheatsChanged;

            if (!IsServer) return;

            NetworkManager.Singleton.OnClientConnectedCallback += OnClientConnected;
        }

        public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();
            networkedCheatsEnabled.OnValueChanged -= OnCheatsChanged;

            if (!IsServer) return;

            NetworkManager.Singleton.OnClientConnectedCallback -= OnClientConnected;
        }

        private void OnCheatsChanged(bool oldValue, bool newValue)
        {
            // Only the new value matters; the old one is ignored.
            CheatsEnabled = newValue;
        }

        private void OnClientConnected(ulong clientID)
        {
            // Auto-promote the first connected player (Server or Host) to admin
            if (adminStatus.Count == 0)
            {
                // If player info is missing, nothing is stored and Count stays 0, so the next
                // connecting client is checked instead.
                var info = PlayerManager.Instance.GetPlayerInfo(clientID);
                if (info.HasValue)
                {
                    adminStatus[info.Value.UserID] = true;
                }
            }
        }

        public bool IsAdmin(ulong clientID)
        {
            var info = PlayerManager.Instance.GetPlayerInfo(clientID);
            // A client with no player info, or a user not in the map, counts as non-admin.
            if (info.HasValue && adminStatus.TryGetValue(info.Value.UserID, out bool isAdmin))
            {
                return isAdmin;
            }
            return false;
        }

        public void SetAdmin(ulong clientID, bool isAdmin)
        {
            // Always routed through the server, even on a host, so the server's admin check
            // decides.
            RequestSetAdminServerRpc(clientID, isAdmin);
        }

        [Rpc(SendTo.Server)]
        private void RequestSetAdminServerRpc(ulong targetClientId, bool isAdmin, RpcParams rpcParams = default)
        {
            // The sender ID comes from the RPC receive data, not from a caller-supplied argument.
            ulong senderId = rpcParams.Receive.SenderClientId;

            // Requests from non-admins are dropped without a reply.
            if (!IsAdmin(senderId)) return;

            if (targetClientId == NetworkManager.ServerClientId) return; // Cannot demote the server host

            var info = PlayerManager.Instance.GetPlayerInfo(targetClientId);

            if (!info.HasValue) return;

            // Overwrites any existing entry, so this call can both grant and revoke.
            adminStatus[info.Value.UserID] = isAdmin;
        }
    }
}
