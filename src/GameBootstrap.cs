// The start: builds the kept network objects and the Game scene's objects, then starts a host, a server or a client.
using System;
using System.Linq;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.SceneManagement;
using ZenleVia.UnityUtils.Input;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Launch wires the network objects and starts a mode. OnSceneLoaded builds the Game scene's
    /// objects and finishes a deferred server start.
    /// </summary>
    public static class GameBootstrap
    {
        private static bool startServerOnGameLoad;

        /// <summary>
        /// Skip(1) drops the program path that leads the command-line arguments.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void OnLoad() => Launch(Environment.GetCommandLineArgs().Skip(1).ToArray());

        /// <summary>
        /// "server" loads the Game scene and starts a server, "client ADDRESS PORT" joins one,
        /// anything else starts a host.
        /// </summary>
        public static void Launch(string[] args)
        {
            // Removing before adding keeps a repeated Launch from subscribing the handler twice.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;

            GameObject networkObject = new GameObject("NetworkManager");
            NetworkManager networkManager = networkObject.AddComponent<NetworkManager>();
            networkManager.NetworkConfig.NetworkTransport = networkObject.AddComponent<UnityTransport>();
            // With approval on, each joining client waits for an approval decision.
            networkManager.NetworkConfig.ConnectionApproval = true;
            ClientConnectionHandler connectionHandler = networkObject.AddComponent<ClientConnectionHandler>();
            networkObject.AddComponent<ConnectionApprovalHandler>();
            networkObject.AddComponent<DisconnectMessageHandler>();
            // Keeps the NetworkManager alive across scene loads. The server path needs this,
            // because it loads the Game scene after creating the manager.
            UnityEngine.Object.DontDestroyOnLoad(networkObject);

            // With no arguments the mode is "host". "client" with fewer than three arguments also
            // falls back to host. ushort.Parse throws on a non-number or a value above 65535.
            string mode = args.Length > 0 ? args[0] : "host";
            startServerOnGameLoad = mode == "server";

            if (startServerOnGameLoad)
            {
                // The server start is deferred to OnSceneLoaded, so it runs only once the scene's
                // objects exist.
                SceneManager.LoadScene((int)SceneIndexes.Game);
            }
            else if (mode == "client" && args.Length >= 3)
            {
                connectionHandler.StartClient(args[1], ushort.Parse(args[2]));
            }
            else
            {
                connectionHandler.StartHost();
            }
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode loadMode)
        {
            // Loads of any other scene build nothing.
            if (scene.buildIndex != (int)SceneIndexes.Game)
                return;

            new GameObject("InputManager").AddComponent<InputManager>();

            // CameraManager looks for its camera child and InteractionManager when it is enabled.
            new GameObject("InteractionManager").AddComponent<InteractionManager>();
            // The camera child and InteractionManager exist before AddComponent<CameraManager>,
            // because adding to an active object enables the component at once.
            GameObject cameraRoot = new GameObject("CameraManager");
            GameObject cameraObject = new GameObject("Main Camera");
            cameraObject.tag = "MainCamera";
            cameraObject.AddComponent<Camera>();
            cameraObject.transform.SetParent(cameraRoot.transform, false);
            cameraRoot.AddComponent<CameraManager>();
            cameraRoot.AddComponent<CameraTargetSelector>();

            new GameObject("HoveredTileVisualController").AddComponent<HoveredTileVisualController>();

            PlayerManager playerManager = new GameObject("PlayerManager").AddComponent<PlayerManager>();
            // Resources.Load gives null if a prefab is missing at these paths.
            playerManager.PlanetPrefab = Resources.Load<NetworkPlanet>("Prefabs/Planet");
            playerManager.PlayerPrefab = Resources.Load<NetworkPlayer>("Prefabs/Player");

            // The constructor adds both component types to the new object.
            new GameObject("AdminManager", typeof(NetworkObject), typeof(AdminManager));

            if (startServerOnGameLoad)
            {
                // The flag is cleared first, so a later load of the Game scene starts no second
                // server.
                startServerOnGameLoad = false;
                NetworkManager.Singleton.GetComponent<ClientConnectionHandler>().StartServer();
            }
        }
    }
}
