// Stand-in for the engine's screen, displays, input devices, cursor and system information: there is no window
// and no device, so the screen keeps the plain values it is given. Keys and mouse buttons are pressed and released,
// and the pointer moved, by the caller through StandIn.Devices; with no such call nothing is pressed and the pointer
// rests at the screen's centre.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public enum CursorMode { Auto, ForceSoftware }
    public enum CursorLockMode { None, Locked, Confined }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        static Resolution current = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        public static int width => current.width;
        public static int height => current.height;
        /// <summary>
        /// Fixed at 96 in this stub, unlike Unity, which reports the display's own dpi and 0 when
        /// it cannot tell.
        /// </summary>
        public static float dpi => 96f;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static Resolution currentResolution => current;
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };

        /// <summary>
        /// Takes effect at once in this stub, so width and height change straight away, while Unity
        /// applies a resolution change only when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode mode, int preferredRefreshRate = 0)
        {
            current = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate > 0 ? preferredRefreshRate : current.refreshRate };
            fullScreenMode = mode;
        }
        public static void SetResolution(int width, int height, bool fullscreen) =>
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
    }

    public class Display
    {
        public static Display[] displays { get; } = { new Display() };
        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }

    public struct Touch
    {
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static readonly List<(KeyCode key, bool press)> pending = new List<(KeyCode, bool)>();
        static Vector3? pointer, pendingPointer;

        internal static void Press(KeyCode key, bool press) => pending.Add((key, press));
        internal static void MovePointer(Vector2 position) => pendingPointer = position;

        // Called by the frame loop as a frame begins: what was pressed, released or moved since shows in this frame.
        internal static void NextFrame()
        {
            down.Clear();
            up.Clear();
            foreach ((KeyCode key, bool press) in pending)
            {
                if (press && held.Add(key)) down.Add(key);
                else if (!press && held.Remove(key)) up.Add(key);
            }
            pending.Clear();
            if (pendingPointer != null) pointer = pendingPointer;
            pendingPointer = null;
        }

        // The names the engine gives keys: "a", "1", "[1]" for the keypad's, "space" and so on.
        static KeyCode Named(string name)
        {
            if (name.Length == 3 && name[0] == '[' && char.IsDigit(name[1])) return KeyCode.Keypad0 + (name[1] - '0');
            if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
            // An unknown name gives None here, so GetKeyDown(string) answers false where Unity
            // throws an ArgumentException for a key name it does not know.
            return Enum.TryParse(name.Replace(" ", ""), true, out KeyCode key) ? key : KeyCode.None;
        }

        public static Vector3 mousePosition => pointer ?? new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        public static bool anyKeyDown => down.Count > 0;
        public static int touchCount => 0;
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyDown(string name) => down.Contains(Named(name));
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);
        /// <summary>
        /// Every name gives false or 0 in this stub, with no Input Manager behind them, while Unity
        /// throws an ArgumentException for a button or axis that is not set up there.
        /// </summary>
        public static bool GetButtonDown(string name) => false;
        public static float GetAxis(string name) => 0f;
        public static float GetAxisRaw(string name) => 0f;
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        /// <summary>
        /// Empty in this stub, so the pointer's image never changes, unlike Unity, which sets the
        /// cursor to the texture.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public static class SystemInfo
    {
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static string processorType => Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? "unknown";
        public static int processorCount => Environment.ProcessorCount;
        public static string graphicsDeviceName => "Null Device";
        public static int graphicsDeviceID => 0;
        public static string graphicsDeviceVendor => "";
        public static int graphicsDeviceVendorID => 0;
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
        public static bool supportsInstancing => false;
        public static bool supportsComputeShaders => false;
        public static bool supportsImageEffects => false;
        public static bool supports2DArrayTextures => false;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// These draw nothing in this stub, unlike Unity, which draws them in the Scene view.
        /// </summary>
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand = 309, LeftCommand = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313,
        Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }
}

namespace StandIn
{
    /// <summary>
    /// The player's keyboard and mouse: a key or mouse button (KeyCode.Mouse0 is the left one) pressed or released,
    /// or the pointer moved, shows in the game's Input calls from the next frame on: down in that frame, held until
    /// released, up in the frame after the release.
    /// </summary>
    public static class Devices
    {
        public static void Press(UnityEngine.KeyCode key) => UnityEngine.Input.Press(key, true);
        public static void Release(UnityEngine.KeyCode key) => UnityEngine.Input.Press(key, false);
        /// <summary>Moves the pointer to a point on the screen, in pixels from its bottom left corner.</summary>
        public static void MovePointer(UnityEngine.Vector2 position) => UnityEngine.Input.MovePointer(position);
    }
}
