/*
 * Draws a switch as a short coloured polyline that joins stubs of its two connected tracks at the
 * switch's own grid point. Awake gives the "Tracks" child a fresh mesh and a PolylineMeshBuilder,
 * which Refresh clears and fills again each time. InitSwitch scales the grid point and moves the
 * transform there. Point must be a grid point of both connected tracks, or a stub comes back empty
 * and the mesh stays empty. The state methods store State and then redraw. Only Hidden changes the
 * colour, and the allocation state decides it otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;
using Pool;
using UnityEngine;

namespace Game.Board
{
    [SelectionBase]
    public partial class BoardSwitch : PooledObject, Highlightable
    {
        private Vector3 scaledPoint;
        public Switch Switch;
        private Mesh mesh;
        private PolylineMeshBuilder meshBuilder;
        private Colors colors;
        private MeshRenderer meshRenderer;

        private VisualState State { get; set; }

        public Vector2 Point { get; private set; }

        private void Awake()
        {
            var tracks = transform.Find("Tracks");
            colors = GameController.Current.Colors;
            // The new mesh is assigned to the MeshFilter and kept here, so the builder writes
            // straight into the mesh being displayed.
            mesh = tracks.GetComponent<MeshFilter>().mesh = new Mesh();
            meshRenderer = tracks.GetComponent<MeshRenderer>();
            mesh.name = "Switch Mesh";
            meshBuilder = new PolylineMeshBuilder(mesh, TrackMetrics.TrackWidth);
        }

        public void InitSwitch(Vector2 point)
        {
            scaledPoint = GameBoard.ScalePoint(point, transform.position.y);
            Point = point;

            transform.position = scaledPoint;
        }

        public void Hide()
        {
            State = VisualState.Hidden;
            Refresh();
        }

        public void Deselect()
        {
            State = VisualState.Normal;
            Refresh();
        }

        public void Select()
        {
        }

        public void PossibleToBuy()
        {
            State = VisualState.PossibleToBuy;
            Refresh();
        }

        public void PossibleToRoute()
        {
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


        public void Refresh()
        {
            // Clearing first means an early return below leaves the switch with no geometry
            // instead of stale geometry.
            meshBuilder.Clear();

            var sp1 = new List<Vector3>();
            var sp2 = new List<Vector3>();

            var connection1 = ConnectionStub(Switch.ConnectionNode1);
            var connection2 = ConnectionStub(Switch.ConnectionNode2);

            if (connection1.Count == 0 || connection2.Count == 0)
                return;

            var tracksColor = colors.DefaultColor;

            // Hidden or inactive switches use NonActiveColor; otherwise the colour follows the
            // allocation state, and an unlisted allocation state keeps DefaultColor.
            if (State == VisualState.Hidden || !Switch.Active)
            {
                tracksColor = colors.NonActiveColor;
            }
            else
            {
                tracksColor = Switch.AllocationState switch
                {
                    Node.State.Allocated => colors.AllocatedColor,
                    Node.State.Occupied => colors.OccupiedColor,
                    Node.State.Shunting => colors.ShuntingColor,
                    Node.State.Free => colors.DefaultColor,
                    _ => tracksColor
                };
            }

            // A stub starts with the switch point when that point is the track's first point, and
            // ends with it otherwise. If stub 1 starts at the switch point and stub 2 ends there,
            // the result is stub 2 followed by stub 1 without its repeated first point, for
            // example [boost2, node, boost1]. The next branch is the mirror case. If both stubs
            // start at the switch point, or both end there, nothing is drawn.
            if (connection1.First() == connection2.Last())
            {
                sp1.AddRange(connection2);
                sp1.AddRange(connection1.GetRange(1, connection1.Count - 1));
                meshBuilder.Triangulate(sp1, tracksColor);
            }
            else if (connection2.First() == connection1.Last())
            {
                sp2.AddRange(connection1);
                sp2.AddRange(connection2.GetRange(1, connection2.Count - 1));
                meshBuilder.Triangulate(sp2, tracksColor);
            }
            else
            {
                Debug.LogWarning("This should not happen.");
            }
        }

        public bool IsHighlighted()
        {
            return false;
        }

        public Vector3 GetPosition()
        {
            return scaledPoint;
        }

        public void Clear()
        {
            ReturnToPool();
            Destroy(Switch);
        }

        public void SetName(string nodeName)
        {
            name = nodeName;
        }

        public Bounds GetBounds()
        {
            return meshRenderer.bounds;
        }

        /// <summary>
        /// Returns two points relative to the switch transform: the connected track's point at this
        /// switch, and a point 40 units toward its neighbouring track point. If the segment is
        /// shorter than 40 units, the second point stops at the neighbour. The list is empty for a
        /// null node, a board node that is not a BoardTrack, or a Point that is not on that track.
        /// </summary>
        private List<Vector3> ConnectionStub(Node connectionNode)
        {
            var path = new List<Vector3>();

            if (connectionNode != null)
            {
                // The pattern match alone does not use UnityEngine.Object's overloaded null check,
                // so the explicit comparison also rejects a destroyed component.
                if (connectionNode.GetBoardNode() is BoardTrack bt && bt != null)
                {
                    var nodeIndex = bt.GridTrackPoints.IndexOf(Point);

                    if (nodeIndex == -1)
                    {
                        Debug.LogWarning("Cannot find switch point on the connected track");
                        return path;
                    }

                    var nodePoint = bt.TrackPoints[nodeIndex] - transform.position;
                    // The neighbour is the next point when the switch is at index 0 and the
                    // previous point otherwise, so the stub always points into the track.
                    var another = bt.TrackPoints[nodeIndex == 0 ? nodeIndex + 1 : nodeIndex - 1] - transform.position;

                    var pointBoost = Vector3.MoveTowards(nodePoint, another, 40f);

                    if (nodeIndex == 0)
                    {
                        path.Add(nodePoint);
                        path.Add(pointBoost);
                    }
                    else
                    {
                        path.Add(pointBoost);
                        path.Add(nodePoint);
                    }
                }
            }

            return path;
        }
    }
}
