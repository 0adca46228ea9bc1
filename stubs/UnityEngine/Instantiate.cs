// Stand-in for the Unity engine (UnityEngine): Object.Instantiate's deep copy of a hierarchy.
// Not Unity's code: written from the callers and Unity's public API documentation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

#pragma warning disable SYSLIB0050 // [Serializable]/[NonSerialized] mark what Unity copies

namespace UnityEngine
{
    static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // Only a GameObject or Component can be cloned here, and any other Object throws;
            // Unity also clones other objects, such as a ScriptableObject or a Material.
            if (source == null)
            {
                throw new ArgumentException("Instantiate: the object to instantiate is null or not a GameObject/Component.");
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var order = new List<GameObject>();
            GameObject root = CopyTree(source, null, map, order);
            root.name = source.name + "(Clone)";
            root.transform.position = position ?? source.transform.position;
            root.transform.rotation = rotation ?? source.transform.rotation;
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopyFields(from, pair.Value, from.GetType(), map);
                }
            }
            foreach (GameObject g in order)
            {
                Player.behaviours.AddRange(g.components.OfType<MonoBehaviour>());
            }
            // Only Awake runs on the clone; Unity also calls OnEnable on its enabled behaviours.
            Player.AwakeTree(root);
            return map[original];
        }

        static GameObject CopyTree(GameObject from, Transform parent, Dictionary<Object, Object> map, List<GameObject> order)
        {
            var to = new GameObject(from.name) { tag = from.tag, layer = from.layer };
            order.Add(to);
            map[from] = to;
            map[from.transform] = to.transform;
            to.SetActive(from.activeSelf);
            if (parent != null)
            {
                to.transform.SetParent(parent, false);
            }
            to.transform.localPosition = from.transform.localPosition;
            to.transform.localRotation = from.transform.localRotation;
            to.transform.localScale = from.transform.localScale;
            foreach (Component c in from.components)
            {
                if (!(c is Transform))
                {
                    var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.Attach(to);
                    to.components.Add(copy);
                    map[c] = copy;
                }
            }
            foreach (Transform child in from.transform.children)
            {
                CopyTree(child.gameObject, to.transform, map, order);
            }
            return to;
        }

        // Unity copies the serialized fields: public ones of scripts (and all the engine's own state).
        static FieldInfo[] Fields(Type type)
        {
            if (!fieldCache.TryGetValue(type, out FieldInfo[] fields))
            {
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    bool engine = t.Assembly == typeof(Object).Assembly;
                    // A script's private fields marked [SerializeField] are not copied here,
                    // unlike Unity, which copies them.
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => (f.Attributes & FieldAttributes.NotSerialized) == 0 && !f.IsInitOnly && (engine || f.IsPublic)));
                }
                fields = list.ToArray();
                fieldCache[type] = fields;
            }
            return fields;
        }

        static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(type))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null:
                    return null;
                // A referenced Material is duplicated here, unlike Unity, which keeps the
                // reference to a Material that lies outside the cloned hierarchy.
                case Material m:
                    return new Material(m);
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                    return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++)
                    {
                        arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    }
                    return arr;
            }
            Type t = v.GetType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v)
                {
                    list.Add(CopyValue(item, map));
                }
                return list;
            }
            // The system's and the engine's own values are copied as they are (structs) or shared (classes).
            if (t.Assembly == typeof(object).Assembly || t.Assembly == typeof(Object).Assembly)
            {
                return v;
            }
            if (t.IsValueType || (t.Attributes & TypeAttributes.Serializable) != 0)
            {
                object copy = t.IsValueType ? RuntimeHelpers.GetUninitializedObject(t) : Activator.CreateInstance(t, true);
                CopyFields(v, copy, t, map);
                return copy;
            }
            return v;
        }
    }
}
