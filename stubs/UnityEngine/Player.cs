// Stand-in for the Unity engine (UnityEngine): the player loop (MonoBehaviour lifecycle, messages by name,
// deferred Destroy, scene changes). Not Unity's code: written from the callers and Unity's public API docs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Player
    {
        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();

        public static event Action resetting;

        public static IEnumerable<GameObject> Objects => sceneObjects.Where(g => !g.destroyed).ToArray();

        /// <summary>
        /// Only Start and Update are called each step; FixedUpdate, LateUpdate, OnEnable and
        /// coroutines are not, unlike Unity's player loop.
        /// </summary>
        public static void Step(float dt)
        {
            Time.unscaledDeltaTime = dt;
            Time.deltaTime = dt * Time.timeScale;
            Input.BeginFrame();
            MonoBehaviour[] snapshot = behaviours.ToArray();
            foreach (MonoBehaviour b in snapshot)
            {
                if (Runs(b) && !b.started)
                {
                    b.started = true;
                    // A Start that returns IEnumerator is called but its enumerator is not run,
                    // whereas Unity runs it as a coroutine.
                    Call(b, "Start");
                }
            }
            foreach (MonoBehaviour b in snapshot)
            {
                if (Runs(b) && b.started)
                {
                    Call(b, "Update");
                }
            }
            EndFrame();
        }

        static bool Runs(MonoBehaviour b)
        {
            if (b.destroyed || !b.enabled || !b.gameObject.activeInHierarchy)
            {
                return false;
            }
            Awake(b);
            return true;
        }

        static void EndFrame()
        {
            while (pendingDestroy.Count > 0)
            {
                Object o = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(o);
            }
            Input.EndFrame();
            string scene = SceneManager.pendingScene;
            if (scene != null)
            {
                SceneManager.pendingScene = null;
                foreach (GameObject g in sceneObjects.ToArray())
                {
                    if (!g.destroyed && g.transform.parent == null && !g.keepOnLoad)
                    {
                        DestroyNow(g);
                    }
                }
                SceneManager.sceneLoader?.Invoke(scene);
            }
            Prune();
        }

        public static void Broadcast(string method, params object[] args)
        {
            args ??= new object[0];
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.destroyed || !b.gameObject.activeInHierarchy)
                {
                    continue;
                }
                MethodInfo[] found = Methods(b.GetType(), method);
                MethodInfo exact = found.FirstOrDefault(m => m.GetParameters().Length == args.Length);
                if (exact != null)
                {
                    Invoke(exact, b, args);
                }
                else
                {
                    MethodInfo none = found.FirstOrDefault(m => m.GetParameters().Length == 0);
                    if (none != null)
                    {
                        Invoke(none, b, null);
                    }
                }
            }
        }

        public static void Reset()
        {
            foreach (GameObject g in sceneObjects.ToArray())
            {
                DestroyNow(g);
            }
            sceneObjects.Clear();
            behaviours.Clear();
            pendingDestroy.Clear();
            Input.Clear();
            Time.deltaTime = 0f;
            Time.unscaledDeltaTime = 0f;
            Time.timeScale = 1f;
            SceneManager.pendingScene = null;
            TouchScreenKeyboard.current = null;
            Resources.cache.Clear();
            resetting?.Invoke();
        }

        internal static void Awake(MonoBehaviour b)
        {
            if (!b.awoken && !b.destroyed && !b.gameObject.isAsset)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
        }

        internal static void AwakeTree(GameObject g)
        {
            if (g.isAsset || g.destroyed || !g.activeInHierarchy)
            {
                return;
            }
            foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToArray())
            {
                Awake(b);
            }
            foreach (Transform child in g.transform.children.ToArray())
            {
                AwakeTree(child.gameObject);
            }
        }

        /// <summary>
        /// No OnDisable or OnDestroy message is sent to destroyed behaviours, unlike Unity.
        /// </summary>
        internal static void DestroyNow(Object o)
        {
            if (o.destroyed)
            {
                return;
            }
            if (o is GameObject g)
            {
                foreach (Transform child in g.transform.children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                g.transform.parent?.children.Remove(g.transform);
                foreach (Component c in g.components)
                {
                    c.destroyed = true;
                }
                g.destroyed = true;
            }
            else if (o is Component c && !(c is Transform))
            {
                c.destroyed = true;
                c.gameObject?.components.Remove(c);
            }
        }

        static void Prune()
        {
            sceneObjects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        static void Call(MonoBehaviour b, string method)
        {
            MethodInfo m = Methods(b.GetType(), method).FirstOrDefault(x => x.GetParameters().Length == 0);
            if (m != null)
            {
                Invoke(m, b, null);
            }
        }

        /// <summary>
        /// DoNotWrapExceptions lets a script's exception leave Step and end the frame there,
        /// whereas Unity logs it and goes on with the other scripts.
        /// </summary>
        static void Invoke(MethodInfo m, object target, object[] args) =>
            m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);

        static MethodInfo[] Methods(Type type, string name)
        {
            if (!methodCache.TryGetValue((type, name), out MethodInfo[] found))
            {
                var list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == name && !m.IsGenericMethodDefinition));
                }
                found = list.ToArray();
                methodCache[(type, name)] = found;
            }
            return found;
        }
    }
}
