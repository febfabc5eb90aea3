// Stand-in for Unity's Terrain and TerrainData: a grid of heights (0..1 of size.y) that scripts
// write and the terrain collider reads; nothing is drawn.
using System;

namespace UnityEngine
{
    public class TerrainData : Object
    {
        int m_HeightmapResolution = 33;
        float[,] heights = new float[33, 33];

        public int alphamapResolution;
        public int baseMapResolution;
        public float thickness;
        public Vector3 size = new Vector3(1000f, 600f, 1000f);

        /// <summary>Setting it clears the heights to a square grid of that many samples a side.</summary>
        public int heightmapResolution
        {
            get { return m_HeightmapResolution; }
            set
            {
                m_HeightmapResolution = value;
                heights = new float[value, value];
            }
        }

        /// <summary>heights is indexed [row (z), column (x)], as Unity's are.</summary>
        public void SetHeightsDelayLOD(int xBase, int yBase, float[,] heights)
        {
            for (int row = 0; row < heights.GetLength(0); row++)
                for (int column = 0; column < heights.GetLength(1); column++)
                    this.heights[yBase + row, xBase + column] = heights[row, column];
        }

        /// <summary>The world height above the terrain's base at sample (x, z).</summary>
        public float GetHeight(int x, int y)
        {
            x = Math.Clamp(x, 0, m_HeightmapResolution - 1);
            y = Math.Clamp(y, 0, m_HeightmapResolution - 1);
            return heights[y, x] * size.y;
        }

        /// <summary>The height between samples, at a normalised position across the terrain.</summary>
        public float GetInterpolatedHeight(float x, float y)
        {
            float fx = Mathf.Clamp01(x) * (m_HeightmapResolution - 1);
            float fy = Mathf.Clamp01(y) * (m_HeightmapResolution - 1);
            int x0 = (int)fx, y0 = (int)fy;
            float tx = fx - x0, ty = fy - y0;
            float h0 = Mathf.Lerp(GetHeight(x0, y0), GetHeight(x0 + 1, y0), tx);
            float h1 = Mathf.Lerp(GetHeight(x0, y0 + 1), GetHeight(x0 + 1, y0 + 1), tx);
            return Mathf.Lerp(h0, h1, ty);
        }

        internal float GetInterpolatedHeightAt(float x, float z) { return GetInterpolatedHeight(x / size.x, z / size.z); }

        internal Vector3 Normal(float x, float z)
        {
            float d = size.x / Math.Max(1, m_HeightmapResolution - 1);
            float dx = GetInterpolatedHeightAt(x + d, z) - GetInterpolatedHeightAt(x - d, z);
            float dz = GetInterpolatedHeightAt(x, z + d) - GetInterpolatedHeightAt(x, z - d);
            return new Vector3(-dx, 2f * d, -dz).normalized;
        }
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData;
        public float heightmapPixelError;
        public Material materialTemplate;

        /// <summary>Heights written with SetHeightsDelayLOD are already in place here.</summary>
        public void ApplyDelayedHeightmapModification() { }

        /// <summary>The terrain's surface height at a world position, relative to the terrain.</summary>
        public float SampleHeight(Vector3 worldPosition)
        {
            Vector3 p = worldPosition - transform.position;
            return terrainData.GetInterpolatedHeightAt(p.x, p.z);
        }
    }
}
