/*
 * Draws one board track as a ribbon 8 units wide, colored by its allocation and visual state, and
 * sizes a box collider to the result. A non-empty Bounds splits a straight two-point track into
 * two pieces, leaving a gap around the given area. A Colors object must exist in the scene when
 * Awake runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Board
{
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class TrackMesh : MonoBehaviour
    {
        private const int TrackWidth = 8;
        
        private Colors colors;
        
        private Mesh mesh;
        
        private BoxCollider customCollider;

        private PolylineMeshBuilder meshBuilder;

        private void Awake()
        {
            GetComponent<MeshFilter>().mesh = mesh = new Mesh();
            customCollider = gameObject.AddComponent<BoxCollider>();

            meshBuilder = new PolylineMeshBuilder(mesh, TrackWidth);
            
            mesh.name = "Track Mesh";
            colors = FindObjectOfType<Colors>();
        }

        /// <summary>
        /// Allocation state picks the base color, and the visual state may override it. Inactive
        /// tracks then show NonActiveColor, except under HighlightedForBuy or under PossibleToBuy.
        /// For example, an inactive occupied track under HighlightedForBuy shows HighlightedColor.
        /// </summary>
        private Color CurrentColor(BoardTrack boardTrack)
        {
            var color = colors.DefaultColor;
            var basedOnFreeze = true;
            switch (boardTrack.Track.AllocationState)
            {
                case Railroad.Node.State.Allocated:
                    color = colors.AllocatedColor;
                    break;
                case Railroad.Node.State.Free:
                    color = colors.DefaultColor;
                    break;
                case Railroad.Node.State.Occupied:
                    color = colors.OccupiedColor;
                    break;
                case Railroad.Node.State.Shunting:
                    color = colors.ShuntingColor;
                    break;
            }
            switch (boardTrack.State)
            {
                case VisualState.PossibleToBuy:
                    // PossibleToBuy changes the color only for an inactive track; an active track
                    // keeps its allocation color.
                    if (!boardTrack.Track.Active)
                    {
                        basedOnFreeze = false;
                        color = colors.PossibleBuildColor;
                    }
                    break;
                case VisualState.PossibleRouteDestination:
                    color = colors.PossibleColor;
                    break;
                case VisualState.HighlightedForRouteDestination:
                    color = colors.HighlightedColor;
                    break;
                case VisualState.HighlightedForBuy:
                    color = colors.HighlightedColor;
                    basedOnFreeze = false;
                    break;
            }
            
            if (basedOnFreeze && !boardTrack.Track.Active)
            {
                return colors.NonActiveColor;
            }

            return color;
        }

        public void Triangulate(BoardTrack boardTrack)
        {
            meshBuilder.Triangulate(boardTrack.TrackPoints, CurrentColor(boardTrack));
            TriangulateFinish();
        }

        public void Triangulate(BoardTrack boardTrack, Bounds bounds)
        {
            // Zero-size bounds mean there is nothing to leave space for, so the whole track is
            // drawn in one piece.
            if (bounds.size == Vector3.zero)
            {
                Triangulate(boardTrack);
                return;
            }
            
            var trackPoints = boardTrack.TrackPoints;
            // Only a two-point track can be split this way; any other count throws.
            if (trackPoints.Count != 2)
            {
                throw new Exception("Text can be only on straight track.");
            }
            
            // The gap reaches 20 units past each side of the bounds along x. With a bounds center
            // x of 100 and an x extent of 30, the first piece ends at x 50 and the second starts
            // at x 150.
            const int expandDistance = 20;
            var point1 = new List<Vector3> { trackPoints[0] };
            var p1 = trackPoints[0];
            // Only x is replaced, so both pieces keep the y and z of their own endpoints.
            p1.x = bounds.center.x - bounds.extents.x - expandDistance;
            point1.Add(p1);
            var point2 = new List<Vector3>();
            var p2 = trackPoints[1];
            p2.x = bounds.center.x + bounds.extents.x + expandDistance;
            point2.Add(p2);
            point2.Add(trackPoints[1]);
            
            meshBuilder.Clear();
            meshBuilder.AddSegment(point1, CurrentColor(boardTrack));
            meshBuilder.AddSegment(point2, CurrentColor(boardTrack));
            meshBuilder.Finish();
            TriangulateFinish();
        }

        private void TriangulateFinish()
        {
            var center = mesh.bounds.center;
            var size = mesh.bounds.size;
            // The collider's z depth is at least 96 so the flat track can be hit regardless of its
            // mesh depth, and a track running along z keeps its whole length.
            size.z = Mathf.Max(size.z, 96.0f);
            customCollider.center = center;
            customCollider.size = size;
        }
    }
}
