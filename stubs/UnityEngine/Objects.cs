// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour.
// Not Unity's code: written from the callers and Unity's public API documentation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal string objectName;
        [NonSerialized] internal bool destroyed;

        public string name
        {
            get => this is Component c && c.gameObject != null ? c.gameObject.name : objectName;
            set
            {
                if (this is Component c && c.gameObject != null)
                {
                    c.gameObject.name = value;
                }
                else
                {
                    objectName = value;
                }
            }
        }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, position, rotation);

        public static void Destroy(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            // An asset is silently left alone; Unity also refuses to destroy assets but logs an
            // error.
            if (!ReferenceEquals(obj, null) && !obj.destroyed && go?.isAsset != true)
            {
                Player.pendingDestroy.Add(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject.keepOnLoad = true;
            }
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Player.sceneObjects.Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool isAsset;
        [NonSerialized] internal bool keepOnLoad;
        bool active = true;

        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; }

        public GameObject(string name) : this(name, false)
        {
        }

        internal GameObject(string name, bool asset)
        {
            objectName = name;
            isAsset = asset;
            transform = new Transform();
            transform.Attach(this);
            components.Add(transform);
            if (!asset)
            {
                Player.sceneObjects.Add(this);
            }
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only Awake is called on activation; Unity also calls OnEnable on activation and
        /// OnDisable on deactivation.
        /// </summary>
        public void SetActive(bool value)
        {
            active = value;
            if (value)
            {
                Player.AwakeTree(this);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.Attach(this);
            components.Add(c);
            if (c is MonoBehaviour mb && !isAsset)
            {
                Player.behaviours.Add(mb);
                if (activeInHierarchy)
                {
                    Player.Awake(mb);
                }
            }
            if (c is TextMesh && GetComponent<MeshRenderer>() == null)
            {
                AddComponent<MeshRenderer>();
            }
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        static IEnumerable<GameObject> Live => Player.sceneObjects.Where(g => !g.destroyed && g.activeInHierarchy);

        /// <summary>
        /// Only whole names match; Unity also treats a name containing '/' as a path through the
        /// hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Live.FirstOrDefault(g => g.name == name);
        public static GameObject FindWithTag(string tag) => Live.FirstOrDefault(g => g.tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Live.Where(g => g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        [NonSerialized] GameObject owner;

        internal void Attach(GameObject go)
        {
            owner = go;
        }

        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;

        public T GetComponent<T>() => owner.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag: setting it does not call OnEnable or OnDisable as Unity does.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool started;
    }
}
