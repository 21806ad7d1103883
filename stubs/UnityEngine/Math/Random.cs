// Stand-in for Unity's UnityEngine.Random: a seedable xorshift128 generator (Range int max-exclusive, float inclusive).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint s0, s1, s2, s3;
        static Random() { InitState(Environment.TickCount ^ (int)DateTime.UtcNow.Ticks); }

        public static void InitState(int seed)
        {
            uint v = (uint)seed;
            s0 = v; s1 = s0 * 1664525u + 1013904223u; s2 = s1 * 1664525u + 1013904223u; s3 = s2 * 1664525u + 1013904223u;
            if ((s0 | s1 | s2 | s3) == 0) s3 = 1;
        }
        /// <summary>
        /// This seed has only a setter, which reseeds through InitState; Unity's obsolete seed
        /// property can be read as well.
        /// </summary>
        [Obsolete("Use Random.InitState")]
        public static int seed { set => InitState(value); }

        static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        // In [0, 1], both ends included.
        public static float value => (Next() & 0x7FFFFFu) / (float)0x7FFFFF;
        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (min < max) return min + (int)(Next() % (uint)((long)max - min));
            return min - (int)(Next() % (uint)((long)min - max));
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), phi = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(r * Mathf.Cos(phi), r * Mathf.Sin(phi), z);
            }
        }
        public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1f / 3f);
        public static Vector2 insideUnitCircle
        {
            get { float phi = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(value); return new Vector2(r * Mathf.Cos(phi), r * Mathf.Sin(phi)); }
        }
    }
}
