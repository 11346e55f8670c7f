// Tient lieu du moteur Unity : objets, composants, hiérarchie, copie des prefabs (Instantiate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class SpaceAttribute : Attribute { public SpaceAttribute(float height = 8) { } }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }

    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        internal virtual bool Dead => destroyed;

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.Dead;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!a && !b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => base.Equals(o);
        public override int GetHashCode() => base.GetHashCode();

        public static GameObject Instantiate(GameObject original, Transform parent) => Engine.Clone(original, parent);
        public static void Destroy(Object o) => Engine.Destroy(o);
        /// <summary>
        /// For a component or child object this marks its topmost root as kept, whereas Unity only
        /// honours DontDestroyOnLoad for root GameObjects and their components.
        /// </summary>
        public static void DontDestroyOnLoad(Object o)
        {
            var go = o as GameObject ?? ((Component)o).gameObject;
            while (go.up != null)
                go = go.up;
            go.keep = true;
        }
    }

    public sealed class GameObject : Object
    {
        private static int lastId;
        internal readonly int id = ++lastId;
        internal readonly List<Component> components = new();
        internal readonly List<GameObject> children = new();
        internal GameObject up;
        internal bool keep, asset;

        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => !destroyed && activeSelf && (up == null ? !asset : up.activeInHierarchy);
        public Transform transform => (Transform)components[0];

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            // Every GameObject gets a RectTransform here, where Unity gives a plain Transform.
            Attach(new RectTransform());
            Engine.roots.Add(this);
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb)
                Engine.behaviours.Add(mb);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T();
            Attach(c);
            Engine.Sync(this);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Inactive children are searched too, unlike Unity's default, which skips inactive
        /// objects.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            var c = GetComponent<T>();
            foreach (var child in children)
                if (c == null)
                    c = child.GetComponentInChildren<T>();
            return c;
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            Engine.Sync(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal override bool Dead => destroyed || gameObject.destroyed;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        internal virtual string Describe() => "";
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent => gameObject.up?.transform;
        public Transform GetChild(int index) => gameObject.children[index].transform;

        /// <summary>
        /// worldPositionStays is ignored and localPosition never changes, while Unity adjusts it to
        /// keep the world position when true.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            var go = gameObject;
            if (go.up != null)
                go.up.children.Remove(go);
            else
                Engine.roots.Remove(go);
            go.up = newParent?.gameObject;
            if (go.up != null)
                go.up.children.Add(go);
            else
                Engine.roots.Add(go);
            Engine.Sync(go);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;
        /// <summary>
        /// rect is centred on sizeDelta alone, ignoring the pivot, which Unity takes into account.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;
        public bool enabled { get => isEnabled; set { isEnabled = value; Engine.Sync(gameObject); } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, live;
        internal readonly List<string> gui = new();

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        internal override string Describe() => gui.Count == 0 ? "" : "\n" + string.Join("\n", gui);
    }
}
