/*
 * Lets the player build routes by clicking. A semaphore click selects a start and highlights the
 * nodes the Interlocking allows as destinations, and a later node click asks the Interlocking for
 * a path to that node. While a semaphore is selected, Update keeps the highlights in step with the
 * Interlocking's answer and the left control key. The selected semaphore and the destination list
 * are shared state, and ClearSelection removes the highlights before it resets both.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Railroad;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// Controller which deals with user interactions with routing nodes.
    /// Computes possible routes and handles user input coordinates.
    /// </summary>
    public class RoutingController : MonoBehaviour
    {
        public Interlocking Interlocking;

        [SerializeField] private Semaphore selectedSemaphore;

        /// <summary>
        /// Destinations last highlighted. It is null when nothing is selected, and it is both the
        /// list used to undo highlights and a precondition for creating a path.
        /// </summary>
        [SerializeField] private List<Node> possibleDestinations;

        /// <summary>
        /// Destinations are recomputed every frame, so holding or releasing left control changes
        /// the highlighted set at once. An unchanged set is not redrawn.
        /// </summary>
        private void Update()
        {
            if (selectedSemaphore != null)
            {
                UpdatePossibleDestinations();
            }
        }

        /// <summary>
        /// When a semaphore is clicked.
        /// It should show possible destinations if the semaphore showing aspect allows trains to go forward.
        /// </summary>
        /// <param name="newSelectedSemaphore">Clicked semaphore</param>
        public void NodeSelectedForRoute(Semaphore newSelectedSemaphore)
        {
            if (!newSelectedSemaphore.Active)
            {
                return;
            }

            if (!newSelectedSemaphore.IsActing)
            {
                return;
            }

            // A previous start is cleared first, which removes its semaphore look and destination
            // highlights without sending routingDisabled.
            if (selectedSemaphore != null)
            {
                ClearSelection();
            }

            selectedSemaphore = newSelectedSemaphore;
            UpdatePossibleDestinations();
            selectedSemaphore.BoardSemaphore.Select();
        }

        /// <summary>
        /// When a possible destination node has been clicked.
        /// It should trigger a PathCreated event.
        /// (Controller creates path and uses Interlocking)
        /// </summary>
        /// <param name="node">Node clicked</param>
        public void NodeSelectedForRoute(Node node)
        {
            if (!node.Active)
            {
                return;
            }

            // A path is tried only when a start is selected; with nothing selected, the click just
            // clears state. A null path or route returns with the current selection and highlights
            // left as they were, so another destination can still be clicked.
            if (selectedSemaphore != null && possibleDestinations != null)
            {
                Path newPath = Interlocking.CreatePath(selectedSemaphore, node, ModifierKeyPressed());

                if (newPath == null)
                {
                    return;
                }

                List<Node> nodeList = newPath.Route;
                if (nodeList == null)
                {
                    return;
                }

                // Clearing comes before the refresh below: it deselects the old destinations,
                // which include the clicked node on the new route, and the refresh then redraws
                // those route nodes.
                ClearSelection(notify: false);
                if (newPath.NextSemaphore != null)
                {
                    // The path's next semaphore is handed back to NodeSelectedForRoute after the
                    // clear, so a new selection can start from it.
                    NodeSelectedForRoute(newPath.NextSemaphore);
                }

                nodeList.Select(n => n.GetBoardNode())
                    .Where(boardNode => boardNode != null)
                    .ForEach(boardNode => boardNode.Refresh());

                EventManager.TriggerEvent("pathCreated", nodeList);
            }
            else
            {
                ClearSelection(notify: false);
            }
        }

        /// <summary>
        /// Undoes the destination highlights and the semaphore's selected look, then forgets both.
        /// routingDisabled fires only when notify is true and a semaphore was selected.
        /// </summary>
        public void ClearSelection(bool notify = false)
        {
            RemovePossibleDestinationHighlight();

            if (selectedSemaphore != null)
            {
                selectedSemaphore.BoardSemaphore.Deselect();
                if (notify)
                {
                    EventManager.TriggerEvent("routingDisabled");
                }
            }

            selectedSemaphore = null;
            possibleDestinations = null;
        }

        /// <summary>
        /// Forgets the selection without touching board highlights or firing events, unlike
        /// ClearSelection.
        /// </summary>
        public void Clear()
        {
            selectedSemaphore = null;
            possibleDestinations = null;
        }

        private void UpdatePossibleDestinations()
        {
            List<Node> newPossibleDestinations = Interlocking.GetPossibleDestinations(selectedSemaphore, ModifierKeyPressed());
            // An equal count with every old node present in the new list counts as unchanged, so
            // nothing is redrawn; for example [A,B] followed by [B,A] returns here.
            if (possibleDestinations != null && possibleDestinations.Count == newPossibleDestinations.Count && possibleDestinations.All(newPossibleDestinations.Contains))
            {
                return;
            }

            // Old highlights are removed before the list is replaced, because afterwards the old
            // nodes are no longer held.
            RemovePossibleDestinationHighlight();
            possibleDestinations = newPossibleDestinations;
            possibleDestinations.Select(node => node.GetBoardNode())
                .Where(highlightable => highlightable != null)
                .ForEach(node => { node.PossibleToRoute(); });
        }

        private void RemovePossibleDestinationHighlight()
        {
            if (possibleDestinations != null)
            {
                possibleDestinations.Select(node => node.GetBoardNode())
                    .Where(highlightable => highlightable != null)
                    .ForEach(node => { node.Deselect(); });
            }
        }

        /// <summary>
        /// The same key state feeds both destination listing and path creation.
        /// </summary>
        private static bool ModifierKeyPressed()
        {
            return Input.GetKey(KeyCode.LeftControl);
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the highlighted set. When nothing is selected
        /// the field is null, and the List constructor throws ArgumentNullException.
        /// </summary>
        public List<Node> GetPossibleDestinations()
        {
            return new List<Node>(possibleDestinations);
        }
    }
}
