/*
 * Ties a simulated AutoBlock to its pooled object on the board. Every state change method sets
 * State and calls Refresh. Refresh shows or hides the direction arrows and the train count,
 * rebuilds the mesh through AutoBlockMesh, and lifts the block to a height that depends on its
 * state. Mouse enter and exit move between the possible and highlighted states for routing and
 * buying. TrainInfoClicked opens the detail panel for one of the trains in the block.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;
using Game.Train;
using JetBrains.Annotations;
using Pool;
using TMPro;
using UnityEngine;

namespace Game.Board {
    /**
     * Connects AutoBlock from Service layer representing simulated objects with its visual component on the board
     */
    public class BoardAutoBlock : PooledObject, Highlightable {
        /// <summary>
        /// The simulated block this object shows; Refresh and the mouse handlers read its trains,
        /// Active flag and allocation state.
        /// </summary>
        public AutoBlock AutoBlock;
        public AutoBlockMesh AutoBlockMesh;
        public SpriteRenderer DirectionArrow1;
        public SpriteRenderer DirectionArrow2;
        public GameObject InfoPanel;
        public TextMeshProUGUI InfoPanelText;
        private List<Vector3> trackPoints;
        /// <summary>
        /// The train shown last, so repeated clicks on the info panel can move on to another train.
        /// </summary>
        private Train.Train lastSelectedTrain;

        public Vector3 StartPoint {
            get;
            private set;
        }

        public Vector3 EndPoint {
            get;
            private set;
        }

        public VisualState State {
            get;
            private set;
        }

        /// <summary>
        /// Puts the object at the start point and keeps EndPoint relative to it, so StartPoint is
        /// always zero in local space. The arrows sit 80 units either side of the midpoint, shifted
        /// by the text offset.
        /// </summary>
        public void InitAutoBlock(Vector3 startPoint, Vector3 endPoint) {
            transform.localPosition = startPoint;
            EndPoint = endPoint - startPoint;
            StartPoint = Vector3.zero;
            var centerPosition = Vector3.Lerp(StartPoint, EndPoint, 0.5f);
            DirectionArrow1.transform.localPosition = new Vector3(centerPosition.x - 80f, centerPosition.y, centerPosition.z + TrackMetrics.AutoBlockTextOffset);
            DirectionArrow2.transform.localPosition = new Vector3(centerPosition.x +  80f, centerPosition.y, centerPosition.z + TrackMetrics.AutoBlockTextOffset);
            InfoPanel.transform.localPosition = new Vector3(centerPosition.x, centerPosition.y, centerPosition.z + TrackMetrics.AutoBlockTextOffset);
        }

        private void Awake() {
            // Arrows and panel stay hidden until Refresh finds trains in the block.
            DirectionArrow1.gameObject.SetActive(false);
            DirectionArrow2.gameObject.SetActive(false);
            InfoPanel.gameObject.SetActive(false);
        }

        public void Refresh() {
            if (AutoBlock.Trains.Count > 0) {
                DirectionArrow1.gameObject.SetActive(true);
                // Both arrows follow the first train's direction only and flip for any direction
                // other than East.
                DirectionArrow1.flipX = AutoBlock.Trains.First().Direction != RailroadDirection.East;
                DirectionArrow2.gameObject.SetActive(true);
                DirectionArrow2.flipX = AutoBlock.Trains.First().Direction != RailroadDirection.East;
                InfoPanel.gameObject.SetActive(true);
                InfoPanelText.text = AutoBlock.Trains.Count.ToString();
            } else {
                DirectionArrow1.gameObject.SetActive(false);
                DirectionArrow2.gameObject.SetActive(false);
                InfoPanel.gameObject.SetActive(false);
            }
            // The mesh is rebuilt on every refresh because segment colours depend on State and on
            // which sections are occupied.
            AutoBlockMesh.Triangulate(this);

            // Heights: highlighted 0.1, possible or allocated 0.05, normal 0 and inactive -0.1.
            // The checks run in that order, so a highlighted inactive block is still raised.
            if (State == VisualState.HighlightedForBuy || State == VisualState.HighlightedForRouteDestination) {
                SetElevation(0.1f);
            } else if (State == VisualState.PossibleToBuy || State == VisualState.PossibleRouteDestination ||
                       AutoBlock.AllocationState == Node.State.Allocated ||
                       AutoBlock.AllocationState == Node.State.Occupied | AutoBlock.AllocationState == Node.State.Shunting) {
                SetElevation(0.05f);
            } else if(!AutoBlock.Active) {
                SetElevation(-0.1f);
            }
            else {
                SetElevation(0f);
            }
        }

        private void SetElevation(float elevation) {
            // Takes the world position, sets its y to the elevation, and writes the result to
            // localPosition.
            var pos = transform.position;
            pos.y = elevation;
            transform.localPosition = pos;
        }

        public bool IsHighlighted() {
            // Only a route highlight counts here, not a buy highlight.
            return State == VisualState.HighlightedForRouteDestination;
        }

        public Vector3 GetPosition() {
            // World midpoint of the block, made of the object's position plus the local start and
            // end points.
            return Vector3.Lerp(transform.position + StartPoint, transform.position + EndPoint, 0.5f);
        }

        public void Hide() {
            State = VisualState.Hidden;
            Refresh();
        }

        public void PossibleToBuy() {
            State = VisualState.PossibleToBuy;
            Refresh();
        }

        public void PossibleToRoute() {
            // Returns early so a block already highlighted under the mouse keeps its highlight,
            // and no refresh is repeated.
            if (State == VisualState.HighlightedForRouteDestination ||
                State == VisualState.PossibleRouteDestination) return;
            State = VisualState.PossibleRouteDestination;
            Refresh();
        }

        public void HighlightForRoute() {
            State = VisualState.HighlightedForRouteDestination;
            Refresh();
        }

        public void HighlightForBuild() {
            State = VisualState.HighlightedForBuy;
            Refresh();
        }

        public void Deselect() {
            State = VisualState.Normal;
            Refresh();
        }

        private void OnMouseEnter() {
            // A route highlight needs the block to be active; a buy highlight does not.
            if (AutoBlock.Active && State == VisualState.PossibleRouteDestination) {
                HighlightForRoute();
            } else if (State == VisualState.PossibleToBuy) {
                HighlightForBuild();
            }
        }

        private void OnMouseExit() {
            if (State == VisualState.HighlightedForRouteDestination) {
                // Sets State directly, because PossibleToRoute returns early for a highlighted
                // block and would leave the highlight on.
                State = VisualState.PossibleRouteDestination;
                Refresh();
            } else if (State == VisualState.HighlightedForBuy) {
                PossibleToBuy();
            }
        }

        public void Select() {
        }

        public void Clear() {
            // Destroys the AutoBlock component before the board object goes back to the pool.
            Destroy(AutoBlock);
            ReturnToPool();
        }

        public void SetName(string nodeName) {
            name = nodeName;
        }

        public Bounds GetBounds() {
            return AutoBlockMesh.GetComponent<Renderer>().bounds;
        }

        [UsedImplicitly]
        public void TrainInfoClicked() {
            Train.Train newTrain = null;
            // Takes the first non-null train that is not the last one shown. If that is the only
            // train, it is shown again. Example: trains A (shown last) and B give B; A alone gives
            // A.
            foreach (var trainItem in AutoBlock.TrainInBlock) {
                if (trainItem.Value == null) {
                    continue;
                }

                // prefer a train other than the previously clicked one to enable switching
                if (trainItem.Value == lastSelectedTrain) {
                    newTrain = trainItem.Value;
                    continue;
                }

                newTrain = trainItem.Value;
                break;
            }

            if (newTrain == null) {
                return;
            }

            lastSelectedTrain = newTrain;
            GameController.Current.DetailPanel.ShowTrain(newTrain);
        }
    }
}
