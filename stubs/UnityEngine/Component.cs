// Stand-in for the Unity engine (not the engine itself): components, behaviours and scripts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        private bool awoken;

        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return transform.SelfAndDescendants()
                .Where(t => t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject.components.OfType<T>())
                .ToArray();
        }

        /// <summary>
        /// Components on inactive objects are found here too, while Unity's GetComponentInParent
        /// skips them by default.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }

            return default(T);
        }

        internal void Wake()
        {
            if (awoken)
            {
                return;
            }

            awoken = true;
            SendMessage(this, "Awake");
        }

        /// <summary>
        /// Calls the named message if the most derived type (or a base of it) declares one,
        /// private ones included.
        /// </summary>
        internal static void SendMessage(object target, string message)
        {
            var method = FindMessage(target.GetType(), message);
            if (method != null)
            {
                method.Invoke(target, null);
            }
        }

        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        private static MethodInfo FindMessage(Type type, string message)
        {
            if (!messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }

                messages[(type, message)] = method;
            }

            return method;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add(new Engine.PendingInvoke(this, methodName, Time.fixedTime + time));
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only Awake is sent here; Unity's CreateInstance also calls OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var instance = (T) Activator.CreateInstance(typeof(T), true);
            Component.SendMessage(instance, "Awake");
            return instance;
        }
    }
}
