/*
 * Turns polylines in the XZ plane into flat ribbons of fixed width, collecting quads with one
 * color per vertex and writing them into the managed Mesh. Callers use Clear, then AddSegment once
 * per piece, then Finish; Triangulate does all three for a single polyline. Corners are mitred so
 * the ribbon keeps its width on both sides of a bend.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Game.Board
{
    public class PolylineMeshBuilder
    {
        private readonly List<Vector3> vertices = new List<Vector3>();
        private readonly List<int> triangles = new List<int>();
        private readonly List<Color> colors = new List<Color>();

        private readonly Mesh managedMesh;
        private readonly float width;

        public PolylineMeshBuilder(Mesh managedMesh, float width)
        {
            this.managedMesh = managedMesh;
            this.width = width;
        }

        public void Triangulate(List<Vector3> polyline, Color color)
        {
            Clear();

            AddSegment(polyline, color);
            Finish();
        }

        public void Clear()
        {
            vertices.Clear();
            triangles.Clear();
            colors.Clear();
        }

        /// <summary>
        /// Runs of equal points are collapsed first so no segment has zero length. If everything
        /// collapses to one point, no quad is added.
        /// </summary>
        public void AddSegment(List<Vector3> polyline, Color color)
        {
            if (polyline.Count < 2)
            {
                return;
            }

            polyline = polyline.Where((v, i) => i == 0 || v != polyline[i - 1]).ToList();

            var offsetSegments = new List<Vector3[]>();

            for (int i = 0; i < polyline.Count; i++)
            {
                Vector3 current = polyline[i];
                Vector3 fromPrevious = i == 0 ? Vector3.zero : current - polyline[i - 1];
                Vector3 fromNext = i == polyline.Count - 1 ? Vector3.zero : current - polyline[i + 1];
                Vector3 offsetDirection;
                // End points take the XZ perpendicular (-z, 0, x) of their single segment. Inner
                // points take the sum of the unit vectors along the incoming segment and back
                // toward the next point, which bisects the corner.
                if (fromPrevious == Vector3.zero)
                {
                    offsetDirection = new Vector3(-fromNext.z, 0, fromNext.x);
                }
                else if (fromNext == Vector3.zero)
                {
                    offsetDirection = new Vector3(-fromPrevious.z, 0, fromPrevious.x);
                }
                else
                {
                    offsetDirection = Vector3.Normalize(fromPrevious) + Vector3.Normalize(fromNext);
                }

                // On a straight run the two unit vectors cancel, so the perpendicular of the next
                // segment is used instead.
                if (offsetDirection == Vector3.zero)
                {
                    offsetDirection = new Vector3(-fromNext.z, 0, fromNext.x);
                }

                offsetDirection = Vector3.Normalize(offsetDirection);
                float alpha = fromPrevious != Vector3.zero ? Vector3.Angle(fromPrevious, offsetDirection) : Vector3.Angle(offsetDirection, fromNext);

                // Mitre length keeps the ribbon width/2 away from each segment. At a straight
                // point alpha is 90° and len is width/2. At a right-angle corner such as
                // (0,0,0)→(1,0,0)→(1,0,1), the offset is (1,0,-1) normalized, alpha is 45° and len
                // is about 0.71·width.
                var len = width / 2 / (float)Math.Sin(alpha / 180 * Math.PI);

                var p1 = current + offsetDirection * len;
                var p2 = current + offsetDirection * -len;

                offsetSegments.Add(new[] { p1, p2 });
            }

            // Each pair of neighbouring offset pairs forms one quad, so n points give n-1 quads.
            for (int i = 1; i < offsetSegments.Count; i++)
            {
                AddQuad(new List<Vector3> { offsetSegments[i - 1][0], offsetSegments[i - 1][1], offsetSegments[i][0], offsetSegments[i][1] }, color);
            }
        }

        /// <summary>
        /// Copies the accumulated lists into the mesh. The lists stay filled until Clear, so
        /// further AddSegment calls keep adding to them.
        /// </summary>
        public void Finish()
        {
            managedMesh.Clear();
            managedMesh.vertices = vertices.ToArray();
            managedMesh.triangles = triangles.ToArray();
            managedMesh.colors = colors.ToArray();
            managedMesh.RecalculateNormals();
        }

        /// <summary>
        /// Moves gameObject to the segment midpoint and adds a trigger box that is 96 wide in x,
        /// flat in y and as long as the segment in z.
        /// </summary>
        public static BoxCollider AddBoxCollider(Vector3 first, Vector3 next, GameObject gameObject)
        {
            var boxCollider = gameObject.AddComponent<BoxCollider>();


            gameObject.transform.position = Vector3.Lerp(first, next, 0.5f);

            boxCollider.size = new Vector3(96, 0, Vector3.Distance(first, next));

            boxCollider.isTrigger = true;

            // Direction from first to next; LookRotation turns the box's z axis along the segment.
            Vector3 boxRotationDirection = next - first;
            // create a Quaternion to assign in the BoxCollider Script and apply it
            Quaternion boxRotation = Quaternion.LookRotation(boxRotationDirection);
            boxCollider.transform.rotation = boxRotation;
            return boxCollider;
        }

        /// <summary>
        /// Offset pairs can lie on either side of the line, so the three corners after the first
        /// are sorted around it to give a consistent fan order.
        /// </summary>
        private void AddQuad(List<Vector3> corners, Color color)
        {
            Vector3 pivot = corners.First();
            var comparer = new ClockwiseComparer(pivot);

            List<Vector3> cornersClockwise = corners
                .Skip(1)
                .OrderBy(i => i, comparer)
                .ToList();

            AddQuad(pivot, cornersClockwise[0], cornersClockwise[1], cornersClockwise[2], color);
        }

        /// <summary>
        /// Fans two triangles, (v1,v2,v3) and (v1,v3,v4), from v1, so the corners must arrive in
        /// order around the quad.
        /// </summary>
        private void AddQuad(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4, Color color)
        {
            int vertexIndex = vertices.Count;

            vertices.Add(v1);
            vertices.Add(v2);
            vertices.Add(v3);
            vertices.Add(v4);

            triangles.Add(vertexIndex);
            triangles.Add(vertexIndex + 1);
            triangles.Add(vertexIndex + 2);

            triangles.Add(vertexIndex);
            triangles.Add(vertexIndex + 2);
            triangles.Add(vertexIndex + 3);

            // Color vertices, order is important
            colors.Add(color);
            colors.Add(color);
            colors.Add(color);
            colors.Add(color);
        }

        private class ClockwiseComparer : IComparer<Vector3>
        {
            private readonly Vector3 pivot;

            public ClockwiseComparer(Vector3 pivot)
            {
                this.pivot = pivot;
            }

            /// <summary>
            /// Returns the sign of the angle turning from x to y about Vector3.down, so OrderBy
            /// sorts corners by rotation around the pivot.
            /// </summary>
            public int Compare(Vector3 x, Vector3 y)
            {
                Vector3 vectorXPivot = x - pivot;
                Vector3 vectorYPivot = y - pivot;

                // Reverse directions, as operation ia performed in unity coordinates (where y is pointing up)
                return Math.Sign(Vector3.SignedAngle(vectorXPivot, vectorYPivot, Vector3.down));
            }
        }
    }
}
