// Stands in for UnityEngine.GameObject: components, a tag, activation and lookup among the scene's active objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private bool _activeSelf = true;
        internal bool InScene = true;

        public GameObject(string name)
        {
            this.name = name;
            tag = "Untagged";
            transform = (Transform)Attach(new Transform());
            Engine.Add(this);
        }

        public string tag { get; set; }

        public Transform transform { get; private set; }

        public GameObject gameObject
        {
            get { return this; }
        }

        internal bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get { return _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            var wasActive = activeInHierarchy;
            _activeSelf = value;
            if (wasActive && !activeInHierarchy)
            {
                Engine.Deactivated(this);
            }
            else if (!wasActive && activeInHierarchy)
            {
                Engine.Activated(this);
            }
        }

        public T GetComponent<T>()
        {
            return _components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return _components.OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy)
            {
                return default(T);
            }
            var found = GetComponent<T>();
            foreach (var child in transform.Children)
            {
                if (found != null)
                {
                    break;
                }
                found = child.gameObject.GetComponentInChildren<T>();
            }
            return found;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// A name containing slashes is matched as a whole name, not as a path as in Unity's Find.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Engine.ActiveObjects.FirstOrDefault(o => o.name == name);
        }

        /// <summary>
        /// A tag that is not defined just gives null here, where Unity throws. The tag setter
        /// accepts any string.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            return Engine.ActiveObjects.FirstOrDefault(o => o.tag == tag);
        }

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            _components.Add(component);
            return component;
        }

        internal void Detach(Component component)
        {
            _components.Remove(component);
        }

        internal void SetActiveSelf(bool value)
        {
            _activeSelf = value;
        }

        private Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!_components.Any(c => required.Type.IsInstanceOfType(c)))
                {
                    AddComponent(required.Type);
                }
            }
            var component = Attach((Component)Activator.CreateInstance(type, true));
            Engine.Awaken(this);
            return component;
        }
    }
}
