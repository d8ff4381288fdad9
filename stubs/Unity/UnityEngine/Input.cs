// Stand-in for Unity's Input and KeyCode: the player presses keys and mouse buttons for one frame or holds them, and sets the pointer and axes.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> releaseAfterFrame = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }

        public static Vector2 mouseScrollDelta { get; set; }

        public static bool anyKeyDown => down.Count > 0;

        /// <summary>Presses a key (or a mouse button, KeyCode.Mouse0..) for the next frame; it is released after that frame.</summary>
        public static void PressKey(KeyCode key)
        {
            down.Add(key);
            held.Add(key);
            releaseAfterFrame.Add(key);
        }

        /// <summary>Presses a key or mouse button and holds it down until it is released.</summary>
        public static void HoldKey(KeyCode key)
        {
            down.Add(key);
            held.Add(key);
        }

        /// <summary>Releases a held key or mouse button: it reads as released during the next frame.</summary>
        public static void ReleaseKey(KeyCode key)
        {
            held.Remove(key);
            up.Add(key);
        }

        /// <summary>Sets an axis ("Horizontal", "Camera Roll", ...) until it is set again; 0 is at rest.</summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        public static bool GetKey(KeyCode key) => held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        public static bool GetKeyUp(KeyCode key) => up.Contains(key);

        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);

        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);

        public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);

        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;

        /// <summary>Called by the frame runner after each frame: presses become releases for one frame.</summary>
        internal static void EndFrame()
        {
            up.Clear();
            down.Clear();
            foreach (KeyCode key in releaseAfterFrame)
            {
                held.Remove(key);
                up.Add(key);
            }
            releaseAfterFrame.Clear();
            mouseScrollDelta = Vector2.zero;
        }
    }

    /// <summary>The keys the scripts read, and the mouse buttons.</summary>
    public enum KeyCode
    {
        None,
        Tab, Return, Escape, Space, Home, Equals,
        E, F, I, J, K, L, M, Q, R,
        KeypadEnter, F1, F8,
        LeftShift, RightShift, LeftControl,
        Mouse0, Mouse1, Mouse2
    }
}
