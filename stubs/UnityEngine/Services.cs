// Stand-in for the Unity player's global services: Time (simulated 1/60 s frames, so runs repeat),
// a seedable Random, Screen (a fixed list of sizes), Application, Cursor, QualitySettings and
// PlayerPrefs (in memory; the host loads and saves them to a file).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
    public static class Time
    {
        static double s_Time;
        static double s_Realtime;

        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get { return (float)s_Time; } }
        public static float realtimeSinceStartup { get { return (float)s_Realtime; } }

        internal static void Reset()
        {
            s_Time = s_Realtime = 0;
            timeScale = 1f;
        }

        internal static void Advance()
        {
            unscaledDeltaTime = Engine.FrameTime;
            deltaTime = Engine.FrameTime * timeScale;
            s_Time += deltaTime;
            // realtimeSinceStartup moves on by the same fixed frame step as unscaled time, once
            // per Advance call, so it stands still between frames; Unity's reads the clock.
            s_Realtime += unscaledDeltaTime;
        }
    }

    /// <summary>A xorshift128 generator, seeded from one int.</summary>
    public static class Random
    {
        static readonly Xorshift128 generator = new Xorshift128();
        static int s_Seed;

        static Random() { seed = 0; }

        public static int seed
        {
            get { return s_Seed; }
            set
            {
                s_Seed = value;
                generator.Seed(value);
            }
        }

        static uint Next() { return generator.Next(); }

        /// <summary>0 to 1, both included.</summary>
        public static float value { get { return (Next() & 0x7FFFFF) / 8388607f; } }

        public static float Range(float min, float max) { return min + (max - min) * value; }

        /// <summary>The upper bound is excluded.</summary>
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (max > min) return min + (int)(Next() % (uint)(max - min));
            return min - (int)(Next() % (uint)(min - max));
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
    }

    public static class Screen
    {
        static readonly Resolution[] sizes =
        {
            new Resolution { width = 800, height = 600 },
            new Resolution { width = 1024, height = 768 },
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1280, height = 1024 },
            new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 },
        };

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen = true;

        public static Resolution[] resolutions { get { return (Resolution[])sizes.Clone(); } }

        /// <summary>The desktop: the largest size.</summary>
        public static Resolution currentResolution { get { return sizes[sizes.Length - 1]; } }

        /// <summary>
        /// The new width, height and mode take effect at once, so the next read of Screen.width
        /// sees them; Unity switches only after the current frame has finished.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public enum CursorLockMode { None = 0, Locked = 1 }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class QualitySettings
    {
        public static int antiAliasing;
    }

    public static class Application
    {
        /// <summary>Stand-in only: set once a script has called Quit; the host then ends.</summary>
        public static bool quitRequested;

        /// <summary>
        /// Fixed false here; Unity returns true when run inside the Editor.
        /// </summary>
        public static bool isEditor { get { return false; } }

        public static string dataPath
        {
            // Each read creates the Game_Data folder under the current working directory if it is
            // missing; Unity's getter only reports the data folder.
            get { return Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "Game_Data")).FullName; }
        }

        public static void Quit() { quitRequested = true; }

        /// <summary>Nothing is rendered, so the shot is a black PNG of the screen size times the factor.</summary>
        public static void CaptureScreenshot(string filename, int superSize)
        {
            int w = Screen.width * Math.Max(1, superSize), h = Screen.height * Math.Max(1, superSize);
            byte[] data = new byte[w * h * 4];
            for (int i = 3; i < data.Length; i += 4) data[i] = 255;
            using (FileStream stream = File.Create(filename))
                new ImageWriter().WritePng(data, w, h, ColorComponents.RedGreenBlueAlpha, stream);
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Ints and floats are kept in separate dictionaries, so one key can hold an int and a
        /// float at once; in Unity a key holds a single value, so setting it as one type replaces
        /// the other.
        /// </summary>
        static readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        static readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public static int GetInt(string key, int defaultValue) { return ints.TryGetValue(key, out int v) ? v : defaultValue; }
        public static float GetFloat(string key, float defaultValue) { return floats.TryGetValue(key, out float v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { ints[key] = value; }
        public static void SetFloat(string key, float value) { floats[key] = value; }

        public static void DeleteAll()
        {
            ints.Clear();
            floats.Clear();
        }

        /// <summary>Stand-in only: reads "int|float key value" lines written by SaveTo.</summary>
        public static void LoadFrom(string path)
        {
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split(' ');
                if (parts.Length != 3) continue;
                if (parts[0] == "int") ints[parts[1]] = int.Parse(parts[2], CultureInfo.InvariantCulture);
                else if (parts[0] == "float") floats[parts[1]] = float.Parse(parts[2], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Stand-in only: writes every key to a file, one a line.</summary>
        public static void SaveTo(string path)
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, int> p in ints) lines.Add("int " + p.Key + " " + p.Value.ToString(CultureInfo.InvariantCulture));
            foreach (KeyValuePair<string, float> p in floats) lines.Add("float " + p.Key + " " + p.Value.ToString("R", CultureInfo.InvariantCulture));
            File.WriteAllLines(path, lines);
        }
    }
}
