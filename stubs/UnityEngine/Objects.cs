// Stand-in for Unity's object model: GameObject hierarchy, components, Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    /// <summary>
    /// Unlike Unity, this Object has no == override, so a destroyed object does not compare equal
    /// to null; only the destroyed flag records that it was destroyed.
    /// </summary>
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            var go = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            var clone = go.CloneTree(map);
            clone.name = go.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
            clone.transform.SetParent(parent, worldPositionStays);
            return (T)map[original];
        }

        // Public and [SerializeField] fields are copied; references into the cloned hierarchy point at the clones.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly)
                        f.SetValue(to, Remap(f.GetValue(from), map));
        }

        internal static object Remap(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case Object o: return map.TryGetValue(o, out var c) ? c : o;
                case Events.UnityEventBase e: return e.Clone(map);
                case Array a:
                    var na = (Array)a.Clone();
                    for (int i = 0; i < a.Length; i++) na.SetValue(Remap(a.GetValue(i), map), i);
                    return na;
                case IList l when v.GetType().IsGenericType:
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) nl.Add(Remap(x, map));
                    return nl;
                default: return v;
            }
        }

        /// <summary>
        /// Destruction happens at once here, while Unity's Destroy waits until the end of the
        /// current frame.
        /// </summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (obj == null || obj.destroyed) return;
            var go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go == null) return;
            if (go.activeInHierarchy) go.Deactivate();
            foreach (var g in go.Tree())
            {
                g.destroyed = true;
                foreach (var c in g.components) c.destroyed = true;
            }
            go.transform.SetParent(null, false);
            Scene.roots.Remove(go);
        }

        public override string ToString() => name;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        public Transform transform { get; }

        /// <summary>
        /// Unity names a new GameObject "New Game Object" by default; this stub uses "GameObject".
        /// </summary>
        public GameObject(string name = "GameObject")
        {
            this.name = name;
            // Every object gets a RectTransform here, whereas Unity gives a plain Transform to
            // objects that are not UI elements.
            transform = new RectTransform();
            transform.gameObject = this;
            components.Add(transform);
            Scene.roots.Add(this);
        }

        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == active) return;
            bool was = activeInHierarchy;
            if (!value && was) Deactivate();
            active = value;
            if (value && activeInHierarchy) Host.Activate(this);
        }

        internal void Deactivate() => Host.Deactivate(this);

        /// <summary>Host side: adds a component as the scene loader does; an active object wakes it at once.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T();
            c.gameObject = this;
            CreateEvents(c);
            components.Add(c);
            if (activeInHierarchy) Host.Wake(c);
            return c;
        }

        // As Unity's serializer does, a serialized event field is never null.
        static void CreateEvents(Component c)
        {
            for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType) && f.GetValue(c) == null
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                        f.SetValue(c, Activator.CreateInstance(f.FieldType));
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => ActiveTree(this, true).SelectMany(g => g.components.OfType<T>()).ToArray();

        static IEnumerable<GameObject> ActiveTree(GameObject g, bool self)
        {
            if (!self && !g.activeSelf) yield break;
            yield return g;
            foreach (var c in g.transform.children.ToList())
                foreach (var x in ActiveTree(c.gameObject, false)) yield return x;
        }

        internal IEnumerable<GameObject> Tree() => new[] { this }.Concat(transform.children.ToList().SelectMany(c => c.gameObject.Tree()));

        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            var g = new GameObject(name) { active = active };
            Scene.roots.Remove(g);
            map[this] = g;
            map[transform] = g.transform;
            foreach (var c in components.Skip(1))
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.gameObject = g;
                g.components.Add(n);
                map[c] = n;
            }
            foreach (var child in transform.children)
            {
                var cc = child.gameObject.CloneTree(map);
                cc.transform.parentT = g.transform;
                g.transform.children.Add(cc.transform);
            }
            return g;
        }

        public static GameObject Find(string name)
        {
            var parts = name.Trim('/').Split('/');
            foreach (var root in Scene.roots.ToList())
                foreach (var g in ActiveTree(root, false))
                    if (g.name == parts[0])
                    {
                        var t = parts.Length == 1 ? g.transform : g.transform.Find(string.Join("/", parts.Skip(1)));
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public override string ToString() => gameObject?.name;
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent => parentT;

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            if (parentT != null) parentT.children.Remove(this); else Scene.roots.Remove(gameObject);
            parentT = p;
            if (p != null) p.children.Add(this); else if (!gameObject.destroyed) Scene.roots.Add(gameObject);
            bool now = gameObject.activeInHierarchy;
            if (was && !now) Host.Deactivate(gameObject);
            if (!was && now) Host.Activate(gameObject);
        }

        /// <summary>
        /// A root object is left where it is, whereas Unity moves it to the front of the scene's
        /// root order.
        /// </summary>
        public void SetAsFirstSibling()
        {
            if (parentT == null) return;
            parentT.children.Remove(this);
            parentT.children.Insert(0, this);
        }

        /// <summary>Direct child by name, active or not; a path "a/b" walks down.</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }
        public Vector2 sizeDelta;
        public Vector2 offsetMax;
        public Vector2 offsetMin;
        /// <summary>
        /// Unlike Unity, the rect ignores anchors, pivot and the parent's size: it sits at the
        /// origin with sizeDelta as its size, so sizeDelta (100, 40) gives a 100 by 40 rect.
        /// </summary>
        public Rect rect => new Rect(0, 0, sizeDelta.x, sizeDelta.y);

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            // Only the size is set; inset is ignored and no anchors move, unlike Unity.
            if (edge == Edge.Left || edge == Edge.Right) sizeDelta.x = size; else sizeDelta.y = size;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field: changing it calls no OnEnable or OnDisable, as Unity would.
        /// </summary>
        public bool enabled = true;
    }

    internal static class Scene
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
    }
}
