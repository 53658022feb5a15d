// Stand-in for the Unity engine (not the engine itself): the frame loop that the host drives.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        internal class PendingInvoke
        {
            public readonly MonoBehaviour Target;
            public readonly string Method;
            public readonly float At;

            public PendingInvoke(MonoBehaviour target, string method, float at)
            {
                Target = target;
                Method = method;
                At = at;
            }
        }

        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();

        private static GameObject hovered;

        /// <summary>
        /// One frame: time advances, the mouse enters or leaves colliders, then Start, Update,
        /// LateUpdate and the invokes that are due; the frame's key and button events end with it.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            // Here fixedTime grows by every frame's delta, unlike Unity, where it advances in
            // fixed physics steps.
            Time.fixedTime += deltaTime;
            Time.realtimeSinceStartup += deltaTime;

            UpdateMouseOver();

            // No FixedUpdate is sent in this loop, unlike Unity's player loop.
            foreach (var behaviour in Running())
            {
                if (!behaviour.started && IsRunning(behaviour))
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }

            foreach (var behaviour in Running())
            {
                if (IsRunning(behaviour))
                {
                    Call(behaviour, "Update");
                }
            }

            foreach (var behaviour in Running())
            {
                if (IsRunning(behaviour))
                {
                    Call(behaviour, "LateUpdate");
                }
            }

            foreach (var invoke in invokes.Where(invoke => invoke.At <= Time.fixedTime).ToList())
            {
                invokes.Remove(invoke);
                if (invoke.Target != null)
                {
                    Call(invoke.Target, invoke.Method);
                }
            }

            Input.EndFrame();
        }

        private static List<MonoBehaviour> Running()
        {
            return GameObject.all.ToList().SelectMany(gameObject => gameObject.components.OfType<MonoBehaviour>()).Where(IsRunning).ToList();
        }

        private static bool IsRunning(MonoBehaviour behaviour)
        {
            return behaviour != null && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
        }

        private static void UpdateMouseOver()
        {
            var camera = Camera.main;
            GameObject now = null;
            if (camera != null && Physics.Raycast(camera.ScreenPointToRay(Input.mousePosition), out var hit, Mathf.Infinity, ~0))
            {
                now = hit.collider.gameObject;
            }

            if (now == hovered)
            {
                return;
            }

            if (hovered != null)
            {
                SendUpwards(hovered, "OnMouseExit");
            }

            hovered = now;
            if (now != null)
            {
                SendUpwards(now, "OnMouseEnter");
            }
        }

        /// <summary>
        /// As in Unity, an exception in one script is logged and the frame goes on.
        /// </summary>
        private static void Call(MonoBehaviour behaviour, string message)
        {
            try
            {
                Component.SendMessage(behaviour, message);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        private static void SendUpwards(GameObject gameObject, string message)
        {
            for (var t = gameObject.transform; t != null; t = t.parent)
            {
                foreach (var behaviour in t.gameObject.components.OfType<MonoBehaviour>().ToList())
                {
                    Call(behaviour, message);
                }
            }
        }
    }
}
