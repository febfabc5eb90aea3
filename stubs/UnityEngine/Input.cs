// Stand-in for Unity's Input: key, mouse-button and axis state that the host or a test sets before a
// frame (the Set... calls are stand-in only). A key is "down" on the first frame it is held.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Space = 32,
        A = 97, B = 98, D = 100, E = 101, M = 109, N = 110, P = 112, Q = 113, R = 114, S = 115,
        V = 118, W = 119, X = 120, Z = 122,
        Escape = 27,
        Keypad0 = 256, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad8 = 264,
        LeftShift = 304
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysLastFrame = new HashSet<KeyCode>();
        static readonly bool[] buttons = new bool[3];
        static readonly bool[] buttonsLastFrame = new bool[3];
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) { return keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key) && !keysLastFrame.Contains(key); }
        public static bool GetMouseButton(int button) { return buttons[button]; }
        public static bool GetMouseButtonUp(int button) { return !buttons[button] && buttonsLastFrame[button]; }
        public static float GetAxisRaw(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }

        public static bool anyKeyDown
        {
            get
            {
                foreach (KeyCode k in keys)
                    if (!keysLastFrame.Contains(k)) return true;
                for (int i = 0; i < buttons.Length; i++)
                    if (buttons[i] && !buttonsLastFrame[i]) return true;
                return false;
            }
        }

        /// <summary>Stand-in only: holds or releases a key from the next frame on.</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            if (held) keys.Add(key);
            else keys.Remove(key);
        }

        /// <summary>Stand-in only: holds or releases a mouse button (0 left, 1 right, 2 middle).</summary>
        public static void SetMouseButton(int button, bool held) { buttons[button] = held; }

        /// <summary>Stand-in only: the mouse movement ("Mouse X", "Mouse Y") the next frames read.</summary>
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

        internal static void EndFrame()
        {
            keysLastFrame.Clear();
            keysLastFrame.UnionWith(keys);
            buttons.CopyTo(buttonsLastFrame, 0);
        }

        internal static void Reset()
        {
            keys.Clear();
            keysLastFrame.Clear();
            for (int i = 0; i < buttons.Length; i++) buttons[i] = buttonsLastFrame[i] = false;
            axes.Clear();
        }
    }
}
