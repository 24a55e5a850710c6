// Layered 3D gradient (Perlin-style) noise with its own fixed permutation table.
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    public static class Noise
    {
        private static readonly int[] perm = BuildPermutation();

        // Sums `octaves` layers: each layer's frequency grows by `roughness` and its amplitude by
        // `persistence`; the sum is divided by the total amplitude so it stays in [-strength, strength].
        public static float Evaluate(Vector3 point, NoiseSettings settings)
        {
            float frequency = settings.frequency, amplitude = 1f, sum = 0f, total = 0f;
            for (int i = 0; i < Mathf.Max(1, settings.octaves); i++)
            {
                sum += Gradient(point * frequency + settings.offset) * amplitude;
                total += amplitude;
                frequency *= settings.roughness;
                amplitude *= settings.persistence;
            }
            return Mathf.Clamp(sum / total, -1f, 1f) * settings.strength;
        }

        private static float Gradient(Vector3 p)
        {
            int xi = Mathf.FloorToInt(p.x), yi = Mathf.FloorToInt(p.y), zi = Mathf.FloorToInt(p.z);
            float x = p.x - xi, y = p.y - yi, z = p.z - zi;
            xi &= 255; yi &= 255; zi &= 255;
            float u = Fade(x), v = Fade(y), w = Fade(z);

            int a = perm[xi] + yi, aa = perm[a] + zi, ab = perm[a + 1] + zi;
            int b = perm[xi + 1] + yi, ba = perm[b] + zi, bb = perm[b + 1] + zi;

            return Mathf.Lerp(
                Mathf.Lerp(Mathf.Lerp(Grad(perm[aa], x, y, z), Grad(perm[ba], x - 1, y, z), u),
                           Mathf.Lerp(Grad(perm[ab], x, y - 1, z), Grad(perm[bb], x - 1, y - 1, z), u), v),
                Mathf.Lerp(Mathf.Lerp(Grad(perm[aa + 1], x, y, z - 1), Grad(perm[ba + 1], x - 1, y, z - 1), u),
                           Mathf.Lerp(Grad(perm[ab + 1], x, y - 1, z - 1), Grad(perm[bb + 1], x - 1, y - 1, z - 1), u), v),
                w);
        }

        private static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);

        // One of 12 edge directions of a cube (some repeated to fill 16).
        private static float Grad(int hash, float x, float y, float z)
        {
            int h = hash & 15;
            float u = h < 8 ? x : y;
            float v = h < 4 ? y : (h == 12 || h == 14 ? x : z);
            return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
        }

        // 0..255 shuffled by a fixed xorshift sequence, repeated twice to skip index wrapping.
        private static int[] BuildPermutation()
        {
            var p = new int[512];
            for (int i = 0; i < 256; i++)
                p[i] = i;
            uint state = 0x9E3779B9;
            for (int i = 255; i > 0; i--)
            {
                state ^= state << 13;
                state ^= state >> 17;
                state ^= state << 5;
                int j = (int)(state % (uint)(i + 1));
                (p[i], p[j]) = (p[j], p[i]);
            }
            for (int i = 0; i < 256; i++)
                p[256 + i] = p[i];
            return p;
        }
    }
}
