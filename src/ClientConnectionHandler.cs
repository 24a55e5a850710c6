/*
 * Starts this object's NetworkManager as a client, host or server, and shuts it down on request.
 * For client and host, it builds a JoinPayload from the stored credentials, then a coroutine loads
 * the game scene. After loading, the payload is serialized into ConnectionData before networking
 * starts, so the server's approval callback can read it. A client also sets the transport address
 * and port first. Disconnect sets the graceful flag before shutdown so the disconnect handler
 * skips its popup.
 */
using System.Collections;
using ZenleVia.Util.Networking;
using Unity.Collections;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZenleVia.PlanetFactory
{
    [RequireComponent(typeof(NetworkManager))]
    public class ClientConnectionHandler : MonoBehaviour
    {
        public void StartClient(string address, ushort port)
        {
            // Credentials are read now, at call time, not after the scene loads.
            JoinPayload payload = new()
            {
                UserID = UserCredentials.UserID,
                Username = new FixedString64Bytes(UserCredentials.Username)
            };

            // Set IP and Port on Transport
            var transport = GetComponent<NetworkManager>().NetworkConfig.NetworkTransport as UnityTransport;
            // Only UnityTransport is supported; for any other transport the method returns before
            // loading the scene.
            if (transport != null)
            {
                transport.SetConnectionData(address, port);
            }
            else
            {
                Debug.LogError("Unsupported transport for setting connection data.");
                return;
            }

            // Load game scene before connecting
            StartCoroutine(LoadSceneAndStartClient(payload));
        }

        public void StartHost()
        {
            JoinPayload payload = new()
            {
                UserID = UserCredentials.UserID,
                Username = new FixedString64Bytes(UserCredentials.Username)
            };

            // Load game scene before starting host
            StartCoroutine(LoadSceneAndStartHost(payload));
        }

        public void StartServer()
        {
            // Server-only mode loads no scene and sends no payload.
            GetComponent<NetworkManager>().StartServer();
        }

        public void Disconnect()
        {
            // DisconnectMessageHandler reads this flag to go back to the menu silently, then
            // resets it.
            DisconnectMessageHandler.IsGracefulDisconnect = true;

            NetworkManager networkManager = GetComponent<NetworkManager>();
            networkManager.Shutdown(true);
        }

        private IEnumerator LoadScene(SceneIndexes sceneIndex)
        {
            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync((int)sceneIndex);
            // If activation were not allowed, isDone would never become true and the loop would
            // never end.
            asyncLoad.allowSceneActivation = true;

            while (!asyncLoad.isDone)
            {
                yield return null;
            }
        }

        private IEnumerator LoadSceneAndStartHost(JoinPayload payload)
        {
            // Yielding the nested enumerator makes this coroutine wait until the scene has fully
            // loaded.
            yield return LoadScene(SceneIndexes.Game);

            var networkManager = GetComponent<NetworkManager>();
            byte[] serialized = SerializePayload(payload);
            // ConnectionData must be assigned before StartHost, because it is sent with the
            // connection request. The host's own request is also approved through it.
            networkManager.NetworkConfig.ConnectionData = serialized;
            networkManager.StartHost();
        }

        private IEnumerator LoadSceneAndStartClient(JoinPayload payload)
        {
            yield return LoadScene(SceneIndexes.Game);

            var networkManager = GetComponent<NetworkManager>();
            byte[] serialized = SerializePayload(payload);
            networkManager.NetworkConfig.ConnectionData = serialized;
            networkManager.StartClient();
        }

        private byte[] SerializePayload(JoinPayload payload)
        {
            using FastBufferWriter writer = new(128, Allocator.Temp);
            writer.WriteValueSafe(payload);
            return writer.ToArray();
        }
    }
}
