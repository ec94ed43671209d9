// Stand-in for UnityEngine's Random: xorshift128 generator, fixed default seed, repeatable.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint s0, s1, s2, s3;

        /// <summary>
        /// Starts from the fixed seed 12345, so every run gives the same sequence until InitState
        /// is called, whereas Unity seeds from an arbitrary value at startup and differs between
        /// runs.
        /// </summary>
        static Random() { InitState(12345); }

        /// <summary>Reseeds the generator; the same seed gives the same sequence.</summary>
        public static void InitState(int seed)
        {
            // Spread the seed over the four state words (linear congruential steps).
            uint s = (uint)seed;
            s0 = s = s * 1812433253u + 1u;
            s1 = s = s * 1812433253u + 1u;
            s2 = s = s * 1812433253u + 1u;
            s3 = s * 1812433253u + 1u;
            if ((s0 | s1 | s2 | s3) == 0) s3 = 1;
        }

        static uint NextUInt()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        /// <summary>Uniform in [0, 1], both ends included.</summary>
        public static float value => (float)((NextUInt() & 0x7FFFFF) / (double)0x7FFFFF);

        /// <summary>Uniform float in [min, max] (both included).</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        /// <summary>Uniform int in [min, max); returns min when they are equal.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (maxExclusive > minInclusive)
                return (int)(minInclusive + (long)(NextUInt() % (ulong)((long)maxExclusive - minInclusive)));
            return (int)(minInclusive - (long)(NextUInt() % (ulong)((long)minInclusive - maxExclusive)));
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    Vector2 v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = insideUnitSphere;
                    float sq = v.sqrMagnitude;
                    if (sq > 1e-4f) return v / (float)Math.Sqrt(sq);
                }
            }
        }

        /// <summary>Uniformly distributed random rotation.</summary>
        public static Quaternion rotation
        {
            get
            {
                while (true)
                {
                    Vector4 v = new Vector4(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    float sq = v.sqrMagnitude;
                    if (sq > 1e-4f && sq <= 1f)
                    {
                        v /= (float)Math.Sqrt(sq);
                        return new Quaternion(v.x, v.y, v.z, v.w);
                    }
                }
            }
        }

        public static Quaternion rotationUniform => rotation;
    }
}
