/*
 * Switches one side panel between train info and contract details, driving whichever panel is
 * active through its Animator. Showing a different kind of panel first slides the previous one
 * out. The new panel then slides in, receives its data and raises an event for listeners.
 */
using Game.Train;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud {
    public class DetailPanel : MonoBehaviour {
        private enum Panel {
            Train,
            Contract
        }

        public TrainInfo TrainInfo;
        public ContractDetails ContractDetails;
        /// <summary>
        /// Animator of the panel currently shown. It is null until the first Show call, which
        /// therefore always hides and fetches it.
        /// </summary>
        private Animator activeAnimator;
        private Panel currentPanel;

        public void Awake() {
            if (TrainInfo != null)
                return; // for TEST only
            Debug.Log("You should see this only during TEST.");
        }

        public void ShowTrain(Train.Train train) {
            if (currentPanel != Panel.Train || activeAnimator == null) {
                Hide();
                activeAnimator = TrainInfo.GetComponent<Animator>();
            }
            activeAnimator.Play("PanelMovesIn");
            TrainInfo.Train = train;
            EventManager.TriggerEvent("trainInfoShown", train);
            currentPanel = Panel.Train;
        }

        public void ShowContract(Contract.Contract contract) {
            if (currentPanel != Panel.Contract || activeAnimator == null) {
                Hide();
                activeAnimator = ContractDetails.GetComponent<Animator>();
            }
            activeAnimator.Play("PanelMovesIn");
            ContractDetails.Contract = contract;
            EventManager.TriggerEvent("contractInfoShown");
            currentPanel = Panel.Contract;
        }

        [UsedImplicitly]
        public void ShowContractForDisplayedTrain() {
            // Opens the contract of the train currently shown in the train view.
            var train = TrainInfo.Train;
            // A train without a contract keeps its view.
            if (train == null || train.Schedule == null || train.Schedule.Contract == null) 
                return;
            if (currentPanel != Panel.Contract || activeAnimator == null) {
                Hide();
                activeAnimator = ContractDetails.GetComponent<Animator>();
            }
            
            activeAnimator.Play("PanelMovesIn");
            ContractDetails.Contract = train.Schedule.Contract;
            EventManager.TriggerEvent("contractInfoShown");
            currentPanel = Panel.Contract;
        }

        /// <summary>
        /// Only plays the slide-out animation; the panels keep their train or contract.
        /// </summary>
        public void Hide() {
            if (activeAnimator != null) {
                activeAnimator.Play("PanelMovesOut");
            }
        }
    }
}
