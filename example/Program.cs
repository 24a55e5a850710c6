// The host's part: runs the engine loop in real time and hands each line of standard input to the game's console.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Unity.Netcode;
using UnityEngine;
using ZenleVia.Util.UniTerminal;

namespace ZenleVia.PlanetFactory.Example
{
    public static class Program
    {
        private const double FrameSeconds = 1.0 / 60.0;
        private const int WarmUpFrames = 60;
        private const double SessionWaitSeconds = 3.0;
        private const int FramesAfterInput = 30;

        private static readonly ConcurrentQueue<string> lines = new();
        private static volatile bool inputEnded;

        public static void Main()
        {
            // Loads the game's assembly so Engine.Start finds its [RuntimeInitializeOnLoadMethod].
            _ = typeof(GameBootstrap).Assembly;
            Engine.Start();

            Thread reader = new Thread(ReadInput) { IsBackground = true };
            reader.Start();

            Stopwatch clock = Stopwatch.StartNew();
            double lastTime = 0;
            int frame = 0;
            int framesSinceDone = 0;

            while (framesSinceDone < FramesAfterInput)
            {
                double now = clock.Elapsed.TotalSeconds;
                Engine.Step((float)(now - lastTime));
                lastTime = now;
                frame++;

                // Lines wait until the session exists and its planet has had time to populate.
                bool ready = frame >= WarmUpFrames && (SessionIsUp() || now >= SessionWaitSeconds);
                if (ready && lines.TryDequeue(out string line))
                {
                    Console.WriteLine("> " + line);
                    UniTerminal.Execute(line);
                    framesSinceDone = 0;
                }
                else if (ready && inputEnded && lines.IsEmpty)
                {
                    framesSinceDone++;
                }

                int sleepMs = (int)((frame * FrameSeconds - clock.Elapsed.TotalSeconds) * 1000.0);
                if (sleepMs > 0)
                    Thread.Sleep(sleepMs);
            }
        }

        private static void ReadInput()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Enqueue(line);
            }
            inputEnded = true;
        }

        /// <summary>
        /// A running host or server, or a client that has already been turned away.
        /// </summary>
        private static bool SessionIsUp()
        {
            NetworkManager networkManager = NetworkManager.Singleton;
            return networkManager != null
                && (networkManager.IsServer || networkManager.IsClient || !string.IsNullOrEmpty(networkManager.DisconnectReason));
        }
    }
}
