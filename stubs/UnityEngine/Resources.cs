// Stand-in for the Unity engine (UnityEngine): Resources.Load of prefabs stored as JSON under Resources.root,
// with blank placeholders for missing art and sound. Not Unity's code: written from the callers and Unity's
// public API documentation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance ?? typeof(Object);
            string file = Path.Combine(root, path + ".json");
            bool prefab = File.Exists(file) && !typeof(Sprite).IsAssignableFrom(type) && !typeof(AudioClip).IsAssignableFrom(type);
            // Without a type and without a file, a path under a sound folder means a sound clip.
            string top = path.Split('/')[0].ToLowerInvariant();
            bool sound = typeof(AudioClip).IsAssignableFrom(type) || type == typeof(Object) && !prefab && (top == "music" || top == "sounds" || top == "audio");
            string kind = prefab ? "GameObject" : sound ? "AudioClip" : typeof(Sprite).IsAssignableFrom(type) ? "Sprite" : "GameObject";
            if (!cache.TryGetValue(kind + ":" + path, out Object asset))
            {
                // Every clip made here has a length of 1 second, whereas a Unity AudioClip's
                // length comes from its audio data.
                asset = kind switch
                {
                    "AudioClip" => new AudioClip(path, 1f),
                    "Sprite" => new Sprite(path),
                    _ when prefab => PrefabLoader.Load(file),
                    _ => Placeholder(path),
                };
                cache[kind + ":" + path] = asset;
            }
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type))
            {
                return go.GetComponent(type);
            }
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        static GameObject Placeholder(string path)
        {
            var go = new GameObject(path.Split('/').Last(), true);
            go.AddComponent<SpriteRenderer>().sprite = (Sprite)Load(path, typeof(Sprite));
            return go;
        }
    }

    static class PrefabLoader
    {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        internal static GameObject Load(string file)
        {
            var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), options);
            var fixups = new List<Action<GameObject>>();
            GameObject root = Build(doc.RootElement, null, fixups);
            foreach (Action<GameObject> fix in fixups)
            {
                fix(root);
            }
            return root;
        }

        static GameObject Build(JsonElement e, Transform parent, List<Action<GameObject>> fixups)
        {
            var go = new GameObject(e.GetProperty("name").GetString(), true);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            foreach (JsonProperty p in e.EnumerateObject())
            {
                switch (p.Name)
                {
                    case "tag": go.tag = p.Value.GetString(); break;
                    case "layer": go.layer = p.Value.GetInt32(); break;
                    case "active": go.SetActive(p.Value.GetBoolean()); break;
                    case "position": go.transform.localPosition = (Vector3)Value(p.Value, typeof(Vector3), null, fixups); break;
                    case "rotation": go.transform.localRotation = Quaternion.Euler((Vector3)Value(p.Value, typeof(Vector3), null, fixups)); break;
                    case "scale": go.transform.localScale = (Vector3)Value(p.Value, typeof(Vector3), null, fixups); break;
                }
            }
            if (e.TryGetProperty("components", out JsonElement comps))
            {
                foreach (JsonElement c in comps.EnumerateArray())
                {
                    // Component types are found by class name or full name among the loaded
                    // assemblies, where a Unity prefab refers to its scripts by asset GUID.
                    Type type = FindType(c.GetProperty("type").GetString());
                    // A Transform is there already, and so is the MeshRenderer that a TextMesh brings along.
                    Component component = type == typeof(Transform) || type == typeof(MeshRenderer) ? go.GetComponent(type) : null;
                    component ??= go.AddComponent(type);
                    if (c.TryGetProperty("fields", out JsonElement fields))
                    {
                        SetMembers(component, fields, fixups);
                    }
                    if (component is MonoBehaviour)
                    {
                        Defaults(component, 0);
                    }
                }
            }
            if (e.TryGetProperty("children", out JsonElement children))
            {
                foreach (JsonElement child in children.EnumerateArray())
                {
                    Build(child, go.transform, fixups);
                }
            }
            return go;
        }

        static void SetMembers(object target, JsonElement fields, List<Action<GameObject>> fixups)
        {
            Type t = target.GetType();
            foreach (JsonProperty p in fields.EnumerateObject())
            {
                FieldInfo f = t.GetField(p.Name, BindingFlags.Public | BindingFlags.Instance);
                PropertyInfo prop = f == null ? t.GetProperty(p.Name, BindingFlags.Public | BindingFlags.Instance) : null;
                if (f == null && prop?.SetMethod?.IsPublic != true)
                {
                    // Unlike Unity, whose loader skips serialized data that matches no field, any
                    // unknown or read-only member name here stops the load with an exception.
                    throw new InvalidDataException("Prefab: " + t.Name + " has no public field or settable property '" + p.Name + "'.");
                }
                Type mt = f?.FieldType ?? prop.PropertyType;
                Action<object> set = v =>
                {
                    if (f != null) f.SetValue(target, v); else prop.SetValue(target, v);
                };
                set(Value(p.Value, mt, set, fixups));
            }
        }

        // Unity's serializer leaves no serialized array, string or [Serializable] class null: empty ones stand in.
        static void Defaults(object o, int depth)
        {
            foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                Type t = f.FieldType;
                if (f.GetValue(o) != null || typeof(Object).IsAssignableFrom(t))
                {
                    continue;
                }
                if (t.IsArray)
                {
                    f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
                }
                else if (t == typeof(string))
                {
                    f.SetValue(o, "");
                }
                else if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && depth < 7 && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    object n = Activator.CreateInstance(t);
                    Defaults(n, depth + 1);
                    f.SetValue(o, n);
                }
            }
        }

        // Reads a JSON value as type t; a reference to an object of the same prefab is set later through `later`.
        static object Value(JsonElement e, Type t, Action<object> later, List<Action<GameObject>> fixups)
        {
            if (e.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            if (t == typeof(string))
            {
                return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            }
            if (t.IsEnum)
            {
                return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString()) : Enum.ToObject(t, e.GetInt64());
            }
            if (t == typeof(bool))
            {
                return e.GetBoolean();
            }
            if (t.IsPrimitive || t == typeof(decimal))
            {
                return Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture);
            }
            if (t == typeof(LayerMask))
            {
                return (LayerMask)e.GetInt32();
            }
            if (t == typeof(Vector3) || t == typeof(Vector2) || t == typeof(Color) || t == typeof(Quaternion))
            {
                float[] a = e.EnumerateArray().Select(x => x.GetSingle()).ToArray();
                float At(int i, float otherwise) => i < a.Length ? a[i] : otherwise;
                if (t == typeof(Vector2)) return new Vector2(At(0, 0f), At(1, 0f));
                if (t == typeof(Color)) return new Color(At(0, 0f), At(1, 0f), At(2, 0f), At(3, 1f));
                var v = new Vector3(At(0, 0f), At(1, 0f), At(2, 0f));
                // A Quaternion is written in the JSON as three Euler angles in degrees, not as
                // Unity's serialized x, y, z, w components.
                return t == typeof(Quaternion) ? Quaternion.Euler(v) : v;
            }
            if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                JsonElement[] items = e.EnumerateArray().ToArray();
                IList list = t.IsArray ? Array.CreateInstance(et, items.Length) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Length; i++)
                {
                    int k = i;
                    object item = Value(items[i], et, v => list[k] = v, fixups);
                    if (t.IsArray) list[i] = item; else list.Add(item);
                }
                return list;
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                string s = e.GetString();
                if (t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t))
                {
                    return Resources.Load(s, t);
                }
                fixups.Add(root => later(Resolve(root, s, t)));
                return null;
            }
            if (e.ValueKind == JsonValueKind.Object)
            {
                object o = Activator.CreateInstance(t, true);
                SetMembers(o, e, fixups);
                Defaults(o, 1);
                return o;
            }
            throw new InvalidDataException("Prefab: cannot read " + e.GetRawText() + " as " + t.Name + ".");
        }

        // "." = the prefab's root, else the first descendant of that name; a path with '/' not found there is a resource.
        static object Resolve(GameObject root, string name, Type t)
        {
            // Unlike Unity's file-ID references, a name matches the first descendant found
            // depth-first in child order, so two objects with the same name can't both be
            // referenced.
            GameObject go = name == "." ? root : Descendants(root).FirstOrDefault(g => g.name == name);
            if (go == null && name.Contains('/'))
            {
                return Resources.Load(name, t);
            }
            if (go == null)
            {
                throw new InvalidDataException("Prefab " + root.name + ": no object named '" + name + "'.");
            }
            return t == typeof(GameObject) ? go : t == typeof(Transform) ? go.transform : (object)go.GetComponent(t);
        }

        static IEnumerable<GameObject> Descendants(GameObject g)
        {
            foreach (Transform child in g.transform.children)
            {
                yield return child.gameObject;
                foreach (GameObject d in Descendants(child.gameObject))
                {
                    yield return d;
                }
            }
        }

        static Type FindType(string name)
        {
            if (types.TryGetValue(name, out Type found))
            {
                return found;
            }
            for (int pass = 0; pass < 2 && found == null; pass++)
            {
                if (pass == 1)
                {
                    foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies().ToArray())
                    {
                        foreach (AssemblyName r in a.GetReferencedAssemblies())
                        {
                            try { Assembly.Load(r); } catch (Exception) { }
                        }
                    }
                }
                found = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException x) { return x.Types.Where(y => y != null); } })
                    .FirstOrDefault(x => (x.Name == name || x.FullName == name) && typeof(Component).IsAssignableFrom(x));
            }
            types[name] = found ?? throw new InvalidDataException("Prefab: no component type '" + name + "'.");
            return found;
        }
    }
}
