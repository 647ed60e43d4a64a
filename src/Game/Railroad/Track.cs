/*
 * Models a plain track segment with at most one west and one east neighbour, taking its length and
 * geometry from its BoardTrack. InitTrack links the west node to this track through AddEast and
 * names the track from its grid points. Routing goes straight through, so entering from one end
 * leads to the other. Entry also requires every conflicting track to be free and active, and the
 * shunting state is updated whenever a train arrives or leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using UnityEngine;
using Game.Train;

namespace Game.Railroad {
    public class Track : Node {
        public Station Station { get; private set; }
        public int StationNumber { get; private set; }
        public BoardTrack BoardTrack;
        public Node West;
        public Node East;
        public Shunting Shunting { get; private set; }

        /// <summary>
        /// Needs a board track set by InitTrack.
        /// </summary>
        public override float Length => BoardTrack.Length;

        /// <summary>
        /// True when either neighbour is a Sink.
        /// </summary>
        public bool IsSinkTrack => GetNeighbours().OfType<Sink>().Any();

        /// <summary>
        /// These compare the z values of the first two or last two track points, so at least two
        /// points are needed; equal z makes both north and south false, which VerticalSwitch
        /// rejects as horizontal.
        /// </summary>
        public bool IsBeginningNorth => BoardTrack.TrackPoints[1].z > BoardTrack.TrackPoints[0].z;
        public bool IsBeginningSouth => BoardTrack.TrackPoints[1].z < BoardTrack.TrackPoints[0].z;
        public bool IsEndingNorth => BoardTrack.TrackPoints[BoardTrack.TrackPoints.Count - 1].z > BoardTrack.TrackPoints[BoardTrack.TrackPoints.Count - 2].z;
        public bool IsEndingSouth => BoardTrack.TrackPoints[BoardTrack.TrackPoints.Count - 1].z < BoardTrack.TrackPoints[BoardTrack.TrackPoints.Count - 2].z;

        /// <summary>
        /// CanEnter also requires every track listed here to be free and active.
        /// </summary>
        public readonly List<Track> ConflictingTracks = new List<Track>();

        /// <summary>
        /// A second call throws only if the first one set a board track; with a null board the
        /// track is neither linked to it nor named.
        /// </summary>
        public void InitTrack(Node west, BoardTrack boardTrack) {
            if (BoardTrack != null) {
                throw new Exception("Track already intialized.");
            }

            BoardTrack = boardTrack;
            West = west;

            if (west != null) {
                west.AddEast(this);
            }

            if (boardTrack != null) {
                boardTrack.Track = this;
                UpdateName();
            }
        }

        /// <summary>
        /// Example: grid points running from (2,3) to (5,3), four of them, give SetName(2, 3, 5, 3,
        /// 4).
        /// </summary>
        public void UpdateName() {
            if (BoardTrack.GridTrackPoints != null) {
                SetName(
                    BoardTrack.GridTrackPoints.First().x,
                    BoardTrack.GridTrackPoints.First().y,
                    BoardTrack.GridTrackPoints.Last().x,
                    BoardTrack.GridTrackPoints.Last().y,
                    BoardTrack.GridTrackPoints.Count
                );
            }
        }

        public override HashSet<Node> GetNeighbours() {
            List<Node> connections = new List<Node> { East, West };

            return new HashSet<Node>(connections.Where(node => node != null));
        }

        /// <summary>
        /// From East gives {West} and from West gives {East}; any other node, or a missing end,
        /// yields a set holding null, which GetNextInPath returns as null.
        /// </summary>
        public override HashSet<Node> GetDirections(Node from) {
            if (from == null) {
                throw new ArgumentNullException();
            }

            Node next = from == East ? West : from == West ? East : null;

            return new HashSet<Node>() { next };
        }

        public override Highlightable GetBoardNode() {
            return BoardTrack;
        }

        public override Node GetNextInPath(Node from) {
            return GetDirections(from).SingleOrDefault();
        }

        /// <summary>
        /// The entry node is ignored; only this track's state and its conflicting tracks count.
        /// </summary>
        public override bool CanEnter(Node from) {
            return CanEnter() && ConflictingTracks.All(track => track.CanEnter());
        }

        private bool CanEnter() {
            return AllocationState == State.Free && Active;
        }

        /// <summary>
        /// A track takes exactly one east link; RemoveEast clears it whatever node is passed.
        /// </summary>
        public override void AddEast(Node node) {
            if (East != null) {
                throw new InvalidOperationException("Already set");
            }

            East = node;
        }

        public override void RemoveEast(Node node) {
            East = null;
        }

        /// <summary>
        /// oldNode is ignored; the west end is overwritten.
        /// </summary>
        public override void ReplaceWest(Node oldNode, Node newNode) {
            West = newNode;
        }

        public override void RemoveConnection(Node node) {
            if (node == East) {
                East = null;
            } else if (node == West) {
                West = null;
            }
        }

        public override Node GetNext(RailroadDirection forwardDirection) {
            return forwardDirection == RailroadDirection.East ? East : West;
        }

        /// <summary>
        /// Unlike Switch, these hooks call no base method; they only update shunting.
        /// </summary>
        protected override void AfterReceiveTrain(Train.Train train) {
            UpdateShunting();
        }

        protected override void AfterReleaseTrain(Train.Train train) {
            UpdateShunting();
        }

        /// <summary>
        /// A Shunting object exists only while the state is Shunting; on leaving that state, each
        /// train on the track loses its Shunting stop reason.
        /// </summary>
        public void UpdateShunting() {
            if (AllocationState == State.Shunting && Shunting == null) {
                Shunting = new Shunting(this);
            }

            if (AllocationState != State.Shunting && Shunting != null) {
                Shunting = null;

                Trains.ForEach(train => {
                    train.StopReasons.Remove(StopReason.Shunting);
                });
            }
        }

        /// <summary>
        /// A station track starts inactive, and any semaphore at either end is deactivated and
        /// locked; Activate later enables the station sign.
        /// </summary>
        public void SetStation(Station station, int platformNumber) {
            StationNumber = platformNumber;
            Station = station;
            Active = false;
            Semaphore semaphore;
            semaphore = West as Semaphore;
            if (semaphore != null) {
                semaphore.Active = false;
                semaphore.Locked = true;
            }
            semaphore = East as Semaphore;
            if (semaphore != null) {
                semaphore.Active = false;
                semaphore.Locked = true;
            }
            BoardTrack.Refresh();
        }

        protected override void Activate() {
            base.Activate();

            if (Station != null) {
                Station.StationSign.SignEnabled = true;
            }
        }
    }
}
