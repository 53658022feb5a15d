/*
 * Carries out routing-mode clicks from InputController by calling GameController, and for some of
 * them raising an EventManager event. Left clicks on a track, semaphore or auto block go to
 * NodeSelected, and a left click on a train shows it in the DetailPanel. Right clicks go to
 * DeletePathFromSemaphore or ChangeTrainDirection, and middle clicks go to ActiveNode. Each event
 * is raised only after its GameController call returns, so listeners see the state that call left.
 * Enabling, disabling and hovering do nothing here.
 */
using Game;
using Game.Board;
using Game.Hud;
using UnityEngine;

namespace InputControl
{
    /// <summary>
    /// Routing-mode input: signals and tracks are clicked to build routes, trains to see their
    /// details or to reverse them.
    /// </summary>
    public class RoutingInputController : MonoBehaviour, IBoardInputController
    {
        public GameController GameController;
        public DetailPanel DetailPanel;

        /// <summary>
        /// Routing input does nothing of its own each frame; it acts only on what InputController
        /// hands it while routing mode is on.
        /// </summary>
        public void Disable()
        {
        }

        public void Enable()
        {
        }

        public void TrainLeftClicked(BoardTrain boardTrain)
        {
            DetailPanel.ShowTrain(boardTrain.Train);
        }

        public void TrackLeftClicked(BoardTrack boardTrack)
        {
            GameController.NodeSelected(boardTrack.Track);
            EventManager.TriggerEvent(EventManager.NodeClicked, boardTrack.Track);
        }

        public void SemaphoreLeftClicked(BoardSemaphore boardSemaphore)
        {
            GameController.NodeSelected(boardSemaphore.Semaphore);
            EventManager.TriggerEvent(EventManager.NodeClicked, boardSemaphore.Semaphore);
        }

        public void AutoBlockLeftClicked(BoardAutoBlock boardAutoBlock, RaycastHit hit)
        {
            GameController.NodeSelected(boardAutoBlock.AutoBlock);
            EventManager.TriggerEvent(EventManager.NodeClicked, boardAutoBlock.AutoBlock);
        }

        public void SemaphoreRightClicked(BoardSemaphore boardSemaphore)
        {
            GameController.DeletePathFromSemaphore(boardSemaphore.Semaphore);
            EventManager.TriggerEvent(EventManager.NodeRightClicked, boardSemaphore.Semaphore);
        }

        public void TrainRightClicked(BoardTrain boardTrain)
        {
            GameController.ChangeTrainDirection(boardTrain.Train);
            EventManager.TriggerEvent(EventManager.TrainRightClicked, boardTrain.Train);
        }

        /// <summary>
        /// Middle clicks raise no event, unlike the left and right node clicks, so only
        /// GameController learns of them.
        /// </summary>
        public void SemaphoreMiddleClicked(BoardSemaphore boardSemaphore)
        {
            GameController.ActiveNode(boardSemaphore.Semaphore);
        }

        public void TrackMiddleClicked(BoardTrack boardTrack)
        {
            GameController.ActiveNode(boardTrack.Track);
        }

        public void AutoBlockMiddleClicked(BoardAutoBlock boardAutoBlock)
        {
            GameController.ActiveNode(boardAutoBlock.AutoBlock);
        }

        /// <summary>
        /// Hovering changes nothing in routing mode, though InputController calls these in every
        /// frame the mouse rests on a node.
        /// </summary>
        public void TrackOver(BoardTrack boardTrack)
        {
        }

        public void SemaphoreOver(BoardSemaphore boardSemaphore)
        {
        }

        public void AutoBlockOver(BoardAutoBlock boardAutoBlock)
        {
        }

        /// <summary>
        /// A left click on empty space goes to GameController.HideDetailPanel, not straight to
        /// DetailPanel as a train click does.
        /// </summary>
        public void NothingLeftClicked()
        {
            GameController.HideDetailPanel();
        }

        public void NothingRightClicked()
        {
            // A right click on empty space clears the selection but raises no event, unlike a
            // right click on a semaphore.
            GameController.ClearSelection(true);
        }
    }
}
