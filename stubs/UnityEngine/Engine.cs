// Stand-in for the engine's services (UnityEngine): time, input, screen, application, log, saved
// preferences, quality and render settings, and the plain rendering, animation and sound components.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    // One fixed frame of 0.02 s.
    public static class Time
    {
        const float k_frame = 0.02f;
        internal static int s_frames;
        /// <summary>
        /// Each frame lasts a fixed 0.02 s here, so time advances only as the host counts frames;
        /// in Unity deltaTime is the measured length of the last frame.
        /// </summary>
        public static float deltaTime { get { return k_frame; } }
        public static float time { get { return s_frames * k_frame; } }
        public static float fixedTime { get { return time; } }
        /// <summary>
        /// This is game time here, while in Unity realtimeSinceStartup is wall-clock time since
        /// start.
        /// </summary>
        public static float realtimeSinceStartup { get { return time; } }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3,
    }

    // Key state for the current frame, set by the host.
    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();

        static readonly Dictionary<string, KeyCode[]> s_buttons = new Dictionary<string, KeyCode[]>
        {
            { "Fire1", new[] { KeyCode.LeftControl } },
            { "Fire2", new[] { KeyCode.LeftAlt } },
            { "Fire3", new[] { KeyCode.LeftShift } },
            { "Jump", new[] { KeyCode.Space } },
        };

        // Key names as the engine writes them: "a", "escape", "space", "up", "left shift", "f1".
        internal static KeyCode KeyFromName(string name)
        {
            string n = name.Replace(" ", "").ToLowerInvariant();
            if (n == "up" || n == "down" || n == "left" || n == "right") n += "arrow";
            foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
                if (k.ToString().ToLowerInvariant() == n) return k;
            // An unknown key name gives None here, so GetKey is false; Unity throws an
            // ArgumentException.
            return KeyCode.None;
        }

        public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_up.Contains(key); }
        public static bool GetKey(string name) { return GetKey(KeyFromName(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(KeyFromName(name)); }

        static bool Any(string button, HashSet<KeyCode> set)
        {
            KeyCode[] keys;
            // Only these four buttons exist, and an unknown name gives false; Unity throws for a
            // button not set up in the input manager.
            if (!s_buttons.TryGetValue(button, out keys)) return false;
            foreach (KeyCode k in keys) if (set.Contains(k)) return true;
            return false;
        }
        public static bool GetButton(string name) { return Any(name, s_held); }
        public static bool GetButtonDown(string name) { return Any(name, s_down); }
        public static bool GetButtonUp(string name) { return Any(name, s_up); }

        static float Pair(KeyCode neg, KeyCode neg2, KeyCode pos, KeyCode pos2)
        {
            return (GetKey(pos) || GetKey(pos2) ? 1f : 0f) - (GetKey(neg) || GetKey(neg2) ? 1f : 0f);
        }

        // The two key axes move toward their keys at 3 a second (at once to 0 when turned back), as the
        // engine's default axes do; the host moves them at the start of each frame.
        internal static float s_horizontal, s_vertical;

        internal static void MoveAxes()
        {
            s_horizontal = Move(s_horizontal, Pair(KeyCode.LeftArrow, KeyCode.A, KeyCode.RightArrow, KeyCode.D));
            s_vertical = Move(s_vertical, Pair(KeyCode.DownArrow, KeyCode.S, KeyCode.UpArrow, KeyCode.W));
        }

        static float Move(float value, float target)
        {
            if (value * target < 0) value = 0;
            float step = 3f * Time.deltaTime;
            return Math.Abs(target - value) <= step ? target : value + Math.Sign(target - value) * step;
        }

        public static float GetAxis(string name)
        {
            if (name == "Horizontal") return s_horizontal;
            if (name == "Vertical") return s_vertical;
            // Any other axis name falls back to the buttons, so an unknown one reads 0 instead of
            // throwing as in Unity.
            return GetButton(name) ? 1f : 0f;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is a fixed 800 by 600, whatever the window.
        /// </summary>
        public static int width { get { return 800; } }
        public static int height { get { return 600; } }
        public static bool lockCursor { get; set; }
        public static bool showCursor { get; set; } = true;
    }

    public static class Application
    {
        internal static readonly List<string> s_levels = new List<string>();
        internal static string s_levelToLoad;
        public static bool runInBackground { get; set; }
        public static int levelCount { get { return s_levels.Count; } }

        public static void LoadLevel(string name) { s_levelToLoad = name; }
        public static void LoadLevel(int index) { s_levelToLoad = s_levels[index]; }

        // All registered scenes are streamed.
        public static float GetStreamProgressForLevel(int levelIndex) { return levelIndex < s_levels.Count ? 1f : 0f; }

        // There is no web page here: the calls are logged.
        public static void ExternalCall(string functionName, params object[] args)
        {
            Debug.Log("ExternalCall " + functionName + "(" + string.Join(", ", args) + ")");
        }
        public static void ExternalEval(string script) { Debug.Log("ExternalEval " + script); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        internal static void LogError(object message) { Console.WriteLine("Error: " + message); }
        internal static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    // Kept in a file; tests point the path at a temporary one.
    public static class PlayerPrefs
    {
        static string s_path = Path.Combine(Path.GetTempPath(), "playerprefs.txt");
        static Dictionary<string, string> s_values;

        public static string path
        {
            get { return s_path; }
            set { s_path = value; s_values = null; }
        }

        static Dictionary<string, string> Values()
        {
            if (s_values != null) return s_values;
            s_values = new Dictionary<string, string>();
            if (File.Exists(s_path))
                foreach (string line in File.ReadAllLines(s_path))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0) s_values[line.Substring(0, eq)] = Uri.UnescapeDataString(line.Substring(eq + 1));
                }
            return s_values;
        }

        static void Set(string key, string value)
        {
            Values()[key] = value;
            var lines = new List<string>();
            foreach (var p in s_values) lines.Add(p.Key + "=" + Uri.EscapeDataString(p.Value));
            // Every set rewrites the whole file at once, while Unity writes its preferences only
            // on PlayerPrefs.Save or on quit.
            File.WriteAllLines(s_path, lines);
        }

        public static void SetString(string key, string value) { Set(key, value); }
        public static void SetInt(string key, int value) { Set(key, value.ToString()); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            string v;
            return Values().TryGetValue(key, out v) ? v : defaultValue;
        }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            int i;
            return int.TryParse(GetString(key, null), out i) ? i : defaultValue;
        }
    }

    public enum QualityLevel { Fastest, Fast, Simple, Good, Beautiful, Fantastic }

    public static class QualitySettings
    {
        public static QualityLevel currentLevel { get; set; } = QualityLevel.Good;
        public static float shadowDistance { get; set; } = 40f;
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }

    // Nothing is drawn here.
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Font : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Color GetColor(string propertyName)
        {
            Color c;
            return m_colors.TryGetValue(propertyName, out c) ? c : Color.white;
        }
        public void SetColor(string propertyName, Color color) { m_colors[propertyName] = color; }

        internal Material Copy()
        {
            var copy = new Material { name = name + " (Instance)" };
            foreach (var c in m_colors) copy.m_colors[c.Key] = c.Value;
            return copy;
        }
    }

    public class Renderer : Component
    {
        Material[] m_materials = new Material[0];
        bool m_own;
        // The first read gives this renderer copies of its materials of its own, as the engine does.
        public Material[] materials
        {
            get
            {
                if (!m_own) m_materials = Array.ConvertAll(m_materials, m => m ? m.Copy() : m);
                m_own = true;
                return m_materials;
            }
            set { m_materials = value; m_own = false; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                // The first active object tagged MainCamera with a Camera wins, even if the camera
                // is disabled; Unity's Camera.main takes only enabled cameras.
                GameObject g = GameObject.s_all.Find(o => o.active && o.tag == "MainCamera" && o.GetComponent<Camera>() != null);
                return g != null ? g.GetComponent<Camera>() : null;
            }
        }
    }

    public class GUIText : Behaviour
    {
        public string text = "";
    }

    public class AudioClip : Object { }

    // Keeps volume, pitch and whether Play was called.
    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        public float pitch = 1f;
        public bool isPlaying;
        /// <summary>
        /// isPlaying stays true once set, unlike Unity, where it turns false when the clip ends or
        /// Stop is called.
        /// </summary>
        public void Play() { isPlaying = true; }
    }

    public class AnimationClip : Object
    {
        internal readonly List<KeyValuePair<string, KeyValuePair<string, AnimationCurve>>> m_curves =
            new List<KeyValuePair<string, KeyValuePair<string, AnimationCurve>>>();
        public WrapMode wrapMode;
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            m_curves.Add(new KeyValuePair<string, KeyValuePair<string, AnimationCurve>>(relativePath,
                new KeyValuePair<string, AnimationCurve>(propertyName, curve)));
        }
    }

    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationClip> m_clips = new Dictionary<string, AnimationClip>();
        internal AnimationClip m_playing;
        internal float m_startTime;
        public void AddClip(AnimationClip clip, string newName) { m_clips[newName] = clip; }
        public bool Play(string animation)
        {
            if (!m_clips.TryGetValue(animation, out m_playing)) return false;
            m_startTime = Time.time;
            return true;
        }

        // Puts the playing clip's curves at the current time onto the named children.
        internal void Sample()
        {
            if (m_playing == null) return;
            float length = 0;
            foreach (var c in m_playing.m_curves) length = Mathf.Max(length, c.Value.Value[c.Value.Value.length - 1].time);
            float t = Time.time - m_startTime;
            if (m_playing.wrapMode == WrapMode.Loop && length > 0) t %= length;
            foreach (var c in m_playing.m_curves)
            {
                Transform target = c.Key == "" ? transform : transform.Find(c.Key);
                string property = c.Value.Key;
                // Only local position curves are applied here, while Unity animates any curve a
                // clip has.
                if (target == null || !property.StartsWith("m_LocalPosition.")) continue;
                float v = c.Value.Value.Evaluate(t);
                if (property.EndsWith("x")) target.localPosition.x = v;
                else if (property.EndsWith("y")) target.localPosition.y = v;
                else target.localPosition.z = v;
            }
        }
    }
}
