/*
 * Declares the world-event callbacks a board input controller must handle, one per pairing of a
 * mouse button or hover with a board element: trains, tracks, semaphores, auto blocks and
 * switches, plus left and right clicks on empty space. Not every pairing exists: switches get only
 * left and right clicks, and hovering covers only tracks, semaphores and auto blocks.
 */
using Game.Board;
using UnityEngine;

namespace InputControl
{
    /// <summary>
    /// All input controllers of a game board must implement this interface, which simplifies control to world events. 
    /// </summary>
    public interface IBoardInputController 
    {
        void TrainLeftClicked(BoardTrain boardTrain);
        void TrackLeftClicked(BoardTrack boardTrack);
        void SemaphoreLeftClicked(BoardSemaphore boardSemaphore);
        /// <summary>
        /// This is the only callback that also receives the RaycastHit, so the implementer gets the
        /// exact hit point on the auto block.
        /// </summary>
        void AutoBlockLeftClicked(BoardAutoBlock boardAutoBlock, RaycastHit hit);
        void SemaphoreRightClicked(BoardSemaphore boardSemaphore);
        void TrainRightClicked(BoardTrain boardTrain);
        void SemaphoreMiddleClicked(BoardSemaphore boardSemaphore);
        void TrackMiddleClicked(BoardTrack boardTrack);
        void AutoBlockMiddleClicked(BoardAutoBlock boardAutoBlock);
        void TrainMiddleClicked(BoardTrain boardTrain);
        void TrackOver(BoardTrack boardTrack);
        void SemaphoreOver(BoardSemaphore boardSemaphore);
        void AutoBlockOver(BoardAutoBlock boardAutoBlock);
        void SwitchLeftClicked(BoardSwitch boardSwitch);
        void NothingLeftClicked();
        void NothingRightClicked();
        void SwitchRightClicked(BoardSwitch boardSwitch);
    }
}
