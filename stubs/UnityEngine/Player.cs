/*
 * Stand-in for the engine's player services: time, input, application, screen, displays, logging
 * and immediate-mode GUI. The desktop (monitors, platform) and the input recording come from the
 * stand-in data folder (see StandIn); nothing here is canned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    /// <summary>Reads the stand-in data: each file from the chosen folder, else from the default one.</summary>
    internal static class StandIn
    {
        internal sealed class Monitor
        {
            public int Number, X, Y, Width, Height;
            public string Name;
            public bool Off;
        }

        internal static readonly List<Monitor> Monitors = new List<Monitor>();
        internal static RuntimePlatform Platform;

        internal static IEnumerable<string[]> Lines(string file)
        {
            string path = new[] { EngineHost.DataFolder, EngineHost.DefaultDataFolder }
                .Select(d => Path.Combine(d, file)).FirstOrDefault(File.Exists);
            if (path == null) yield break;
            foreach (string line in File.ReadLines(path))
            {
                string t = line.Trim();
                if (t.Length > 0 && !t.StartsWith("#")) yield return t.Split(' ');
            }
        }

        internal static void Load()
        {
            Monitors.Clear();
            Platform = RuntimePlatform.WindowsPlayer;
            foreach (string[] w in Lines("desktop.txt"))
            {
                if (w[0] == "platform") Platform = Enum.Parse<RuntimePlatform>(w[1]);
                if (w[0] == "off") foreach (Monitor m in Monitors.Where(listed => listed.Number == int.Parse(w[1]))) m.Off = true;
                if (w[0] != "monitor") continue;
                Monitors.Add(new Monitor
                {
                    Number = int.Parse(w[1]), X = int.Parse(w[2]), Y = int.Parse(w[3]),
                    Width = int.Parse(w[4]), Height = int.Parse(w[5]), Name = string.Join(" ", w.Skip(6))
                });
            }

            Display.displays = Monitors.Select(m => new Display(m.Width, m.Height)).ToArray();
            Input.Load(Lines("input.txt"));
        }
    }

    public enum RuntimePlatform { WindowsEditor, WindowsPlayer, Android }

    public static class Application
    {
        public static RuntimePlatform platform => StandIn.Platform;
        public static bool isPlaying { get; internal set; } = true;
        public static string persistentDataPath => Path.Combine(EngineHost.DataFolder, "LocalLow", "DefaultCompany", "ObbetiaExample");
        public static string streamingAssetsPath => Path.Combine(EngineHost.DataFolder, "StreamingAssets");
        public static event LogCallback logMessageReceived;

        public static void Quit()
        {
            Debug.Log("Application.Quit: the player quits at the end of the frame");
            EngineHost.RequestQuit();
        }

        /// <summary>
        /// The stack trace is always empty here, where the engine passes one to logMessageReceived.
        /// </summary>
        internal static void Logged(string message, LogType type) => logMessageReceived?.Invoke(message, "", type);
    }

    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogFormat(string format, params object[] args) => Write(string.Format(format, args), LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogException(Exception exception) => Write(exception, LogType.Exception);

        private static void Write(object message, LogType type)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
            Application.Logged(text, type);
        }
    }

    public static class Time
    {
        /// <summary>
        /// A fixed 0.02 seconds per frame in this stub, where the engine measures the real frame
        /// time. Since Advance adds it once per frame, time after 25 frames is about 0.5.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
        public static float time { get; private set; }
        public static float fixedTime { get; internal set; }
        public static int frameCount { get; private set; }

        internal static void Reset()
        {
            time = fixedTime = 0;
            frameCount = 0;
        }

        internal static void Advance()
        {
            frameCount++;
            time += deltaTime;
        }
    }

    public enum TouchPhase { Began, Moved, Ended }

    public enum KeyCode { None, D, LeftShift, LeftAlt }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    /// <summary>
    /// Replays input.txt: "frame mouse x y" (the mouse from that frame on), "frame touch x y phase"
    /// (a finger during that frame) and "frame key KeyCode" (a key held during that frame).
    /// </summary>
    public static class Input
    {
        private static List<string[]> recording = new List<string[]>();
        private static HashSet<KeyCode> held = new HashSet<KeyCode>(), previous = new HashSet<KeyCode>();

        public static Touch[] touches { get; private set; } = new Touch[0];
        public static Vector3 mousePosition { get; private set; }
        public static Touch GetTouch(int index) => touches[index];
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !previous.Contains(key);

        internal static void Load(IEnumerable<string[]> lines)
        {
            recording = lines.ToList();
            touches = new Touch[0];
            mousePosition = Vector3.zero;
            held.Clear();
            previous.Clear();
        }

        internal static void BeginFrame(int frame)
        {
            (previous, held) = (held, previous);
            held.Clear();
            var now = recording.Where(w => int.Parse(w[0]) == frame).ToList();
            foreach (string[] w in now.Where(w => w[1] == "mouse")) mousePosition = new Vector3(float.Parse(w[2]), float.Parse(w[3]), 0);
            foreach (string[] w in now.Where(w => w[1] == "key")) held.Add(Enum.Parse<KeyCode>(w[2]));
            touches = now.Where(w => w[1] == "touch").Select(w => new Touch
            {
                position = new Vector2(float.Parse(w[2]), float.Parse(w[3])), phase = Enum.Parse<TouchPhase>(w[4])
            }).ToArray();
        }
    }

    /// <summary>The player's window: its size is what the user32 stand-in says of the window.</summary>
    public static class Screen
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT { public int left, top, right, bottom; }

        [DllImport("user32.dll")] private static extern IntPtr GetActiveWindow();
        [DllImport("user32.dll")] private static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        private static RECT Window()
        {
            GetWindowRect(GetActiveWindow(), out RECT r);
            return r;
        }

        public static int width
        {
            get
            {
                RECT r = Window();
                return r.right - r.left;
            }
        }

        public static int height
        {
            get
            {
                RECT r = Window();
                return r.bottom - r.top;
            }
        }
    }

    public class Display
    {
        public static Display[] displays { get; internal set; } = new Display[0];

        internal Display(int width, int height)
        {
            systemWidth = renderingWidth = width;
            systemHeight = height;
        }

        public int systemWidth { get; }
        public int systemHeight { get; }
        public int renderingWidth { get; private set; }

        /// <summary>
        /// Does nothing in this stub; in the engine it turns on the extra display for rendering.
        /// </summary>
        public void Activate() { }

        /// <summary>
        /// Only the width is kept and h is ignored, while the engine sets both rendering
        /// dimensions.
        /// </summary>
        public void SetRenderingResolution(int w, int h) => renderingWidth = w;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public enum TextAnchor { MiddleCenter }

    public class GUIStyle
    {
        public GUIStyle() { }
        /// <summary>
        /// The copy constructor copies nothing and the setters below discard their values, unlike
        /// the engine's GUIStyle.
        /// </summary>
        public GUIStyle(GUIStyle other) { }
        public static GUIStyle none => new GUIStyle();
        public int fontSize { set { } }
        public TextAnchor alignment { set { } }
        public bool wordWrap { set { } }
    }

    public static class GUI
    {
        internal static readonly List<string> labels = new List<string>();

        /// <summary>
        /// Records the text only: position and style are ignored and nothing is drawn, unlike the
        /// engine.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => labels.Add(text);
    }
}
