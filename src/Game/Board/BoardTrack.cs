/*
 * Draws a track as a mesh along a polyline of grid points, with one box collider per segment, an
 * optional platform-number label, and an elevation set by visual and allocation state. InitTrack
 * stores the grid points, computes the scaled Length, resets the Track's conflicts and name, and
 * drops old colliders. The next Refresh then rebuilds the mesh, label, elevation and colliders.
 * State methods store State and then refresh, and hovering moves between the possible and
 * highlighted forms of the route and buy states. Static helpers chain several tracks into one
 * ordered point path. PositionOnTrack walks a distance along this track and returns either a point
 * or the distance left over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;
using Pool;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Board
{
    [SelectionBase]
    public partial class BoardTrack : PooledObject, Highlightable, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Holds the per-segment colliders that CreateColliders builds; while it is non-empty, no
        /// new colliders are built.
        /// </summary>
        private readonly List<BoxCollider> colliders = new List<BoxCollider>();
        public Track Track;
        private TrackMesh trackMesh;
        private TextMeshPro platformText;
        private Colors colors;

        /// <summary>
        /// Filled only by OnBeforeSerialize, as a serializable copy of GridTrackPoints.
        /// </summary>
        public List<Vector2> GridTrackPointsExported;

        public float Length { get; private set; }

        public VisualState State { get; private set; }

        public List<Vector2> GridTrackPoints { get; private set; }

        /// <summary>
        /// Each access scales every grid point again and returns a new list, so callers may change
        /// the result, and loops that read it repeatedly pay that cost each time.
        /// </summary>
        public List<Vector3> TrackPoints => GridTrackPoints
            .Select(vector2 => GameBoard.ScalePoint(vector2, 0)).ToList();

        public void Awake()
        {
            trackMesh = GetComponentInChildren<TrackMesh>();
            platformText = GetComponentInChildren<TextMeshPro>();
            colors = GameController.Current.Colors;
        }

        public void InitTrack(List<Vector2> trackPoints)
        {
            GridTrackPoints = trackPoints;

            var scaledPoints = trackPoints.Select(vector2 => GameBoard.ScalePoint(vector2, 0)).ToList();

            // Sums the scaled segment lengths; Skip(1) pairs each point with the one before it by
            // index. For example, segments of 5 and 6 units give a Length of 11.
            if (scaledPoints.Count > 1)
                Length = scaledPoints.Skip(1).Select((p2, idx) => (p2 - scaledPoints[idx]).magnitude)
                    .Aggregate((a, b) => a + b);
            else
                Length = 0;

            if (Track != null)
            {
                Track.ConflictingTracks.Clear();
                Track.UpdateName();
            }

            // Dropping the colliders lets the next Refresh build them for the new points, because
            // CreateColliders does nothing while any collider remains.
            ClearColliders();
        }

        public void Refresh()
        {
            // A label is shown only for a track at a station with a platform number above zero. It
            // sits at the midpoint of the first two points, and the track must have exactly two
            // points or this throws.
            if (Track.Station != null && Track.StationNumber > 0)
            {
                platformText.GetComponent<Renderer>().enabled = true;
                platformText.SetText(Track.StationNumber.ToString());

                if (TrackPoints.Count > 2)
                    throw new InvalidOperationException("Station can be only on stright track with two points.");

                var position =
                    Vector3.Lerp(TrackPoints[0], TrackPoints[1],
                        0.5f);

                platformText.transform.position = position;

                // Regenerates the text mesh so that the renderer bounds passed to Triangulate
                // match the new text and position.
                platformText.ForceMeshUpdate();

                trackMesh.Triangulate(this, platformText.GetComponent<Renderer>().bounds);

                // Colour priority is the buy highlight, then possible-to-buy, then DefaultColor
                // for an active track that is not hidden, and NonActiveColor for everything else.
                Color color;
                if (State == VisualState.HighlightedForBuy)
                {
                    color = colors.HighlightedColor;
                }
                else if (State == VisualState.PossibleToBuy)
                {
                    color = colors.PossibleBuildColor;
                }
                else if (Track.Active && State != VisualState.Hidden)
                {
                    color = colors.DefaultColor;
                }
                else
                {
                    color = colors.NonActiveColor;
                }

                platformText.color = color;
            }
            else
            {
                platformText.GetComponent<Renderer>().enabled = false;
                trackMesh.Triangulate(this);
            }

            // Elevation is chosen in order: 0.22 for a highlighted track, 0.05 for a possible
            // target or an allocated, occupied or shunting track, -0.1 for an inactive track, and
            // 0 otherwise. An inactive but allocated track therefore gets 0.05.
            if (State == VisualState.HighlightedForBuy || State == VisualState.HighlightedForRouteDestination)
            {
                SetElevation(0.22f);
            }
            else if (State == VisualState.PossibleToBuy || State == VisualState.PossibleRouteDestination ||
                     Track.AllocationState == Node.State.Allocated ||
                     Track.AllocationState == Node.State.Occupied |
                     Track.AllocationState == Node.State.Shunting)
            {
                SetElevation(0.05f);
            }
            else if (!Track.Active)
            {
                SetElevation(-0.1f);
            }
            else
            {
                SetElevation(0);
            }

            CreateColliders();
        }

        private void CreateColliders()
        {
            // Colliders are built once per set of points, one child object per segment on the
            // "ActiveBoardElement" layer; a track with fewer than two points gets none.
            if (colliders.Count > 0 || TrackPoints.Count <= 1)
                return;

            for (var i = 0; i < TrackPoints.Count - 1; i++)
            {
                var child = new GameObject("trackCollider" + i);
                var layer = LayerMask.NameToLayer("ActiveBoardElement");

                child.transform.parent = transform;
                child.layer = layer;
                child.isStatic = true;

                var point2 = TrackPoints[i + 1];
                var point1 = TrackPoints[i];

                var collider = PolylineMeshBuilder.AddBoxCollider(point1, point2, child);

                colliders.Add(collider);
            }
        }

        /// <summary>
        /// Only the height component changes; x and z come from the current world position.
        /// </summary>
        private void SetElevation(float elevation)
        {
            var newPosition = transform.position;
            newPosition.y = elevation;
            transform.localPosition = newPosition;
        }

        public bool IsHighlighted()
        {
            return State == VisualState.HighlightedForRouteDestination;
        }

        public Vector3 GetPosition()
        {
            return Vector3.Lerp(TrackPoints.First(), TrackPoints.Last(),
                0.5f);
        }

        public void Hide()
        {
            State = VisualState.Hidden;
            Refresh();
        }

        public void PossibleToBuy()
        {
            State = VisualState.PossibleToBuy;
            Refresh();
        }

        public void PossibleToRoute()
        {
            // Skipping these states keeps a hovered track highlighted when route targets are
            // marked again, and avoids an extra refresh.
            if (State == VisualState.HighlightedForRouteDestination ||
                State == VisualState.PossibleRouteDestination)
                return;

            State = VisualState.PossibleRouteDestination;
            Refresh();
        }

        public void HighlightForRoute()
        {
            State = VisualState.HighlightedForRouteDestination;
            Refresh();
        }

        public void HighlightForBuild()
        {
            State = VisualState.HighlightedForBuy;
            Refresh();
        }

        public void Deselect()
        {
            State = VisualState.Normal;
            Refresh();
        }

        public void Select()
        {
            State = VisualState.Selected;
            Refresh();
        }

        private void OnMouseEnter()
        {
            if (Track.Active && State == VisualState.PossibleRouteDestination)
            {
                HighlightForRoute();
            }
            else if (State == VisualState.PossibleToBuy)
            {
                HighlightForBuild();
            }
        }

        private void OnMouseExit()
        {
            if (State == VisualState.HighlightedForRouteDestination)
            {
                // Sets the state directly because PossibleToRoute would return early while the
                // track is still highlighted.
                State = VisualState.PossibleRouteDestination;
                Refresh();
            }
            else if (State == VisualState.HighlightedForBuy)
            {
                PossibleToBuy();
            }
        }

        /// <summary>
        /// Walks the segments in travel order, reversed for West, and subtracts each segment's
        /// length from offset. An offset that lands exactly on a segment end returns that end. One
        /// that falls inside a segment returns the point that far along it. If the track runs out,
        /// Position is null and Overflow holds the distance left. For example, with segments of 30
        /// and 50, an offset of 60 gives the point 30 along the second segment, and an offset of
        /// 100 gives an Overflow of 20.
        /// </summary>
        public PositionOnTrack PositionOnTrack(float offset, RailroadDirection direction)
        {
            var positions = new List<Vector3>(TrackPoints);
            if (direction == RailroadDirection.West) positions.Reverse();
            for (var i = 1; i < positions.Count; i++)
            {
                var prev = positions[i - 1];
                var cur = positions[i];
                var frag = (cur - prev).magnitude;
                if (offset == frag) // Ex, the position is at the boundary track
                    return new PositionOnTrack(cur, null);
                if (offset < frag) // In, the position is inside of the track
                    return new PositionOnTrack(Vector3.MoveTowards(prev, cur, offset), null);
                offset -= frag;
            }

            return new PositionOnTrack(null, offset);
        }

        public void Clear()
        {
            ReturnToPool();
            // Runs after ReturnToPool and clears the Track's conflicting-track list before its
            // component is destroyed.
            if (Track != null) Track.ConflictingTracks.Clear();
            Destroy(Track);
        }

        public void ClearColliders()
        {
            trackMesh.ClearColliders();

            foreach (var boxCollider in colliders)
            {
                Destroy(boxCollider.gameObject);
            }

            colliders.Clear();
        }

        public void SetName(string nodeName)
        {
            name = nodeName;
        }

        public Bounds GetBounds()
        {
            return trackMesh.GetComponent<MeshRenderer>().bounds;
        }

        /// <summary>
        /// Keeps only Track nodes and returns null if there are none. The first track is ordered by
        /// direction. Each later track is reversed if its last point equals the end of the path,
        /// and it must then start at that end or this throws. Its first point is skipped so the
        /// shared point appears once. For example, a path ending at B followed by a track [C, B]
        /// appends only C.
        /// </summary>
        public static List<Vector3> JoinedTrackPoints(List<Node> trackNodes, RailroadDirection direction)
        {
            var tracks = trackNodes.OfType<Track>().ToList();

            if (!tracks.Any())
                return null;

            // take the first track and order

            var joinedPoints = new List<Vector3>(CorrectOrderTrackPoints(direction, tracks.First()));

            for (var i = 1; i < tracks.Count; i++)
            {
                var corrected = CorrectOrderTrackPoints(joinedPoints, tracks[i]);

                if (joinedPoints[joinedPoints.Count - 1] != corrected[0])
                    throw new ArgumentException("trackNodes do not chain");

                joinedPoints.AddRange(corrected.Skip(1));
            }

            return joinedPoints;
        }

        private static List<Vector3> CorrectOrderTrackPoints(RailroadDirection direction, Track track)
        {
            var trackPoints = new List<Vector3>(track.BoardTrack.TrackPoints);

            if (direction == RailroadDirection.West)
                trackPoints.Reverse();

            return trackPoints;
        }

        private static List<Vector3> CorrectOrderTrackPoints(List<Vector3> orderBy, Track toOrder)
        {
            var trackPoints = new List<Vector3>(toOrder.BoardTrack.TrackPoints);

            // Only the last point is compared, so a track whose first point already matches the
            // path end is kept in its stored order.
            if (orderBy.Last() == trackPoints.Last())
                trackPoints.Reverse();

            return trackPoints;
        }

        public void OnBeforeSerialize()
        {
            // Unity's serializer skips auto-properties, so the points are copied into the public
            // list. OnAfterDeserialize does not copy them back.
            if (GridTrackPoints != null)
                GridTrackPointsExported = new List<Vector2>(GridTrackPoints);
        }

        public void OnAfterDeserialize()
        {
        }
    }

    /// <summary>
    /// The result of BoardTrack.PositionOnTrack: one of Position and Overflow is set, and the other
    /// is null.
    /// </summary>
    public class PositionOnTrack
    {
        public readonly Vector3? Position;
        public readonly float? Overflow;

        public PositionOnTrack(Vector3? position, float? overflow)
        {
            Position = position;
            Overflow = overflow;
        }
    }

    public static class TrainMetrics
    {
        // Height of one train compostion.
        public static float TrainHeight = 40f;

        // Elevation of the train. It's estimate, not an precise value.
        public static float Elevation = 0.5f;

        public static float PieceLength = 40f;

        /// <summary>
        /// Copied from PieceLength when the class is initialised; later changes to PieceLength do
        /// not update it, and the same holds for ElevationOffset and Elevation.
        /// </summary>
        public static float SafetyMargin = PieceLength;

        public static Vector3 ElevationOffset = new Vector3(0, Elevation, 0);
    }
}
