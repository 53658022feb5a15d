using Game.Board;
using UnityEngine;

namespace InputControl
{
    /// <summary>
    /// Receives what the mouse does on the board's objects; InputController hands each frame's
    /// clicks and hovering to the one that is active.
    /// </summary>
    public interface IBoardInputController
    {
        void Disable();

        void Enable();

        void TrainLeftClicked(BoardTrain boardTrain);

        void TrackLeftClicked(BoardTrack boardTrack);

        void SemaphoreLeftClicked(BoardSemaphore boardSemaphore);

        void AutoBlockLeftClicked(BoardAutoBlock boardAutoBlock, RaycastHit hit);

        void SemaphoreRightClicked(BoardSemaphore boardSemaphore);

        void TrainRightClicked(BoardTrain boardTrain);

        void SemaphoreMiddleClicked(BoardSemaphore boardSemaphore);

        void TrackMiddleClicked(BoardTrack boardTrack);

        void AutoBlockMiddleClicked(BoardAutoBlock boardAutoBlock);

        void TrackOver(BoardTrack boardTrack);

        void SemaphoreOver(BoardSemaphore boardSemaphore);

        void AutoBlockOver(BoardAutoBlock boardAutoBlock);

        void NothingLeftClicked();

        void NothingRightClicked();
    }
}
