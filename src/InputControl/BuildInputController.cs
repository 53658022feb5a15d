/*
 * Handles mouse hovering and clicking over the build grid. While enabled, each frame it casts a
 * ray from the mouse through the main camera against the "BuildGrid" layer and sends button
 * releases and hover changes to the GridCell under the cursor. It remembers one highlighted cell,
 * so every MouseEnter is later matched by a MouseExit. The board callbacks from
 * IBoardInputController mostly do nothing. The ones that act store the clicked semaphore or
 * hovered track on GameGrid, and a click on nothing clears both.
 */
using Game.Board;
using Game.Board.Build;
using UnityEngine;

namespace InputControl
{
    public class BuildInputController : MonoBehaviour, IBoardInputController
    {
        public GameGrid GameGrid;

        private GridCell highligtedCell;


        /// <summary>
        /// Starts disabled, so no raycast runs until Enable is called.
        /// </summary>
        private bool disabled = true;

        /// <summary>
        /// Sends MouseExit to the highlighted cell before forgetting it, so the cell does not stay
        /// highlighted while input is off.
        /// </summary>
        public void Disable()
        {
            disabled = true;
            if (highligtedCell != null)
            {
                highligtedCell.MouseExit();
                highligtedCell = null;
            }
        }

        public void Enable()
        {
            disabled = false;
        }

        void LateUpdate()
        {
            if (disabled)
            {
                return;
            }
        
            Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
            RaycastHit hit;

            int layerMask = LayerMask.GetMask("BuildGrid");

            // A left release is checked before a right release, and both before hovering. In a
            // frame with a button release, the highlight is not updated.
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, layerMask))
            {
                if(hit.collider == null)
                {
                    return;
                }
                else if(Input.GetMouseButtonUp(0))
                {
                    GridCell gridCell = hit.collider.GetComponentInParent<GridCell>();;
                    if (gridCell != null)
                    {
                        gridCell.MouseClicked();    
                    }
                    
                }
                else if (Input.GetMouseButtonUp(1))
                {
                    GridCell gridCell = hit.collider.GetComponentInParent<GridCell>();
                    if (gridCell != null)
                    {
                        gridCell.MouseRightClicked();    
                    }
                }
                else
                {
                    GridCell gridCell = hit.collider.GetComponentInParent<GridCell>();
                    if (gridCell != null)
                    {
                        // Notifies only when the hovered cell changes: the old cell gets
                        // MouseExit, then the new one gets MouseEnter. Staying on the same cell
                        // sends nothing.
                        if (highligtedCell != gridCell)
                        {
                            if (highligtedCell != null)
                            {
                                highligtedCell.MouseExit();
                            }
                            
                            gridCell.MouseEnter();
                            highligtedCell = gridCell;
                        }  
                    }
                }
            }
            else if (highligtedCell != null)
            {
                // Off the grid the cell is left, so coming back to it enters it again.
                highligtedCell.MouseExit();
                highligtedCell = null;
            }
        }

        public void TrainLeftClicked(BoardTrain boardTrain)
        {
        }

        public void TrackLeftClicked(BoardTrack boardTrack)
        {
        }

        public void SemaphoreLeftClicked(BoardSemaphore boardSemaphore)
        {
            GameGrid.SemaphoreClicked = boardSemaphore;
        }

        public void AutoBlockLeftClicked(BoardAutoBlock boardAutoBlock, RaycastHit hit)
        {
        }

        public void SemaphoreRightClicked(BoardSemaphore boardSemaphore)
        {
        }

        public void TrainRightClicked(BoardTrain boardTrain)
        {
        }

        public void SemaphoreMiddleClicked(BoardSemaphore boardSemaphore)
        {
        }

        public void TrackMiddleClicked(BoardTrack boardTrack)
        {
        }

        public void AutoBlockMiddleClicked(BoardAutoBlock boardAutoBlock)
        {
        }

        /// <summary>
        /// Hovering a track, not clicking it, stores it in GameGrid.TrackClicked.
        /// </summary>
        public void TrackOver(BoardTrack boardTrack)
        {
            GameGrid.TrackClicked = boardTrack;
        }

        public void SemaphoreOver(BoardSemaphore boardSemaphore)
        {
            
        }

        public void AutoBlockOver(BoardAutoBlock boardAutoBlock)
        {
        }

        /// <summary>
        /// Clicking empty space clears both the stored track and the stored semaphore.
        /// </summary>
        public void NothingLeftClicked()
        {
            GameGrid.TrackClicked = null;
            GameGrid.SemaphoreClicked = null;
        }

        public void NothingRightClicked()
        {
        }
    }
}
