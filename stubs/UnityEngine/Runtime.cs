// Tient lieu du moteur Unity : types de base, journal, application, temps, clavier, JSON, scènes, animations et images.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new(0, 0);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
        public override string ToString() => $"({x:0.#}, {y:0.#})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one => new(1, 1, 1);
        public static Vector3 operator *(Vector3 v, float f) => new(v.x * f, v.y * f, v.z * f);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1, 1, 1);
        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 size => new(width, height);
    }

    public static class Mathf
    {
        public static float Clamp01(float t) => Math.Clamp(t, 0, 1);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>
        /// Always false here; Unity returns true in the Editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => false;

        public static void Log(object message) => Write(message, "", LogType.Log);
        public static void LogWarning(object message) => Write(message, "", LogType.Warning);
        public static void LogError(object message) => Write(message, "", LogType.Error);
        public static void LogException(Exception e) => Write($"{e.GetType().Name}: {e.Message}", e.StackTrace, LogType.Exception);

        private static void Write(object message, string stackTrace, LogType type)
        {
            var text = message?.ToString() ?? "Null";
            lock (typeof(Debug))
                Console.WriteLine(type == LogType.Log ? text : $"[{type}] {text}" + (stackTrace == "" ? "" : "\n" + stackTrace));
            // Comme Unity, logMessageReceived est appelé sur le thread principal.
            if (Engine.mainThread == null || Engine.mainThread == Thread.CurrentThread)
                Application.Raise(text, stackTrace, type);
            else
                Engine.Post(() => Application.Raise(text, stackTrace, type));
        }
    }

    public static class Application
    {
        private static string dataPath;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        public static string version { get; set; } = "";
        public static string persistentDataPath
        {
            get => Directory.CreateDirectory(dataPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "ZendeRen", "DarkLauncher")).FullName;
            set => dataPath = value;
        }

        public static void Quit() => Engine.Quitting = true;

        internal static void Raise(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// This is the time at the start of the current frame, while Unity's value keeps advancing
        /// within a frame.
        /// </summary>
        public static float realtimeSinceStartup => (float)Engine.now;
    }

    public enum KeyCode { F3 }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Engine.keysDown.Contains(key);
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Screen
    {
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft also fills properties and matches names without regard to case, while
        /// JsonUtility fills only the fields Unity serializes.
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }

    public class AnimationCurve
    {
        private float t0, v0, t1, v1;

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new() { t0 = timeStart, v0 = valueStart, t1 = timeEnd, v1 = valueEnd };

        public float Evaluate(float time)
        {
            var u = Mathf.Clamp01((time - t0) / (t1 - t0));
            return v0 + (v1 - v0) * u * u * (3 - 2 * u);
        }
    }

    public class Animator : Behaviour
    {
        private static readonly Dictionary<int, string> names = new();
        private readonly SortedDictionary<string, bool> values = new();

        public static int StringToHash(string name)
        {
            var hash = name.Aggregate(17, (h, ch) => h * 31 + ch);
            lock (names)
                names[hash] = name;
            return hash;
        }

        public void SetBool(int id, bool value) => values[names[id]] = value;
        public bool GetBool(string name) => values.GetValueOrDefault(name);
        /// <summary>
        /// A trigger stays true once set, while Unity resets it when a transition consumes it.
        /// </summary>
        public void SetTrigger(string name) => values[name] = true;

        internal override string Describe() => values.Count == 0 ? "" : " anim{" + string.Join(", ", values.Select(v => $"{v.Key}={v.Value}")) + "}";
    }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // La taille est lue dans l'en-tête IHDR du PNG ; les pixels ne sont pas décodés.
        public bool LoadImage(byte[] data)
        {
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
                return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }

        /// <summary>
        /// The texture and pivot are ignored; only rect is kept.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { rect = rect };
    }

    public class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
    }

    public static class GUILayout
    {
        internal static MonoBehaviour owner;

        public static void Label(string text) => owner?.gui.Add(text);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
    }
}
