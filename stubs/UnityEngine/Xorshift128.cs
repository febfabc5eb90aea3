// Part of the stand-ins: the xorshift128 generator behind both UnityEngine.Random and FastRandom.
namespace UnityEngine
{
    /// <summary>Its state is filled from one int seed by splitmix steps, so a seed gives one sequence.</summary>
    internal sealed class Xorshift128
    {
        uint x, y, z, w;

        public void Seed(int seed)
        {
            ulong s = (uint)seed;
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

        public uint Next()
        {
            uint t = x ^ (x << 11);
            x = y;
            y = z;
            z = w;
            w = w ^ (w >> 19) ^ t ^ (t >> 8);
            return w;
        }
    }
}
