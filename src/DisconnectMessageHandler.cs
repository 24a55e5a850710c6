/*
 * Handles the local client's disconnect by loading the main menu. If the disconnect was not
 * intentional, it shows a popup with a simplified reason and a button that reveals the raw reason.
 * The static graceful flag is set by ClientConnectionHandler.Disconnect and reset after each
 * handled local disconnect.
 */
using ZenleVia.UnityUtils.Common;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZenleVia.PlanetFactory
{
    public class DisconnectMessageHandler : MonoBehaviour
    {
        /// <summary>
        /// Static, so it can be set without a reference to this component.
        /// </summary>
        public static bool IsGracefulDisconnect { get; set; }

        void Start()
        {
            // Assumes NetworkManager.Singleton already exists when Start runs.
            NetworkManager.Singleton.OnClientDisconnectCallback += OnClientDisconnected;
        }

        private void OnDestroy()
        {
            if (NetworkManager.Singleton != null)
            {
                NetworkManager.Singleton.OnClientDisconnectCallback -= OnClientDisconnected;
            }
        }

        private void OnClientDisconnected(ulong clientId)
        {
            // Only react if this is the local client
            if (NetworkManager.Singleton == null || clientId != NetworkManager.Singleton.LocalClientId)
            {
                return;
            }

            try
            {
                if (IsGracefulDisconnect)
                {
                    // Simply return to the menu scene without showing a popup
                    SceneManager.LoadScene((int)SceneIndexes.MainMenu);
                    return;
                }

                // Read before the scene load so the reason is captured first.
                string rawReason = NetworkManager.Singleton.DisconnectReason;

                // Load main menu scene for feedback
                SceneManager.LoadScene((int)SceneIndexes.MainMenu);

                // Make message user-friendly
                string userFriendly = GetFriendlyReason(rawReason);

                // Show popup and offer optional raw message button
                PopupHelper.ShowPopup(
                    "Disconnected",
                    userFriendly,
                    accept =>
                    {
                        // When the callback reports accept, a second popup shows the unmodified
                        // reason.
                        if (accept)
                            ShowRawMessage(rawReason);
                    },
                    "Close",
                    "Show full reason"
                );
            }
            finally
            {
                // Runs on every path, including the early return and any exception, so the next
                // disconnect defaults to non-graceful.
                IsGracefulDisconnect = false;
            }
        }

        private void ShowRawMessage(string reason)
        {
            PopupHelper.ShowPopup("Disconnected", reason);
        }

        private string GetFriendlyReason(string reason)
        {
            // A null or blank reason becomes a generic lost-connection message.
            if (string.IsNullOrWhiteSpace(reason))
                return "The connection to the server was lost.";

            // Unity returns internal/technical disconnect messages occasionally
            if (reason.Contains("[") ||
                reason.ToLower().Contains("shutdown") ||
                reason.Contains("NetworkConnectionManager"))
            {
                // For example, "Server shutdown" matches through the lowercase check, and any
                // reason containing "[" also ends up here.
                return "The connection was closed by the remote host.";
            }

            // Any other reason is shown word for word.
            return reason;
        }
    }
}
