// Stand-in for CatlikeCoding.Noise, written from the scripts' calls: gradient (Perlin) noise in 2D and
// 3D, about -1..1, and cellular (Voronoi) noise giving the distances to the three nearest feature
// points under the squared, Chebyshev or Manhattan metric.
using System;
using UnityEngine;

namespace CatlikeCoding.Noise
{
    static class Lattice
    {
        /// <summary>A fixed pseudo-random hash of lattice coordinates.</summary>
        public static uint Hash(int x, int y, int z)
        {
            unchecked
            {
                uint h = (uint)x * 0x8DA6B343u ^ (uint)y * 0xD8163841u ^ (uint)z * 0xCB1AB31Fu;
                h ^= h >> 15;
                h *= 0x2C1B3C6Du;
                h ^= h >> 12;
                h *= 0x297A2D39u;
                h ^= h >> 15;
                return h;
            }
        }

        public static float Smooth(float t) { return t * t * t * (t * (t * 6f - 15f) + 10f); }

        public static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
    }

    public static class PerlinNoise
    {
        static readonly Vector2[] gradients2D =
        {
            new Vector2(1f, 0f), new Vector2(-1f, 0f), new Vector2(0f, 1f), new Vector2(0f, -1f),
            new Vector2(0.70710678f, 0.70710678f), new Vector2(-0.70710678f, 0.70710678f),
            new Vector2(0.70710678f, -0.70710678f), new Vector2(-0.70710678f, -0.70710678f)
        };

        static readonly Vector3[] gradients3D =
        {
            new Vector3(1f, 1f, 0f), new Vector3(-1f, 1f, 0f), new Vector3(1f, -1f, 0f), new Vector3(-1f, -1f, 0f),
            new Vector3(1f, 0f, 1f), new Vector3(-1f, 0f, 1f), new Vector3(1f, 0f, -1f), new Vector3(-1f, 0f, -1f),
            new Vector3(0f, 1f, 1f), new Vector3(0f, -1f, 1f), new Vector3(0f, 1f, -1f), new Vector3(0f, -1f, -1f),
            new Vector3(1f, 1f, 0f), new Vector3(-1f, 1f, 0f), new Vector3(0f, -1f, 1f), new Vector3(0f, -1f, -1f)
        };

        public static float Sample2D(Vector2 point, float frequency)
        {
            double px = point.x * (double)frequency, py = point.y * (double)frequency;
            int ix = (int)Math.Floor(px), iy = (int)Math.Floor(py);
            float tx = (float)(px - ix), ty = (float)(py - iy);
            float v00 = Dot(ix, iy, tx, ty);
            float v10 = Dot(ix + 1, iy, tx - 1f, ty);
            float v01 = Dot(ix, iy + 1, tx, ty - 1f);
            float v11 = Dot(ix + 1, iy + 1, tx - 1f, ty - 1f);
            float sx = Lattice.Smooth(tx), sy = Lattice.Smooth(ty);
            return Lattice.Lerp(Lattice.Lerp(v00, v10, sx), Lattice.Lerp(v01, v11, sx), sy) * 1.41421356f;
        }

        public static float Sample3D(Vector3 point, float frequency)
        {
            double px = point.x * (double)frequency, py = point.y * (double)frequency, pz = point.z * (double)frequency;
            int ix = (int)Math.Floor(px), iy = (int)Math.Floor(py), iz = (int)Math.Floor(pz);
            float tx = (float)(px - ix), ty = (float)(py - iy), tz = (float)(pz - iz);
            float sx = Lattice.Smooth(tx), sy = Lattice.Smooth(ty), sz = Lattice.Smooth(tz);
            float[] layer = new float[2];
            for (int dz = 0; dz < 2; dz++)
            {
                float v00 = Dot(ix, iy, iz + dz, tx, ty, tz - dz);
                float v10 = Dot(ix + 1, iy, iz + dz, tx - 1f, ty, tz - dz);
                float v01 = Dot(ix, iy + 1, iz + dz, tx, ty - 1f, tz - dz);
                float v11 = Dot(ix + 1, iy + 1, iz + dz, tx - 1f, ty - 1f, tz - dz);
                layer[dz] = Lattice.Lerp(Lattice.Lerp(v00, v10, sx), Lattice.Lerp(v01, v11, sx), sy);
            }
            return Lattice.Lerp(layer[0], layer[1], sz);
        }

        static float Dot(int ix, int iy, float x, float y)
        {
            Vector2 g = gradients2D[Lattice.Hash(ix, iy, 0) & 7];
            return g.x * x + g.y * y;
        }

        static float Dot(int ix, int iy, int iz, float x, float y, float z)
        {
            Vector3 g = gradients3D[Lattice.Hash(ix, iy, iz) & 15];
            return g.x * x + g.y * y + g.z * z;
        }
    }

    public static class VoronoiNoise
    {
        public static Vector3 SampleSquared2D(Vector2 point, float frequency)
        {
            return Sample(point, frequency, (dx, dy) => dx * dx + dy * dy);
        }

        public static Vector3 SampleChebyshev2D(Vector2 point, float frequency)
        {
            return Sample(point, frequency, (dx, dy) => Math.Max(Math.Abs(dx), Math.Abs(dy)));
        }

        public static Vector3 SampleManhattan2D(Vector2 point, float frequency)
        {
            return Sample(point, frequency, (dx, dy) => Math.Abs(dx) + Math.Abs(dy));
        }

        /// <summary>One feature point in each lattice cell; the 5 x 5 cells around hold the three nearest.</summary>
        static Vector3 Sample(Vector2 point, float frequency, Func<float, float, float> metric)
        {
            double px = point.x * (double)frequency, py = point.y * (double)frequency;
            int ix = (int)Math.Floor(px), iy = (int)Math.Floor(py);
            float fx = (float)(px - ix), fy = (float)(py - iy);
            float d0 = float.MaxValue, d1 = float.MaxValue, d2 = float.MaxValue;
            for (int cy = -2; cy <= 2; cy++)
            {
                for (int cx = -2; cx <= 2; cx++)
                {
                    uint h = Lattice.Hash(ix + cx, iy + cy, 1);
                    float featureX = cx + (h & 0xFFFF) / 65535f;
                    float featureY = cy + (h >> 16) / 65535f;
                    float d = metric(featureX - fx, featureY - fy);
                    if (d < d0) { d2 = d1; d1 = d0; d0 = d; }
                    else if (d < d1) { d2 = d1; d1 = d; }
                    else if (d < d2) d2 = d;
                }
            }
            return new Vector3(d0, d1, d2);
        }
    }
}
