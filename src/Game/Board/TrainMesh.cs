/*
 * Draws a train as ribbon pieces, one per track overlay, colored by car type. The result doubles
 * as a convex trigger collider that ends the game on a crash between two trains.
 */
using System.Linq;
using Game.Railroad;
using Game.Train;
using UnityEngine;

namespace Game.Board
{
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class TrainMesh : MonoBehaviour
    {
        private Mesh mesh;
        private MeshCollider meshCollider;
        private PolylineMeshBuilder meshBuilder;
        private Colors colors;
        private BoardTrain boardTrain;

        private void Awake()
        {
            colors = GameController.Current.Colors;
            GetComponent<MeshFilter>().mesh = mesh = new Mesh();
            meshCollider = gameObject.AddComponent<MeshCollider>();
            meshBuilder = new PolylineMeshBuilder(mesh, TrainMetrics.TrainHeight);
            mesh.name = "Train Mesh";

            boardTrain = GetComponentInParent<BoardTrain>();
        }

        /// <summary>
        /// Highlighting blends 60% toward HighlightedColor. The collider is reassigned after Finish
        /// so its shape follows the new mesh, and the mesh bounds are returned.
        /// </summary>
        public Bounds Triangulate(System.Collections.Generic.List<BoardTrain.TrackOverlay> trackOverlays, bool highlight)
        {
            meshBuilder.Clear();
            foreach (var trackOverlay in trackOverlays)
            {
                var color = trackOverlay.Prototype is Locomotive ? colors.LocomotiveColor : trackOverlay.Prototype is PassengerCar ? colors.PassangerCarColor : colors.CargoCarColor;
                if (highlight)
                {
                    color = Color.Lerp(color, colors.HighlightedColor, .6f);
                }

                meshBuilder.AddSegment(trackOverlay.Overlay, color);
            }

            meshBuilder.Finish();
            meshCollider.sharedMesh = mesh;
            meshCollider.convex = true;
            meshCollider.isTrigger = true;

            return mesh.bounds;
        }

        private void OnTriggerEnter(Collider other)
        {
            // Only a TrainMesh on the touched collider's own object counts, not one on a parent.
            TrainMesh otherTrainMesh = other.GetComponent<TrainMesh>();

            // train-train collision
            if (otherTrainMesh == null) return;
            // Only the first common occupied node is checked. If there is none, or it is shunting,
            // the contact is ignored; otherwise both trains' reporting numbers go to
            // TrainCrashGameOver.
            Node commonTrack = otherTrainMesh.boardTrain.Train.OccupiedNodes.Intersect(boardTrain.Train.OccupiedNodes).FirstOrDefault();
            if (commonTrack == null || commonTrack.AllocationState == Node.State.Shunting) return;

            GameController.Current.TrainCrashGameOver(boardTrain.Train.Schedule.ReportingNumber, otherTrainMesh.boardTrain.Train.Schedule.ReportingNumber);
        }
    }
}
