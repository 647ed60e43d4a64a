using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;

namespace Game.Railroad
{
    /// <summary>
    /// A semaphore represents the signs used on the track which can be either stopped or given occupation.
    /// The semaphores also handle actual protecting systems (walls and speed regulations).
    /// </summary>
    public class Semaphore : Node
    {
        public Node East;
        public Node West;

        RailroadDirection direction;
        public bool IsShunting;

        public bool IsActing = true;

        public BoardSemaphore BoardSemaphore;

        public Semaphore()
        {
        }

        public RailroadDirection Direction
        {
            get
            {
                return direction;
            }
            set
            {
                direction = value;
                if (BoardSemaphore != null)
                {
                    BoardSemaphore.UpdateDirection();
                }
            }
        }

        public override float Length { get { return 0; } }

        /// <summary>
        /// Only the setter is overridden; reading still goes through the base getter.
        /// </summary>
        public override State AllocationState
        {
            set
            {
                // set semaphore back to "acting" if interlocking frees the semaphore
                if(value == State.Free) { 
                    IsActing = true;
                }

                base.AllocationState = value;
            }
        }

        public void InitSemaphore(Node west, RailroadDirection direction,
            bool isShunting, BoardSemaphore boardSemaphore)
        {
            // BoardSemaphore is used as the initialized marker, so a semaphore set up with a null
            // board can be initialized again.
            if (BoardSemaphore != null)
            {
                throw new Exception("Sempahore already initialized.");
            }

            West = west;
            IsShunting = isShunting;
            BoardSemaphore = boardSemaphore;

            if (west != null)
            {
                // Links itself as the east neighbour of west; this throws if west already has an
                // east connection.
                west.AddEast(this);
            }

            if (boardSemaphore != null)
            {
                boardSemaphore.Semaphore = this;
            }

            // Set last, so UpdateDirection runs after the board semaphore is linked back to this
            // one.
            Direction = direction;
        }

        /// <summary>
        /// (Reserved for future) locks/unlocks the semaphore. When locked, no route is created for shunting.
        /// </summary>
        public bool Locked { get; set; }

        public override HashSet<Node> GetNeighbours()
        {
            var list = new List<Node> {East, West};
            return new HashSet<Node>(list.Where(node => node != null));
        }

        public override HashSet<Node> GetDirections(Node from)
        {
            if (from == null)
            {
                throw new ArgumentNullException();
            }

            // Exits on the opposite side from the entry; if the entry is not a neighbour, the
            // result is empty.
            Node next = from == East ? West : from == West ? East : null;
            return next == null ? new HashSet<Node>() : new HashSet<Node> { next };
        }

        public override Highlightable GetBoardNode()
        {
            return BoardSemaphore;
        }

        public override Node GetNextInPath(Node from)
        {
            return GetDirections(from).SingleOrDefault();
        }

        /// <summary>
        /// Tells if this semaphores has overall control (contrary to routing) of passing trains from a certain node.
        /// In Germany, for example, semaphores generally only have control over passing trains for specific destinations.
        /// They can generally be passed at any time "the other route" from the main route.
        /// </summary>
        /// <returns><c>true</c>, if acting from node, <c>false</c> otherwise.</returns>
        /// <param name="node">Node.</param>
        public bool IsActingFrom(Node node)
        {
            // Controls only trains that arrive from behind it, meaning from West when it faces
            // East.
            return (Direction == RailroadDirection.East && West == node ||
                    Direction == RailroadDirection.West && East == node);
        }

        /// <summary>
        /// Computes the direct route to the next semaphore.
        /// GameController.DeletePathFromSemaphore uses it to free the route set from this semaphore.
        /// </summary>
        /// <returns>This semaphore and the nodes after it, up to but not including the next acting
        /// semaphore, or to the end of the track.</returns>
        public List<Node> PathToNextSemaphore()
        {
            // Starts as if entered from behind, so the walk goes forward in the facing direction.
            Node previous = Direction == RailroadDirection.East ? West : East;

            Node current = this;
            List<Node> path = new List<Node>();
            while (true)
            {
                Node next = current.GetNextInPath(previous);

                path.Add(current);

                // Stops at the end of the track or at the next semaphore that faces the train;
                // semaphores facing the other way are passed through. The walk has no visited
                // check, so a loop with no acting semaphore never ends.
                if (next == null || (next is Semaphore && ((Semaphore)next).IsActingFrom(current)))
                {
                    return path;
                }

                previous = current;
                current = next;
            }
        }

        /// <summary>
        /// Adds the east.
        /// </summary>
        /// <param name="node">The new east node.</param>
        public override void AddEast(Node node)
        {
            if(East != null)
            {
                throw new InvalidOperationException("Already set");
            }
            East = node;
        }

        public override void RemoveEast(Node node)
        {
            East = null;
        }

        public override void ReplaceWest(Node oldNode, Node newNode)
        {
            West = newNode;
        }

        public override void RemoveConnection(Node node)
        {
            if (node == East)
            {
                East = null;
            }
            else if (node == West)
            {
                West = null;
            }
        }

        /// <summary>
        /// Gets the in a certain given direction.
        /// </summary>
        /// <returns>The east or west node.</returns>
        public override Node GetNext(RailroadDirection direction)
        {
            return direction == RailroadDirection.East ? East : West;
        }
    }
}
