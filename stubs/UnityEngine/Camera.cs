// Stand-in for the Unity engine (not the engine itself): an orthographic camera looking down the y axis.
using System.Linq;

namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// Fixed here; Unity reports the real window size.
        /// </summary>
        public static int width => 1920;

        public static int height => 1080;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Half the height of the view in world units.
        /// </summary>
        public float orthographicSize = 5;

        /// <summary>
        /// Ignores whether the Camera component is enabled, unlike Unity, which returns the first
        /// enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main
        {
            get
            {
                var gameObject = GameObject.all.FirstOrDefault(o => o.activeInHierarchy && o.tag == "MainCamera" && o.GetComponent<Camera>() != null);
                return gameObject == null ? null : gameObject.GetComponent<Camera>();
            }
        }

        public float aspect => (float) Screen.width / Screen.height;

        private float UnitsPerPixel => 2 * orthographicSize / Screen.height;

        public Ray ScreenPointToRay(Vector3 position)
        {
            var camera = transform.position;
            var x = camera.x + (position.x - Screen.width / 2f) * UnitsPerPixel;
            var z = camera.z + (position.y - Screen.height / 2f) * UnitsPerPixel;
            return new Ray(new Vector3(x, camera.y, z), new Vector3(0, -1, 0));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var camera = transform.position;
            return new Vector3((position.x - camera.x) / UnitsPerPixel + Screen.width / 2f,
                (position.z - camera.z) / UnitsPerPixel + Screen.height / 2f,
                camera.y - position.y);
        }
    }
}
