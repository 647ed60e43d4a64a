/*
 * Builds the coloured mesh and click collider for an auto block on the board. Triangulate splits
 * the span between the block's start and end points into BlocksCount equal segments with 40-unit
 * gaps between them. It colours each segment from the block's visual state, its allocation and
 * which sections are occupied, then sizes the BoxCollider around the result.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Board {
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class AutoBlockMesh : MonoBehaviour {
        private Colors colors;
        private Mesh mesh;
        private BoxCollider customCollider;
        private PolylineMeshBuilder meshBuilder;

        /// <summary>
        /// Each instance gets its own new Mesh, so rebuilding one block does not change the others.
        /// </summary>
        private void Awake() {
            GetComponent<MeshFilter>().mesh = mesh = new Mesh();
            customCollider = gameObject.GetComponent<BoxCollider>();
            meshBuilder = new PolylineMeshBuilder(mesh, TrackMetrics.TrackWidth);
            mesh.name = "AutoBlock Mesh";
            colors = GameController.Current.Colors;
        }

        /// <summary>
        /// Checks run in priority order: buy states first, then inactive or hidden, then an
        /// occupied section, then route states, and finally allocation.
        /// </summary>
        private Color CurrentColor(int blockIndex, BoardAutoBlock boardAutoBlock) {
            if (boardAutoBlock.State == VisualState.PossibleToBuy) {
                return colors.PossibleBuildColor;
            }

            if (boardAutoBlock.State == VisualState.HighlightedForBuy) {
                return colors.HighlightedColor;
            }

            if (!boardAutoBlock.AutoBlock.Active || boardAutoBlock.State == VisualState.Hidden) {
                return colors.NonActiveColor;
            }


            // TrainInBlock is read by section index, so one block can show some sections occupied
            // and others free.
            if (boardAutoBlock.AutoBlock.TrainInBlock[blockIndex] != null) {
                return colors.OccupiedColor;
            }

            switch (boardAutoBlock.State) {
                case VisualState.PossibleRouteDestination:
                    return colors.PossibleColor;
                case VisualState.HighlightedForRouteDestination:
                    return colors.HighlightedColor;
                default:
                    return boardAutoBlock.AutoBlock.AllocationState == Game.Railroad.Node.State.Allocated || boardAutoBlock.AutoBlock.AllocationState == Game.Railroad.Node.State.Occupied
                        ? colors.AllocatedColor
                        : colors.DefaultColor;
            }
        }

        public void Triangulate(BoardAutoBlock boardAutoBlock) {
            var paddingVector = new Vector3(40, 0, 0);
            // Example: StartPoint.x 0, EndPoint.x 1000, 3 blocks: 1000 - 40*4 = 840, so each
            // segment is 280 long. The segments span 40 to 320, 360 to 640 and 680 to 960.
            var lineLength = boardAutoBlock.EndPoint.x - boardAutoBlock.StartPoint.x -
                             paddingVector.x * (boardAutoBlock.AutoBlock.BlocksCount + 1);
            var distanceVector = new Vector3(lineLength / boardAutoBlock.AutoBlock.BlocksCount, 0, 0);
            // The builder is cleared first, because Triangulate runs again on every Refresh.
            meshBuilder.Clear();
            var blockStart = boardAutoBlock.StartPoint + paddingVector;
            var blockEnd = blockStart + distanceVector;
            for (var i = 0; i < boardAutoBlock.AutoBlock.BlocksCount; i++) {
                meshBuilder.AddSegment(
                    new List<Vector3> {
                        blockStart, blockEnd
                    }, CurrentColor(i, boardAutoBlock));
                blockStart = blockEnd + paddingVector;
                blockEnd = blockStart + distanceVector;
            }

            meshBuilder.Finish();

            var meshRenderer = GetComponent<Renderer>();
            var outerDimensions = meshRenderer.bounds.size;
            // Adds 80 units of depth so the thin line is easier to click.
            outerDimensions.z += 80;
            // Centres the collider halfway between the start and end points.
            customCollider.center = Vector3.Lerp(boardAutoBlock.StartPoint, boardAutoBlock.EndPoint, 0.5f);
            customCollider.size = outerDimensions;
        }
    }
}
