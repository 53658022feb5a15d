// Stand-in for the Unity engine (not the engine itself): objects, destruction and cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        internal bool destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }

            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return o != null;
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return destroyed;
            }

            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        /// <summary>
        /// Unity delays destruction until after the current frame's update loop, but this stub acts
        /// at once: it marks the object destroyed and takes a component off its game object. The
        /// object therefore equals null straight after the call.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
            {
                return;
            }

            if (obj is GameObject gameObject)
            {
                gameObject.DestroyTree();
            }
            else if (obj is Component component)
            {
                component.destroyed = true;
                component.gameObject.components.Remove(component);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T) FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            return GameObject.all
                .Where(gameObject => gameObject.activeInHierarchy)
                .SelectMany(gameObject => gameObject.components)
                .FirstOrDefault(type.IsInstanceOfType);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null, false);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Instantiate(original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            var source = original is Component component ? component.gameObject : (GameObject) (Object) original;
            var copies = new Dictionary<Object, Object>();
            var clone = source.CloneTree(copies);
            // Arrays are not copied here, so a clone shares its array fields with the original.
            // Unity's instantiation serializes fields, which gives the clone arrays of its own.
            foreach (var pair in copies.Where(pair => pair.Key is Component && !(pair.Key is Transform)))
            {
                CopyFields(pair.Key, pair.Value, copies);
            }

            clone.transform.SetParent(parent, worldPositionStays);
            clone.WakeUp();
            return (T) copies[original];
        }

        /// <summary>
        /// Copies the public and [SerializeField] fields; references into the copied tree point at
        /// the copies, lists are copied, and other fields keep their initialisers.
        /// </summary>
        private static void CopyFields(Object from, Object to, Dictionary<Object, Object> copies)
        {
            for (var type = from.GetType(); type != typeof(Object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false)
                        || !(field.IsPublic || field.IsDefined(typeof(SerializeField), true)))
                    {
                        continue;
                    }

                    field.SetValue(to, CopyValue(field.GetValue(from), copies));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> copies)
        {
            if (value is Object obj && copies.TryGetValue(obj, out var copy))
            {
                return copy;
            }

            if (value is IList list && !(value is Array))
            {
                var newList = (IList) Activator.CreateInstance(value.GetType());
                foreach (var item in list)
                {
                    newList.Add(CopyValue(item, copies));
                }

                return newList;
            }

            return value;
        }

        /// <summary>
        /// Unity adds the type in parentheses after the name, but this stub returns the bare name.
        /// </summary>
        public override string ToString()
        {
            return name;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SelectionBase : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type, Type type2 = null)
        {
        }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }
}
