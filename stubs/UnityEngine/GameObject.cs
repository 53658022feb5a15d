// Stand-in for the Unity engine (not the engine itself): game objects and their hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        /// <summary>
        /// Every living game object, prefabs kept under an inactive parent included.
        /// </summary>
        internal static readonly List<GameObject> all = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();

        public string tag = "Untagged";
        public int layer;
        public bool isStatic;

        public GameObject(string name)
        {
            this.name = name;
            activeSelf = true;
            transform = new Transform();
            Attach(transform);
            all.Add(this);
        }

        public Transform transform { get; }

        public bool activeSelf { get; private set; }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Activation here only sends Awake to components not yet woken; Unity also sends OnEnable
        /// on activation and OnDisable on deactivation.
        /// </summary>
        public void SetActive(bool value)
        {
            if (activeSelf == value)
            {
                return;
            }

            activeSelf = value;
            if (value)
            {
                WakeUp();
            }
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T) Activator.CreateInstance(typeof(T), true);
            Attach(component);
            if (activeInHierarchy)
            {
                component.Wake();
            }

            return component;
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            component.name = name;
            components.Add(component);
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>()
        {
            return transform.GetComponentInChildren<T>();
        }

        /// <summary>
        /// A tag that is not defined gives null here, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindWithTag(string tag)
        {
            return all.FirstOrDefault(gameObject => gameObject.activeInHierarchy && gameObject.tag == tag);
        }

        /// <summary>
        /// Awake for every component of this active tree that has not had it yet.
        /// </summary>
        internal void WakeUp()
        {
            if (!activeInHierarchy)
            {
                return;
            }

            foreach (var component in components.ToList())
            {
                component.Wake();
            }

            foreach (var child in transform.children.ToList())
            {
                child.gameObject.WakeUp();
            }
        }

        internal GameObject CloneTree(Dictionary<Object, Object> copies)
        {
            var clone = new GameObject(name) { tag = tag, layer = layer, isStatic = isStatic, activeSelf = activeSelf };
            copies[this] = clone;
            copies[transform] = clone.transform;
            clone.transform.localPosition = transform.localPosition;
            foreach (var component in components.Where(component => !(component is Transform)))
            {
                var copy = (Component) Activator.CreateInstance(component.GetType(), true);
                clone.Attach(copy);
                copies[component] = copy;
            }

            foreach (var child in transform.children)
            {
                child.gameObject.CloneTree(copies).transform.SetParent(clone.transform, false);
            }

            return clone;
        }

        internal void DestroyTree()
        {
            foreach (var child in transform.children.ToList())
            {
                child.gameObject.DestroyTree();
            }

            transform.SetParent(null, false);
            foreach (var component in components)
            {
                component.destroyed = true;
            }

            destroyed = true;
            all.Remove(this);
        }
    }
}
