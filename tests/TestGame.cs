// Test helpers: start the game as the engine would, step frames, capture what the game prints.
using System;
using System.IO;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using Xunit;
using ZenleVia.PlanetFactory;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlanetFactory.Tests
{
    static class TestGame
    {
        /// <summary>An empty world, then the engine's start (the game's bootstrap hosts), run until the host's planet is populated.</summary>
        public static void StartHost()
        {
            Engine.Reset();
            Engine.Start();
            Run(90);
        }

        /// <summary>An empty world in play mode (as Engine.Start leaves it), then the game's start with these command-line arguments.</summary>
        public static void Launch(params string[] args)
        {
            Engine.Reset();
            Engine.Start(runInitializers: false);
            GameBootstrap.Launch(args);
            Run(5);
        }

        public static void Run(int frames, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < frames; i++) Engine.Step(deltaTime);
        }

        public static string Capture(Action action)
        {
            var writer = new StringWriter();
            var previous = Console.Out;
            Console.SetOut(writer);
            try { action(); }
            finally { Console.SetOut(previous); }
            return writer.ToString();
        }

        /// <summary>A remote client's connection request, serialized as ClientConnectionHandler does it.</summary>
        public static byte[] Payload(Guid userId, string name)
        {
            using var writer = new FastBufferWriter(128, Allocator.Temp);
            writer.WriteValueSafe(new JoinPayload { UserID = userId, Username = name });
            return writer.ToArray();
        }

        public static NetworkPlayer HostPlayer => PlayerManager.Instance.GetPlayer(NetworkManager.ServerClientId);
        public static NetworkPlanet HostPlanet => PlayerManager.Instance.GetLocalPlayerPlanet();
    }
}
