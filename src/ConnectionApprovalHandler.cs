/*
 * Runs server-side connection approval. It reads a JoinPayload from the request, validates the
 * username and rejects a user ID that is already connected. A username that matches an existing
 * one, ignoring case, gets a random numeric suffix. Approved payloads are stored by client ID in a
 * static cache for other code to read. The cache is cleared when the server stops or this
 * component is destroyed.
 */
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Static, so its contents outlive any single handler instance. Entries are added on approval
    /// but never removed one client at a time here.
    /// </summary>
    public static class ApprovedConnectionsCache
    {
        // ClientId -> JoinPayload
        public static System.Collections.Generic.Dictionary<ulong, JoinPayload> Approved = new();
    }

    [RequireComponent(typeof(NetworkManager))]
    public class ConnectionApprovalHandler : MonoBehaviour
    {
        void Awake()
        {
            var nm = GetComponent<NetworkManager>();
            // Both handlers stay registered for the component's lifetime and are removed in
            // OnDestroy.
            nm.ConnectionApprovalCallback += ApprovalCheck;
            nm.OnServerStopped += ClearCache;
        }

        void OnDestroy()
        {
            var nm = GetComponent<NetworkManager>();
            nm.ConnectionApprovalCallback -= ApprovalCheck;
            nm.OnServerStopped -= ClearCache;

            ApprovedConnectionsCache.Approved.Clear();
        }

        private void ApprovalCheck(NetworkManager.ConnectionApprovalRequest request,
                                   NetworkManager.ConnectionApprovalResponse response)
        {
            // Only a null payload is caught here. An empty or truncated one fails at ReadValueSafe
            // and is rejected in the catch block.
            if (request.Payload == null)
            {
                response.Reason = "Payload is empty.";
                response.Approved = false;
                return;
            }

            // Needed because the duplicate checks below query PlayerManager.
            if (PlayerManager.Instance == null)
            {
                Debug.LogError("PlayerManager.Instance is not initialized!");
                response.Reason = "Server error: PlayerManager not ready.";
                response.Approved = false;
                return;
            }

            try
            {
                // The reader uses a temporary allocation and is disposed when the try block exits.
                using var reader = new FastBufferReader(request.Payload, Allocator.Temp);

                // Reads the same field order that JoinPayload.NetworkSerialize writes.
                reader.ReadValueSafe(out JoinPayload payload);

                Debug.Log($"Connection approval request from '{payload.Username}' (ID: {payload.UserID.Value})");

                if (!ValidateUsername(payload.Username.ToString()))
                {
                    response.Reason = "Invalid username.";
                    response.Approved = false;
                    return;
                }

                // Bypass for server and host clients
                if (request.ClientNetworkId == NetworkManager.ServerClientId)
                {
                    // The server's own connection skips the duplicate and name checks and keeps
                    // the default player-object setting.
                    response.Approved = true;
                    ApprovedConnectionsCache.Approved[request.ClientNetworkId] = payload;
                    return;
                }

                // Check for existing UserID (reject) or username conflicts (append suffix)
                foreach (var playerInfo in PlayerManager.Instance.GetAllPlayerInfo())
                {
                    // The same user ID connecting twice is rejected outright, not renamed.
                    if (playerInfo.UserID == payload.UserID)
                    {
                        Debug.LogWarning($"Connection rejected: UserID {payload.UserID.Value} already connected.");
                        response.Reason = "UserID already connected.";
                        response.Approved = false;
                        return;
                    }

                    // For example, with "Alice" connected, a new "alice" becomes "alice_" plus a
                    // number from 1000 to 9998, because Random.Range's int upper bound is
                    // exclusive.
                    if (playerInfo.Username.ToString().Equals(payload.Username.ToString(), System.StringComparison.OrdinalIgnoreCase))
                    {
                        Debug.LogWarning($"Username conflict: '{payload.Username}'. Appending random suffix.");
                        payload.Username = new FixedString64Bytes($"{payload.Username}_{Random.Range(1000, 9999)}");
                    }
                }

                response.Approved = true;
                // No player object is spawned for approved clients, so the prefab hash has no
                // effect.
                response.CreatePlayerObject = false;
                response.PlayerPrefabHash = null;

                // Stores the possibly renamed username, not the one the client sent.
                ApprovedConnectionsCache.Approved[request.ClientNetworkId] = payload;
            }
            catch (System.Exception ex)
            {
                // Any exception rejects the client. The client gets a generic reason and the
                // details go only to the log.
                Debug.LogError($"Error during connection approval: {ex}");
                response.Reason = "Error during approval process.";
                response.Approved = false;
            }
        }

        private bool ValidateUsername(string username)
        {
            if (string.IsNullOrWhiteSpace(username))
            {
                Debug.LogWarning("Connection attempt rejected: Username cannot be empty.");
                return false;
            }

            if (username.Length > 64)
            {
                Debug.LogWarning("Connection attempt rejected: Username exceeds maximum length of 64 characters.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Ignores the flag passed by OnServerStopped and always clears the cache.
        /// </summary>
        private void ClearCache(bool _)
        {
            ApprovedConnectionsCache.Approved.Clear();
        }
    }
}
