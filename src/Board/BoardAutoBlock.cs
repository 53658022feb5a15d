/*
 * Shows one auto block on the board as a segmented mesh, a direction arrow and a label for each
 * train in the block. Each state setter stores the new VisualState and calls Refresh. Refresh
 * syncs the labels with AutoBlock.Trains, redraws the mesh through AutoBlockMesh.Triangulate, and
 * raises or lowers the object to show its state. InitAutoBlock must set the endpoints and
 * AutoBlock must be assigned before Refresh runs, since the mesh, the arrow and GetPosition all
 * derive from them. Mouse hover moves the block between route candidate and highlighted.
 */
using Game.Train;
using Pool;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Game.Railroad;

namespace Game.Board
{
    public class BoardAutoBlock : PooledObject, Highlightable
    {
        public AutoBlock AutoBlock;
        public BoardAutoBlockTrainInfo TrainInfoPrefab;
        private AutoBlockMesh autoBlockMesh;
        private TextMeshPro directionText;

        private readonly List<BoardAutoBlockTrainInfo> infos = new List<BoardAutoBlockTrainInfo>();

        private List<Vector3> trackPoints;
        public Vector3 StartPoint { get; private set; }
        public Vector3 EndPoint { get; private set; }

        public VisualState State { get; private set; }

        private void Awake()
        {
            autoBlockMesh = GetComponentInChildren<AutoBlockMesh>();
            directionText = GetComponentInChildren<TextMeshPro>();
        }

        public void InitAutoBlock(Vector3 startPoint, Vector3 endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public void Refresh()
        {
            if (AutoBlock.Trains.Count > 0)
            {
                directionText.GetComponent<Renderer>().enabled = true;
                // The arrow shows only the first train's direction and sits 45 units below the
                // block's midpoint in z.
                directionText.text = AutoBlock.Trains.First().Direction == RailroadDirection.East ? ">>>" : "<<<";

                Vector3 position = Vector3.Lerp(StartPoint, EndPoint, 0.5f);
                position.z -= 45;
                directionText.transform.position = position;

                // Labels are reused by index, and only trains beyond the existing labels get a new
                // one. A new label goes under the last one: the first sits 25 units below the
                // arrow, and each later one 50 units below the previous label.
                int i = 0;
                Vector3 lastPosition = directionText.transform.position;
                foreach (Train.Train train in AutoBlock.Trains)
                {
                    if (i >= infos.Count)
                    {
                        BoardAutoBlockTrainInfo newInfo = Instantiate(TrainInfoPrefab);
                        newInfo.transform.SetParent(transform);
                        if (infos.Count > 0)
                        {
                            lastPosition = infos.Last().transform.position;
                        }
                        if (i == 0)
                        {
                            lastPosition.z -= 25;
                        }
                        else
                        {
                            lastPosition.z -= 50;
                        }
                        newInfo.SetTrain(train);
                        newInfo.transform.position = lastPosition;
                        infos.Add(newInfo);
                    }
                    else
                    {
                        infos[i].SetTrain(train);
                    }
                    i++;
                }
                // Labels left over from trains that have gone are destroyed and removed, so infos
                // always matches the train count after this branch.
                for (int j = i, count = infos.Count; j < count; j++)
                {
                    Destroy(infos[j].gameObject);
                }
                infos.RemoveRange(i, infos.Count - i);

            }
            else
            {
                // With no trains, every label is destroyed and the arrow is hidden.
                infos.ForEach(info => {
                    Destroy(info.gameObject);
                });
                infos.Clear();
                directionText.GetComponent<Renderer>().enabled = false;
            }


            autoBlockMesh.Triangulate(this);

            // Elevation is checked in order, so a highlight wins over a candidate or allocated
            // state, and those win over inactive. An inactive block that is allocated still rises
            // to 0.05.
            if (State == VisualState.HighlightedForBuy || State == VisualState.HighlightedForRouteDestination)
                SetElevation(0.1f);
            else if (State == VisualState.PossibleToBuy || State == VisualState.PossibleRouteDestination
                    || AutoBlock.AllocationState == Railroad.Node.State.Allocated || AutoBlock.AllocationState == Railroad.Node.State.Occupied
                    || AutoBlock.AllocationState == Railroad.Node.State.Shunting)
                SetElevation(0.05f);
            else if (!AutoBlock.Active)
                SetElevation(-0.1f);
            else
                SetElevation(0);
        }

        private void SetElevation(float elevation)
        {
            Vector3 position = transform.localPosition;
            position.y = elevation;
            transform.localPosition = position;
        }

        #region IHighlightables
        public bool IsHighlighted()
        {
            return State == VisualState.HighlightedForRouteDestination;
        }

        public Vector3 GetPosition()
        {
            return Vector3.Lerp(StartPoint, EndPoint, 0.5f);
        }

        public void PossibleToBuy()
        {
            State = VisualState.PossibleToBuy;
            Refresh();
        }

        public void PossibleToRoute()
        {
            State = VisualState.PossibleRouteDestination;
            Refresh();
        }

        public void HighlightForRoute()
        {
            State = VisualState.HighlightedForRouteDestination;
            Refresh();
        }

        public void HighlightForBuild()
        {
            State = VisualState.HighlightedForBuy;
            Refresh();
        }

        public void Deselect()
        {
            State = VisualState.Normal;
            Refresh();
        }

        #endregion

        /// <summary>
        /// Hover only promotes an active route candidate. Leaving returns it to candidate rather
        /// than Normal, so it stays selectable.
        /// </summary>
        void OnMouseEnter()
        {
            if (AutoBlock.Active && State == VisualState.PossibleRouteDestination)
                HighlightForRoute();
        }

        void OnMouseExit()
        {
            if (State == VisualState.HighlightedForRouteDestination)
                PossibleToRoute();
        }


        public void Select()
        {
        }

        /// <summary>
        /// Destroys the linked AutoBlock object before returning this view to the pool.
        /// </summary>
        public void Clear()
        {
            UnityEngine.Object.Destroy(AutoBlock);
            ReturnToPool();
        }
    }
}
