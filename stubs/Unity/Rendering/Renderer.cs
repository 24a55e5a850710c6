// Stand-in for Unity: MeshFilter and Renderer/MeshRenderer (world bounds, materials, property blocks); no drawing.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Renderer answers only bounds, materials and property blocks. Unlike Unity, MeshFilter.mesh
    /// returns the shared mesh itself rather than a per-filter copy, so edits made through it reach
    /// every filter that shares that mesh.
    /// </summary>
    public class MeshFilter : Component
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null) sharedMesh = new Mesh();
                return sharedMesh;
            }
            set => sharedMesh = value;
        }
    }

    public class Renderer : Component
    {
        // Replaced, never written in place: a clone shares the array with its prefab.
        [SerializeField] private Material[] m_Materials = new Material[0];
        private readonly HashSet<Material> instances = new HashSet<Material>();
        private readonly MaterialPropertyBlock block = new MaterialPropertyBlock();

        [field: SerializeField] public int sortingOrder { get; set; }

        public Bounds bounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                return Mesh.WorldBounds(filter != null ? filter.sharedMesh : null, transform);
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                var m = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1];
                m[0] = value;
                m_Materials = m;
            }
        }

        // Reading material swaps in this renderer's own copy of the shared one, made once.
        public Material material
        {
            get => sharedMaterial == null ? null : sharedMaterial = Own(sharedMaterial);
            set => sharedMaterial = value;
        }

        private Material Own(Material m)
        {
            if (m == null || instances.Contains(m)) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            instances.Add(copy);
            return copy;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(block);
        public void SetPropertyBlock(MaterialPropertyBlock properties) => block.CopyFrom(properties ?? new MaterialPropertyBlock());
    }

    public class MeshRenderer : Renderer { }
}
