// Stand-in for Unity: UnityEngine.Random, one shared System.Random
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random rng = new System.Random();

        // [0, 1] with both ends included.
        public static float value => rng.Next(0, (1 << 24) + 1) / (float)(1 << 24);

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive) return (int)(minInclusive + rng.NextInt64((long)maxExclusive - minInclusive));
            return (int)(maxExclusive + 1 + rng.NextInt64((long)minInclusive - maxExclusive));
        }

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }

        // Uniform rotation (Shoemake's method).
        public static Quaternion rotation
        {
            get
            {
                float u1 = value, u2 = value * 2f * Mathf.PI, u3 = value * 2f * Mathf.PI;
                float s1 = Mathf.Sqrt(1f - u1), s2 = Mathf.Sqrt(u1);
                return new Quaternion(s1 * Mathf.Sin(u2), s1 * Mathf.Cos(u2), s2 * Mathf.Sin(u3), s2 * Mathf.Cos(u3));
            }
        }
    }
}
