/*
 * Models a crossing-like node with four fixed slots for tracks: slots 0 and 1 form the north side
 * and slots 2 and 3 the south side. A track's slot depends on whether it was added as an east or
 * west track and whether its geometry starts or ends heading north or south. Routes always cross
 * from one side to the other, and SetConnected enforces this for the joined pair. Removing a track
 * empties its slot, so the other tracks keep their positions.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using UnityEngine;

namespace Game.Railroad {
    public class VerticalSwitch : Node, ISerializationCallbackReceiver {
        public override float Length => 0;

        private Node connectionNode1;
        private Node connectionNode2;

        [SerializeField]
        private List<Node> connectedNodes;

        /// <summary>
        /// Fixed positions: 0 holds a west track ending south, 1 an east track beginning north, 2
        /// an east track beginning south, and 3 a west track ending north.
        /// </summary>
        private readonly List<Node> branches = new List<Node> { null, null, null, null };

        /// <summary>
        /// True when both joined tracks are west tracks (slots 0 and 3) or both are east tracks
        /// (slots 1 and 2).
        /// </summary>
        public bool DoConnectionChangesDirection {
            get {
                int index1 = branches.IndexOf(connectionNode1);
                int index2 = branches.IndexOf(connectionNode2);

                int minimum = System.Math.Min(index1, index2);
                int maximum = System.Math.Max(index1, index2);

                return (minimum == 0 && maximum == 3) || (minimum == 1 && maximum == 2);
            }
        }

        public bool AnySouth => branches.GetRange(2, 2).Any(node => node != null);

        protected new void Awake() {
            base.Awake();
        }

        public override HashSet<Node> GetNeighbours() {
            return new HashSet<Node>(branches.Where(node => node != null));
        }

        /// <summary>
        /// From a north slot (0 or 1) the filled south slots are reachable, and from a south slot
        /// the filled north ones. Example: from slot 1 with slots 2 and 3 filled, the result is
        /// both of those tracks.
        /// </summary>
        public override HashSet<Node> GetDirections(Node from) {
            if (from == null) {
                throw new System.ArgumentNullException();
            }

            if (!branches.Contains(from)) {
                return new HashSet<Node>();
            }

            int fromIndex = branches.IndexOf(from);

            List<Node> directions = branches.GetRange(fromIndex < 2 ? 2 : 0, 2);

            return new HashSet<Node>(directions.Where(entry => entry != null));
        }

        public override Highlightable GetBoardNode() {
            return null;
        }

        /// <summary>
        /// Only the pair stored by SetConnected routes; there is no trail route as in Switch, so
        /// any other entry gives null.
        /// </summary>
        public override Node GetNextInPath(Node from) {
            if (connectionNode1 == from) {
                return connectionNode2;
            }

            if (connectionNode2 == from) {
                return connectionNode1;
            }

            return null;
        }

        /// <summary>
        /// Beyond both nodes being neighbours, they must sit on opposite sides; two north or two
        /// south tracks throw.
        /// </summary>
        public void SetConnected(Node node1, Node node2) {
            HashSet<Node> neighbours = GetNeighbours();
            if (!neighbours.Contains(node1)) {
                throw new System.ArgumentException("Previous not in neighbours: " + node1);
            }

            if (!neighbours.Contains(node2)) {
                throw new System.ArgumentException("Next not in neighbours: " + node2);
            }

            if (!GetDirections(node1).Contains(node2)) {
                throw new System.ArgumentException("Not connected (both north / both south: " + node1 + ", " + node2);
            }

            connectionNode1 = node1;
            connectionNode2 = node2;
        }

        public bool IsConnected(Node node1, Node node2) {
            return (node1 == connectionNode1 && node2 == connectionNode2)
                   || (node1 == connectionNode2 && node2 == connectionNode1);
        }

        /// <summary>
        /// Only tracks are accepted, placed by the direction their geometry starts in; adding again
        /// replaces the slot's track.
        /// </summary>
        public override void AddEast(Node node) {
            if (!(node is Track)) {
                throw new System.ArgumentException("Node can be only a track");
            }

            Track track = (Track)node;
            if (track.IsBeginningNorth) {
                branches[1] = track;
            } else if (track.IsBeginningSouth) {
                branches[2] = track;
            } else {
                throw new System.ArgumentException("Track heads horizontally");
            }
        }

        /// <summary>
        /// After placing the track, it is told to take this node as its east neighbour, so
        /// Track.AddEast must not already have an east link.
        /// </summary>
        public void AddWest(Node node) {
            if (!(node is Track)) {
                throw new System.ArgumentException("Node can be only a track");
            }

            Track track = (Track)node;
            if (track.IsEndingNorth) {
                branches[3] = track;
            } else if (track.IsEndingSouth) {
                branches[0] = track;
            } else {
                throw new System.ArgumentException("Track ends horizontally");
            }

            node.AddEast(this);
        }

        /// <summary>
        /// Empties the node's slot, so the other slots keep their positions.
        /// </summary>
        public override void RemoveEast(Node node) {
            RemoveConnection(node);
        }

        /// <summary>
        /// oldNode must be in a slot; otherwise the index is -1 and the assignment throws.
        /// </summary>
        public override void ReplaceWest(Node oldNode, Node newNode) {
            int index = branches.IndexOf(oldNode);

            branches[index] = newNode;
        }

        public override void RemoveConnection(Node node) {
            int index = branches.IndexOf(node);
            if (index != -1) {
                branches[index] = null;
            }
        }

        /// <summary>
        /// Direction alone cannot pick a branch here, so callers must use GetNextInPath.
        /// </summary>
        public override Node GetNext(RailroadDirection direction) {
            throw new System.NotImplementedException("Can not determine");
        }

        /// <summary>
        /// Assigns the slot list itself, so connectedNodes holds nulls for empty slots and changes
        /// along with branches.
        /// </summary>
        public void OnBeforeSerialize() {
            connectedNodes = branches;
        }

        public void OnAfterDeserialize() {
        }
    }
}
