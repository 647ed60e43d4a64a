/*
 * Handles board clicks while routing is manual, forwarded by InputController when this is the
 * active routing controller. Most handlers match the auto-routing controller. The differences:
 * semaphore clicks go to ManualRoutingController instead of selecting a node or deleting a path,
 * and middle clicks on tracks and trains call debug actions. Selections are broadcast through
 * EventManager as "nodeClicked" or "nodeRightClicked", and Enable and Disable do nothing.
 */
using Game;
using Game.Board;
using Game.Hud;
using UnityEngine;

namespace InputControl
{
    public class ManualRoutingInputController : MonoBehaviour, IBoardInputController
    {
        public GameController GameController;
        public TrainController TrainController;
        public ManualRoutingController ManualRoutingController;
        public DetailPanel DetailPanel;
        
        private bool disabled;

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
            EventManager.TriggerEvent("nodeClicked", boardTrack.Track);
        }

        public void SemaphoreLeftClicked(BoardSemaphore boardSemaphore)
        {
            // A left click passes the semaphore to AllocateSemaphore instead of selecting it
            // through GameController. The "nodeClicked" event still fires, as it does for other
            // nodes.
            this.ManualRoutingController.AllocateSemaphore(boardSemaphore.Semaphore);
            EventManager.TriggerEvent("nodeClicked", boardSemaphore.Semaphore);
        }

        public void AutoBlockLeftClicked(BoardAutoBlock boardAutoBlock, RaycastHit hit)
        {
            // As in auto-routing, a hit on a collider under a BoardAutoBlockTrainInfo that holds a
            // train shows that train's details and skips selecting the block.
            var boardAutoBlockTrainInfo = hit.collider.GetComponentInParent<BoardAutoBlockTrainInfo>();
            if (boardAutoBlockTrainInfo != null && boardAutoBlockTrainInfo.TrainObject != null)
            {
                DetailPanel.ShowTrain(boardAutoBlockTrainInfo.TrainObject);
                return;
            }

            GameController.NodeSelected(boardAutoBlock.AutoBlock);
            EventManager.TriggerEvent("nodeClicked", boardAutoBlock.AutoBlock);
        }

        public void SemaphoreRightClicked(BoardSemaphore boardSemaphore)
        {
            // Right click calls DeallocateSemaphore, the counterpart of the left-click call, then
            // raises "nodeRightClicked".
            this.ManualRoutingController.DeallocateSemaphore(boardSemaphore.Semaphore);
            EventManager.TriggerEvent("nodeRightClicked", boardSemaphore.Semaphore);
        }

        public void TrainRightClicked(BoardTrain boardTrain)
        {
            this.TrainController.ChangeTrainDirection(boardTrain.Train);
        }
        
        public void SemaphoreMiddleClicked(BoardSemaphore boardSemaphore)
        {
        }
        
        public void TrackMiddleClicked(BoardTrack boardTrack)
        {
            // Middle-clicking a track spawns a debug train on that track, and middle-clicking a
            // train calls its debug direction change.
            this.TrainController.SpawnDebugTrain(boardTrack.Track);
        }
        
        public void AutoBlockMiddleClicked(BoardAutoBlock boardAutoBlock)
        {
        }
        
        public void TrainMiddleClicked(BoardTrain boardTrain)
        {
            boardTrain.Train.ChangeDirectionDebug();
        }

        public void TrackOver(BoardTrack boardTrack)
        {
        }

        public void SemaphoreOver(BoardSemaphore boardSemaphore)
        {
        }
        
        public void AutoBlockOver(BoardAutoBlock boardAutoBlock)
        {
        }

        public void SwitchLeftClicked(BoardSwitch boardSwitch)
        {
            // Left and right clicks on a switch call ChangeConnectionForward and
            // ChangeConnectionBackward respectively.
            boardSwitch.Switch.ChangeConnectionForward();
        }

        public void NothingLeftClicked()
        {
        }

        public void NothingRightClicked()
        {
        }

        public void SwitchRightClicked(BoardSwitch boardSwitch)
        {
            boardSwitch.Switch.ChangeConnectionBackward();
        }
    }
}
