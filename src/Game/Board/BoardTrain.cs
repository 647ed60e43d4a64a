using System;
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;
using Game.Time;
using Game.Train;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Game.Board {
    public class BoardTrain : MonoBehaviour {

        public Train.Train Train;
        private TrainMesh trainMesh;
        private TMPro.TextMeshPro trainText;
        private bool isHighlighted;
        private void Awake() {
            trainMesh = GetComponentInChildren<TrainMesh>();
            trainText = GetComponentInChildren<TMPro.TextMeshPro>();
        }

        public bool IsHighlighted {
            get => isHighlighted;
            set {
                // This is Unity's destroyed-object check, so a destroyed board train ignores
                // highlight changes instead of refreshing.
                if (Equals(null)) return;
                isHighlighted = value;
                Refresh();
            }
        }

        public void Refresh() {
            List<TrackOverlay> trackOverlays = TrackOverlays();

            Vector3? position = DeterminePosition(trackOverlays);

            // With no overlay points the train is parked at the origin.
            if (position == null) {
                transform.position = Vector3.zero;
            } else {
                transform.position = position.Value;
                foreach (TrackOverlay trackOverlay in trackOverlays) {
                    // Overlays are shifted to the new position because the mesh is built in local
                    // space. Each call mutates the points, so it must happen once per fresh list.
                    trackOverlay.TransformRelativeTo(position.Value);
                }
            }

            Bounds bounds = trainMesh.Triangulate(trackOverlays, IsHighlighted);
            Vector3 label;

            // The label sits at the top corner of the bounds on the heading side: left for West,
            // right for East.
            if (Train.Direction == RailroadDirection.West) {
                trainText.alignment = TMPro.TextAlignmentOptions.BottomLeft;
                label = bounds.center + bounds.extents;
                label.x = bounds.center.x - bounds.extents.x;
            } else {
                trainText.alignment = TMPro.TextAlignmentOptions.BottomRight;
                label = bounds.center + bounds.extents;
            }
            
            // The label is hidden while the head is on an AutoBlock.
            if (Train.Head is AutoBlock) {
                trainText.GetComponent<Renderer>().enabled = false;
            } else {
                trainText.GetComponent<Renderer>().enabled = true;
            }

            if (Train.Direction == RailroadDirection.East) {
                trainText.text = Train.Schedule.ReportingNumber + " >";
            } else {
                trainText.text = "< " + Train.Schedule.ReportingNumber;
            }

            trainText.transform.localPosition = label;
        }

        /// <summary>
        /// Returns the proper position for this instance, iff there is a valid position
        /// </summary>
        /// <param name="trackOverlays">The current track overlays for this instance</param>
        /// <returns>A valid center for this instance, or null</returns>
        private Vector3? DeterminePosition(List<TrackOverlay> trackOverlays) {
            Vector3? position = null;
            // The overlay at the head end is used: the last one when heading East and the first
            // one when heading West.
            TrackOverlay trackOverlay = Train.Direction == RailroadDirection.East
                ? trackOverlays.LastOrDefault()
                : trackOverlays.FirstOrDefault();

            // look at the first track marked on the reference direction,
            // or the last on the opposite.
            if (trackOverlay != null && trackOverlay.Overlay.Any()) {
                position = Train.Direction == RailroadDirection.East
                    ? trackOverlay.Overlay.LastOrDefault()
                    : trackOverlay.Overlay.FirstOrDefault();
            }

            return position;
        }

        public void Move() {
            Train.Move();
            float moveDistance = Train.CurrentVelocity * Time.TimeController.GetTimeDelta();
            Move(moveDistance);
        }

        public void Move(float stepLength) {
            Node startTrack = Train.Head;

            List<Node> crossedNodes = Train.Head.NodesAhead(Train.HeadPosition, stepLength, Train.Direction).ToList();

            // When nothing lies ahead, the head, the occupied nodes and the drawing all stay
            // unchanged.
            if (!crossedNodes.Any()) {
                return;
            }

            Node target = crossedNodes[crossedNodes.Count - 1];
            // if you ignore the startTrack and the targetTrack, the train is as wide as the shortest
            // track between the two in the crossedTracks. This is important for movement inside
            // a switch, as two subsequent steps should complete half a switch.
            IEnumerable<Track> intermediateTracks = crossedNodes.OfType<Track>();
            // An over-long step is only logged. The move is still applied.
            if (intermediateTracks.Count() > 2) {
                UnityEngine.Debug.Log("Frame step too long - skipped");
            }

            // The step stays within the head's current node.
            if (crossedNodes.Count == 1) {
                // if you stay in the same block, simply move ahead
                Train.HeadPosition += stepLength;
                // and make sure to occupy the block
                AutoBlock autoBlock = startTrack as AutoBlock;
                if (autoBlock != null) {
                    autoBlock.UpdateTrainPosition(Train);
                }
            } else {
                // if a vertical switch is crossed
                if (crossedNodes.OfType<VerticalSwitch>().Any(verticalSwitch => verticalSwitch.DoConnectionChangesDirection)) {
                    Train.Direction = Train.Direction.Opposite();
                    Train.Vehicles.Reverse();
                }

                // ignore the unneccesary part of teh current track, as we switched
                // most likely it is ~ targetPosition - 0
                Train.HeadPosition = stepLength - (startTrack.Length - Train.HeadPosition);
                startTrack = target;
            }

            // The tail position is measured from the far end of the head's node. Occupied nodes
            // are walked backwards from there for the whole train length.
            float tailPosition = startTrack.Length - Train.HeadPosition;
            Train.OccupiedNodes =
                startTrack.NodesAhead(tailPosition, Train.Length, Train.Direction.Opposite());

            Refresh();
        }

        public List<TrackOverlay> TrackOverlays() {
            if (Train == null || Train.OccupiedNodes == null) {
                return new List<TrackOverlay>();
            }

            RailroadDirection oppositeHeadingDirection = Train.Direction.Opposite();
            // This is the same tail-side offset as in Move, used as the head's distance along the
            // occupied path.
            float startOffset = Train.OccupiedNodes[0].Length - Train.HeadPosition;
            List<TrackOverlay> trackOverlays = new List<TrackOverlay>();
            List<Vehicle> vehicles = new List<Vehicle>(Train.Vehicles);

            // Vehicle order is flipped for East so that list order follows offsets growing from
            // the head along the opposite direction.
            if (Train.Direction == RailroadDirection.East) {
                vehicles.Reverse();
            }

            //group consecutive vehicles of the same type
            int groupSize = 0;
            for (int j = 0; j < vehicles.Count; j++) {
                groupSize++;
                // edge of vehicles needs special treatment
                if (j == vehicles.Count - 1 || vehicles[j].GetType() != vehicles[j + 1].GetType()) {
                    // offset = distance from head pos.
                    float offset = startOffset + ((j - groupSize + 1) * TrainMetrics.PieceLength);
                    float length = groupSize * TrainMetrics.PieceLength;

                    List<Vector3> overlay =
                        ConstructTrackOverlay(Train.OccupiedNodes, offset, length, oppositeHeadingDirection);

                    // Groups that lie entirely off the board or have no track points are skipped,
                    // so the result can hold fewer entries than there are groups.
                    if (overlay != null) {
                        trackOverlays.Add(new TrackOverlay(vehicles[j], overlay));
                    }

                    groupSize = 0;
                }
            }

            return trackOverlays;
        }

        public void Clear() {
            // The mesh, the train and this object are destroyed together.
            Object.Destroy(trainMesh);
            Object.Destroy(Train);
            Object.Destroy(gameObject);
        }

        /// <summary>
        /// Constructs a Vehicle's Trackoverlay from a path.
        /// </summary>
        /// <param name="nodesToOverlay">The path to overlay over and cut</param>
        /// <param name="offset">The distance along the path at which the desired overlay starts</param>
        /// <param name="length">The length (in "meters") of the desired overlay</param>
        /// <param name="overlayDirection">The direction in which to cut the overlay</param>
        /// <returns>A List of Vector3 positions relative to your input nodes with element 0 nearest</returns>
        private List<Vector3> ConstructTrackOverlay(List<Node> nodesToOverlay, float offset, float length, RailroadDirection overlayDirection) {
            // A train entering or leaving the board partly stands on an offscreen AutoBlock or Sink:
            // cut that node off the path and shorten the overlay accordingly
            if (nodesToOverlay.First() is AutoBlock || nodesToOverlay.First() is Sink) {
                // Only the part of the group beyond the offboard node is drawn. For example, a
                // node of length 20 with offset 5 hides 15, so a length of 30 shrinks to 15; with
                // offset 25 the group starts 5 beyond the node and keeps its length. A negative
                // result means the whole group is off the board.
                length -= Mathf.Max(0f, nodesToOverlay.First().Length - offset);
                offset = Mathf.Max(0f, offset - nodesToOverlay.First().Length);
                nodesToOverlay = nodesToOverlay.GetRange(1, nodesToOverlay.Count - 1);
                if (length < 0f) {
                    return null;
                }
            }
            float ourOffset = offset;
            float ourLength = length;

            List<Vector3> points = BoardTrack.JoinedTrackPoints(nodesToOverlay, overlayDirection);
            if (points == null) {
                return null;
            }

            List<Vector3> polyLine = new List<Vector3>();
            bool startFound = false;

            for (int i = 1; i < points.Count; i++) {
                Vector3 from = points[i - 1];
                Vector3 to = points[i];
                float distance = (to - from).magnitude;

                if (!startFound) {
                    // The offset is consumed segment by segment until it ends exactly at a point
                    // or inside a segment. Ending at a point, the length starts with the next
                    // segment.
                    if (ourOffset == distance) {
                        polyLine.Add(to);
                        startFound = true;
                        continue;
                    }

                    // When the offset ends inside a segment, that segment is split at the offset
                    // point, and the rest of it counts toward the length in this same iteration.
                    if (ourOffset < distance) {
                        Vector3 intersection = Vector3.MoveTowards(from, to, ourOffset);
                        polyLine.Add(intersection);
                        startFound = true;
                        from = intersection;
                        distance = (to - from).magnitude;
                    }

                    // After the start is found this value turns negative and is no longer read.
                    ourOffset = ourOffset - distance;
                }

                if (startFound) {
                    if (ourLength == distance) {
                        polyLine.Add(to);
                        break;
                    }

                    if (ourLength < distance) {
                        Vector3 intersection = Vector3.MoveTowards(from, to, ourLength);
                        polyLine.Add(intersection);
                        break;
                    }

                    polyLine.Add(to);
                    ourLength = ourLength - distance;
                }
            }

            // make sure to have the poly-line also drawn in the right direction
            if (overlayDirection == RailroadDirection.West) {
                polyLine.Reverse();
            }

            // lift the points to the train's elevation
            return polyLine.Select(vector3 => vector3 + TrainMetrics.ElevationOffset).ToList();
        }

        public class TrackOverlay {
            [NotNull] public readonly Vehicle Prototype;
            [NotNull] public readonly List<Vector3> Overlay;

            public TrackOverlay([NotNull] Vehicle prototype, [NotNull] List<Vector3> overlay) {
                // Both arguments are required, so a null throws here instead of failing later in
                // triangulation.
                if (prototype == null) {
                    throw new ArgumentNullException(nameof(prototype));
                }
                if (overlay == null) {
                    throw new ArgumentNullException(nameof(overlay));
                }
                Prototype = prototype;
                Overlay = overlay;
            }

            /// <summary>
            /// Points are changed in place. Calling this twice shifts them twice.
            /// </summary>
            public void TransformRelativeTo(Vector3 position) {
                for (int i = 0; i < Overlay.Count; i++) {
                    Overlay[i] = Overlay[i] - position;
                }
            }
        }
    }
}
