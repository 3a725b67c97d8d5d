// Stand-in for Unity's GameObject: components, activation (Awake/OnEnable/OnDisable as Unity sends them), tags, layers and finds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal int sceneHandle;
        [NonSerialized] bool active = true;
        [NonSerialized] bool isAsset;
        [NonSerialized] internal readonly int order;
        [NonSerialized] Transform tr;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool register)
        {
            this.name = name;
            sceneHandle = SceneManagement.SceneManager.ActiveHandle;
            tr = new Transform();
            tr.Attach(this);
            components.Add(tr);
            order = StandIn.Register(this);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        /// <summary>
        /// This stub accepts any tag string; Unity throws a UnityException when the tag is not
        /// defined in its tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// This stub accepts any int; Unity rejects layers outside 0 to 31 with a logged error.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && active && (tr.parent == null ? !isAsset : tr.parent.gameObject.activeInHierarchy);

        /// <summary>Takes the hierarchy out of the scene, as a prefab asset stands outside it: not found, not updated, inactive in hierarchy; its clones are live.</summary>
        internal void MakeAsset()
        {
            if (isAsset || tr.parent != null) return;
            bool before = activeInHierarchy;
            isAsset = true;
            sceneHandle = 0;
            StandIn.ActivationChanged(this, before);
            foreach (var t in GetComponentsInChildren<Transform>(true)) StandIn.Unregister(t.gameObject);
        }

        public void SetActive(bool value)
        {
            // A destroyed object ignores SetActive in this stub; Unity throws a
            // MissingReferenceException instead.
            if (active == value || destroyed) return;
            bool before = activeInHierarchy;
            active = value;
            StandIn.ActivationChanged(this, before);
        }
        internal void SetActiveSilently(bool value) => active = value;

        // Components.
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                // A Transform subclass (RectTransform) takes the place of the Transform, as in Unity.
                if (type.IsInstanceOfType(tr)) return tr;
                var nt = (Transform)Activator.CreateInstance(type, true);
                nt.Attach(this);
                tr.MoveTo(nt);
                components[components.IndexOf(tr)] = nt;
                tr.destroyed = true;
                tr = nt;
                return nt;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            StandIn.ComponentAdded(c);
            return c;
        }
        internal void AddClonedComponent(Component c)
        {
            if (c is Transform t) { t.Attach(this); tr.MoveTo(t); tr.destroyed = true; components[0] = t; tr = t; return; }
            c.Attach(this);
            components.Add(c);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive) => InChildren(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        public Component GetComponentInParent(Type type) => InParent(type, false).FirstOrDefault();

        /// <summary>As Unity: the object called on is always searched; below it, inactive objects only with includeInactive.</summary>
        IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            foreach (var c in GetComponents(type)) yield return c;
            foreach (var child in tr.children.ToArray())
                if (includeInactive || child.gameObject.activeSelf)
                    foreach (var c in child.gameObject.InChildren(type, includeInactive)) yield return c;
        }
        IEnumerable<Component> InParent(Type type, bool includeInactive)
        {
            for (Transform t = tr; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.GetComponents(type)) yield return c;
        }

        // Messages sent by name, as Unity's SendMessage does.
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && !c.destroyed && true) any |= StandIn.Message(mb, methodName, value == null ? new object[0] : new[] { value });
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // Finds over live objects.
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (var go in StandIn.AllGameObjects())
                    if (go.tr.parent == null && go.activeInHierarchy && go.name == rootName)
                    {
                        var found = slash < 0 ? go.tr : go.tr.Find(path.Substring(slash + 1));
                        if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                    }
                return null;
            }
            return StandIn.AllGameObjects().FirstOrDefault(go => go.activeInHierarchy && go.name == name);
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// A tag that is not defined gives null here and an empty array below, unlike Unity, which
        /// throws a UnityException for it.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => StandIn.AllGameObjects().FirstOrDefault(go => go.activeInHierarchy && go.tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => StandIn.AllGameObjects().Where(go => go.activeInHierarchy && go.tag == tag).ToArray();

        // Destruction: OnDisable, OnDestroy, children first, then out of the parent.
        internal void DestroyNow()
        {
            if (destroyed) return;
            bool wasActive = activeInHierarchy;
            foreach (var child in tr.children.ToArray()) child.gameObject.DestroyNow();
            foreach (var c in components.ToArray()) StandIn.ComponentGone(c, wasActive);
            if (tr.parent != null) tr.parent.children.Remove(tr);
            destroyed = true;
            foreach (var c in components) c.destroyed = true;
            StandIn.Unregister(this);
        }
        internal void RemoveComponentNow(Component c)
        {
            if (c.destroyed || !components.Contains(c)) return;
            StandIn.ComponentGone(c, activeInHierarchy);
            components.Remove(c);
            c.destroyed = true;
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Component : Object
    {
        [NonSerialized] GameObject owner;
        [NonSerialized] internal bool awoken, enableSent, started, startPending;
        internal void Attach(GameObject go) { owner = go; }

        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public string tag { get => owner.tag; set => owner.tag = value; }
        public bool CompareTag(string tag) => owner.tag == tag;

        public T GetComponent<T>() => owner.GetComponent<T>();
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public void SendMessage(string methodName, object value) => owner.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        [NonSerialized] bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                // Setting enabled on a destroyed component does nothing in this stub; Unity throws
                // a MissingReferenceException instead.
                if (isEnabled == value || destroyed) return;
                isEnabled = value;
                StandIn.EnabledChanged(this);
            }
        }
        internal void SetEnabledSilently(bool value) => isEnabled = value;
        public bool isActiveAndEnabled => !destroyed && isEnabled && gameObject != null && gameObject.activeInHierarchy;
    }
}
