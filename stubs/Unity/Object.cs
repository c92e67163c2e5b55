// Stand-in for UnityEngine's object model (Object, GameObject, Component, Transform, MonoBehaviour):
// just the members the app's scripts and the example host call. Not the Unity engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string m_name = string.Empty;
        internal bool destroyed;

        public virtual string name { get { return m_name; } set { m_name = value; } }

        // Like the engine: a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null)) StandInHost.pendingDestroy.Add(obj);
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
        }

        /// <summary>
        /// Clones a GameObject hierarchy (or a component's) as the engine does: every component copied,
        /// fields pointing inside the copied hierarchy re-pointed at the copies, the root named
        /// "name(Clone)" with no parent.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneObject(source, null, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Value is Component c && !(c is Transform)) Repoint(c, map);
            foreach (var mb in map.Values.OfType<MonoBehaviour>()) StandInHost.behaviours.Add(mb);
            return (T)map[original];
        }

        static GameObject CloneObject(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name);
            copy.activeSelf = source.activeSelf;
            map[source] = copy;
            map[source.transform] = copy.transform;
            source.transform.CopyTo(copy.transform);
            if (parent != null) copy.transform.SetParent(parent, false);
            foreach (var c in source.components.Where(c => !(c is Transform)))
            {
                // MemberwiseClone copies every field, serialized or not, and the copy shares any
                // list the original refers to; Unity's clone copies only serialized fields, into
                // new lists.
                var clone = (Component)c.MemberwiseClone();
                clone.m_gameObject = copy;
                if (clone is MonoBehaviour mb) mb.started = false;
                copy.components.Add(clone);
                map[c] = clone;
            }
            foreach (var child in source.transform.children.ToList())
                CloneObject(child.gameObject, copy.transform, map);
            return copy;
        }

        static void Repoint(object target, Dictionary<object, object> map)
        {
            for (Type t = target.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(target);
                    if (value == null) continue;
                    if (map.TryGetValue(value, out object copy)) f.SetValue(target, copy);
                    else if (value is Events.UnityEventBase e) f.SetValue(target, e.CloneFor(map));
                }
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        readonly RectTransform m_transform;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            // Every object gets a RectTransform here; in Unity plain objects get a Transform and
            // only UI objects get a RectTransform.
            m_transform = new RectTransform { m_gameObject = this };
            components.Add(m_transform);
            all.Add(this);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        /// <summary>
        /// Only sets the flag; Unity also runs OnEnable or OnDisable on the object's behaviours
        /// when the change takes effect.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { m_gameObject = this };
            components.Add(c);
            if (c is MonoBehaviour mb) StandInHost.behaviours.Add(mb);
            return c;
        }

        /// <summary>Also finds a component by an interface it implements.</summary>
        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

        /// <summary>
        /// Matches the whole name only; Unity treats a name containing '/' as a path through the
        /// hierarchy.
        /// </summary>
        public static GameObject Find(string name) { return all.FirstOrDefault(g => g.name == name && g.activeInHierarchy); }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }
        public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }
        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    /// <summary>The stand-in host calls its private Start once, then Update every frame while active.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool started;
    }

    /// <summary>Translation-only hierarchy: position is the parents' positions plus localPosition.</summary>
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform m_parent;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        /// <summary>
        /// Kept per object and never combined with the parents' rotations, whereas Unity's rotation
        /// is the world rotation built from the hierarchy.
        /// </summary>
        public Quaternion rotation = Quaternion.identity;

        public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public Vector3 position
        {
            get { return m_parent == null ? localPosition : m_parent.position + localPosition; }
            set { localPosition = m_parent == null ? value : value - m_parent.position; }
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            m_parent?.children.Remove(this);
            m_parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) position = world;
        }

        internal virtual void CopyTo(Transform other)
        {
            other.localPosition = localPosition;
            other.localScale = localScale;
            other.rotation = rotation;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;

        /// <summary>
        /// The size is sizeDelta whatever the anchors; in Unity that holds only when the anchors
        /// coincide.
        /// </summary>
        public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }

        internal override void CopyTo(Transform other)
        {
            base.CopyTo(other);
            var r = (RectTransform)other;
            r.sizeDelta = sizeDelta;
            r.pivot = pivot;
            r.anchoredPosition = anchoredPosition;
        }
    }
}
