/*
 * Shows a train's reporting number on a board label that holds a reference to that train.
 */
using Game.Train;
using TMPro;
using UnityEngine;

namespace Game.Board {
    public class BoardAutoBlockTrainInfo : MonoBehaviour {

        private TextMeshPro text;

        public Train.Train TrainObject {
            get;
            private set;
        }

        private void Awake() {
            text = GetComponentInChildren<TextMeshPro>();
        }

        public void SetTrain(Train.Train train) {
            TrainObject = train;
            Refresh();
        }

        private void Refresh() {
            // With no train set, the text keeps its old value.
            if (TrainObject == null) {
                return;
            }

            text.SetText(TrainObject.Schedule.ReportingNumber);
        }
    }
}
