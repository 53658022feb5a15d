/*
 * Draws an auto block as a row of colored segments, one per sub-block, and sizes a box collider to
 * fit them. BoardAutoBlock calls Triangulate from its Refresh and passes itself in. The endpoints
 * and visual state come from that object, and each sub-block's occupancy comes from its AutoBlock.
 * Awake must run first, since it creates the mesh, the collider and the builder and finds the
 * scene's Colors.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Game.Board
{
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class AutoBlockMesh : MonoBehaviour
    {
        private Colors colors;
        private Mesh mesh;
        private BoxCollider customCollider;

        private PolylineMeshBuilder meshBuilder;

        void Awake()
        {
            GetComponent<MeshFilter>().mesh = mesh = new Mesh();
            customCollider = gameObject.AddComponent<BoxCollider>();
            meshBuilder = new PolylineMeshBuilder(mesh, 8f);
            mesh.name = "AutoBlock Mesh";
            colors = FindObjectOfType<Colors>();
        }

        /// <summary>
        /// Picks one sub-block's color in order of precedence: the buy states first, then an
        /// inactive block, then a train in this sub-block, then the route states, and last the
        /// block's allocation state.
        /// </summary>
        private Color CurrentColor(int blockIndex, BoardAutoBlock boardAutoBlock)
        {
            if (boardAutoBlock.State == VisualState.PossibleToBuy)
                return colors.PossibleBuildColor;
            if (boardAutoBlock.State == VisualState.HighlightedForBuy)
                return colors.HighlightedColor;

            if (!boardAutoBlock.AutoBlock.Active)
                return colors.NonActiveColor;

            if (boardAutoBlock.AutoBlock.TrainInBlock[blockIndex] != null)
                return colors.OccupiedColor;

            switch (boardAutoBlock.State)
            {
                case VisualState.PossibleRouteDestination:
                    return colors.PossibleColor;
                case VisualState.HighlightedForRouteDestination:
                    return colors.HighlightedColor;
                default:
                    if (boardAutoBlock.AutoBlock.AllocationState == Railroad.Node.State.Allocated 
                        || boardAutoBlock.AutoBlock.AllocationState == Railroad.Node.State.Occupied)
                        return colors.AllocatedColor;

                    return colors.DefaultColor;
            }
        }

        public void Triangulate(BoardAutoBlock boardAutoBlock)
        {
            Vector3 indent = new Vector3(40f, 0, 0);
            // Splits the span into BlocksCount equal segments, with a 40-unit gap before, between
            // and after them. For example, x from 0 to 400 with 3 blocks gives (400 - 160) / 3 =
            // 80, so the segments cover 40-120, 160-240 and 280-360.
            float blockLength = (boardAutoBlock.EndPoint.x - boardAutoBlock.StartPoint.x - 40f * (boardAutoBlock.AutoBlock.BlocksCount + 1))
                                / boardAutoBlock.AutoBlock.BlocksCount;
            Vector3 progress = new Vector3(blockLength, 0, 0);

            meshBuilder.Clear();
            Vector3 start = boardAutoBlock.StartPoint + indent;
            Vector3 end = start + progress;
            for (int i = 0; i < boardAutoBlock.AutoBlock.BlocksCount; i++)
            {
                meshBuilder.AddSegment(new List<Vector3> { start, end }, CurrentColor(i, boardAutoBlock));
                start = end + indent;
                end = start + progress;
            }
            meshBuilder.Finish();


            // The collider follows the rebuilt mesh bounds, with 80 units added to its z extent,
            // so the clickable area is deeper than the drawn strip.
            Vector3 center = mesh.bounds.center;
            Vector3 size = mesh.bounds.size;
            size.z += 80f;
            customCollider.center = center;
            customCollider.size = size;
        }
    }
}
