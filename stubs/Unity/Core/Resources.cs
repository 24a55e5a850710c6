// Stand-in for Unity: Resources (assets and prefabs read from Resources/<path>.json) and the
// serialization rules that Instantiate uses to clone objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Type> types = new();
        static readonly Dictionary<Type, Dictionary<string, FieldInfo>> fieldMaps = new();
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            path = path.Replace('\\', '/').Trim('/');
            if (!cache.TryGetValue(path, out var asset))
            {
                string file = Path.Combine(Root, path + ".json");
                if (!File.Exists(file)) return null;
                using var doc = JsonDocument.Parse(File.ReadAllText(file));
                asset = Read(path, doc.RootElement, systemTypeInstance);
            }
            if (systemTypeInstance.IsInstanceOfType(asset)) return asset;
            return asset is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance) ? go.GetComponent(systemTypeInstance) : null;
        }

        static Object Read(string path, JsonElement root, Type requested)
        {
            if (root.TryGetProperty("components", out _))
            {
                var pending = new List<(Component, JsonElement)>();
                var go = BuildNode(root, null, pending);
                cache[path] = go;
                foreach (var (component, json) in pending) Populate(component, json, go.transform);
                return go;
            }
            Type type = root.TryGetProperty("type", out var t) ? ResolveType(t.GetString()) : requested;
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = Path.GetFileName(path);
            cache[path] = asset;
            Populate(asset, root, null);
            return asset;
        }

        static GameObject BuildNode(JsonElement node, Transform parent, List<(Component, JsonElement)> pending)
        {
            var go = new GameObject(node.TryGetProperty("name", out var n) ? n.GetString() : "GameObject", true);
            if (parent is not null) go.transform.SetParent(parent, false);
            foreach (var p in node.EnumerateObject())
            {
                switch (p.Name)
                {
                    case "layer": go.layer = p.Value.GetInt32(); break;
                    case "tag": go.tag = p.Value.GetString(); break;
                    case "active": go.activeSelfField = p.Value.GetBoolean(); break;
                    case "position": go.transform.localPosition = (Vector3)Convert(p.Value, typeof(Vector3), null); break;
                    case "rotation": go.transform.localRotation = Quaternion.Euler((Vector3)Convert(p.Value, typeof(Vector3), null)); break;
                    case "scale": go.transform.localScale = (Vector3)Convert(p.Value, typeof(Vector3), null); break;
                    case "components":
                        foreach (var c in p.Value.EnumerateArray())
                        {
                            var type = ResolveType(c.GetProperty("type").GetString());
                            pending.Add((go.GetComponent(type) ?? go.AddComponent(type), c));
                        }
                        break;
                    case "children":
                        foreach (var child in p.Value.EnumerateArray()) BuildNode(child, go.transform, pending);
                        break;
                }
            }
            return go;
        }

        static void Populate(object target, JsonElement json, Transform prefabRoot)
        {
            var fields = FieldMap(target.GetType());
            foreach (var p in json.EnumerateObject())
            {
                if (p.Name == "type" && !fields.ContainsKey("type")) continue;
                if (fields.TryGetValue(p.Name, out var field)) field.SetValue(target, Convert(p.Value, field.FieldType, prefabRoot));
                else if (p.Name == "name" && target is Object o) o.name = p.Value.GetString();
                else Debug.LogWarning($"Resources: {target.GetType().Name} has no serialized field '{p.Name}'");
            }
        }

        static object Convert(JsonElement e, Type t, Transform prefabRoot)
        {
            if (e.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (typeof(Object).IsAssignableFrom(t))
            {
                string s = e.GetString();
                if (!s.StartsWith("./")) return Load(s, t);
                var node = s == "./" ? prefabRoot : prefabRoot?.Find(s[2..]);
                if (node is null) return null;
                return t == typeof(GameObject) ? node.gameObject : node.GetComponent(t);
            }
            if (t == typeof(string)) return e.GetString();
            if (t == typeof(bool)) return e.GetBoolean();
            if (t.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Enum.ToObject(t, e.GetInt64());
            if (t.IsPrimitive) return System.Convert.ChangeType(e.GetDecimal(), t, CultureInfo.InvariantCulture);
            if (t.IsArray)
            {
                var array = Array.CreateInstance(t.GetElementType(), e.GetArrayLength());
                int i = 0;
                foreach (var item in e.EnumerateArray()) array.SetValue(Convert(item, t.GetElementType(), prefabRoot), i++);
                return array;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in e.EnumerateArray()) list.Add(Convert(item, t.GetGenericArguments()[0], prefabRoot));
                return list;
            }
            object instance = NewInstance(t);
            Populate(instance, e, prefabRoot);
            return instance;
        }

        internal static object NewInstance(Type t)
            => t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);

        static Type ResolveType(string name)
        {
            if (types.TryGetValue(name, out var found)) return found;
            found = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException ex) { return ex.Types.Where(x => x != null).ToArray(); } })
                .Where(x => x.FullName == name || x.Name == name)
                .OrderBy(x => x.FullName == name ? 0 : 1).FirstOrDefault()
                ?? throw new InvalidOperationException($"Resources: unknown type '{name}'");
            return types[name] = found;
        }

        /// <summary>The fields Unity would serialize, by name (an auto-property's backing field by the property's name).</summary>
        internal static Dictionary<string, FieldInfo> FieldMap(Type type)
        {
            if (fieldMaps.TryGetValue(type, out var map)) return map;
            map = new Dictionary<string, FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || !IsSerializableType(f.FieldType)) continue;
                    if (f.IsInitOnly || !f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;   // Unity skips readonly fields
                    string key = f.Name.StartsWith("<") ? f.Name[1..f.Name.IndexOf('>')] : f.Name;
                    map.TryAdd(key, f);
                }
            }
            return fieldMaps[type] = map;
        }

        static bool IsSerializableType(Type t)
        {
            // Arrays of arrays or lists, lists of lists and multidimensional arrays are all
            // accepted here, while Unity's serializer handles none of these.
            if (t.IsArray) return IsSerializableType(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            // Any struct passes, with or without [Serializable], whereas Unity serializes a custom
            // struct only when it is marked [Serializable].
            return t.IsValueType || (t.IsSerializable && t.Namespace?.StartsWith("System") != true);
        }

        /// <summary>Deep-copies serialized data the way Unity's serializer does, pointing references inside the clone at the clone's parts.</summary>
        internal static object CloneValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                // A null custom-class value stays null in the clone, whereas Unity's serializer
                // writes such a field back as a new default instance unless the field is a
                // [SerializeReference] field.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string: return value;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(CloneValue(a.GetValue(i), map), i);
                    return array;
                case IList list when value.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) copy.Add(CloneValue(item, map));
                    return copy;
            }
            // The copy takes the value's own runtime type, so a derived instance held in a
            // base-typed field stays derived; Unity's serializer copies by the field's declared
            // type unless the field is a [SerializeReference] field.
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || !type.IsSerializable || type.Namespace?.StartsWith("System") == true) return value;
            object clone = type.IsValueType ? value : NewInstance(type);
            CopyFields(value, clone, map);
            return clone;
        }

        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (var f in FieldMap(source.GetType()).Values) f.SetValue(target, CloneValue(f.GetValue(source), map));
        }
    }

    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3 position, Quaternion rotation)? placement)
        {
            GameObject sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceRoot is null)
            {
                var copy = (Object)Resources.NewInstance(original.GetType());
                Resources.CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            var root = CloneTree(sourceRoot, map, pairs);
            root.name = sourceRoot.name + "(Clone)";
            foreach (var (source, target) in pairs) Resources.CopyFields(source, target, map);

            foreach (GameObject go in map.Values.OfType<GameObject>())
            {
                go.isTemplate = false;
                Engine.SceneObjects.Add(go);
            }
            if (placement is { } at)
            {
                root.transform.SetParent(parent, false);
                root.transform.SetPositionAndRotation(at.position, at.rotation);
            }
            else if (parent is not null)
            {
                if (worldPositionStays) root.transform.SetPositionAndRotation(sourceRoot.transform.position, sourceRoot.transform.rotation);
                root.transform.SetParent(parent, worldPositionStays);
            }
            else root.transform.SetPositionAndRotation(sourceRoot.transform.position, sourceRoot.transform.rotation);

            if (root.activeInHierarchy) Engine.HierarchyActiveChanged(root, true);
            return original is GameObject ? root : map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name, true) { layer = source.layer, tag = source.tag };
            go.activeSelfField = source.activeSelfField;
            go.transform.SetLocalPositionAndRotation(source.transform.localPosition, source.transform.localRotation);
            go.transform.localScale = source.transform.localScale;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in source.transform)
                CloneTree(child.gameObject, map, pairs).transform.SetParent(go.transform, false);
            return go;
        }
    }
}
