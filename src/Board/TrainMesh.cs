/*
 * Draws a train as ribbons, one per track overlay, colored by car type, using the train height as
 * the ribbon width. The convex mesh collider is reassigned after each rebuild, and the mesh bounds
 * are returned to the caller.
 */
using System.Collections.Generic;
using Game.Train;
using UnityEngine;

namespace Game.Board
{
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class TrainMesh : MonoBehaviour
    {
        private Mesh mesh;

        private MeshCollider meshCollider;

        private PolylineMeshBuilder meshBuilder;

        private Colors colors;

        private void Awake()
        {
            colors = FindObjectOfType<Colors>();
            
            GetComponent<MeshFilter>().mesh = mesh = new Mesh();
            meshCollider = gameObject.AddComponent<MeshCollider>();
            meshBuilder = new PolylineMeshBuilder(mesh, TrainMetrics.TrainHeight);

            mesh.name = "Train Mesh";
        }

        public Bounds Triangulate(List<BoardTrain.TrackOverlay> trackOverlays, bool highlight)
        {
            meshBuilder.Clear();
            foreach (var trainOverlay in trackOverlays)
            {
                // Locomotives and passenger cars have their own colors; any other prototype gets
                // the cargo color.
                var color = trainOverlay.Prototype is Locomotive ? colors.LocomotiveColor : (trainOverlay.Prototype is PassengerCar ? colors.PassangerCarColor : colors.CargoCarColor);
                if (highlight)
                {
                    // Highlighting blends each car's color 60% toward the highlight color instead
                    // of replacing it.
                    color = Color.Lerp(color, colors.HighlightedColor, 0.6f);
                }
                meshBuilder.AddSegment(trainOverlay.Overlay, color);
            }
            meshBuilder.Finish();
            meshCollider.sharedMesh = mesh;
            meshCollider.convex = true;
            return mesh.bounds;
        }
    }
}
