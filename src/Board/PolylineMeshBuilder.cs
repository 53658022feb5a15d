/*
 * Turns polylines lying in the XZ plane into flat ribbons of fixed width and writes them into a
 * Mesh supplied by the caller. Vertex, triangle and color lists build up across AddSegment calls
 * until Finish copies them into the mesh, so the expected order is Clear, then one or more
 * AddSegment calls, then Finish. Triangulate runs that sequence for a single polyline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Game.Board
{
    public class PolylineMeshBuilder
    {
        private Mesh managedMesh;
        private float width;

        private List<Vector3> vertices = new List<Vector3>();
        private List<int> triangles = new List<int>();
        private List<Color> colors = new List<Color>();

        public PolylineMeshBuilder(Mesh managedMesh, float width)
        {
            this.managedMesh = managedMesh;
            this.width = width;
        }

        public void Triangulate(List<Vector3> polyline, Color color)
        {
            Clear();
            AddSegment(polyline, color);
            Finish();
        }

        public void Clear()
        {
            vertices.Clear();
            triangles.Clear();
            colors.Clear();
        }
        
        public void AddSegment(List<Vector3> polyline, Color color)
        {
            if (polyline.Count < 2)
            {
                return;
            }
            // Removes consecutive repeated points so no interior segment has zero length. A line
            // made only of repeated points shrinks to one point and produces no quads.
            polyline = polyline.Where((v, i) => i == 0 || v != polyline[i - 1]).ToList();
            
            var leftVertices = new List<Vector3>();
            var rightVertices = new List<Vector3>();
            
            for (var i = 0; i < polyline.Count; i++)
            {
                var current = polyline[i];
                // Both neighbour vectors point from the neighbour toward the current point, and
                // each is zero at its end of the line.
                var vectorToPrev = i == 0 ? Vector3.zero : current - polyline[i - 1];
                var vectorFromNext = i == polyline.Count - 1 ? Vector3.zero : current - polyline[i + 1];
                Vector3 normal;
                if (vectorToPrev == Vector3.zero)
                {
                    // At an end point, the offset is the segment direction turned a quarter turn
                    // about Y, which gives the ribbon a square end.
                    normal = new Vector3(-vectorFromNext.z, 0, vectorFromNext.x);
                }
                else if (vectorFromNext == Vector3.zero)
                {
                    normal = new Vector3(-vectorToPrev.z, 0, vectorToPrev.x);
                }
                else
                {
                    // At an interior point, the sum of the two unit vectors bisects the corner. On
                    // a straight run they cancel to zero, and the fallback below supplies a
                    // perpendicular instead.
                    normal = Vector3.Normalize(vectorToPrev) + Vector3.Normalize(vectorFromNext);
                }
                if (normal == Vector3.zero)
                {
                    normal = new Vector3(-vectorFromNext.z, 0, vectorFromNext.x);
                }
                normal = Vector3.Normalize(normal);

                var angle = vectorToPrev != Vector3.zero ? Vector3.Angle (vectorToPrev, normal) : Vector3.Angle (normal, vectorFromNext);
                // Half the width is divided by the sine of the angle between the segment and the
                // offset, which keeps the ribbon at full width through corners. A perpendicular
                // offset (90°) gives exactly half the width; with width 8 at 45°, the offset is 4
                // / 0.707 ≈ 5.66.
                var width = this.width / 2f / (float) Math.Sin ((angle / 180) * Math.PI);
                var v1 = current + normal * width;
                var v2 = current + normal * -width;
                // Offsets are sorted by z so each side of the ribbon is chosen the same way at
                // every point; mixing the sides would twist the quads.
                var leftV = v1.z > v2.z ? v1 : v2;
                var rightV = v1 == leftV ? v2 : v1;
                
                leftVertices.Add(leftV);
                rightVertices.Add(rightV);
            }
            for (var i = 1; i < leftVertices.Count; i++)
            {
                // One quad is added per pair of consecutive points, joining the right and left
                // offsets of each.
                AddQuad(rightVertices[i - 1], leftVertices[i - 1], leftVertices[i], rightVertices[i], color);
            }
        }

        /// <summary>
        /// Replaces everything in the mesh with the accumulated lists and recomputes normals.
        /// </summary>
        public void Finish()
        {
            managedMesh.Clear();
            managedMesh.vertices = vertices.ToArray();
            managedMesh.triangles = triangles.ToArray();
            managedMesh.colors = colors.ToArray();
            managedMesh.RecalculateNormals();
        }

        /// <summary>
        /// Every quad gets four fresh vertices, with none shared between quads. Two triangles
        /// (0,1,2) and (0,2,3) cover it, and each vertex carries the same color.
        /// </summary>
        private void AddQuad(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4, Color color)
        {
            var id = vertices.Count;
            
            vertices.Add(v1);
            vertices.Add(v2);
            vertices.Add(v3);
            vertices.Add(v4);

            triangles.Add(id);
            triangles.Add(id + 1);
            triangles.Add(id + 2);

            triangles.Add(id);
            triangles.Add(id + 2);
            triangles.Add(id + 3);
            
            colors.Add(color);
            colors.Add(color);
            colors.Add(color);
            colors.Add(color);
        }
    }
}
