// Stand-in for the Unity engine (not the engine itself): meshes and renderers that keep their values and draw nothing.
using System.Linq;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];

        public Vector3[] vertices
        {
            get { return vertexArray; }
            set { vertexArray = value ?? new Vector3[0]; }
        }

        public int[] triangles = new int[0];

        public Color[] colors = new Color[0];

        public Bounds bounds
        {
            get
            {
                if (vertexArray.Length == 0)
                {
                    return new Bounds(Vector3.zero, Vector3.zero);
                }

                var bounds = new Bounds(vertexArray[0], Vector3.zero);
                foreach (var vertex in vertexArray.Skip(1))
                {
                    bounds.Encapsulate(new Bounds(vertex, Vector3.zero));
                }

                return bounds;
            }
        }

        public void Clear()
        {
            vertexArray = new Vector3[0];
            triangles = new int[0];
            colors = new Color[0];
        }

        public void RecalculateNormals()
        {
        }
    }

    /// <summary>
    /// A blank placeholder for an image.
    /// </summary>
    public class Sprite : Object
    {
    }

    /// <summary>
    /// A blank placeholder for a material.
    /// </summary>
    public class Material : Object
    {
        public Color color;
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; } = new Mesh();
    }

    public class Renderer : Component
    {
        public bool enabled = true;

        /// <summary>
        /// Each renderer has a material of its own.
        /// </summary>
        public Material material { get; } = new Material();

        /// <summary>
        /// The mesh's bounds at the renderer's position; empty at its position without a mesh.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                if (filter == null || filter.mesh == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }

                var bounds = filter.mesh.bounds;
                bounds.center += transform.position;
                return bounds;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
    }

    public class LineRenderer : Renderer
    {
        [SerializeField]
        private Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get { return positions.Length; }
            set { System.Array.Resize(ref positions, value); }
        }

        public int GetPositions(Vector3[] destination)
        {
            System.Array.Copy(positions, destination, System.Math.Min(positions.Length, destination.Length));
            return positions.Length;
        }

        public void SetPositions(Vector3[] newPositions)
        {
            positions = (Vector3[]) newPositions.Clone();
        }
    }
}
