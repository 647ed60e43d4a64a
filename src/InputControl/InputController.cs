/*
 * Reads keyboard and mouse each frame and dispatches them. Keyboard shortcuts are handled first.
 * Then, unless the pointer is over UI, a raycast against the "ActiveBoardElement" layer finds the
 * board object under the cursor, and the matching handler is called on the active
 * IBoardInputController. Which controller is active depends on BuildMode and RoutingMode and on
 * GetActiveController, which lazily picks auto or manual routing. Clicks that hit nothing go
 * straight to GameController.
 */
using Game;
using Game.Board;
using Game.Hud.Menu;
using Game.Time;
using UnityEngine;
using UnityEngine.EventSystems;

namespace InputControl
{
    public class InputController : MonoBehaviour
    {
        public GameController GameController;
        public GameButtons GameButtons;
        public TimeController TimeController;
        public LevelController LevelController;
        public PauseController PauseController;
        public ResearchController ResearchController;
        
        /// <summary>
        /// The three controllers are found among this object's children in Awake. routingController
        /// holds the auto-or-manual choice, and activeController is the one events go to, which is
        /// the build controller in build mode.
        /// </summary>
        private BuildInputController buildInputController;
        private AutoRoutingInputController autoRoutingInputController;
        private ManualRoutingInputController manualRoutingInputController;
        private IBoardInputController routingController;
        private IBoardInputController activeController;

        public void Awake()
        {
            this.autoRoutingInputController = this.GetComponentInChildren<AutoRoutingInputController>();
            this.buildInputController = this.GetComponentInChildren<BuildInputController>();
            this.manualRoutingInputController = this.GetComponentInChildren<ManualRoutingInputController>();

            // Only the auto-routing controller is checked. If it is not found, the result is a
            // warning rather than an error, and the message says only tests should trigger it.
            if (this.autoRoutingInputController == null)
            {
                Debug.LogWarning("No RouteInputController found - you should see this only in TEST!");
            }
        }

        private void Update()
        {
            if (Camera.main == null)
            {
                return;
            }

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            
            if (Input.GetKeyDown(KeyCode.Space))
            {
                // Space changes the time multiplier in every mode except build. Calling
                // GetActiveController here also carries out its lazy routing choice.
                if (!ReferenceEquals(this.GetActiveController(), this.buildInputController))
                {
                    this.TimeController.ChangeTimeMultiplier();
                }
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Escape first closes any open panels. Only when CloseAllPanels reports that none
                // were closed does it toggle the pause menu.
                bool closedAPanel = this.GameButtons.CloseAllPanels();
                if (!closedAPanel)
                {
                    this.PauseController.TogglePauseMenu();
                }
            }

            // Keys are handled above this check, so shortcuts still work while the pointer is over
            // UI, but mouse clicks over UI go no further.
            if (EventSystem.current.IsPointerOverGameObject())
            {
                return;
            }
            
            int layerMask = LayerMask.GetMask("ActiveBoardElement");

            if (Physics.Raycast(ray, out var hit, Mathf.Infinity, layerMask))
            {
                if (hit.collider == null)
                {
                    return;
                }

                // Left and middle clicks act on button release, right clicks on press. For a left
                // click the checks run in a fixed order: train, semaphore, auto block, switch,
                // track. The first component found above the hit collider wins, so a collider
                // nested under both a train and a track counts as a train click. If nothing
                // matches, NothingLeftClicked is called.
                if (Input.GetMouseButtonUp(0))
                {
                    var boardTrain = hit.collider.GetComponentInParent<BoardTrain>();
                    if (boardTrain != null)
                    {
                        this.GetActiveController().TrainLeftClicked(boardTrain);
                        return;
                    }
                    
                    var boardSemaphore = hit.collider.GetComponentInParent<BoardSemaphore>();
                    if (boardSemaphore != null)
                    {
                        this.GetActiveController().SemaphoreLeftClicked(boardSemaphore);
                        return;
                    }

                    var boardAutoBlock = hit.collider.GetComponentInParent<BoardAutoBlock>();
                    if (boardAutoBlock != null)
                    {
                        this.GetActiveController().AutoBlockLeftClicked(boardAutoBlock, hit);
                        return;
                    }

                    var boardSwitch = hit.collider.GetComponentInParent<BoardSwitch>();
                    if (boardSwitch != null)
                    {
                        this.GetActiveController().SwitchLeftClicked(boardSwitch);
                        return;
                    }
                    
                    var boardTrack = hit.collider.GetComponentInParent<BoardTrack>();
                    if (boardTrack != null)
                    {
                        this.GetActiveController().TrackLeftClicked(boardTrack);
                        return;
                    }
                    
                    this.GetActiveController().NothingLeftClicked();
                }
                else if (Input.GetMouseButtonDown(1))
                {
                    // Any right click on a board element clears the current selection first. Then
                    // the semaphore, train and switch handlers are tried in that order, and
                    // NothingRightClicked runs if none match.
                    this.GameController.ClearSelection();

                    var boardSemaphore = hit.collider.GetComponentInParent<BoardSemaphore>();
                    if (boardSemaphore != null)
                    {
                        this.GetActiveController().SemaphoreRightClicked(boardSemaphore);
                        return;
                    }

                    var boardTrain = hit.collider.GetComponentInParent<BoardTrain>();
                    if (boardTrain != null)
                    {
                        this.GetActiveController().TrainRightClicked(boardTrain);
                        return;
                    }

                    var boardSwitch = hit.collider.GetComponentInParent<BoardSwitch>();
                    if (boardSwitch != null)
                    {
                        this.GetActiveController().SwitchRightClicked(boardSwitch);
                        return;
                    }
                    
                    this.GetActiveController().NothingRightClicked();
                }
                else if (Input.GetMouseButtonUp(2))
                {
                    // Middle clicks try train, semaphore, track, then auto block. Unlike the other
                    // buttons, there is no fallback call when none of them match.
                    var boardTrain = hit.collider.GetComponentInParent<BoardTrain>();
                    if (boardTrain != null)
                    {
                        this.GetActiveController().TrainMiddleClicked(boardTrain);
                        return;
                    }
                    
                    var boardSemaphore = hit.collider.GetComponentInParent<BoardSemaphore>();
                    if (boardSemaphore != null)
                    {
                        this.GetActiveController().SemaphoreMiddleClicked(boardSemaphore);
                        return;
                    }
                    
                    var boardTrack = hit.collider.GetComponentInParent<BoardTrack>();
                    if (boardTrack != null)
                    {
                        this.GetActiveController().TrackMiddleClicked(boardTrack);
                        return;
                    }
                    
                    var boardAutoBlock = hit.collider.GetComponentInParent<BoardAutoBlock>();
                    if (boardAutoBlock != null)
                    {
                        this.GetActiveController().AutoBlockMiddleClicked(boardAutoBlock);
                        return;
                    }         
                }
            }
            else
            {
                // Handles a click that misses every board element. A left release hides the detail
                // panel. A right press clears the selection with notify set, hides the panel and
                // raises "nothingRightClicked" with no payload.
                if (Input.GetMouseButtonUp(0))
                {
                    this.GameController.HideDetailPanel();
                }
                else if (Input.GetMouseButtonDown(1))
                {
                    GameController.ClearSelection(notify: true);
                    this.GameController.HideDetailPanel();
                    EventManager.TriggerEvent("nothingRightClicked", null);
                }
            }
        }

        public void BuildMode()
        {
            // Build mode sends all board events to the build controller and enables its grid
            // handling. The auto-routing controller's Disable is called even when manual routing
            // is in use.
            this.activeController = this.buildInputController;
            this.buildInputController.Enable();
            this.autoRoutingInputController.Disable();
        }

        public void RoutingMode()
        {
            // routingController is still null here if GetActiveController has never run, which
            // leaves activeController null too. The next GetActiveController call then fills both,
            // because its last line assigns activeController only when it is null.
            this.activeController = this.routingController;
            this.buildInputController.Disable();
            this.autoRoutingInputController.Enable();
        }

        /// <summary>
        /// Picks the routing controller lazily on first use: auto-routing when there is no current
        /// level or the level is auto-routed, otherwise manual. Once manual is chosen, it switches
        /// to auto-routing as soon as AutomaticRouting is researched. That switch also moves an
        /// active manual controller to auto-routing; build mode keeps its controller.
        /// </summary>
        private IBoardInputController GetActiveController()
        {
            if (this.routingController == null)
            {
                if (LevelController.CurrentLevel == null || LevelController.CurrentLevel.IsAutoRouted)
                {
                    this.routingController = this.autoRoutingInputController;
                }
                else
                {
                    this.routingController = this.manualRoutingInputController;
                }
            }
            else if (ReferenceEquals(this.routingController, this.manualRoutingInputController) && this.ResearchController.HasResearched(ResearchController.Research.AutomaticRouting))
            {
                // In build mode activeController is left alone here, and the new routingController
                // takes effect at the next RoutingMode call.
                if (ReferenceEquals(this.activeController, this.manualRoutingInputController))
                {
                    this.activeController = this.autoRoutingInputController;
                }

                this.routingController = this.autoRoutingInputController;
            }

            return this.activeController ?? (this.activeController = this.routingController);
        }
    }
}
