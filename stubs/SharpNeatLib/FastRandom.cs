// Stand-in for SharpNeatLib.Maths.FastRandom, written from the scripts' calls: a fast seedable
// generator (xorshift128, its state filled from the seed by a splitmix step) with the draws they use.
using System;
using UnityEngine;

namespace SharpNeatLib.Maths
{
    public class FastRandom
    {
        const double UIntToUnit = 1.0 / (1.0 + uint.MaxValue);

        uint x, y, z, w;

        public FastRandom() : this(0) { }

        public FastRandom(int seed) { Reinitialise(seed); }

        /// <summary>The same seed always gives the same sequence.</summary>
        public void Reinitialise(int seed)
        {
            ulong s = (ulong)(uint)seed;
            x = Mix(ref s);
            y = Mix(ref s);
            z = Mix(ref s);
            w = Mix(ref s);
            if ((x | y | z | w) == 0) w = 1;
        }

        static uint Mix(ref ulong state)
        {
            state += 0x9E3779B97F4A7C15UL;
            ulong r = state;
            r = (r ^ (r >> 30)) * 0xBF58476D1CE4E5B9UL;
            r = (r ^ (r >> 27)) * 0x94D049BB133111EBUL;
            return (uint)((r ^ (r >> 31)) >> 16);
        }

        uint NextUInt()
        {
            uint t = x ^ (x << 11);
            x = y;
            y = z;
            z = w;
            w = w ^ (w >> 19) ^ t ^ (t >> 8);
            return w;
        }

        /// <summary>0 up to, not including, upperBound.</summary>
        public int Next(int upperBound)
        {
            if (upperBound < 0) throw new ArgumentOutOfRangeException(nameof(upperBound), upperBound, "upperBound must be >= 0");
            return (int)(NextUInt() * UIntToUnit * upperBound);
        }

        /// <summary>lowerBound up to, not including, upperBound.</summary>
        public int Next(int lowerBound, int upperBound)
        {
            if (lowerBound > upperBound) throw new ArgumentOutOfRangeException(nameof(upperBound), upperBound, "upperBound must be >= lowerBound");
            return lowerBound + (int)(NextUInt() * UIntToUnit * ((long)upperBound - lowerBound));
        }

        /// <summary>0 up to, not including, 1.</summary>
        public double NextDouble() { return NextUInt() * UIntToUnit; }

        public float NextFloat() { return (float)NextDouble(); }

        public bool NextBool() { return (NextUInt() & 0x80000000u) != 0; }

        public float Range(float min, float max) { return min + (max - min) * NextFloat(); }

        /// <summary>A direction of length 1, uniform over the sphere.</summary>
        public Vector3 Direction()
        {
            while (true)
            {
                Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                float m = v.sqrMagnitude;
                if (m > 1e-4f && m <= 1f) return v / Mathf.Sqrt(m);
            }
        }
    }
}
