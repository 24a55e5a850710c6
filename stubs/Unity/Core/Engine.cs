// Stand-in for Unity: the player loop (lifecycle by reflection, frames, coroutines, destroys) and the
// stand-in-only calls Engine.Start, Engine.Step and Engine.Reset for the host's part and tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> SceneObjects = new();
        static readonly List<MonoBehaviour> behaviours = new();
        static readonly List<Coroutine> coroutines = new();
        static readonly List<(Object target, float time)> pendingDestroys = new();
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new();
        static float fixedAccumulator;

        /// <summary>Raised at the end of every frame.</summary>
        internal static event Action FrameEnded;
        /// <summary>Raised by Reset before the world is cleared.</summary>
        internal static event Action Resetting;

        /// <summary>Starts play mode and (unless told not to) calls every [RuntimeInitializeOnLoadMethod] method.</summary>
        public static void Start(bool runInitializers = true)
        {
            Application.isPlaying = true;
            if (!runInitializers) return;
            string ownName = typeof(Engine).Assembly.GetName().Name;
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                try { Assembly.Load(AssemblyName.GetAssemblyName(file)); } catch (Exception) { }
            }
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.GetReferencedAssemblies().Any(a => a.Name == ownName)) continue;
                foreach (var type in assembly.GetTypes())
                    foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)))
                            Invoke(null, method, null);
            }
        }

        /// <summary>Runs one frame of the given length.</summary>
        public static void Step(float deltaTime)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            SceneManager.ProcessPendingLoad();
            RunStarts();

            fixedAccumulator += deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                RunStarts();
                ForEachLive("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Time.inFixedStep = false;
            }

            RunStarts();
            ForEachLive("Update");
            RunCoroutines();
            ForEachLive("LateUpdate");

            foreach (var entry in pendingDestroys.ToArray())
            {
                if (entry.time > Time.time) continue;
                pendingDestroys.Remove(entry);
                DestroyNow(entry.target);
            }
            FrameEnded?.Invoke();
        }

        /// <summary>Destroys every object and clears all state: an empty world.</summary>
        public static void Reset()
        {
            Resetting?.Invoke();
            foreach (var go in SceneObjects.ToArray())
                if (go.transform.parent is null) DestroyNow(go);
            SceneObjects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            fixedAccumulator = 0f;
            Time.time = Time.deltaTime = 0f;
            Time.frameCount = 0;
            Application.isPlaying = false;
            SceneManager.ResetState();
        }

        static void RunStarts()
        {
            foreach (var b in behaviours.ToArray())
            {
                if (b.started || !IsLive(b)) continue;
                b.started = true;
                if (Call(b, "Start") is IEnumerator routine) StartCoroutine(b, routine);
            }
        }

        static bool IsLive(MonoBehaviour b) => !b.destroyed && b.awoken && b.enabled && b.gameObject.activeInHierarchy;

        static void ForEachLive(string method)
        {
            foreach (var b in behaviours.ToArray())
                if (b.started && IsLive(b)) Call(b, method);
        }

        internal static void Activate(Component component)
        {
            if (component is not Behaviour b || b.awoken) return;
            b.awoken = true;
            if (b is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                Call(mb, "Awake");
            }
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Enable(b);
        }

        internal static void Enable(Behaviour b)
        {
            if (b.onEnableCalled) return;
            b.onEnableCalled = true;
            if (b is MonoBehaviour mb) Call(mb, "OnEnable");
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.onEnableCalled) return;
            b.onEnableCalled = false;
            if (b is MonoBehaviour mb) Call(mb, "OnDisable");
        }

        internal static void HierarchyActiveChanged(GameObject go, bool nowActive)
        {
            foreach (var c in go.components.ToArray())
            {
                if (nowActive)
                {
                    if (c is Behaviour b && !b.awoken) Activate(b);
                    else if (c is Behaviour e && e.enabled) Enable(e);
                }
                else if (c is Behaviour b)
                {
                    Disable(b);
                    if (b is MonoBehaviour mb) StopCoroutines(mb);
                }
            }
            foreach (Transform child in go.transform)
                if (child.gameObject.activeSelf) HierarchyActiveChanged(child.gameObject, nowActive);
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            if (target is null || target.destroyed || target.destroyPending) return;
            if (delay <= 0f) target.destroyPending = true;
            pendingDestroys.Add((target, Time.time + delay));
        }

        internal static void DestroyNow(Object target)
        {
            if (target is null || target.destroyed) return;
            if (target is GameObject go)
            {
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) DestroyNow(c);
                go.destroyed = true;
                go.transform.parent?.children.Remove(go.transform);
                SceneObjects.Remove(go);
                return;
            }
            if (target is Behaviour b)
            {
                Disable(b);
                if (b is MonoBehaviour mb)
                {
                    if (b.awoken) Call(mb, "OnDestroy");
                    StopCoroutines(mb);
                    behaviours.Remove(mb);
                }
            }
            target.destroyed = true;
            if (target is Component c2 && c2 is not Transform) c2.gameObject.components.Remove(c2);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines)
                if (co.owner == (object)owner) co.done = true;
        }

        static void RunCoroutines()
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                // Any yielded object other than an AsyncOperation, including a Coroutine from a
                // nested StartCoroutine, resumes on the next frame. Unity instead waits for a
                // yielded Coroutine to finish.
                bool ready = co.waitingFor is AsyncOperation op ? op.isDone : Time.frameCount >= co.resumeFrame;
                if (ready) Advance(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                if (top.Current is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitingFor = top.Current;
                co.resumeFrame = Time.frameCount + 1;
                return;
            }
        }

        static object Call(MonoBehaviour target, string name)
        {
            var key = (target.GetType(), name);
            if (!methodCache.TryGetValue(key, out var method))
            {
                for (var t = target.GetType(); method is null && t != typeof(Behaviour); t = t.BaseType)
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methodCache[key] = method;
            }
            return method is null ? null : Invoke(target, method, null);
        }

        internal static object Invoke(object target, MethodInfo method, object[] args)
        {
            try { return method.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }
    }

    public static class Time
    {
        const float fixedDelta = 0.02f;
        internal static bool inFixedStep;
        static float frameDelta;
        public static float deltaTime { get => inFixedStep ? fixedDelta : frameDelta; internal set => frameDelta = value; }
        /// <summary>
        /// Fixed at 0.02 seconds with no setter, unlike Unity, where Time.fixedDeltaTime can be
        /// assigned (0.02 is its default).
        /// </summary>
        public static float fixedDeltaTime => fixedDelta;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Application
    {
        public static bool isPlaying { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        /// <summary>
        /// The context overloads drop their context object. Unity uses it to highlight that object
        /// when the message is selected in the Editor console.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.WriteLine($"Warning: {message}");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.WriteLine($"Error: {message}");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Console.WriteLine($"Exception: {exception}");
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// allowSceneActivation is never read, so a load always finishes at the next frame. In
        /// Unity, setting it to false holds an async load back before activation.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        internal void Complete() => isDone = true;
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single exists, unlike Unity, which also has Additive.
    /// </summary>
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene active;
        static int? pendingLoad;
        static AsyncOperation pendingOperation;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        /// <summary>Loads the scene at the start of the next frame, as Unity does.</summary>
        public static void LoadScene(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            pendingLoad = sceneBuildIndex;
            pendingOperation = new AsyncOperation();
            return pendingOperation;
        }

        internal static void ProcessPendingLoad()
        {
            if (pendingLoad is not int index) return;
            var operation = pendingOperation;
            pendingLoad = null;
            foreach (var go in Engine.SceneObjects.ToArray())
                if (go.transform.parent is null && !go.keptOnLoad) Engine.DestroyNow(go);
            active = new Scene { buildIndex = index };
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
            operation.Complete();
        }

        internal static void ResetState()
        {
            active = default;
            pendingLoad = null;
            sceneLoaded = null;
        }
    }
}
