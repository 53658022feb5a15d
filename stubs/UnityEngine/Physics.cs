// Stand-in for the Unity engine (not the engine itself): rays against collider bounds, layers.
using System;
using System.Linq;

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }

        /// <summary>
        /// Unity's RaycastHit makes distance public, but here it is internal.
        /// </summary>
        internal float distance { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled = true;

        internal virtual Bounds? WorldBounds => null;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);

        internal override Bounds? WorldBounds => new Bounds(transform.position + center, size);
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;

        internal override Bounds? WorldBounds
        {
            get
            {
                if (sharedMesh == null)
                {
                    return null;
                }

                var bounds = sharedMesh.bounds;
                bounds.center += transform.position;
                return bounds;
            }
        }
    }

    public static class LayerMask
    {
        private static readonly string[] names = { "Default", "BuildGrid" };

        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(names, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            return layerNames.Select(NameToLayer).Where(layer => layer >= 0).Aggregate(0, (mask, layer) => mask | (1 << layer));
        }
    }

    public static class Physics
    {
        /// <summary>
        /// The nearest active, enabled collider on the mask's layers whose world bounds the ray
        /// meets within maxDistance.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            var found = false;
            foreach (var collider in GameObject.all.Where(o => o.activeInHierarchy && (layerMask & (1 << o.layer)) != 0)
                         .SelectMany(o => o.components.OfType<Collider>())
                         .Where(c => c.enabled))
            {
                var bounds = collider.WorldBounds;
                if (bounds.HasValue && Intersect(ray, bounds.Value, out var distance) && distance <= maxDistance
                    && (!found || distance < hitInfo.distance))
                {
                    hitInfo = new RaycastHit { collider = collider, distance = distance };
                    found = true;
                }
            }

            return found;
        }

        /// <summary>
        /// A ray that starts inside the bounds hits here at distance 0, because near starts at 0
        /// and stays there. Unity's Raycast does not detect a collider whose shape contains the
        /// ray's origin.
        /// </summary>
        private static bool Intersect(Ray ray, Bounds bounds, out float distance)
        {
            float near = 0, far = float.PositiveInfinity;
            float[] origin = { ray.origin.x, ray.origin.y, ray.origin.z };
            float[] direction = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] min = { bounds.min.x, bounds.min.y, bounds.min.z };
            float[] max = { bounds.max.x, bounds.max.y, bounds.max.z };
            distance = 0;
            for (var axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(direction[axis]) < 1e-9f)
                {
                    if (origin[axis] < min[axis] || origin[axis] > max[axis])
                    {
                        return false;
                    }

                    continue;
                }

                var t1 = (min[axis] - origin[axis]) / direction[axis];
                var t2 = (max[axis] - origin[axis]) / direction[axis];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far)
                {
                    return false;
                }
            }

            distance = near;
            return true;
        }
    }
}
