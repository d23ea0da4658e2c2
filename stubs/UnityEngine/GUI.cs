// Stand-in for the engine's immediate-mode GUI (UnityEngine): GUI, GUILayout, styles, skins and events.
// Each OnGUI pass is written down as lines of text for the host to print; the host's click, typed text
// and slider value go to the first matching control of the next pass.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIStyle
    {
        public Font font;
        public GUIStyleState normal = new GUIStyleState();
    }

    public class GUIStyleState
    {
        public Color textColor = Color.white;
    }

    public class GUISkin : Object
    {
        public Font font;
    }

    public sealed class GUILayoutOption
    {
        internal readonly string kind;
        internal readonly float value;
        internal GUILayoutOption(string kind, float value) { this.kind = kind; this.value = value; }
    }

    public enum EventType { MouseDown = 0, MouseUp = 1, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8 }

    public class Event
    {
        public static Event current { get; internal set; } = new Event();
        public EventType type = EventType.Repaint;
        public char character;
    }

    public static class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            // Only an angle total is kept for the log and the pivot is ignored; Unity rotates
            // GUI.matrix around the pivot.
            GUI.s_rotation += angle;
        }
    }

    public static class GUI
    {
        internal static float s_rotation;
        internal static List<string> s_drawn = new List<string>();
        internal static string s_indent = "";
        internal static string s_click, s_typed;
        internal static int s_slide, s_sliders;
        internal static float s_slideValue;
        // The corners of the groups begun and not yet ended, in screen space: rects inside are drawn from there.
        internal static readonly Stack<Vector2> s_groups = new Stack<Vector2>();
        static Vector2 Corner { get { return s_groups.Count > 0 ? s_groups.Peek() : Vector2.zero; } }
        static Matrix4x4 s_matrix = Matrix4x4.identity;
        static Rect s_label;

        public delegate void WindowFunction(int id);
        public static GUISkin skin { get; set; } = new GUISkin();
        public static int depth { get; set; }
        // Setting the matrix ends the rotation in force.
        public static Matrix4x4 matrix { get { return s_matrix; } set { s_matrix = value; s_rotation = 0; } }

        internal static void Draw(string line) { s_drawn.Add(s_indent + line); }

        internal static bool Clicked(string text)
        {
            if (s_click == null || !string.Equals(text.Trim(), s_click, StringComparison.OrdinalIgnoreCase)) return false;
            s_click = null;
            return true;
        }

        internal static string Edit(string text, int maxLength)
        {
            if (s_typed != null)
            {
                text = s_typed.Length > maxLength ? s_typed.Substring(0, maxLength) : s_typed;
                s_typed = null;
            }
            Draw("textfield \"" + text + "\"");
            return text;
        }

        internal static int Choose(string kind, int selected, string[] texts)
        {
            for (int i = 0; i < texts.Length; i++) if (Clicked(texts[i])) selected = i;
            var entries = new List<string>();
            for (int i = 0; i < texts.Length; i++) entries.Add(i == selected ? "[" + texts[i].Trim() + "]" : texts[i].Trim());
            Draw(kind + " " + string.Join(" | ", entries));
            return selected;
        }

        // A label drawn again right after itself at another place (a drop shadow) is written once.
        public static void Label(Rect position, string text)
        {
            bool shadow = s_drawn.Count > 0 && s_drawn[s_drawn.Count - 1] == s_indent + "label " + text && !position.Equals(s_label);
            s_label = position;
            if (!shadow) Draw("label " + text);
        }
        /// <summary>
        /// The style is ignored here; Unity draws with it.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) { Label(position, text); }
        public static void Box(Rect position, string text) { Draw("box " + text); }
        public static bool Button(Rect position, string text)
        {
            Draw("button [" + text.Trim() + "]");
            return Clicked(text);
        }
        public static bool Toggle(Rect position, bool value, string text)
        {
            if (Clicked(text)) value = !value;
            Draw("toggle [" + (value ? "x" : " ") + "] " + text);
            return value;
        }
        public static string TextField(Rect position, string text) { return Edit(text, int.MaxValue); }
        public static string TextField(Rect position, string text, int maxLength) { return Edit(text, maxLength); }
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            if (++s_sliders == s_slide)
            {
                value = Mathf.Clamp(s_slideValue, Math.Min(leftValue, rightValue), Math.Max(leftValue, rightValue));
                s_slide = 0;
            }
            Draw("slider " + s_sliders + ": " + value.ToString("0.###") + " (" + leftValue + ".." + rightValue + ")");
            return value;
        }
        public static void DrawTexture(Rect position, Texture image)
        {
            Draw("texture " + (image ? image.name : "") + " (" + (Corner.x + position.x) + ", " + (Corner.y + position.y) + ", " + position.width + ", " + position.height + ")" +
                (s_rotation != 0 ? " rotated " + s_rotation.ToString("0.#") : ""));
        }
        public static void BeginGroup(Rect position) { s_groups.Push(Corner + new Vector2(position.x, position.y)); }
        public static void EndGroup() { s_groups.Pop(); }
        /// <summary>
        /// Windows cannot be dragged here; Unity moves the window with the mouse.
        /// </summary>
        public static void DragWindow() { }
        public static void DragWindow(Rect position) { }
        /// <summary>
        /// Control names and focus are ignored here; Unity gives the named control keyboard focus.
        /// </summary>
        public static void SetNextControlName(string name) { }
        public static void FocusControl(string name) { }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption("width", width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption("height", height); }
        /// <summary>
        /// The window function runs at once, indented in the log, and the rect is handed back
        /// unchanged; Unity returns the rect as laid out and moved.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            GUI.Draw("window " + text);
            GUI.s_indent += "  ";
            func(id);
            GUI.s_indent = GUI.s_indent.Substring(2);
            return clientRect;
        }
        public static void Label(string text, params GUILayoutOption[] options) { GUI.Label(new Rect(), text); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Label(new Rect(), text); }
        public static void Box(string text, params GUILayoutOption[] options) { GUI.Box(new Rect(), text); }
        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Button(new Rect(), text); }
        public static string TextField(string text, params GUILayoutOption[] options) { return GUI.Edit(text, int.MaxValue); }
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options) { return GUI.Edit(text, maxLength); }
        public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options) { return GUI.Choose("toolbar", selected, texts); }
        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) { return GUI.Choose("grid", selected, texts); }
        /// <summary>
        /// Spacing and horizontal and vertical groups do nothing here, so laid-out controls are
        /// just written in call order.
        /// </summary>
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        /// <summary>
        /// The scroll position comes back unchanged; Unity returns it as the user scrolled.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
    }
}
