// Stand-in for Unity: Material, Shader.Find, MaterialPropertyBlock and Sprite, as plain data holders.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Materials keep only a name, shader and colour; Shader.Find makes a shader for any name,
    /// where Unity returns null for an unknown one.
    /// </summary>
    public class Material : Object
    {
        private Material() { }
        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            color = source.color;
        }

        public Shader shader { get; set; }
        [field: SerializeField] public Color color { get; set; } = Color.white;
    }

    public sealed class Shader : Object
    {
        private Shader() { }

        public static Shader Find(string name) => new Shader { name = name };
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetFloat(string name, float value) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetVector(string name, Vector4 value) => values[name] = value;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            if (other == this) return;
            values.Clear();
            foreach (var kv in other.values) values[kv.Key] = kv.Value;
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite() { }
    }
}
