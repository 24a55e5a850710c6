// Stand-in for Unity: UnityEngine.Random, one shared System.Random
namespace UnityEngine
{
    /// <summary>
    /// No InitState here, unlike Unity's seedable Random.
    /// </summary>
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
    }
}
