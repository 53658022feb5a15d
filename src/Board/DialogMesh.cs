/*
 * Fills in a dialog's background as a mesh built from the corner points of its LineRenderer
 * outline. Awake creates the mesh and assigns it to the MeshFilter, so Triangulate must only run
 * after Awake. Each Triangulate call clears the vertex and index lists and rebuilds the whole mesh
 * from one triangle and one quad.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Board
{
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class DialogMesh : MonoBehaviour
    {
        private Mesh mesh;
        private List<Vector3> vertices = new List<Vector3>();
        private List<int> triangles = new List<int>();

        private void Awake()
        {
            GetComponent<MeshFilter>().mesh = mesh = new Mesh();
            mesh.name = "Dialog Background Mesh";
        }

        public void Triangulate(BoardDialog boardDialog)
        {
            vertices.Clear();
            triangles.Clear();
            // Indices 0 to 5 are read below, so the LineRenderer needs at least six positions or
            // the array access throws.
            Vector3[] p = new Vector3[boardDialog.LineRenderer.positionCount];
            boardDialog.LineRenderer.GetPositions(p);
            // The triangle p0, p5, p1 and the quad p5, p4, p3, p2 together cover the outline.
            AddTriangle(p[0], p[5], p[1]);
            AddQuad(p[5], p[4], p[3], p[2]);
            mesh.vertices = vertices.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateNormals();
        }

        /// <summary>
        /// Splits the quad into triangles (v1, v2, v3) and (v1, v3, v4). Its four vertices are
        /// appended fresh rather than shared with the triangle's.
        /// </summary>
        void AddQuad(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4)
        {
            int vertexIndex = vertices.Count;
            vertices.Add(v1);
            vertices.Add(v2);
            vertices.Add(v3);
            vertices.Add(v4);
            triangles.Add(vertexIndex);
            triangles.Add(vertexIndex + 1);
            triangles.Add(vertexIndex + 2);
            triangles.Add(vertexIndex);
            triangles.Add(vertexIndex + 2);
            triangles.Add(vertexIndex + 3);
        }

        void AddTriangle(Vector3 v1, Vector3 v2, Vector3 v3)
        {
            int vertexIndex = vertices.Count;
            vertices.Add(v1);
            vertices.Add(v2);
            vertices.Add(v3);
            triangles.Add(vertexIndex);
            triangles.Add(vertexIndex + 1);
            triangles.Add(vertexIndex + 2);
        }
    }
}
