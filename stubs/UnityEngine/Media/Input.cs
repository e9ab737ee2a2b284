// Stand-in for the Unity engine (UnityEngine): keyboard, mouse, cursor and screen as state the host sets; only the members the project calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        E = 101,
        F = 102,
        O = 111,
        Q = 113,
        R = 114,
        S = 115,
        U = 117,
        W = 119,
        Z = 122,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F3 = 284,
        F4 = 285,
        F5 = 286, F6 = 287, F7 = 288, F8 = 289,
        F9 = 290,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
    }

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1,
    }

    public static partial class Input
    {
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Up = new HashSet<KeyCode>();
        internal static readonly bool[] ButtonHeld = new bool[7];
        internal static readonly bool[] ButtonDown = new bool[7];
        internal static readonly bool[] ButtonUp = new bool[7];
        internal static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKey(KeyCode key) => Held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);

        public static bool GetKeyUp(KeyCode key) => Up.Contains(key);

        public static bool GetMouseButton(int button) => button >= 0 && button < ButtonHeld.Length && ButtonHeld[button];

        public static bool GetMouseButtonDown(int button) => button >= 0 && button < ButtonDown.Length && ButtonDown[button];

        public static bool GetMouseButtonUp(int button) => button >= 0 && button < ButtonUp.Length && ButtonUp[button];

        /// <summary>
        /// An axis the host never set reads as 0 here, where Unity throws an ArgumentException for
        /// an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => Axes.TryGetValue(axisName, out var v) ? v : 0f;
    }

    public static partial class Cursor
    {
        internal static Texture2D Texture;

        /// <summary>
        /// Only the texture is kept, for MediaHost.CursorTexture; hotspot and cursorMode are
        /// ignored and no real cursor changes, unlike Unity.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Texture = texture;
        }
    }

    public static partial class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 until the host sets it, where Unity reports the real window size.
        /// </summary>
        public static int width { get; internal set; } = 1920;

        public static int height { get; internal set; } = 1080;
    }
}
