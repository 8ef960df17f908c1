// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject and the inspector attributes). Own code, written from what
// the scripts call: Unity's null, end-of-frame Destroy, Instantiate cloning a GameObject tree,
// FindObjectOfType(s), DontDestroyOnLoad and serialized defaults on AddComponent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal static int next_id;
        readonly int instance_id = ++next_id;
        string object_name = "";
        internal bool destroyed;

        public virtual string name { get { return object_name; } set { object_name = value; } }

        public int GetInstanceID() { return instance_id; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }

        public override int GetHashCode() { return instance_id; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { World.Destroy(obj); }

        public static void DestroyImmediate(Object obj) { World.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.scene_data = SceneData.dont_destroy;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)World.Clone(original, null, true); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)World.Clone(original, parent, false); }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var c in World.FindAll(typeof(T))) return (T)c;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var c in World.FindAll(typeof(T))) list.Add((T)c);
            return list.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData scene_data;
        bool active_self = true;

        public int layer;
        /// <summary>
        /// Any string can be stored here, while Unity throws when a tag that is not defined is set.
        /// </summary>
        public string tag = "Untagged";

        public GameObject(string name = "New Game Object", params Type[] types)
        {
            this.name = name;
            scene_data = SceneData.Current;
            World.objects.Add(this);
            bool rect = Array.IndexOf(types, typeof(RectTransform)) >= 0;
            Attach(rect ? new RectTransform() : new Transform());
            foreach (var t in types)
                if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
            World.OnCreated(this);
        }

        public Transform transform { get; private set; }

        public GameObject gameObject { get { return this; } }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            if (c is Transform t)
            {
                if (transform != null) { t.TakeOver(transform); components[0] = t; }
                else components.Add(t);
                transform = t;
            }
            else components.Add(c);
            if (c is MonoBehaviour mb) World.behaviours.Add(mb);
        }

        public bool activeSelf { get { return active_self; } }

        public bool activeInHierarchy
        {
            get { return active_self && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (value == active_self) return;
            bool was = activeInHierarchy;
            active_self = value;
            if (was != activeInHierarchy) World.OnActiveChanged(this, !was);
        }

        public Scene scene { get { return new Scene(transform.root.gameObject.scene_data); } }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            Serializer.FillDefaults(c);
            Attach(c);
            World.OnAdded(c);
            return c;
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent(typeof(T));
                if (c != null) return (T)(object)c;
            }
            return default(T);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            GetComponentsInChildren(list, includeInactive);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results, bool includeInactive = false)
        {
            results.Clear();
            foreach (var go in World.Tree(this))
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (var c in go.components) if (!c.destroyed && c is T t) results.Add(t);
            }
        }

        internal void MarkDestroyed() { destroyed = true; }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(List<T> results) { gameObject.GetComponentsInChildren(results); }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (value == m_Enabled) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb) World.OnEnabledChanged(mb);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, on_enabled;

        public Coroutine StartCoroutine(IEnumerator routine) { return World.StartCoroutine(this, routine); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine((IEnumerator)World.FindMethod(GetType(), methodName).Invoke(this, null)); }

        public void StopCoroutine(Coroutine routine) { World.StopCoroutines(this, c => c == routine); }

        public void StopCoroutine(IEnumerator routine) { World.StopCoroutines(this, c => c.root == routine); }

        /// <summary>
        /// Stops every coroutine on this behaviour whose iterator came from the named method,
        /// however it was started. Unity stops only coroutines that were started with the string
        /// overload.
        /// </summary>
        public void StopCoroutine(string methodName)
        {
            World.StopCoroutines(this, c => c.root.GetType().Name.StartsWith("<" + methodName + ">"));
        }

        public void StopAllCoroutines() { World.StopCoroutines(this, c => true); }

        public void Invoke(string methodName, float time) { World.invokes.Add(new World.PendingInvoke(this, methodName, Time.time + time)); }

        public void CancelInvoke(string methodName) { World.invokes.RemoveAll(i => i.owner == this && i.method == methodName); }
    }

    /// <summary>
    /// This stub has no CreateInstance, and new works without complaint. Unity expects
    /// ScriptableObject.CreateInstance and warns when one is made with new.
    /// </summary>
    public class ScriptableObject : Object
    {
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waiting;
        internal float wait_until;
        internal int wait_frame;
        internal int wait_fixed_step;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    public sealed class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    public sealed class TextAreaAttribute : PropertyAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}
