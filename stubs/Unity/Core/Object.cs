// Stand-in for Unity: Object (lifetime, Unity's null semantics, Instantiate, Find), ScriptableObject.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None }
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        static int nextId;
        readonly int instanceId = ++nextId;
        string objectName = "";
        internal bool destroyed;
        internal bool destroyPending;

        public string name
        {
            get => this is Component c && c.gameObject is not null ? c.gameObject.name : objectName;
            set { if (this is Component c && c.gameObject is not null) c.gameObject.name = value; else objectName = value; }
        }

        public override string ToString() => $"{name} ({GetType().Name})";
        public override bool Equals(object other) => other is Object o ? this == o : other is null && !this;
        public override int GetHashCode() => instanceId;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        public static void Destroy(Object obj, float t = 0f) => Engine.ScheduleDestroy(obj, t);
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go && go.transform.parent is null) go.keptOnLoad = true;
            else Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects.");
        }

        /// <summary>
        /// A null original fails here with a NullReferenceException from the clone step, whereas
        /// Unity's Instantiate throws an ArgumentException.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays = false) where T : Object
            => (T)Cloner.Clone(original, parent, worldPositionStays, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Cloner.Clone(original, null, false, (position, rotation));

        public static T FindFirstObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
            => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object
        {
            var found = new List<T>();
            foreach (var go in Engine.SceneObjects)
            {
                if (go.destroyed || (inactive == FindObjectsInactive.Exclude && !go.activeInHierarchy)) continue;
                if (go is T g) found.Add(g);
                foreach (var c in go.components)
                    if (c is T t && !c.destroyed) found.Add(t);
            }
            return found.ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>
        /// Only the constructor runs here; Unity's CreateInstance also calls the new instance's
        /// Awake and OnEnable.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }
}
