// Stand-in for SharpNeatLib.Maths.FastRandom, written from the scripts' calls: a fast seedable
// generator (the stand-ins' xorshift128) with the draws they use.
using System;
using UnityEngine;

namespace SharpNeatLib.Maths
{
    public class FastRandom
    {
        const double UIntToUnit = 1.0 / (1.0 + uint.MaxValue);

        readonly Xorshift128 generator = new Xorshift128();

        public FastRandom() { Reinitialise(0); }

        /// <summary>The same seed always gives the same sequence.</summary>
        public void Reinitialise(int seed) { generator.Seed(seed); }

        uint NextUInt() { return generator.Next(); }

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
