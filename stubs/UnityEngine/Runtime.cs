// Stand-in for the Unity engine: Time, Input, Screen, Camera, Application, Debug, PlayerPrefs,
// SceneManager and the Android bridge object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static bool held, down, up;
        static Vector3 mouse;

        public static bool multiTouchEnabled { get; set; }
        public static Vector3 mousePosition { get { return mouse; } }
        public static bool GetMouseButton(int button) { return button == 0 && held; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && up; }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

        internal static void Press(Vector2 screen, bool pressed)
        {
            mouse = screen;
            down |= pressed && !held;
            up |= !pressed && held;
            held = pressed;
        }

        internal static void EndFrame() { down = up = false; keysDown.Clear(); }
        internal static void Clear() { EndFrame(); held = false; mouse = Vector3.zero; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1024 by 768 in this stub, whereas Unity reports the real screen or window size.
        /// </summary>
        public static int width { get { return 1024; } }
        public static int height { get { return 768; } }
    }

    // An orthographic camera: orthographicSize world units from the centre to the top of the
    // screen, so one world unit is Screen.height / (2 * orthographicSize) pixels.
    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 3.84f;

        /// <summary>
        /// This stub takes the first active, enabled camera whatever its tag, and otherwise creates
        /// one, keeps it across loads and returns it; Unity instead returns null when no enabled
        /// camera is tagged MainCamera.
        /// </summary>
        public static Camera main
        {
            get
            {
                Camera cam = Engine.SceneComponents().OfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled);
                if (cam != null) return cam;
                var go = new GameObject("Main Camera");
                go.transform.position = new Vector3(0, 0, -10);
                DontDestroyOnLoad(go);
                return go.AddComponent<Camera>();
            }
        }

        float PixelsPerUnit { get { return Screen.height / (2 * orthographicSize); } }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (position.x - Screen.width / 2f) / PixelsPerUnit, c.y + (position.y - Screen.height / 2f) / PixelsPerUnit, c.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3((position.x - c.x) * PixelsPerUnit + Screen.width / 2f, (position.y - c.y) * PixelsPerUnit + Screen.height / 2f, position.z - c.z);
        }
    }

    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        /// <summary>
        /// Always LinuxPlayer here, unlike Unity, which reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static int targetFrameRate { get; set; }
        public static string streamingAssetsPath { get { return Engine.streamingAssetsPath; } }
        /// <summary>
        /// OpenURL and Quit only write a log line in this stub; Unity opens the URL and quits the
        /// player.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
        public static void Quit() { Debug.Log("Application.Quit"); }

        internal static void Log(string text, string trace, LogType type)
        {
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine(text);
            logMessageReceived?.Invoke(text, trace, type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Application.Log(message + "", "", LogType.Log); }
        public static void LogError(object message) { Application.Log(message + "", "", LogType.Error); }
        public static void LogException(Exception e) { Application.Log(e.GetType().Name + ": " + e.Message, e.StackTrace, LogType.Exception); }
    }

    // Kept in memory and written through to the file Engine.prefsPath names.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null && loadedFrom == Engine.prefsPath) return values;
                loadedFrom = Engine.prefsPath;
                values = File.Exists(loadedFrom)
                    ? File.ReadAllLines(loadedFrom).Select(l => l.Split(new[] { '\t' }, 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1].Replace("\\n", "\n"))
                    : new Dictionary<string, string>();
                return values;
            }
        }

        /// <summary>
        /// Every set rewrites the whole file at once, whereas Unity keeps changes in memory until
        /// Save or a normal quit.
        /// </summary>
        static void Set(string key, string value) { Values[key] = value; Save(); }

        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue; }
        public static void SetInt(string key, int value) { Set(key, value.ToString()); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteAll() { Values.Clear(); Save(); }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(loadedFrom)));
            File.WriteAllLines(loadedFrom, Values.Select(p => p.Key + "\t" + p.Value.Replace("\n", "\\n")));
        }
    }

    // Stand-in for the Android Java bridge: there is no device side, so every static field
    // reads as its default.
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className) { }
        public T GetStatic<T>(string fieldName) { return default(T); }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName); }
        public static Scene GetActiveScene() { return new Scene { name = Engine.activeScene }; }
    }
}
