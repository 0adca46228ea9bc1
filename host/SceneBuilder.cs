using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Builds a scene the way Unity loads one: the scene script sits on an object with a PhotonView, and
/// every serialized field is filled before any Awake runs. A Unity-typed field gets a blank object
/// named after the field with the component asked; a [Serializable] class gets an instance filled
/// the same way; a Sprite or AudioClip gets the blank that Resources.Load gives for a path named after
/// the field. Array lengths, names and fields left unset come from the per-scene layout.
/// </summary>
public class SceneBuilder
{
    public readonly List<GameObject> objects = new List<GameObject>();
    // Keys are "DeclaringType.field", e.g. "MainMenu.UISliders" or "PartyDisplay.portraits".
    public readonly Dictionary<string, int> lengths = new Dictionary<string, int>();
    public readonly HashSet<string> unset = new HashSet<string>();
    public readonly HashSet<string> nullElements = new HashSet<string>();
    public readonly Dictionary<string, Func<int, string>> names = new Dictionary<string, Func<int, string>>();
    GameObject scriptObject;

    /// <summary>A new scene object, kept inactive until Activate so that no Awake runs early.</summary>
    public GameObject New(string name, Transform parent = null, float x = 0f, float y = 0f, float z = 0f)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        objects.Add(go);
        Place(go.transform, parent, x, y, z);
        return go;
    }

    public static void Place(Component c, Transform parent, float x, float y, float z = 0f)
    {
        c.transform.parent = parent;
        c.transform.localPosition = new Vector3(x, y, z);
    }

    /// <summary>Places a component's object under a parent (or at the root) at a local position.</summary>
    public static T P<T>(T c, Component parent, float x, float y, float z = 0f) where T : Component
    {
        Place(c, parent == null ? null : parent.transform, x, y, z);
        return c;
    }

    public static MeshRenderer Rend(TextMesh text)
    {
        return text.GetComponent<MeshRenderer>();
    }

    /// <summary>A named collider (a button, an icon, an area) on a layer, with a sprite to show it.</summary>
    public Transform Box(string name, Transform parent, float x, float y, int layer, float w = 1f, float h = 1f, float z = 0f)
    {
        return Box(New(name, parent, x, y, z), layer, w, h).transform;
    }

    public static GameObject Box(GameObject go, int layer, float w = 1f, float h = 1f)
    {
        go.layer = layer;
        BoxCollider box = go.GetComponent<BoxCollider>() ?? go.AddComponent<BoxCollider>();
        box.size = new Vector3(w, h, 0.2f);
        if (go.GetComponent<Renderer>() == null)
        {
            go.AddComponent<SpriteRenderer>();
        }
        return go;
    }

    /// <summary>Creates the scene script on its object with a PhotonView and fills its fields.</summary>
    public T Script<T>() where T : MonoBehaviour
    {
        scriptObject = New(typeof(T).Name);
        scriptObject.AddComponent<PhotonView>();
        T script = scriptObject.AddComponent<T>();
        Fill(script, typeof(T).Name + "/", true);
        return script;
    }

    /// <summary>Turns the scene on: every object (so every Awake) first, the scene script last.</summary>
    public void Activate()
    {
        foreach (GameObject go in objects)
        {
            if (go != scriptObject && go != null)
            {
                go.SetActive(true);
            }
        }
        scriptObject?.SetActive(true);
    }

    public void Fill(object target, string path, bool isScript)
    {
        foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type owner = f.DeclaringType;
            if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || owner.Assembly == typeof(GameObject).Assembly || owner.Assembly == typeof(PhotonView).Assembly)
            {
                continue;
            }
            string key = owner.Name + "." + f.Name;
            if (unset.Contains(key))
            {
                continue;
            }
            Type t = f.FieldType;
            object current = f.GetValue(target);
            if (t.IsArray)
            {
                if (current is Array a && a.Length > 0 && !lengths.ContainsKey(key))
                {
                    continue;
                }
                int n = lengths.TryGetValue(key, out int l) ? l : 0;
                Array array = Array.CreateInstance(t.GetElementType(), n);
                for (int i = 0; i < n && !nullElements.Contains(key) && !t.GetElementType().IsValueType; i++)
                {
                    array.SetValue(Make(t.GetElementType(), key, f.Name, i, path, isScript), i);
                }
                f.SetValue(target, array);
            }
            else if (current == null || (current is UnityEngine.Object o && o == null))
            {
                object value = Make(t, key, f.Name, -1, path, isScript);
                if (value != null)
                {
                    f.SetValue(target, value);
                }
            }
        }
    }

    object Make(Type t, string key, string field, int index, string path, bool isScript)
    {
        string name = names.TryGetValue(key, out Func<int, string> n) ? n(index) : field;
        string here = path + field + (index >= 0 ? "/" + index : "");
        if (t == typeof(string))
        {
            return "";
        }
        if (t == typeof(Sprite) || t == typeof(AudioClip))
        {
            return Resources.Load(here, t);
        }
        if (t == typeof(GameObject))
        {
            return New(name);
        }
        if (typeof(Component).IsAssignableFrom(t))
        {
            // Inside a game component only engine parts are made: its links to other game objects
            // (an Actor, the MotherBrain) are set at run time.
            if (!isScript && t.Assembly != typeof(GameObject).Assembly)
            {
                return null;
            }
            GameObject go = New(name);
            return Add(go, t, here);
        }
        if (t.IsClass && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
        {
            // A [Serializable] class, or an asset such as the post-processing profile.
            object instance = Activator.CreateInstance(t);
            if (!typeof(UnityEngine.Object).IsAssignableFrom(t))
            {
                Fill(instance, here + "/", isScript);
            }
            return instance;
        }
        return null;
    }

    /// <summary>The component of a type on an object, as a field of that type asks for it.</summary>
    public Component Add(GameObject go, Type t, string path)
    {
        if (t == typeof(Transform))
        {
            return go.transform;
        }
        Component c = go.GetComponent(t);
        if (c != null)
        {
            return c;
        }
        if (t == typeof(Renderer))
        {
            return go.AddComponent<SpriteRenderer>();
        }
        if (t == typeof(Collider))
        {
            return go.AddComponent<BoxCollider>();
        }
        if (t == typeof(MeshRenderer))
        {
            // The mesh renderers the scene scripts measure are those of texts.
            go.AddComponent<TextMesh>();
            return go.GetComponent<MeshRenderer>();
        }
        c = go.AddComponent(t);
        if (t.Assembly != typeof(GameObject).Assembly)
        {
            SetIfNull(c, "myTransform", go.transform);
            SetIfNull(c, "myGO", go);
            Fill(c, path + "/", false);
            foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // The component's own parts are its children.
                if (f.GetValue(c) is Component part && part.gameObject != go && part.transform.parent == null)
                {
                    part.transform.parent = go.transform;
                    part.transform.localPosition = Vector3.zero;
                }
            }
        }
        return c;
    }

    static void SetIfNull(object target, string field, object value)
    {
        FieldInfo f = target.GetType().GetField(field);
        if (f != null && f.FieldType.IsInstanceOfType(value) && f.GetValue(target) == null)
        {
            f.SetValue(target, value);
        }
    }

    public static LayerMask Mask(params int[] layers)
    {
        int bits = 0;
        foreach (int l in layers)
        {
            bits |= 1 << l;
        }
        return bits;
    }

    public static T Own<T>(Component c) where T : Component
    {
        return c.GetComponent<T>() ?? c.gameObject.AddComponent<T>();
    }
}
