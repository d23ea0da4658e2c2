// Stand-in for the engine's own loop (UnityEngine): what the engine does between the scripts' calls.
// The host program registers and builds the scenes, runs the frames, sets the input and reads the screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Host
    {
        static readonly Dictionary<string, Action> s_builders = new Dictionary<string, Action>();

        public static string level { get; private set; }
        // What the last OnGUI pass drew, a line a control.
        public static List<string> screen { get; private set; } = new List<string>();

        // A new start of the engine: no objects, scenes, time, input, connections or pending GUI actions.
        public static void Reset()
        {
            foreach (GameObject g in GameObject.s_all.ToArray()) Object.DestroyNow(g);
            Object.s_kept.Clear();
            Application.s_levels.Clear();
            Application.s_levelToLoad = null;
            s_builders.Clear();
            Time.s_frames = 0;
            Input.s_held.Clear();
            Input.s_down.Clear();
            Input.s_up.Clear();
            Input.s_horizontal = Input.s_vertical = 0;
            GUI.s_click = GUI.s_typed = null;
            GUI.s_slide = 0;
            Network.Reset();
            screen = new List<string>();
            level = null;
        }

        // Scenes are registered in build order; build creates the scene's objects.
        public static void AddLevel(string name, Action build)
        {
            Application.s_levels.Add(name);
            s_builders[name] = build;
        }

        // Keeps a built hierarchy as a template out of the scene: only its copies wake.
        public static void Prefab(GameObject root)
        {
            root.m_prefab = true;
            GameObject.s_all.Remove(root);
            foreach (Transform child in root.transform.Children()) Prefab(child.gameObject);
        }

        // Every object but the roots kept by DontDestroyOnLoad goes; the scene's objects get their
        // fields from the build, then wake.
        public static void LoadLevel(string name)
        {
            Action build;
            if (!s_builders.TryGetValue(name, out build))
            {
                Debug.LogError("Level '" + name + "' couldn't be loaded");
                return;
            }
            foreach (GameObject g in GameObject.s_all.ToArray())
                if (g.transform.parent == null && !Object.s_kept.Contains(g)) Object.DestroyNow(g);
            var before = new HashSet<GameObject>(GameObject.s_all);
            build();
            level = name;
            foreach (GameObject g in GameObject.s_all.ToArray())
                if (g.transform.parent == null && !before.Contains(g)) g.WakeAll();
        }

        // Finds an object by its path from the root, inactive ones too.
        public static GameObject Find(string path)
        {
            Transform t = Transform.FromRoot(path.TrimStart('/'));
            return t != null ? t.gameObject : null;
        }

        public static List<MonoBehaviour> Scripts(GameObject g)
        {
            return g.m_components.FindAll(c => c is MonoBehaviour).ConvertAll(c => (MonoBehaviour)c);
        }

        public static void Press(KeyCode key)
        {
            Input.s_held.Add(key);
            Input.s_down.Add(key);
        }

        public static void Release(KeyCode key)
        {
            Input.s_held.Remove(key);
            Input.s_up.Add(key);
        }

        public static KeyCode Key(string name) { return Input.KeyFromName(name); }

        // The next pass's first control of that text is clicked; false when none took it.
        public static bool Click(string text)
        {
            GUI.s_click = text.Trim();
            Frame();
            bool taken = GUI.s_click == null;
            GUI.s_click = null;
            return taken;
        }

        // The next pass's first text field gets the text, as if typed over its content.
        public static bool Type(string text)
        {
            GUI.s_typed = text;
            Frame();
            bool taken = GUI.s_typed == null;
            GUI.s_typed = null;
            return taken;
        }

        // The next pass's n-th slider (from 1) is set to the value.
        public static bool Slide(int n, float value)
        {
            GUI.s_slide = n;
            GUI.s_slideValue = value;
            Frame();
            bool taken = GUI.s_slide == 0;
            GUI.s_slide = 0;
            return taken;
        }

        // One frame of 0.02 s: what the network brought, Start where due, FixedUpdate, the physics step, Update, animations, LateUpdate, the
        // OnGUI pass (a key pressed this frame is its KeyDown event) and the GUI texts, then destruction and a
        // level load that are due.
        public static void Frame()
        {
            Network.Receive();
            Input.MoveAxes();
            foreach (MonoBehaviour s in Live()) Ready(s);
            Run("FixedUpdate");
            Physics.Step(Time.deltaTime);
            Run("Update");
            foreach (GameObject g in GameObject.s_all.ToArray())
            {
                Animation a = g.m_active ? g.animation : null;
                if (a && a.enabled) a.Sample();
            }
            Run("LateUpdate");

            Event.current = new Event();
            foreach (KeyCode k in Input.s_down)
            {
                Event.current.type = EventType.KeyDown;
                Event.current.character = k == KeyCode.Return ? '\n' : k == KeyCode.Space || (k >= KeyCode.A && k <= KeyCode.Z) ? (char)k : '\0';
            }
            GUI.s_drawn = new List<string>();
            GUI.s_sliders = 0;
            foreach (MonoBehaviour s in Live())
                if (IsLive(s))
                {
                    GUI.s_rotation = 0;
                    GUI.s_indent = "";
                    GUI.s_groups.Clear();
                    Ready(s);
                    s.Call("OnGUI");
                }
            foreach (GameObject g in GameObject.s_all.ToArray())
            {
                GUIText text = g.m_active ? g.guiText : null;
                if (text && text.enabled) GUI.s_drawn.Add("text " + text.text);
            }
            screen = GUI.s_drawn;

            Object.DestroyDue();
            Input.s_down.Clear();
            Input.s_up.Clear();
            Time.s_frames++;
            string next = Application.s_levelToLoad;
            Application.s_levelToLoad = null;
            if (next != null) LoadLevel(next);
        }

        static bool IsLive(MonoBehaviour s)
        {
            return !s.m_destroyed && s.m_awoken && s.enabled && s.gameObject.m_active;
        }

        static List<MonoBehaviour> Live()
        {
            var live = new List<MonoBehaviour>();
            foreach (GameObject g in GameObject.s_all.ToArray())
                foreach (Component c in g.m_components)
                    if (c is MonoBehaviour s && IsLive(s)) live.Add(s);
            return live;
        }

        static void Ready(MonoBehaviour s)
        {
            if (s.m_started) return;
            s.m_started = true;
            s.Call("Start");
        }

        static void Run(string method)
        {
            foreach (MonoBehaviour s in Live())
                if (IsLive(s))
                {
                    Ready(s);
                    s.Call(method);
                }
        }
    }
}
