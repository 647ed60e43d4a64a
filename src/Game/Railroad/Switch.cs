/*
 * Models a zero-length railroad switch that stores each attached node with the side (east or west)
 * it sits on, and the two nodes currently joined as the set route. Connections arrive through
 * AddConnection and AddEast and leave through RemoveConnection, RemoveEast and ReplaceWest, each
 * keeping the branches map, the side lists and the joined pair in step. A train entering from a
 * node outside the joined pair gets a temporary trail route from GetNextInPath, which
 * AfterReceiveTrain then commits as the joined pair. ChangeConnectionForward and
 * ChangeConnectionBackward cycle through east/west pairs while the switch is free, applying each
 * new pair with SetConnected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using UnityEngine;
using Game.Train;

namespace Game.Railroad {
    public class Switch : Node, ISerializationCallbackReceiver {
        // key is connection; value is direction of the switch, not of the connection
        private Dictionary<Node, RailroadDirection> branches;

        /// <summary>
        /// Insertion order matters: the first node of each list is the default pair member and the
        /// trail exit, and list indexes drive the cycling in ChangeConnectionForward and
        /// ChangeConnectionBackward.
        /// </summary>
        public List<Node> EastConnections { get; } = new List<Node>();
        public List<Node> WestConnections { get; } = new List<Node>();

        public BoardSwitch BoardSwitch;
        /// <summary>
        /// AddConnection and AddEast put an east node in ConnectionNode1 and a west node in
        /// ConnectionNode2, but SetConnected accepts either order, so readers check both orders.
        /// </summary>
        public Node ConnectionNode1 { get; private set; }
        public Node ConnectionNode2 { get; private set; }

        /// <summary>
        /// Pending route stored by GetNextInPath when a train enters from outside the joined pair;
        /// both are null when no route is pending.
        /// </summary>
        private Node trailEntry;
        private Node trailExit;

        public override float Length => 0;

        /// <summary>
        /// Written in OnBeforeSerialize from the keys of branches; nothing here reads it back into
        /// branches.
        /// </summary>
        [SerializeField] private List<Node> connectedNodes;

        protected new void Awake() {
            base.Awake();

            // Creates the map only when none exists, so a map that is already filled is kept.
            if (branches == null) {
                branches = new Dictionary<Node, RailroadDirection>();
            }
        }

        /// <summary>
        /// Links the two objects both ways; SetConnected and the other refreshing methods call
        /// BoardSwitch.Refresh with no null check, so they need a board switch set here first.
        /// </summary>
        public void InitSwitch(BoardSwitch boardSwitch) {
            BoardSwitch = boardSwitch;

            if (boardSwitch != null) {
                boardSwitch.Switch = this;
            }
        }

        /// <summary>
        /// A west connection is also told to take this switch as its east neighbour; east nodes
        /// instead arrive through AddEast, called by the east node itself, as Track.InitTrack does.
        /// </summary>
        public void AddConnection(RailroadDirection direction, Node connection) {
            branches[connection] = direction;

            if (direction == RailroadDirection.West) {
                WestConnections.Add(connection);
                connection.AddEast(this);
            } else {
                EastConnections.Add(connection);
            }

            // Picks a default pair only once, when at least two branches exist and none is set.
            // Example: add west A, then east B; the loop finds west A and east B, giving
            // ConnectionNode1 = B and ConnectionNode2 = A. With only west nodes nothing is set
            // until an east one arrives.
            if (branches.Values.Count > 1 && ConnectionNode1 == null && ConnectionNode2 == null) {
                Node east = null;
                Node west = null;
                foreach ((Node node, RailroadDirection railroadDirection) in branches) {
                    if (railroadDirection == RailroadDirection.West && west == null) {
                        west = node;
                    }

                    if (railroadDirection == RailroadDirection.East && east == null) {
                        east = node;
                    }
                }

                if (east != null && west != null) {
                    ConnectionNode1 = east;
                    ConnectionNode2 = west;
                }
            }
        }

        /// <summary>
        /// A removed pair member is refilled from the first remaining node, taking ConnectionNode1
        /// from the east list and ConnectionNode2 from the west list; the board is not refreshed
        /// here.
        /// </summary>
        public override void RemoveConnection(Node connection) {
            branches.Remove(connection);
            EastConnections.Remove(connection);
            WestConnections.Remove(connection);

            if (ConnectionNode1 == connection) {
                ConnectionNode1 = EastConnections.Count > 0 ? EastConnections.First() : null;
            }

            if (ConnectionNode2 == connection) {
                ConnectionNode2 = WestConnections.Count > 0 ? WestConnections.First() : null;
            }
        }

        public override HashSet<Node> GetNeighbours() {
            return new HashSet<Node>(branches.Keys.ToList().Where(node => node != null));
        }

        /// <summary>
        /// Every node on the opposite side is reachable, whatever the current setting. Example:
        /// west A, east B and C; from A gives {B, C}, from B gives {A}; an unknown node gives an
        /// empty set.
        /// </summary>
        public override HashSet<Node> GetDirections(Node from) {
            if (from == null) {
                throw new ArgumentNullException();
            }

            if (!branches.ContainsKey(from)) {
                return new HashSet<Node>();
            }

            RailroadDirection fromDirection = branches[from];

            return new HashSet<Node>(
            branches
                .Where(entry => entry.Value != fromDirection)
                .Select(entry => entry.Key)
            );
        }

        public override Highlightable GetBoardNode() {
            return BoardSwitch;
        }

        public bool HasConnection(Node node) {
            return node != null && branches.Keys.Contains(node);
        }

        /// <summary>
        /// When the set route does not include the entry node, a temporary route to the first node
        /// on the other side is recorded in trailEntry/trailExit and returned; a repeat call
        /// from that exit node returns the entry node.
        /// </summary>
        public override Node GetNextInPath(Node from) {
            // A pending trail exit is answered before the joined pair, so a second call from that
            // exit leads back to the entry node.
            if (from == trailExit) {
                return trailEntry;
            }

            if (ConnectionNode1 == from) {
                return ConnectionNode2;
            }

            if (ConnectionNode2 == from) {
                return ConnectionNode1;
            }

            // Example: pair (east B, west A) and a train from east C; trailEntry becomes C and
            // trailExit A, and a later call from A returns C. First throws when the opposite list
            // is empty.
            if (EastConnections.Contains(from)) {
                trailEntry = from;
                trailExit = WestConnections.First();
                return trailExit;
            }

            if (WestConnections.Contains(from)) {
                trailEntry = from;
                trailExit = EastConnections.First();
                return trailExit;
            }

            return null;
        }

        /// <summary>
        /// SetConnected runs before the trail fields are cleared because it reads them; it makes
        /// the trail route the joined pair and refreshes the board.
        /// </summary>
        protected override void AfterReceiveTrain(Train.Train train) {
            base.AfterReceiveTrain(train);
            if (trailEntry != null) {
                SetConnected(trailEntry, trailExit);
                trailExit = null;
                trailEntry = null;
            }
        }

        /// <summary>
        /// node2 may be null, leaving one end of the pair open; any other value must be a
        /// neighbour. Both nodes may sit on the same side.
        /// </summary>
        public void SetConnected(Node node1, Node node2) {
            HashSet<Node> neighbours = GetNeighbours();
            if (!neighbours.Contains(node1)) {
                throw new ArgumentException("Previous not in neighbours: " + node1);
            }

            if (node2 != null && !neighbours.Contains(node2)) {
                throw new ArgumentException("Next not in neighbours: " + node2);
            }

            ConnectionNode1 = node1;
            ConnectionNode2 = node2;
            BoardSwitch.Refresh();
        }

        public bool IsConnected(Node node1, Node node2) {
            return (node1 == ConnectionNode1 && node2 == ConnectionNode2)
                   || (node1 == ConnectionNode2 && node2 == ConnectionNode1);
        }

        /// <summary>
        /// The first east node fills an empty ConnectionNode1 and refreshes the board, even while
        /// ConnectionNode2 is still null.
        /// </summary>
        public override void AddEast(Node node) {
            AddConnection(RailroadDirection.East, node);

            if (ConnectionNode1 == null) {
                ConnectionNode1 = EastConnections.First();
                BoardSwitch.Refresh();
            }
        }

        /// <summary>
        /// Unlike RemoveConnection, either pair member is refilled from the east list, and the
        /// board is refreshed.
        /// </summary>
        public override void RemoveEast(Node node) {
            branches.Remove(node);
            EastConnections.Remove(node);

            if (ConnectionNode1 == node) {
                ConnectionNode1 = EastConnections.Count > 0 ? EastConnections.First() : null;
                BoardSwitch.Refresh();
            } else if (ConnectionNode2 == node) {
                ConnectionNode2 = EastConnections.Count > 0 ? EastConnections.First() : null;
                BoardSwitch.Refresh();
            }
        }

        /// <summary>
        /// The new node keeps the old node's slot in the pair but moves to the end of the west
        /// list, which changes its index for cycling.
        /// </summary>
        public override void ReplaceWest(Node oldNode, Node newNode) {
            if (ConnectionNode1 == oldNode) {
                ConnectionNode1 = newNode;
                BoardSwitch.Refresh();
            } else if (ConnectionNode2 == oldNode) {
                ConnectionNode2 = newNode;
                BoardSwitch.Refresh();
            }

            WestConnections.Remove(oldNode);
            WestConnections.Add(newNode);
            branches.Remove(oldNode);
            branches[newNode] = RailroadDirection.West;
        }

        /// <summary>
        /// Returns the joined node on the given side, or null. Example: pair (east B, west A);
        /// GetNext(West) gives A.
        /// </summary>
        public override Node GetNext(RailroadDirection direction) {
            return branches
                .Where(branch => branch.Value == direction)
                .Where(branch => branch.Key == ConnectionNode1 || branch.Key == ConnectionNode2)
                .Select(branch => branch.Key)
                .FirstOrDefault();
        }

        public void OnBeforeSerialize() {
            connectedNodes = branches.Keys.ToList();
        }

        public void OnAfterDeserialize() {
            // no work needed
        }

        /// <summary>
        /// Steps through every east/west pair, advancing the west index first and then the east
        /// one with the west index back at 0, and wraps to the first pair after the last. Example
        /// with 2 east and 2 west: (0,0) to (0,1) to (1,0) to (1,1) to (0,0). Does nothing while
        /// the switch is not free.
        /// </summary>
        public void ChangeConnectionForward() {
            if (this.AllocationState != State.Free) {
                return;
            }

            // Missing pair ends are filled with the first node of each side; First throws if a
            // side is empty.
            if (ConnectionNode1 == null) {
                ConnectionNode1 = EastConnections.First();
            }

            if (ConnectionNode2 == null) {
                ConnectionNode2 = WestConnections.First();
            }

            // If ConnectionNode1 is not an east node, the pair was stored west-first by
            // SetConnected, so the indexes are read the other way round.
            int i = EastConnections.IndexOf(ConnectionNode1);
            int j = WestConnections.IndexOf(ConnectionNode2);

            if (i == -1) {
                i = EastConnections.IndexOf(ConnectionNode2);
                j = WestConnections.IndexOf(ConnectionNode1);
            }

            // Example with 2 east and 3 west at (0,2): j is last but i is not, so the pair becomes
            // (1,0).
            if (j == WestConnections.Count - 1 && i == EastConnections.Count - 1) {
                SetConnected(EastConnections.First(), WestConnections.First());
            } else if (j < WestConnections.Count - 1) {
                SetConnected(EastConnections[i], WestConnections[j + 1]);
            } else if (i < EastConnections.Count - 1) {
                SetConnected(EastConnections[i + 1], WestConnections.First());
            }
        }

        /// <summary>
        /// Reverse of ChangeConnectionForward: steps the east index back first, then the west one
        /// with the east index back at the last, and wraps from (0,0) to the last pair.
        /// </summary>
        public void ChangeConnectionBackward() {
            if (this.AllocationState != State.Free) {
                return;
            }

            if (ConnectionNode1 == null) {
                ConnectionNode1 = EastConnections.First();
            }

            if (ConnectionNode2 == null) {
                ConnectionNode2 = WestConnections.First();
            }

            int i = EastConnections.IndexOf(ConnectionNode1);
            int j = WestConnections.IndexOf(ConnectionNode2);

            if (i == -1) {
                i = EastConnections.IndexOf(ConnectionNode2);
                j = WestConnections.IndexOf(ConnectionNode1);
            }

            // Example with 2 east and 2 west: (1,1) to (0,1) to (1,0) to (0,0) to (1,1).
            if (j == 0 && i == 0) {
                SetConnected(EastConnections.Last(), WestConnections.Last());
            } else if (i > 0) {
                SetConnected(EastConnections[i - 1], WestConnections[j]);
            } else if (j > 0) {
                SetConnected(EastConnections.Last(), WestConnections[j - 1]);
            }
        }
        
        /// <summary>
        /// Returns the map's live key collection, so later additions and removals show through it.
        /// </summary>
        public IEnumerable<Node> GetConnections() {
            return branches.Keys;
        }
    }
}
