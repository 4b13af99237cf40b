// Stand-in for the engine's Random: a seedable xorshift128 generator whose state can be saved and restored.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            [SerializeField] int s0;
            [SerializeField] int s1;
            [SerializeField] int s2;
            [SerializeField] int s3;

            internal State(int a, int b, int c, int d) { s0 = a; s1 = b; s2 = c; s3 = d; }
            internal void Get(out uint a, out uint b, out uint c, out uint d) { a = (uint)s0; b = (uint)s1; c = (uint)s2; d = (uint)s3; }
        }

        static uint x, y, z, w;

        static Random() { InitState(Environment.TickCount); }

        /// <summary>
        /// The seed is spread over the four state words with a different hash than Unity's
        /// InitState uses, so the same seed gives a different sequence of values than in Unity.
        /// </summary>
        public static void InitState(int seed)
        {
            // spread the seed over the four words with a mixing hash
            uint h = (uint)seed;
            x = Mix(ref h); y = Mix(ref h); z = Mix(ref h); w = Mix(ref h);
            if ((x | y | z | w) == 0) w = 1;
        }

        static uint Mix(ref uint h)
        {
            unchecked
            {
                uint v = h += 0x9E3779B9u;
                v = (v ^ (v >> 16)) * 0x85EBCA6Bu;
                v = (v ^ (v >> 13)) * 0xC2B2AE35u;
                return v ^ (v >> 16);
            }
        }

        public static State state
        {
            get => new State((int)x, (int)y, (int)z, (int)w);
            set => value.Get(out x, out y, out z, out w);
        }

        static uint NextUInt()
        {
            uint t = x ^ (x << 11);
            x = y; y = z; z = w;
            w = w ^ (w >> 19) ^ t ^ (t >> 8);
            return w;
        }

        public static float value => (NextUInt() & 0x7FFFFF) / 8388607f;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive > maxExclusive) return maxExclusive + 1 + (int)(NextUInt() % (uint)(minInclusive - maxExclusive));
            return minInclusive + (int)(NextUInt() % (uint)(maxExclusive - minInclusive));
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float zc = Range(-1f, 1f), a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(1f - zc * zc);
                return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), zc);
            }
        }
        public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1f / 3f);
        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(value);
                return new Vector2(r * Mathf.Cos(a), r * Mathf.Sin(a));
            }
        }
        public static Quaternion rotation
        {
            get
            {
                // uniform random unit quaternion
                float u1 = value, u2 = Range(0f, 2f * Mathf.PI), u3 = Range(0f, 2f * Mathf.PI);
                float a = Mathf.Sqrt(1f - u1), b = Mathf.Sqrt(u1);
                return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
            }
        }
    }
}
