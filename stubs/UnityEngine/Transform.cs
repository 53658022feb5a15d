// Stand-in for the Unity engine (not the engine itself): positions in the hierarchy, no rotation or scale.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;

        public Transform parent { get; private set; }

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            var world = position;
            if (parent != null)
            {
                parent.children.Remove(this);
            }

            parent = newParent;
            if (parent != null)
            {
                parent.children.Add(this);
            }

            if (worldPositionStays)
            {
                position = world;
            }
        }

        /// <summary>
        /// Unity's Find also follows a slash-separated path to deeper descendants, but here the
        /// whole string must equal a direct child's name.
        /// </summary>
        public Transform Find(string childName)
        {
            return children.FirstOrDefault(child => child.gameObject.name == childName);
        }

        internal IEnumerable<Transform> SelfAndDescendants()
        {
            yield return this;
            foreach (var descendant in children.ToList().SelectMany(child => child.SelfAndDescendants()))
            {
                yield return descendant;
            }
        }
    }

    /// <summary>
    /// Unity's RectTransform derives from Transform, but this one derives only from Component.
    /// </summary>
    public class RectTransform : Component
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public Vector2 sizeDelta;

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal)
            {
                sizeDelta.x = size;
            }
            else
            {
                sizeDelta.y = size;
            }
        }
    }
}
