/*
 * Draws one board track as a colored ribbon through PolylineMeshBuilder and gives it trigger box
 * colliders along its segments. The color comes from the track's allocation state, which the
 * board's visual state can override. Colliders are built on the first triangulation only and kept
 * until ClearColliders, and their triggers record crossing tracks as conflicting. Awake expects
 * GameController.Current and a BoardTrack among the parents.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;
using UnityEngine;

namespace Game.Board
{
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class TrackMesh : MonoBehaviour
    {
        private Colors colors;
        private Mesh mesh;
        private PolylineMeshBuilder meshBuilder;
        private BoardTrack boardTrack;

        private readonly List<BoxCollider> colliders = new List<BoxCollider>();

        private void Awake()
        {
            GetComponent<MeshFilter>().mesh = mesh = new Mesh();
            meshBuilder = new PolylineMeshBuilder(mesh, TrackMetrics.TrackWidth);
            mesh.name = "Track Mesh";
            colors = GameController.Current.Colors;

            boardTrack = GetComponentInParent<BoardTrack>();
        }

        /// <summary>
        /// Visual state overrides the allocation color, and an inactive track then turns
        /// NonActiveColor unless the state cleared activeRender. For example, an inactive track in
        /// PossibleToBuy shows PossibleBuildColor, but in HighlightedForRouteDestination it shows
        /// NonActiveColor.
        /// </summary>
        private Color CurrentColor(BoardTrack boardTrack)
        {
            Color color = colors.DefaultColor;

            bool activeRender = true;
            switch (boardTrack.Track.AllocationState)
            {
                case Node.State.Allocated:
                    color = colors.AllocatedColor;
                    break;
                case Node.State.Free:
                    color = colors.DefaultColor;
                    break;
                case Node.State.Occupied:
                    color = colors.OccupiedColor;
                    break;
                case Node.State.Shunting:
                    color = colors.ShuntingColor;
                    break;
            }

            switch (boardTrack.State)
            {
                case VisualState.PossibleToBuy:
                    if (!boardTrack.Track.Active)
                    {
                        activeRender = false;
                        color = colors.PossibleBuildColor;
                    }

                    break;
                case VisualState.PossibleRouteDestination:
                    color = colors.PossibleColor;
                    break;
                case VisualState.HighlightedForRouteDestination:
                    color = colors.HighlightedColor;
                    break;
                case VisualState.HighlightedForBuy:
                    color = colors.HighlightedColor;
                    activeRender = false;
                    break;
                case VisualState.Hidden:
                    color = colors.NonActiveColor;
                    activeRender = false;
                    break;
            }

            return activeRender && !boardTrack.Track.Active ? colors.NonActiveColor : color;
        }

        public void Triangulate(BoardTrack boardTrack)
        {
            meshBuilder.Triangulate(boardTrack.TrackPoints, CurrentColor(boardTrack));
            TriangulateFinish(boardTrack);
        }

        /// <summary>
        /// Leaves a gap for a label. A zero-size bounds draws the whole track; otherwise a straight
        /// two-point track is drawn as two pieces that end 20 units outside the bounds in x. With
        /// center x 100 and extents x 30, the pieces run from the first point to x 50 and from x
        /// 150 to the last point.
        /// </summary>
        public void Triangulate(BoardTrack boardTrack, Bounds bounds)
        {
            if (bounds.size == Vector3.zero)
            {
                Triangulate(boardTrack);
                return;
            }

            List<Vector3> points = boardTrack.TrackPoints;
            if (points.Count != 2) throw new System.Exception("Text can be only on straight track.");

            List<Vector3> parts0 = new List<Vector3> { points[0] };
            Vector3 first = points[0];
            first.x = bounds.center.x - bounds.extents.x - 20;
            parts0.Add(first);

            List<Vector3> parts1 = new List<Vector3>();
            Vector3 next = points[1];
            next.x = bounds.center.x + bounds.extents.x + 20;
            parts1.Add(next);
            parts1.Add(points[1]);
            meshBuilder.Clear();
            meshBuilder.AddSegment(parts0, CurrentColor(boardTrack));
            meshBuilder.AddSegment(parts1, CurrentColor(boardTrack));
            meshBuilder.Finish();

            TriangulateFinish(boardTrack);
        }

        /// <summary>
        /// Colliders follow the full TrackPoints even when the mesh has a gap. They are not rebuilt
        /// for later points until ClearColliders empties the list.
        /// </summary>
        private void TriangulateFinish(BoardTrack boardTrack)
        {
            // do not create new colliders
            if (colliders.Count > 0) return;
            if (boardTrack.TrackPoints.Count <= 1)
            {
                return;
            }

            // Creates one trigger child per segment, placed at its midpoint, TrackWidth wide, flat
            // and as long as the segment.
            for (int i = 0; i < boardTrack.TrackPoints.Count - 1; i++)
            {
                var child = new GameObject("trackCollider" + i);
                var next = boardTrack.TrackPoints[i + 1];
                var first = boardTrack.TrackPoints[i];
                child.transform.parent = transform;
                var boxCollider = child.AddComponent<BoxCollider>();
                child.transform.position = Vector3.Lerp(first, next, 0.5f);
                boxCollider.size = new Vector3(TrackMetrics.TrackWidth, 0, Vector3.Distance(first, next));
                boxCollider.isTrigger = true;

                // Direction from first to next; LookRotation turns the box's z axis along the segment.
                var boxRotationDirection = next - first;
                // create a Quaternion to assign in the BoxCollider Script and apply it
                var boxRotation = Quaternion.LookRotation(boxRotationDirection);
                boxCollider.transform.rotation = boxRotation;
                colliders.Add(boxCollider);
            }
        }

        /// <summary>
        /// Destroys the collider children so the next Triangulate builds fresh ones.
        /// </summary>
        public void ClearColliders()
        {
            foreach (var collider in colliders)
            {
                Destroy(collider.gameObject);
            }

            colliders.Clear();
        }

        /// <summary>
        /// Tracks that share any grid point with this one, including itself and tracks joined at an
        /// end, are ignored. Any other overlapping track is added to ConflictingTracks.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            var otherBoardTrack = other.GetComponentInParent<BoardTrack>();

            if (otherBoardTrack == null) return;
            if (otherBoardTrack.GridTrackPoints.Any(boardTrack.GridTrackPoints.Contains)) return;

            boardTrack.Track.ConflictingTracks.Add(otherBoardTrack.Track);
        }
    }
}
