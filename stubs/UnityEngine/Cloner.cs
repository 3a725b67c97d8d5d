// Stand-in for Unity's Instantiate copy: clones a hierarchy and copies fields as Unity's serializer would, remapping references inside the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    static class Cloner
    {
        static readonly object Skip = new object();
        static readonly Assembly engine = typeof(Object).Assembly;
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(ReferenceComparer.Instance);
            if (srcRoot == null)
            {
                var copy = (Object)Create(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject) { StandIn.Message(copy, "Awake"); StandIn.Message(copy, "OnEnable"); }
                return copy;
            }

            GameObject root = CloneTree(srcRoot, map);
            foreach (var kv in new List<KeyValuePair<object, object>>(map))
                if (kv.Key is Component sc && !(kv.Key is Transform && kv.Key.GetType() == typeof(Transform))) CopyFields(sc, kv.Value, map);
            root.name = srcRoot.name + "(Clone)";
            if (parent != null)
            {
                root.transform.parentTransform = parent;
                parent.children.Add(root.transform);
                if (worldSpace && position == null)
                {
                    Transform src = srcRoot.transform;
                    root.transform.position = src.position; root.transform.rotation = src.rotation;
                }
            }
            else root.transform.CopyLocal(srcRoot.transform);
            if (position != null) root.transform.position = position.Value;
            if (rotation != null) root.transform.rotation = rotation.Value;
            if (parent == null) root.sceneHandle = SceneManagement.SceneManager.ActiveHandle;
            foreach (var kv in map) if (kv.Value is Component c && !(c is Transform)) StandIn.Register(c);
            root.SetActiveSilently(false);
            bool before = root.activeInHierarchy;
            root.SetActiveSilently(srcRoot.activeSelf);
            StandIn.ActivationChanged(root, before);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var dst = new GameObject(src.name, true);
            dst.SetActiveSilently(src.activeSelf);
            dst.tag = src.tag; dst.layer = src.layer; dst.isStatic = src.isStatic;
            map[src] = dst;
            foreach (var c in src.components)
            {
                if (c.destroyed) continue;
                if (c is Transform st)
                {
                    if (st.GetType() != typeof(Transform)) dst.AddClonedComponent((Component)Create(st.GetType()));
                    dst.transform.CopyLocal(st);
                    map[st] = dst.transform;
                    continue;
                }
                var copy = (Component)Create(c.GetType());
                dst.AddClonedComponent(copy);
                if (c is Behaviour b) ((Behaviour)copy).SetEnabledSilently(b.enabled);
                map[c] = copy;
            }
            foreach (var child in src.transform.children)
            {
                var dc = CloneTree(child.gameObject, map);
                dc.transform.parentTransform = dst.transform;
                dst.transform.children.Add(dc.transform);
            }
            return dst;
        }

        static object Create(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return FormatterServices.GetUninitializedObject(t); }
        }

        /// <summary>Copies the fields Unity would: in the game's classes the serialized ones (public or [SerializeField], not [NonSerialized]); in the stand-ins' classes all but [NonSerialized].</summary>
        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
        {
            for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                bool ours = t.Assembly == engine;
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsNotSerialized || f.IsLiteral) continue;
                    if (!ours && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))) continue;
                    object v = Copy(f.GetValue(src), map, depth, ours);
                    if (v != Skip) f.SetValue(dst, v);
                }
            }
        }

        static object Copy(object v, Dictionary<object, object> map, int depth, bool ours)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (v is Delegate) return Skip;
            if (depth > 10) return ours ? v : Skip;
            if (v is Array a)
            {
                Type et = t.GetElementType();
                var list = new List<object>();
                foreach (var e in a) { var c = typeof(Delegate).IsAssignableFrom(et) ? Skip : Copy(e, map, depth + 1, ours); if (c != Skip) list.Add(c); }
                var na = Array.CreateInstance(et, list.Count);
                for (int i = 0; i < list.Count; i++) na.SetValue(list[i], i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = t.GetGenericArguments()[0];
                var nl = (IList)Activator.CreateInstance(t);
                if (!typeof(Delegate).IsAssignableFrom(et))
                    foreach (var e in (IList)v) { var c = Copy(e, map, depth + 1, ours); if (c != Skip) nl.Add(c); }
                return nl;
            }
            // This stub copies a struct field with all its values whether or not the struct is
            // marked [Serializable]. Unity serializes a struct defined by the game only when it
            // carries [Serializable], so without the attribute Unity's clone would not get the
            // value.
            if (t.IsValueType)
            {
                object boxed = v;
                CopyFieldsInto(boxed, v, map, depth + 1, t.Assembly == engine || ours);
                return boxed;
            }
            if (t.IsSerializable || t.Assembly == engine)
            {
                // Fields that share one [Serializable] object get one shared copy in this stub.
                // Unity stores such plain classes inline, so its clone holds a separate copy for
                // each field.
                if (map.TryGetValue(v, out var done)) return done;
                if (t.Assembly == engine && !t.IsSerializable) return v;
                var copy = Create(t);
                map[v] = copy;
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            return ours ? v : Skip;
        }

        static void CopyFieldsInto(object boxed, object src, Dictionary<object, object> map, int depth, bool ours)
        {
            foreach (var f in src.GetType().GetFields(Fields))
            {
                if (f.IsNotSerialized || f.IsLiteral || f.FieldType.IsPrimitive || f.FieldType.IsEnum) continue;
                object v = Copy(f.GetValue(src), map, depth, ours);
                if (v != Skip) f.SetValue(boxed, v);
            }
        }

        sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
        }
    }
}
