// Stand-in for Unity: LayerMask (built-in layer names) and Space
namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] layerNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        private int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return System.Array.IndexOf(layerNames, layerName);
        }

        public override string ToString() => m_Mask.ToString();
    }

    public enum Space
    {
        World = 0,
        Self = 1
    }
}
