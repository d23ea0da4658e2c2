// The commands the example reads, one a line: wait, key, hold, click, type, slide, screen, show, set, send, quit.
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Reads one text command at a time and drives the game through Host. Commands that change the
    /// game advance at least one frame afterwards, so their effect is visible to the next command.
    /// `screen` and `show` only print and advance nothing.
    /// </summary>
    public class Commands
    {
        // Frames follow the wall clock; the tests run them at once.
        public bool paced = true;

        /// <summary>
        /// Returns false only for `quit`. Parse failures of the four listed exception kinds print
        /// the line and return true, so reading goes on. Other exception types leave this method.
        /// </summary>
        public bool Run(string line)
        {
            try { return Execute(line); }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is InvalidCastException)
            {
                Console.WriteLine("cannot read: " + line);
                return true;
            }
        }

        bool Execute(string line)
        {
            // After trimming, the line splits at its first space only. For example, "hold up+right
            // 1.5" gives "hold" and "up+right 1.5". A blank line gives the empty word, which is
            // skipped.
            string[] words = line.Trim().Split(new[] { ' ' }, 2);
            string rest = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "": return true;
                case "quit": return false;
                case "wait": Wait(Number(rest)); break;
                // The key stays down for exactly one frame and is released in the next one. An
                // unknown name is still pressed as KeyCode.None after Key prints its message.
                case "key":
                    KeyCode key = Key(rest);
                    Host.Press(key);
                    Host.Frame();
                    Host.Release(key);
                    Host.Frame();
                    break;
                case "hold":
                    // Keys held together, as "up+right".
                    int space = rest.LastIndexOf(' ');
                    // Everything before the last space is the key list, split on '+'. For
                    // "up+right 1.5" the space is at index 8, giving keys "up" and "right" and the
                    // duration "1.5". With no space, the index is -1, the key list is empty and
                    // the whole rest is read as the number.
                    KeyCode[] held = Array.ConvertAll(rest.Substring(0, Math.Max(space, 0)).Split('+'), Key);
                    // Every key is pressed before Wait runs, so all of them stay down through
                    // every waited frame. One extra frame after the release lets the release be
                    // seen.
                    foreach (KeyCode k in held) Host.Press(k);
                    Wait(Number(rest.Substring(space + 1)));
                    foreach (KeyCode k in held) Host.Release(k);
                    Host.Frame();
                    break;
                case "click":
                    if (!Host.Click(rest)) Console.WriteLine("nothing to click: " + rest);
                    Host.Frame();
                    break;
                case "type":
                    if (!Host.Type(rest)) Console.WriteLine("no text field on the screen");
                    Host.Frame();
                    break;
                case "slide":
                    string[] slider = rest.Split(' ');
                    // Expects "N VALUE", such as "slide 0 0.5". A missing value throws
                    // IndexOutOfRangeException, which Run reports.
                    if (!Host.Slide(int.Parse(slider[0]), Number(slider[1]))) Console.WriteLine("no slider " + slider[0]);
                    Host.Frame();
                    break;
                case "screen":
                    Console.WriteLine("--- screen (" + Host.level + ", " + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + " s) ---");
                    foreach (string drawn in Host.screen) Console.WriteLine(drawn);
                    break;
                case "show": Show(rest); break;
                case "set":
                    Set(rest);
                    Host.Frame();
                    break;
                case "send":
                    // Splits into at most three parts, so the argument may hold spaces. A line
                    // with only an object name fails on `call[1]` and is reported by Run.
                    string[] call = rest.Split(new[] { ' ' }, 3);
                    GameObject target = GameObject.Find(call[0]);
                    if (target == null) Console.WriteLine("no object " + call[0]);
                    else if (call.Length > 2) target.SendMessage(call[1], call[2]);
                    else target.SendMessage(call[1]);
                    Host.Frame();
                    break;
                default:
                    Console.WriteLine("commands: wait SECONDS | key NAME | hold NAME[+NAME] SECONDS | click TEXT | type TEXT | slide N VALUE | screen | show /PATH | set /PATH SCRIPT.FIELD VALUE | send OBJECT METHOD ARG | quit");
                    break;
            }
            return true;
        }

        /// <summary>
        /// The invariant culture makes "1.5" read the same under any system locale.
        /// </summary>
        static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }

        static KeyCode Key(string name)
        {
            KeyCode key = Host.Key(name);
            if (key == KeyCode.None) Console.WriteLine("no key " + name);
            return key;
        }

        /// <summary>
        /// The frame count is rounded from the time. With a 0.02 s frame, 1 s gives 50 frames, and
        /// anything under 0.01 s gives none. When paced, each frame sleeps until i frames' worth of
        /// time has passed on the stopwatch. For example, if frame 1 took 5 ms, it sleeps 15 ms. A
        /// slow frame shortens later sleeps instead of adding delay.
        /// </summary>
        void Wait(float seconds)
        {
            var clock = Stopwatch.StartNew();
            int frames = (int)Math.Round(seconds / Time.deltaTime);
            for (int i = 1; i <= frames; i++)
            {
                Host.Frame();
                int due = (int)(i * Time.deltaTime * 1000 - clock.ElapsedMilliseconds);
                if (paced && due > 0) Thread.Sleep(due);
            }
        }

        // The object's place, active flag and its scripts' public fields.
        static void Show(string path)
        {
            GameObject g = Host.Find(path);
            if (g == null)
            {
                Console.WriteLine("no object " + path);
                return;
            }
            // The velocity is added only when the object has a rigidbody.
            Console.WriteLine(path + " active=" + g.active + " position=" + g.transform.position + " rotation=" + g.transform.eulerAngles +
                (g.rigidbody ? " velocity=" + g.rigidbody.velocity : ""));
            foreach (MonoBehaviour script in Host.Scripts(g))
            {
                Console.WriteLine("  " + script.GetType().Name + (script.enabled ? "" : " (disabled)"));
                // Only public instance fields are listed. Each value goes through Format.
                foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                    Console.WriteLine("    " + f.Name + " = " + Format(f.GetValue(script)));
            }
        }

        // A public field of a script on the object set as the engine's inspector does while the game runs: a number,
        // true/false or an enum name. The path may hold spaces; the last two words are SCRIPT.FIELD and VALUE.
        static void Set(string text)
        {
            // The text splits on single spaces. For "/Game GameMaster.m_speed 3", the path is
            // "/Game", the member is GameMaster.m_speed and the value is "3". A single word makes
            // the Join count -1, which throws an ArgumentException that Run reports.
            string[] words = text.Split(' ');
            string path = string.Join(" ", words, 0, words.Length - 2), value = words[words.Length - 1];
            string[] member = words[words.Length - 2].Split('.');
            GameObject g = Host.Find(path);
            // Each lookup runs only if the one before it succeeded. The script is the first one
            // whose type name matches exactly.
            MonoBehaviour script = g ? Host.Scripts(g).Find(s => s.GetType().Name == member[0]) : null;
            FieldInfo f = script ? script.GetType().GetField(member[1], BindingFlags.Instance | BindingFlags.Public) : null;
            if (!g) Console.WriteLine("no object " + path);
            else if (!script) Console.WriteLine("no script " + member[0] + " on " + path);
            else if (f == null) Console.WriteLine("no field " + member[1] + " in " + member[0]);
            else
            {
                // Enum fields take a member name. Other fields go through Convert.ChangeType with
                // the invariant culture, so "0.5" becomes a float and "true" a bool. Types that
                // Convert cannot reach throw InvalidCastException, reported by Run. The value
                // printed afterwards is read back from the field.
                f.SetValue(script, f.FieldType.IsEnum ? Enum.Parse(f.FieldType, value) : Convert.ChangeType(value, f.FieldType, CultureInfo.InvariantCulture));
                Console.WriteLine(path + " " + member[0] + "." + member[1] + " = " + Format(f.GetValue(script)));
            }
        }

        /// <summary>
        /// Formats a value as text. Unity objects print their name, or "null" when they compare
        /// false. Strings are tested before IEnumerable because a string is a sequence of chars.
        /// Other sequences recurse, so a float array {9, 6.5} prints as "[9, 6.5]".
        /// </summary>
        static string Format(object value)
        {
            if (value == null) return "null";
            if (value is UnityEngine.Object o) return o ? o.name : "null";
            if (value is string || !(value is IEnumerable list)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            var items = new System.Collections.Generic.List<string>();
            foreach (object item in list) items.Add(Format(item));
            return "[" + string.Join(", ", items) + "]";
        }
    }
}
