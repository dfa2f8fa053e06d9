// Stand-ins for Unity's Input, KeyCode, Touch, Screen, Cursor, Application and Debug.
// Input is set by the host/tests through Engine (PressKey, TypeText, SetKey, SetMouse, SetMouseButton, Click).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> prev = new HashSet<KeyCode>(), wanted = new HashSet<KeyCode>();
        static readonly List<KeyCode> pressQueue = new List<KeyCode>();
        static string typedQueue = "";
        internal static Vector3 mousePositionInternal;

        internal static void Press(KeyCode k) { pressQueue.Add(k); if (k == KeyCode.Backspace) typedQueue += "\b"; }
        internal static void TypeText(string text) => typedQueue += text;
        internal static void SetHeld(KeyCode k, bool h) { if (h) wanted.Add(k); else wanted.Remove(k); }
        internal static void BeginFrame()
        {
            prev.Clear(); prev.UnionWith(held);
            held.Clear(); held.UnionWith(wanted); held.UnionWith(pressQueue);
            down.Clear(); up.Clear();
            foreach (var k in held) if (!prev.Contains(k)) down.Add(k);
            down.UnionWith(pressQueue);
            foreach (var k in prev) if (!held.Contains(k)) up.Add(k);
            pressQueue.Clear();
            inputString = typedQueue; typedQueue = "";
        }
        internal static void ResetState()
        {
            held.Clear(); down.Clear(); up.Clear(); prev.Clear(); wanted.Clear(); pressQueue.Clear();
            inputString = typedQueue = "";
            mousePositionInternal = Vector3.zero;
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>The characters typed this frame; Backspace is '\b'.</summary>
        public static string inputString { get; private set; } = "";
        public static Vector3 mousePosition => mousePositionInternal;
        /// <summary>
        /// Always true here whatever the hardware, unlike Unity, which reports whether a mouse is
        /// attached.
        /// </summary>
        public static bool mousePresent => true;
        /// <summary>
        /// Touch is never supported and touchCount is always 0 in this stub, whereas Unity reports
        /// the device's touchscreen and its active touches.
        /// </summary>
        public static bool touchSupported => false;
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
    public enum TouchType { Direct = 0, Indirect = 1, Stylus = 2 }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public TouchType type { get; set; }
        public float pressure { get; set; }
        public float radius { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Delete = 127, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263,
        Keypad8 = 264, Keypad9 = 265, KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269,
        KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Exclaim = 33, Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47, Colon = 58, Semicolon = 59, Equals = 61, Question = 63, At = 64,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109, N = 110,
        O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329
    }

    public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }

    public static class Screen
    {
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        /// <summary>
        /// The new size and mode take effect at once here, while Unity applies a resolution change
        /// only after the current frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
        internal static void ResetState() { width = 1080; height = 1920; fullScreen = true; sleepTimeout = SleepTimeout.SystemSetting; }
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
        /// <summary>
        /// Points at a UserData folder under the current working directory and creates it on each
        /// read, instead of Unity's per-platform, per-product user folder.
        /// </summary>
        public static string persistentDataPath { get { var p = Path.Combine(Directory.GetCurrentDirectory(), "UserData"); Directory.CreateDirectory(p); return p; } }
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        /// <summary>
        /// Always true, unlike Unity, where it is false in edit mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isFocused { get; internal set; } = true;
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() => Engine.QuitRequested = true;
        /// <summary>
        /// Does nothing in this stub, unlike Unity, which opens the URL with the system's handler.
        /// </summary>
        public static void OpenURL(string url) { }
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string msg, string trace, LogType type) => logMessageReceived?.Invoke(msg, trace, type);
    }

    public static class Debug
    {
        /// <summary>When false, Log/LogWarning print nothing (errors and exceptions still go to stderr unless ErrorsEnabled is false).</summary>
        public static bool Enabled = true;
        public static bool ErrorsEnabled = true;
        /// <summary>Every message, for tests: (type, text).</summary>
        public static event Action<LogType, string> Logged;

        /// <summary>
        /// The context object is ignored and listeners always get an empty stack trace, unlike
        /// Unity, which links the message to the object in the Editor and passes the real trace.
        /// </summary>
        static void Write(LogType type, object message, Object context)
        {
            string text = message?.ToString() ?? "Null";
            Logged?.Invoke(type, text);
            Application.RaiseLog(text, "", type);
            bool err = type == LogType.Error || type == LogType.Exception || type == LogType.Assert;
            if (err ? !ErrorsEnabled : !Enabled) return;
            string prefix = type switch { LogType.Warning => "[warn] ", LogType.Error => "[error] ", LogType.Exception => "[exception] ", LogType.Assert => "[assert] ", _ => "[log] " };
            if (err) Console.Error.WriteLine(prefix + text); else Console.WriteLine(prefix + text);
        }
        public static void Log(object message) => Write(LogType.Log, message, null);
        public static void Log(object message, Object context) => Write(LogType.Log, message, context);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), null);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, context);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, context);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception, null);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception, context);
    }
}
