/*
 * Turns each frame's key and mouse input into calls on the active board handler, routing or build.
 * Awake starts in routing mode, and RoutingMode and BuildMode swap the single boardInputController
 * field, disabling the other handler before enabling the chosen one. Update casts one ray from the
 * main camera through the mouse and looks for a train, semaphore, track or auto block on the hit
 * collider's object or its parents. It forwards at most one event per frame: a released button, or
 * else hovering.
 */
using Game.Board;
using Game.Time;
using UnityEngine;

namespace InputControl
{
    /// <summary>
    /// Turns the mouse and keys into game calls each frame: the board object under the mouse gets
    /// the click or the hovering through the active board input.
    /// </summary>
    public class InputController : MonoBehaviour
    {
        public TimeController TimeController;
        public RoutingInputController RoutingInputController;
        public BuildInputController BuildInputController;

        private IBoardInputController boardInputController;

        private void Awake()
        {
            RoutingMode();
        }

        public void RoutingMode()
        {
            BuildInputController.Disable();
            boardInputController = RoutingInputController;
            boardInputController.Enable();
        }

        public void BuildMode()
        {
            RoutingInputController.Disable();
            boardInputController = BuildInputController;
            boardInputController.Enable();
        }

        private void Update()
        {
            // GetKeyDown is true only in the frame the key goes down, so holding Space asks for
            // one change, not one per frame.
            if (Input.GetKeyDown(KeyCode.Space))
            {
                TimeController.ChangeTimeMultiplier();
            }

            // The build grid is left to BuildInputController, so its cells never hide the board.
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            int layerMask = ~LayerMask.GetMask("BuildGrid");

            // A miss still reports a release, so clicks on empty space reach the handler. Left is
            // tested first, so releasing both buttons together reports only left. Hovering over
            // nothing is never reported.
            if (!Physics.Raycast(ray, out hit, Mathf.Infinity, layerMask))
            {
                if (Input.GetMouseButtonUp(0))
                {
                    boardInputController.NothingLeftClicked();
                }
                else if (Input.GetMouseButtonUp(1))
                {
                    boardInputController.NothingRightClicked();
                }

                return;
            }

            // Each lookup walks up from the hit collider's object through its parents, so a
            // collider on a child part still finds its board object; several may match, and the
            // chains below pick one.
            var boardTrain = hit.collider.GetComponentInParent<BoardTrain>();
            var boardSemaphore = hit.collider.GetComponentInParent<BoardSemaphore>();
            var boardTrack = hit.collider.GetComponentInParent<BoardTrack>();
            var boardAutoBlock = hit.collider.GetComponentInParent<BoardAutoBlock>();

            // Only one button counts per frame: left, then right, then middle. A left release
            // prefers a train, then a semaphore, then a track, then an auto block.
            if (Input.GetMouseButtonUp(0))
            {
                if (boardTrain != null)
                {
                    boardInputController.TrainLeftClicked(boardTrain);
                }
                else if (boardSemaphore != null)
                {
                    boardInputController.SemaphoreLeftClicked(boardSemaphore);
                }
                else if (boardTrack != null)
                {
                    boardInputController.TrackLeftClicked(boardTrack);
                }
                else if (boardAutoBlock != null)
                {
                    boardInputController.AutoBlockLeftClicked(boardAutoBlock, hit);
                }
            }
            else if (Input.GetMouseButtonUp(1))
            {
                // A right release over a track or an auto block does nothing, and unlike a miss it
                // does not reach NothingRightClicked.
                if (boardTrain != null)
                {
                    boardInputController.TrainRightClicked(boardTrain);
                }
                else if (boardSemaphore != null)
                {
                    boardInputController.SemaphoreRightClicked(boardSemaphore);
                }
            }
            else if (Input.GetMouseButtonUp(2))
            {
                if (boardSemaphore != null)
                {
                    boardInputController.SemaphoreMiddleClicked(boardSemaphore);
                }
                else if (boardTrack != null)
                {
                    boardInputController.TrackMiddleClicked(boardTrack);
                }
                else if (boardAutoBlock != null)
                {
                    boardInputController.AutoBlockMiddleClicked(boardAutoBlock);
                }
            }
            else
            {
                // Hovering is reported in every frame without a release, again and again while the
                // mouse rests on one object, and never for a train.
                if (boardSemaphore != null)
                {
                    boardInputController.SemaphoreOver(boardSemaphore);
                }
                else if (boardTrack != null)
                {
                    boardInputController.TrackOver(boardTrack);
                }
                else if (boardAutoBlock != null)
                {
                    boardInputController.AutoBlockOver(boardAutoBlock);
                }
            }
        }
    }
}
