/*
 * Drives the build grid from the mouse in LateUpdate, separately from the board raycast in
 * InputController. It casts only against the "BuildGrid" layer. It forwards a left or right button
 * release to the GridCell under the cursor; otherwise it moves a hover highlight between cells. It
 * starts disabled and does nothing until Enable is called, which InputController.BuildMode does.
 * Its board-element handlers are all empty, so board clicks routed here in build mode have no
 * effect.
 */
using Game.Board;
using Game.Board.Build;
using UnityEngine;
using UnityEngine.EventSystems;

namespace InputControl
{
    public class BuildInputController : MonoBehaviour, IBoardInputController
    {
        public GameGrid GameGrid;

        private GridCell highlightedCell;
        /// <summary>
        /// Starts true, so no grid input is processed before build mode is entered.
        /// </summary>
        private bool disabled = true;

        public void Disable()
        {
            this.disabled = true;
        }

        public void Enable()
        {
            this.disabled = false;
        }

        private void LateUpdate()
        {
            if (this.disabled || Camera.main == null)
            {
                return;
            }

            // Clicks over UI elements are ignored, so pressing a HUD button does not also act on
            // the cell beneath it.
            if (EventSystem.current.IsPointerOverGameObject())
            {
                return;
            }

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            int layerMask = LayerMask.GetMask("BuildGrid");

            if (Physics.Raycast(ray, out var hit, Mathf.Infinity, layerMask))
            {
                if (hit.collider == null)
                {
                    return;
                }

                // Button releases take precedence. In a frame with a left or right release, the
                // click is sent and the hover highlight stays where it was.
                if (Input.GetMouseButtonUp(0))
                {
                    GridCell gridCell = hit.collider.GetComponentInParent<GridCell>();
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
                        // highlightedCell remembers the last hovered cell, so MouseEnter fires
                        // once when the cursor reaches a cell rather than every frame. Moving from
                        // cell A to cell B calls A.MouseExit, then B.MouseEnter.
                        if (this.highlightedCell != gridCell)
                        {
                            if (highlightedCell != null)
                            {
                                this.highlightedCell.MouseExit();
                            }
                            
                            gridCell.MouseEnter();
                            this.highlightedCell = gridCell;
                        }
                        return;
                    }
                }
            }
        }
        
        /// <summary>
        /// Grid input is handled in LateUpdate, so the board-element handlers from here down do
        /// nothing.
        /// </summary>
        public void TrainLeftClicked(BoardTrain boardTrain)
        {
        }

        public void TrackLeftClicked(BoardTrack boardTrack)
        {
        }

        public void SemaphoreLeftClicked(BoardSemaphore boardSemaphore)
        {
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
        }

        public void NothingLeftClicked()
        {
        }

        public void NothingRightClicked()
        {
        }

        public void SwitchRightClicked(BoardSwitch boardSwitch)
        {
        }
    }
}
