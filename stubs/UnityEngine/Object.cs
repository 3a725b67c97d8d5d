// Stand-in for Unity's Object: names, the "destroyed equals null" rule, Instantiate as a deep copy, Destroy and the scene-wide finds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{

    public class Object
    {
        static int nextId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] readonly int instanceId = ++nextId;
        [NonSerialized] string objectName = "";

        /// <summary>
        /// Nothing here checks destroyed, so a destroyed object still gives and takes a name; Unity
        /// throws a MissingReferenceException when the name of a destroyed object is read or set.
        /// </summary>
        public string name
        {
            get => this is Component c ? (c.gameObject != null ? c.gameObject.name : "") : objectName;
            set { if (this is Component c && c.gameObject != null) c.gameObject.name = value; else objectName = value; }
        }
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        // Instantiate: a deep copy of the hierarchy (see Cloner), activated as Unity does.
        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);

        /// <summary>Destroys at the end of the frame (or after t seconds of scaled time).</summary>
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            StandIn.ScheduleDestroy(obj, t);
        }
        public static void DestroyObject(Object obj) => Destroy(obj, 0f);
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored here, so any object that is neither a GameObject nor a
        /// Component is marked destroyed; Unity refuses to destroy an asset unless that argument is
        /// true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) go.DestroyNow();
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
                c.gameObject.RemoveComponentNow(c);
            }
            else obj.destroyed = true;
        }

        /// <summary>Moves the object's root into the DontDestroyOnLoad scene: scene loads leave it alone.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            // A child object here silently moves its whole root into the DontDestroyOnLoad scene;
            // Unity instead logs a warning that this works only for root GameObjects or components
            // on them.
            go.transform.root.gameObject.sceneHandle = SceneManagement.SceneManager.DontDestroyHandle;
        }

        // Finds: live components (or GameObjects) on active objects, in creation order.
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => Find(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Find(typeof(T)).Cast<T>().ToArray();
        static IEnumerable<Object> Find(Type type)
        {
            foreach (var go in StandIn.AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (var c in go.components.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object))
                foreach (var o in Resources.RegisteredObjects())
                    if (!(o is GameObject) && !(o is Component) && type.IsInstanceOfType(o)) yield return o;
        }
    }
}
