// Stand-in for Unity: LayerMask and Space
namespace UnityEngine
{
    public struct LayerMask
    {
        private int m_Mask;

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
    }

    /// <summary>
    /// Unlike Unity, this stub has no Space.World member.
    /// </summary>
    public enum Space
    {
        Self = 1
    }
}
