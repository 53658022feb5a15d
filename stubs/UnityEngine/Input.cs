// Stand-in for the Unity engine (not the engine itself): the keys, buttons and mouse that the host sets.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Space,
        A,
        D,
        S,
        W,
        LeftControl
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly HashSet<int> buttonsUp = new HashSet<int>();
        private static float scroll;

        public static Vector3 mousePosition { get; private set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        public static bool GetMouseButtonUp(int button) => buttonsUp.Contains(button);

        /// <summary>
        /// "Horizontal" is D less A, "Vertical" W less S, "Mouse ScrollWheel" the wheel's turn in
        /// this frame.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            // Unity smooths Horizontal and Vertical and also maps the arrow keys; here the value
            // jumps straight to -1, 0 or 1.
            switch (axisName)
            {
                case "Horizontal":
                    return (GetKey(KeyCode.D) ? 1 : 0) - (GetKey(KeyCode.A) ? 1 : 0);
                case "Vertical":
                    return (GetKey(KeyCode.W) ? 1 : 0) - (GetKey(KeyCode.S) ? 1 : 0);
                case "Mouse ScrollWheel":
                    return scroll;
                // An unknown axis gives 0 here; Unity throws an ArgumentException.
                default:
                    return 0;
            }
        }

        public static void PressKey(KeyCode key)
        {
            held.Add(key);
            down.Add(key);
        }

        public static void ReleaseKey(KeyCode key)
        {
            held.Remove(key);
        }

        public static void ReleaseMouseButton(int button)
        {
            buttonsUp.Add(button);
        }

        public static void MoveMouse(Vector3 position)
        {
            mousePosition = position;
        }

        public static void Scroll(float amount)
        {
            scroll = amount;
        }

        internal static void EndFrame()
        {
            down.Clear();
            buttonsUp.Clear();
            scroll = 0;
        }
    }
}
