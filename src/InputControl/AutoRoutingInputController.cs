/*
 * Handles board clicks while routing is automatic. InputController forwards mouse events here when
 * this is the active controller, and each handler turns one into a GameController,
 * TrainController, DetailPanel or switch call. Node selections are also broadcast through
 * EventManager as "nodeClicked" or "nodeRightClicked", with the clicked node as payload. The
 * controller keeps no state of its own, so Enable and Disable do nothing and the handlers can be
 * called in any order.
 */
using Game;
using Game.Board;
using Game.Hud;
using UnityEngine;

namespace InputControl
{
    public class AutoRoutingInputController : MonoBehaviour, IBoardInputController
    {
        public GameController GameController;
        public TrainController TrainController;
        public DetailPanel DetailPanel;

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
            // A semaphore already in the Selected state gets no NodeSelected call, while every
            // other state, including PossibleRouteDestination, selects it. The "nodeClicked" event
            // below fires in all cases.
            switch (boardSemaphore.State)
            {
                case VisualState.Selected:
                    break;
                case VisualState.PossibleRouteDestination:
                    GameController.NodeSelected(boardSemaphore.Semaphore);
                    break;
                default:
                    GameController.NodeSelected(boardSemaphore.Semaphore);
                    break;
            }

            EventManager.TriggerEvent("nodeClicked", boardSemaphore.Semaphore);
        }

        public void AutoBlockLeftClicked(BoardAutoBlock boardAutoBlock, RaycastHit hit)
        {
            // The raycast hit decides between train and block. If the clicked collider sits under
            // a BoardAutoBlockTrainInfo that holds a train, that train's details are shown and the
            // block is not selected.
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
            // Right-clicking a semaphore removes the path that starts there instead of selecting
            // the semaphore.
            GameController.DeletePathFromSemaphore(boardSemaphore.Semaphore);
            EventManager.TriggerEvent("nodeRightClicked", boardSemaphore.Semaphore);
        }

        public void TrainRightClicked(BoardTrain boardTrain)
        {
            TrainController.ChangeTrainDirection(boardTrain.Train);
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
        
        public void TrainMiddleClicked(BoardTrain boardTrain)
        {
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
            // Left click calls ChangeConnectionForward on the switch, and the right-click handler
            // below calls ChangeConnectionBackward.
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
