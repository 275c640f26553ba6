// Stands in for the Unity player loop: the driver the host and the tests use to load a scene, run a frame,
// click an object and release a key. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
        private static readonly List<GameObject> SceneObjects = new List<GameObject>();
        private static readonly List<Object> DestroyQueue = new List<Object>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static string _levelToLoad;
        private static bool _building;
        private static KeyCode? _keyToRelease;
        internal static KeyCode? KeyUp;
        internal static int Frame;

        public static bool QuitRequested { get; private set; }

        public static List<GameObject> ActiveObjects
        {
            get { return SceneObjects.Where(o => o.activeInHierarchy).ToList(); }
        }

        public static void Register(string sceneName, Action build)
        {
            Builders[sceneName] = build;
        }

        public static void Load(string sceneName)
        {
            foreach (var go in SceneObjects.Where(o => o.transform.parent == null).ToList())
            {
                DestroyNow(go);
            }
            DestroyQueue.Clear();
            Coroutines.Clear();
            _levelToLoad = null;
            QuitRequested = false;
            Application.loadedLevelName = sceneName;
            _building = true;
            Builders[sceneName]();
            _building = false;
            foreach (var go in SceneObjects.ToList())
            {
                Awaken(go);
            }
        }

        public static GameObject Prefab(GameObject prefab)
        {
            foreach (var go in Hierarchy(prefab))
            {
                go.InScene = false;
                SceneObjects.Remove(go);
            }
            return prefab;
        }

        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Frame++;
            KeyUp = _keyToRelease;
            _keyToRelease = null;
            foreach (var behaviour in Behaviours().Where(b => b.Awoken && !b.Started))
            {
                behaviour.Started = true;
                Call(behaviour, "Start");
            }
            foreach (var behaviour in Behaviours().Where(b => b.Started))
            {
                if (behaviour.gameObject.activeInHierarchy && !behaviour.Destroyed)
                {
                    Call(behaviour, "Update");
                }
            }
            KeyUp = null;
            foreach (var coroutine in Coroutines.ToList())
            {
                coroutine.Resume();
            }
            EndOfFrame();
        }

        /// <summary>
        /// All three mouse messages are sent at once, and no Collider is needed. Unity requires a
        /// Collider and sends these messages as the button goes down and then up.
        /// </summary>
        public static void Click(GameObject target)
        {
            if (!target.activeInHierarchy)
            {
                return;
            }
            foreach (var message in new[] { "OnMouseDown", "OnMouseUp", "OnMouseUpAsButton" })
            {
                foreach (var behaviour in target.GetComponents<MonoBehaviour>())
                {
                    Call(behaviour, message);
                }
            }
            EndOfFrame();
        }

        public static void ReleaseKey(KeyCode key)
        {
            _keyToRelease = key;
        }

        internal static void Add(GameObject go)
        {
            SceneObjects.Add(go);
        }

        internal static void RequestLoad(string sceneName)
        {
            _levelToLoad = sceneName;
        }

        internal static void Quit()
        {
            foreach (var behaviour in Behaviours())
            {
                Call(behaviour, "OnApplicationQuit");
            }
            PlayerPrefs.Save();
            QuitRequested = true;
        }

        internal static void Destroy(Object obj)
        {
            if (obj is GameObject || obj is Component)
            {
                if (!DestroyQueue.Contains(obj))
                {
                    DestroyQueue.Add(obj);
                }
            }
            else
            {
                obj.Destroyed = true;
            }
        }

        internal static GameObject Clone(GameObject original, Vector3 position)
        {
            var map = new Dictionary<Object, Object>();
            var clone = CloneHierarchy(original, null, map);
            clone.name = original.name + "(Clone)";
            clone.transform.position = position;
            // Only public, non-readonly fields are copied, and references into the source
            // hierarchy are redirected to their clones. Private fields marked SerializeField keep
            // their defaults, unlike Unity's Instantiate, which copies them.
            foreach (var pair in map.Where(p => p.Key is Component))
            {
                CopyFields(pair.Key, pair.Value, map);
            }
            foreach (var go in Hierarchy(clone))
            {
                Awaken(go);
            }
            return clone;
        }

        internal static void Awaken(GameObject go)
        {
            if (_building || !go.InScene || !go.activeInHierarchy)
            {
                return;
            }
            foreach (var behaviour in go.GetComponents<MonoBehaviour>().Where(b => !b.Awoken))
            {
                behaviour.Awoken = true;
                // Only Awake is sent, both here and on activation, and OnEnable is never called.
                // Unity follows Awake with OnEnable.
                Call(behaviour, "Awake");
            }
        }

        internal static void Activated(GameObject go)
        {
            foreach (var child in Hierarchy(go))
            {
                Awaken(child);
            }
        }

        internal static void Deactivated(GameObject go)
        {
            foreach (var child in Hierarchy(go))
            {
                foreach (var behaviour in child.GetComponents<MonoBehaviour>().Where(b => b.Awoken))
                {
                    Call(behaviour, "OnDisable");
                }
            }
        }

        internal static void Call(Component component, string message, params object[] args)
        {
            for (var type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                if (method != null)
                {
                    try
                    {
                        method.Invoke(component, args);
                    }
                    catch (TargetInvocationException ex)
                    {
                        Debug.Log(ex.InnerException);
                    }
                    return;
                }
            }
        }

        private static IEnumerable<MonoBehaviour> Behaviours()
        {
            return ActiveObjects.SelectMany(o => o.GetComponents<MonoBehaviour>()).ToList();
        }

        private static IEnumerable<GameObject> Hierarchy(GameObject root)
        {
            yield return root;
            foreach (var child in root.transform.Children.ToList())
            {
                foreach (var go in Hierarchy(child.gameObject))
                {
                    yield return go;
                }
            }
        }

        private static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag };
            go.SetActiveSelf(source.activeSelf);
            go.transform.parent = parent;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localScale = source.transform.localScale;
            go.transform.eulerAngles = source.transform.eulerAngles;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var component in source.GetComponents<Component>().Where(c => !(c is Transform)))
            {
                map[component] = go.Attach((Component)Activator.CreateInstance(component.GetType(), true));
            }
            foreach (var child in source.transform.Children)
            {
                CloneHierarchy(child.gameObject, go.transform, map);
            }
            return go;
        }

        private static void CopyFields(Object source, Object target, Dictionary<Object, Object> map)
        {
            for (var type = source.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public).Where(f => !f.IsInitOnly))
                {
                    var value = field.GetValue(source);
                    Object mapped;
                    if (value is Object && map.TryGetValue((Object)value, out mapped))
                    {
                        value = mapped;
                    }
                    field.SetValue(target, value);
                }
            }
        }

        private static void EndOfFrame()
        {
            foreach (var obj in DestroyQueue.ToList())
            {
                DestroyNow(obj);
            }
            DestroyQueue.Clear();
            if (_levelToLoad != null)
            {
                Load(_levelToLoad);
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.Destroyed)
            {
                return;
            }
            var component = obj as Component;
            if (component != null)
            {
                Dispose(component);
                component.gameObject.Detach(component);
                return;
            }
            var go = (GameObject)obj;
            foreach (var child in go.transform.Children.ToList())
            {
                DestroyNow(child.gameObject);
            }
            foreach (var each in go.GetComponents<Component>())
            {
                Dispose(each);
            }
            go.transform.parent = null;
            SceneObjects.Remove(go);
            go.Destroyed = true;
        }

        private static void Dispose(Component component)
        {
            var behaviour = component as MonoBehaviour;
            if (behaviour != null && behaviour.Awoken)
            {
                if (behaviour.gameObject.activeInHierarchy)
                {
                    Call(behaviour, "OnDisable");
                }
                Call(behaviour, "OnDestroy");
            }
            component.Destroyed = true;
        }
    }
}
