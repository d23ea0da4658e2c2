// Stand-in for the engine's scene graph (UnityEngine): objects, game objects, components, transforms and
// scripts, with the engine's null test for destroyed objects, lookups by name and type, messages and copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Destroy only queues an object with a due time; the frame loop's DestroyDue takes the entries
    /// that are due, and DestroyNow marks them, children first, so that the bool and == tests then
    /// treat them as null. Instantiate clones a whole hierarchy through a map from each source
    /// object to its copy, which CopyFields uses to point copied references at the copies, and then
    /// wakes the copy. Scripts learn of state changes only through Call and Receive, which find
    /// methods by name with reflection.
    /// </summary>
    public class Object
    {
        static int s_nextId = 1;
        static readonly List<KeyValuePair<Object, float>> s_pendingDestroy = new List<KeyValuePair<Object, float>>();
        internal static readonly List<GameObject> s_kept = new List<GameObject>();

        readonly int m_id = s_nextId++;
        string m_name = "";
        internal bool m_destroyed;

        public virtual string name { get { return m_name; } set { m_name = value; } }

        static bool IsNull(Object o) { return (object)o == null || o.m_destroyed; }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public static bool operator ==(Object a, Object b) { return IsNull(a) ? IsNull(b) : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object other ? this == other : o == null && IsNull(this); }
        public override int GetHashCode() { return m_id; }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        // The copy wakes in its place.
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object copy = Clone(original);
            Transform t = copy is GameObject go ? go.transform : ((Component)copy).transform;
            t.position = position;
            t.rotation = rotation;
            t.gameObject.WakeAll();
            return copy;
        }

        // Destroyed at the end of the frame, or once t seconds have passed.
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj)) s_pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        // Called by the frame loop at the end of each frame.
        internal static void DestroyDue()
        {
            var due = s_pendingDestroy.FindAll(p => p.Value <= Time.time);
            s_pendingDestroy.RemoveAll(p => p.Value <= Time.time);
            foreach (var p in due) DestroyNow(p.Key);
        }

        /// <summary>
        /// Unity sends OnDisable and OnDestroy to the woken scripts of an object it destroys; this
        /// stub calls no script method here and only marks and detaches the objects.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.Children()) DestroyNow(child.gameObject);
                foreach (Component c in go.m_components.ToArray()) c.m_destroyed = true;
                go.transform.SetParentKeepLocal(null);
                go.m_destroyed = true;
                GameObject.s_all.Remove(go);
                s_kept.Remove(go);
            }
            else if (obj is Component c && !(obj is Transform))
            {
                c.gameObject.m_components.Remove(c);
                c.m_destroyed = true;
            }
            else obj.m_destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if (go && !s_kept.Contains(go.transform.root.gameObject)) s_kept.Add(go.transform.root.gameObject);
        }

        // Copies the whole hierarchy; references inside the copy point at the copied objects.
        static Object Clone(Object original)
        {
            GameObject source = original is Component c ? c.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneHierarchy(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
            return map[original];
        }

        static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.m_active = source.m_active;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.m_components)
            {
                if (c is Transform) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.Children())
                CloneHierarchy(child.gameObject, map).transform.SetParentKeepLocal(copy.transform);
            return copy;
        }

        // Scripts keep their public fields, as the engine saves them; the engine's own components keep all
        // their state.
        static void CopyFields(Object source, Object copy, Dictionary<Object, Object> map)
        {
            bool engine = source.GetType().Assembly == typeof(Object).Assembly;
            for (Type t = source.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(engine || f.IsPublic || t == typeof(Behaviour))) continue;
                    f.SetValue(copy, Remap(f.GetValue(source), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object copy) ? copy : o;
            if (value is System.Array array)
            {
                var a = (System.Array)array.Clone();
                for (int i = 0; i < a.Length; i++) a.SetValue(Remap(a.GetValue(i), map), i);
                return a;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var l = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) l.Add(Remap(item, map));
                return l;
            }
            return value;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_all = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_active = true;
        internal bool m_prefab;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            s_all.Add(this);
        }

        internal void Attach(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
        }

        public Transform transform { get { return (Transform)m_components[0]; } }
        public GameObject gameObject { get { return this; } }

        // Activating an object wakes its scripts; deactivating it disables them.
        public bool active
        {
            get { return m_active; }
            set
            {
                if (m_active == value) return;
                m_active = value;
                if (m_prefab) return;
                if (value) Wake();
                else foreach (Component c in m_components.ToArray())
                        if (c is MonoBehaviour s && s.m_awoken && s.enabled) s.Call("OnDisable");
            }
        }

        // Scripts that never woke get Main (where a script has one) and Awake; enabled ones get OnEnable.
        internal void Wake()
        {
            foreach (Component c in m_components.ToArray())
            {
                if (!(c is MonoBehaviour s) || s.m_destroyed) continue;
                if (!s.m_awoken)
                {
                    s.m_awoken = true;
                    s.Call("Main");
                    s.Call("Awake");
                }
                if (s.enabled) s.Call("OnEnable");
            }
        }

        // Wakes a new hierarchy: every active object in it.
        internal void WakeAll()
        {
            if (m_active) Wake();
            foreach (Transform child in transform.Children()) child.gameObject.WakeAll();
        }

        public void SetActiveRecursively(bool state)
        {
            active = state;
            foreach (Transform child in transform.Children()) child.gameObject.SetActiveRecursively(state);
        }

        public T GetComponent<T>() where T : Component { return GetComponent(typeof(T)) as T; }
        public Component GetComponent(Type type) { return m_components.Find(c => type.IsInstanceOfType(c)); }
        public Component GetComponent(string type) { return m_components.Find(c => c.GetType().Name == type); }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        /// <summary>
        /// In Unity a script added to an active object gets Awake and OnEnable at once; this stub
        /// only attaches it, so an added MonoBehaviour stays unwoken until Wake runs, for example
        /// when its object is next activated.
        /// </summary>
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            return c;
        }

        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public GUIText guiText { get { return GetComponent<GUIText>(); } }

        public void SendMessage(string methodName) { SendMessage(methodName, null); }
        public void SendMessage(string methodName, object value)
        {
            if (!Receive(methodName, value)) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null); }
        public void SendMessageUpwards(string methodName, object value)
        {
            bool received = false;
            for (Transform t = transform; t != null; t = t.parent)
                received |= t.gameObject.Receive(methodName, value);
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // Calls the method of that name, private ones included, on every script of an active object;
        // a method with no parameter is called when an argument is given.
        internal bool Receive(string methodName, object value)
        {
            if (!m_active) return false;
            bool received = false;
            foreach (Component c in m_components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.m_destroyed) continue;
                MethodInfo best = null;
                for (Type t = c.GetType(); t != null && best == null; t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == methodName && m.GetParameters().Length <= 1 && (best == null || m.GetParameters().Length == (value != null ? 1 : 0)))
                            best = m;
                if (best == null) continue;
                received = true;
                object[] args = best.GetParameters().Length == 0 ? new object[0] : new[] { value };
                try { best.Invoke(c, args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
            return received;
        }

        public static GameObject Find(string name)
        {
            if (!name.Contains("/"))
                return s_all.Find(g => g.m_active && g.name == name);
            string[] parts = name.Split('/');
            bool rooted = name.StartsWith("/");
            int first = rooted ? 1 : 0;
            foreach (GameObject g in s_all.ToArray())
            {
                if (!g.m_active || g.name != parts[first] || (rooted && g.transform.parent != null)) continue;
                Transform t = g.transform;
                for (int i = first + 1; t != null && i < parts.Length; i++)
                    t = t.Children().Find(c => c.gameObject.m_active && c.name == parts[i]);
                if (t != null) return t.gameObject;
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }
        public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }
        public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
        public bool active { get { return m_gameObject.active; } set { m_gameObject.active = value; } }

        public T GetComponent<T>() where T : Component { return m_gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
        public Component GetComponent(string type) { return m_gameObject.GetComponent(type); }

        public Rigidbody rigidbody { get { return m_gameObject.rigidbody; } }
        public Collider collider { get { return m_gameObject.collider; } }
        public Renderer renderer { get { return m_gameObject.renderer; } }
        public AudioSource audio { get { return m_gameObject.audio; } }
        public Animation animation { get { return m_gameObject.animation; } }
        public NetworkView networkView { get { return m_gameObject.networkView; } }
        public Camera camera { get { return m_gameObject.camera; } }
        public GUIText guiText { get { return m_gameObject.guiText; } }

        public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_gameObject.SendMessage(methodName, value); }
        public void SendMessageUpwards(string methodName, object value) { m_gameObject.SendMessageUpwards(methodName, value); }
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;
        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                EnabledChanged();
            }
        }
        internal virtual void EnabledChanged() { }
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> s_methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        internal bool m_awoken, m_started;

        public static void print(object message) { Debug.Log(message); }

        internal override void EnabledChanged()
        {
            if (m_awoken && gameObject.m_active && !gameObject.m_prefab) Call(enabled ? "OnEnable" : "OnDisable");
        }

        // Calls the script's method of that name without parameters, private ones included; a throw is logged.
        internal void Call(string method)
        {
            var key = new KeyValuePair<Type, string>(GetType(), method);
            MethodInfo m;
            if (!s_methods.TryGetValue(key, out m))
            {
                for (Type t = GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_methods[key] = m;
            }
            if (m == null) return;
            try { m.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }

    public class Transform : Component, IEnumerable
    {
        Transform m_parent;
        readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 localPosition;
        internal Quaternion localRotation = Quaternion.identity;
        internal Vector3 localScale = new Vector3(1, 1, 1);

        internal List<Transform> Children() { return new List<Transform>(m_children); }
        public IEnumerator GetEnumerator() { return Children().GetEnumerator(); }

        // Setting the parent keeps the world position and rotation, as the engine does.
        public Transform parent
        {
            get { return m_parent; }
            // Unity keeps the world scale as well when the parent changes; this setter leaves
            // localScale as it is, so a child moved under a scaled parent changes its size.
            set
            {
                Vector3 p = position;
                Quaternion r = rotation;
                SetParentKeepLocal(value);
                position = p;
                rotation = r;
            }
        }

        internal void SetParentKeepLocal(Transform parent)
        {
            if (m_parent != null) m_parent.m_children.Remove(this);
            m_parent = parent;
            if (parent != null) parent.m_children.Add(this);
        }

        internal Transform root { get { return m_parent == null ? this : m_parent.root; } }

        public Vector3 position
        {
            get { return m_parent == null ? localPosition : m_parent.TransformPoint(localPosition); }
            set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? localRotation : m_parent.rotation * localRotation; }
            set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        internal Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
            return m_parent == null ? v : m_parent.TransformPoint(v);
        }

        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = m_parent == null ? p : m_parent.InverseTransformPoint(p);
            v = Quaternion.Inverse(localRotation) * (v - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public void Rotate(float x, float y, float z) { localRotation = localRotation * Quaternion.Euler(x, y, z); }
        public void Rotate(Vector3 euler) { Rotate(euler, Space.Self); }
        public void Rotate(Vector3 euler, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(euler);
            if (relativeTo == Space.Self) localRotation = localRotation * q;
            else rotation = q * rotation;
        }

        public void LookAt(Transform target) { LookAt(target.position); }
        public void LookAt(Vector3 point) { rotation = Quaternion.LookRotation(point - position, Vector3.up); }

        // Children by name or path, inactive ones too; a leading "/" starts at the root.
        public Transform Find(string name)
        {
            if (name.StartsWith("/")) return FromRoot(name.Substring(1));
            Transform cur = this;
            foreach (string part in name.Split('/'))
            {
                cur = cur.m_children.Find(c => c.name == part);
                if (cur == null) return null;
            }
            return cur;
        }

        // A path whose first part names a root object, inactive ones too.
        internal static Transform FromRoot(string path)
        {
            string[] parts = path.Split(new[] { '/' }, 2);
            foreach (GameObject g in GameObject.s_all.ToArray())
                if (g.transform.m_parent == null && g.name == parts[0])
                {
                    Transform t = parts.Length == 1 ? g.transform : g.transform.Find(parts[1]);
                    if (t != null) return t;
                }
            return null;
        }
    }

    public enum Space { World = 0, Self = 1 }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RPC : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }
}
