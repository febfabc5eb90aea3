/*
 * Gives room-seeded random values from two FastRandom streams and alternates between them on every
 * draw. SetSeed derives the two seeds from 3D Perlin noise at the room's coordinates. It then
 * draws the room's art, television, wallpaper and floor tile seeds from those streams, so the same
 * coordinates and noise frequency give the same room seeds.
 */
using UnityEngine;
using SharpNeatLib.Maths;
using CatlikeCoding.Noise;

public class StrangeRandom {
    public int seed1;
    public int seed2;

    int seedIndex;

    FastRandom[] randoms = {
        new FastRandom(),
        new FastRandom()
    };

    public float nextValue {
        get {
            // seedIndex flips on every draw, so draws alternate streams. The first draw after
            // SetSeed comes from randoms[1].
            seedIndex = 1 - seedIndex;
            return (float)randoms[seedIndex].NextDouble();
        }
    }

    public void SetSeed(Room room) {
        seedIndex = 0;

        //When you add more things to the room that is dependent on the seeds, you must add them here

        Vector3 roomPos = room.roomCoordinates;

        // z is taken from -y for the first sample and from -x for the second, so the two seeds
        // come from different points in the noise field.
        roomPos.z = -room.roomCoordinates.y;

        // Noise from -1 to 1 maps to 0 to 1 and then across the whole int range. For example, a
        // sample of 0 gives a seed near 0.
        seed1 = (int)Mathf.Lerp(int.MinValue, int.MaxValue, Mathf.InverseLerp(-1, 1, PerlinNoise.Sample3D(roomPos, room.noiseFrequency)));

        roomPos.z = -room.roomCoordinates.x;

        seed2 = (int)Mathf.Lerp(int.MinValue, int.MaxValue, Mathf.InverseLerp(-1, 1, PerlinNoise.Sample3D(roomPos, room.noiseFrequency)));


        randoms[0].Reinitialise(seed1);
        randoms[1].Reinitialise(seed2);

        // The draw order matters here. These four seeds come from streams 1, 0, 1 and 0 in turn,
        // so reordering the lines changes every room's seeds.
        room.artSeed = (int)Mathf.Lerp(int.MinValue, int.MaxValue, nextValue);
        room.televisionSeed = (int)Mathf.Lerp(int.MinValue, int.MaxValue, nextValue);
        room.wallpaperSeed = (int)Mathf.Lerp(int.MinValue, int.MaxValue, nextValue);
        room.floorTileSeed = (int)Mathf.Lerp(int.MinValue, int.MaxValue, nextValue);
    }

    public bool nextBool {
        get {
            seedIndex = 1 - seedIndex;
            return randoms[seedIndex].NextDouble() < 0.5;
        }
    }

    public float Range(float min, float max) {
        seedIndex = 1 - seedIndex;
        return (min + (max - min) * (float)randoms[seedIndex].NextDouble());
    }

    public int Range(int min, int max) {
        seedIndex = 1 - seedIndex;
        return randoms[seedIndex].Next(min, max);
    }
}
