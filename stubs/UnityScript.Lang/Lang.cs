// Replacement of the UnityScript runtime types the scripts call (UnityScript.Lang): the untyped Array,
// the parseInt built-in and the dynamic call, which hands on to Boo.Lang's RuntimeServices.
using System.Collections;
using System.Globalization;
using Boo.Lang.Runtime;

namespace UnityScript.Lang
{
    public class Array : IEnumerable
    {
        readonly ArrayList m_items = new ArrayList();
        public int length { get { return m_items.Count; } }
        public object this[int index] { get { return m_items[index]; } set { m_items[index] = value; } }
        public void push(object value) { m_items.Add(value); }
        public IEnumerator GetEnumerator() { return m_items.GetEnumerator(); }
    }

    public static class UnityBuiltins
    {
        // Reads the leading whole number of the text, as the built-in does; text with none gives 0.
        static string Leading(string value)
        {
            value = (value ?? "").Trim();
            int i = 0;
            if (i < value.Length && (value[i] == '-' || value[i] == '+')) i++;
            while (i < value.Length && char.IsDigit(value[i])) i++;
            return value.Substring(0, i);
        }

        public static int parseInt(string value)
        {
            int result;
            return int.TryParse(Leading(value), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out result) ? result : 0;
        }
    }

    public static class UnityRuntimeServices
    {
        public static object Invoke(object target, string name, object[] args, System.Type scriptBaseType)
        {
            return RuntimeServices.Invoke(target, name, args);
        }
    }
}
