using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Game.Board;

namespace Game.Railroad
{
	/// <summary>
	/// Node is the base unit of our railroad system.
	/// It is everything with a graph, including semaphores, sinks, tracks and switches.
	/// </summary>
	public abstract class Node : ScriptableObject
	{
        /// <summary>
        /// Assigned in Awake from a global counter and may be replaced later by SetName;
        /// SavedNodeReference looks nodes up by this name.
        /// </summary>
        string nodeName;
        [SerializeField] State allocationState = State.Free;
        Interlocking interlocking;

        public abstract float Length { get; }

		protected Node()
		{
		}

		/// <summary>
		/// In metres per second; this figure is 120 km/h.
		/// </summary>
		public float MaxSpeed = 33.333336f;

		public HashSet<Game.Train.Train> Trains { get; private set; }

        public string Name
        {
            get { return nodeName; }
            private set {
                nodeName = value;
                if (this.GetBoardNode() != null)
                {
                    this.GetBoardNode().SetName(value);
                }
            }
        }

        [SerializeField] bool active;
		public bool Active {
			get {
				return active;
			}
			set {
				// Activate runs only when the node goes from inactive to active, and before the
				// flag is set, so overrides still see the old state.
				if(value && !active) {
					Activate();
				}
				active = value;
                if (this.GetBoardNode() != null)
                {
                    this.GetBoardNode().Refresh();
                }
			}
		}

		protected void Awake()
		{
		    // Requires GameController.Current to exist when this ScriptableObject awakes.
		    interlocking = GameController.Current.Interlocking;

            int nodenum = NodeRepository.NodeNum++;
            Name = "Node:" + GetType().Name + ":" + nodenum;
			Trains = new HashSet<Game.Train.Train>();
		}

        public virtual State AllocationState
        {
            get { return allocationState; }
	        set
	        {
		        // Setting Free tells the interlocking first, before the state changes, so it sees
		        // the node as it was before.
		        if (value == State.Free)
		        {
			        interlocking.DeallocateNode(this);
		        }

		        allocationState = value;
                if (this.GetBoardNode() != null)
                {
                    this.GetBoardNode().Refresh();
                }
	        }
        }

        /// <summary>
        /// Retrieves the nodes within a distance on some distance to the front of terminus (train head).
        /// This does not include lands from the back, but nodes of the tail.
        /// </summary>
        /// <param name="offset">offset where to begin the train or the head, point where train starts from node perspective</param>
        /// <param name="distance">distance (typically length of a train) to meter of sight</param>
        /// <param name="direction">start direction</param>
        /// <returns>list of nodes within distance, including this node and end node</returns>
        public List<Node> NodesAhead(float offset, float distance, RailroadDirection direction)
        {
            return SegmentsAhead(offset, distance, direction)
                .Select(segment => segment.Node)
                .ToList();
        }

        /// <summary>
        /// Walks from this node in the given direction, skips offset metres, then collects segments
        /// until distance metres are covered or the track ends. Example: offset 5, distance 20,
        /// with nodes 10, 10 and 10 long gives segments 5, 10 and 5.
        /// </summary>
        public List<Segment> SegmentsAhead(float offset, float distance, RailroadDirection direction)
        {
            // Zero or negative distance returns an empty list.
            if (distance <= 0)
                return new List<Segment>();

            Node previous = null;
            Node current = this;

            var result = new List<Segment>();

            float offsetLeft = offset;
            float meterToGo = distance;

            do
            {
                float nodeLength = current.Length;
                
                float take;
                if (offsetLeft > 0)
                {
                    // While still in the offset, a node shorter than what remains is skipped
                    // completely and not added.
                    if (nodeLength < offsetLeft)
                    {
                        offsetLeft = offsetLeft - nodeLength;
                        take = 0;
                    }
                    else
                    {
                        // The node where the offset ends adds only its part past the offset, up to
                        // meterToGo.
                        take = Math.Min(meterToGo, nodeLength - offsetLeft);
                        offsetLeft = 0; // ray is crossing
                    }
                }
                else
                {
                    take = Math.Min(meterToGo, nodeLength);
                }

                // reduce meter
                meterToGo = meterToGo - take;

                // Only the first step uses the direction; after that, the node we came from
                // decides the way through points.
                Node next = (previous == null) ? current.GetNext(direction) : current.GetNextInPath(previous);

                if(offsetLeft == 0)
                {
                    // split case
                    result.Add(new Segment(current, take));
                }
             

                previous = current;
                current = next;
            } while (current != null && meterToGo > 0);

            return result;
        }

        /// <summary>
        /// Basically the inverse of the release function.
        /// Implementing classes can use this method to add their own logic.
        /// It's guaranteed, that a train currently has ownership of this part of
        /// the railroad.
        /// </summary>
        /// <param name="train"></param>
        protected virtual void AfterReceiveTrain(Game.Train.Train train)
        {            
        }

        /// <summary>
        /// Basically the inverse of the receive function.
        /// Implementing classes can use this method to add their own logic.
        /// It's guaranteed, that a train still has ownership of this part of
        /// the railroad.
        /// </summary>
        /// <param name="train"></param>
        protected virtual void AfterReleaseTrain(Game.Train.Train train)
        {            
        }

		protected virtual void Activate()
		{
		}

        /// <summary>
        /// Receives ownership of a train on this node. Only one train can be on a node.
        /// Note: this will check, if there is a train colliding with this train
        /// </summary>
        /// <param name="train">the train to receive</param>
        public void ReceiveTrain(Game.Train.Train train)
        {
            this.Trains.Add(train);
            // A second train marks the node Shunting only when the arriving train is AdHoc;
            // otherwise Occupied is set even with several trains on it.
            AllocationState = Trains.Count > 1 && train.AdHoc ? State.Shunting : State.Occupied;
            AfterReceiveTrain(train);
        }

        public void ReleaseTrain(Game.Train.Train train)
        {
            this.Trains.Remove(train);
            // Goes back to Free only when the last train leaves, which also tells the interlocking
            // through the setter.
            AllocationState = Trains.Any() ? Trains.Count > 1 ? State.Shunting : State.Occupied : State.Free;
            AfterReleaseTrain(train);
        }

        /// <summary>
        /// This methods tells, if another train can enter this node from a certain direction.
        /// By default, this simply means, if the node is free.
        /// Beware! This is not a permission to get of this node.
        /// There may be another train ahead of this one blocking the path.
        /// </summary>
        /// <returns><c>true</c>, if it's free, <c>false</c> otherwise.</returns>
        public virtual bool CanEnter(Node from)
        {
            // Inactive nodes are never enterable, whatever their allocation.
            return AllocationState == State.Free && Active;
        }

        /// <summary>
        /// Return all side nodes of this node (not next!). They are important for interlocking.
        /// </summary>
        /// <returns>A hashset of neighbour nodes</returns>
        public abstract HashSet<Node> GetNeighbours();

        /// <summary>
        /// Returns all nodes which are valid from for routing.
        /// </summary>
        /// <param name="from">From where the node was entered</param>
        /// <returns>A hashset of neighbour nodes</returns>
        public abstract HashSet<Node> GetDirections(Node from);

        /// <summary>
        /// Returns the visual element for the board. May be null.
        /// </summary>
        /// <returns>The board node.</returns>
        public abstract Highlightable GetBoardNode();



        public void SetName(float x, float y)
        {
            Name = string.Format("Node:{0}:{1}:{2}", GetType().Name, x, y);
        }

        public void SetName(float x, float y, float endX, float endY, int count)
        {
            // Argument 5, the count, is put in front of the coordinates in the name.
            Name = string.Format("Node:{0}:{5}:{1},{2}-{3},{4}", GetType().Name, x, y, endX, endY, count);
        }

        public override string ToString()
        {
            return Name;
        }

        public abstract Node GetNextInPath(Node from);

        public abstract void AddEast(Node node);
        public abstract void RemoveEast(Node node);
        public abstract void ReplaceWest(Node oldNode, Node newNode);
        public abstract void RemoveConnection(Node node);

        /// <summary>
        /// Returns the next node (potentially null) in a given direction.
        /// </summary>
        /// <param name="direction">The direction to look</param>
        /// <returns></returns>
        public abstract Node GetNext(RailroadDirection direction);

        /// <summary>
        /// The numbers are stored through SerializeField, so existing values must keep their order.
        /// </summary>
        public enum State
        {
	        /// <summary>
	        /// Node (track, switch, ...) has no train on it and train can theoretically drive.
	        /// </summary>
            Free = 0,

	        /// <summary>
	        /// Node has been allocated by the interlocking because a train has a route allocation 
	        /// over this part. Note that multiple allocations may be allowed (switches only accept two).
	        /// This state should only be used with the train set but it's not an error if used without.
	        /// </summary>
            Allocated,

	        /// <summary>
	        /// Node is occupied by a train.
	        /// </summary>
            Occupied,

			/// <summary>
			/// Node is currently in a shunting operation.
			/// </summary>
			Shunting
        }

        public class Segment
        {
            public readonly Node Node;
            public readonly float Length;

            public Segment(Node node, float length)
            {
                if (node == null)
                {
                    throw new ArgumentNullException("node");
                }

                Node = node;
                Length = length;
            }
        }
    }

    [Serializable]
    public class SavedNodeReference
    {
        public readonly string Name;
        public readonly bool Active;

        /// <summary>
        /// Stores Active as well, but GetNode resolves only by Name.
        /// </summary>
        public SavedNodeReference(Node node)
        {
            Name = node.Name;
            Active = node.Active;
        }

        public Node GetNode()
        {
            return GameController.NodeRepository.GetNodeByName(Name);
        }
    }
}
