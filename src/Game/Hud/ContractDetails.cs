/*
 * Detail panel for one contract, refreshed from the assigned Contract every frame in Update. While
 * a contract is new, it offers up to eight track buttons for a trial run, enabled according to the
 * contract's reuse mode and the tracks' state. Pressing a button calls ContractController.RunTrial
 * with that station number. Name, train type, payment and destination lines are rebuilt only when
 * the contract differs from the one shown last frame, while status and counts refresh every frame.
 * Reset clears both references, so the next contract is always rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Contract;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud {
    [RequireComponent(typeof(CanvasGroup))]
    public class ContractDetails : MonoBehaviour {
        /// <summary>
        /// Set by DetailPanel. A null or rejected contract makes Update slide the panel out.
        /// </summary>
        [NonSerialized] public Contract.Contract Contract;
        
        public GameObject DestinationLinePrefab;        

        // Fields assigned in inspector
        public ContractController ContractController;
        
        public TextMeshProUGUI ContractName;
        public TextMeshProUGUI TrainTypeText;
        public TextMeshProUGUI CountText;
        public TextMeshProUGUI PaymentText;
        public TextMeshProUGUI PenalizationsText;
        public TextMeshProUGUI StatusText;
        public GameObject Destinations;
        public GameObject RunTrainPanel;
        public Button Reject;
        public Button Track1;
        public Button Track2;
        public Button Track3;
        public Button Track4;
        public Button Track5;
        public Button Track6;
        public Button Track7;
        public Button Track8;
        
        /// <summary>
        /// Destination lines currently shown; they are destroyed and recreated whenever the
        /// contract changes.
        /// </summary>
        private readonly List<Destination> destinationList = new List<Destination>();

        /// <summary>
        /// The contract shown last frame, compared with Contract to decide whether the static texts
        /// and lines must be rebuilt.
        /// </summary>
        private Contract.Contract lastContract;
        private List<Button> trackButtons;

        private void Awake() {
            // List order fixes the mapping: index i stands for station track number i + 1.
            trackButtons = new List<Button>() { Track1, Track2, Track3, Track4, Track5, Track6, Track7, Track8 };
        }

        private void Update() {            
            // While there is nothing to show, the slide-out animation is replayed every frame and
            // nothing else is updated.
            if (Contract == null || Contract.Status == ContractStatus.REJECTED) {
                GetComponent<Animator>().Play("PanelMovesOut");
                return;
            }

            Reject.interactable = Contract.IsRejectable;
            
            var canRunTrial = Contract.Status == ContractStatus.NEW;
            RunTrainPanel.SetActive(canRunTrial);
            if (canRunTrial) {
                List<Railroad.Track> conversionTracks = null;
                // Conversion tracks are fetched only in REUSE_EXIT mode, where they alone decide
                // which buttons are enabled.
                if (Contract.ReuseMode == ReuseMode.REUSE_EXIT) {
                    conversionTracks = ContractController.TracksForConversion(Contract.Origin.Station);
                }
                // E.g. a station with tracks 1, 2 and 4 shows buttons 1, 2 and 4 and hides the
                // other five. Outside REUSE_EXIT, a shown button is enabled only for an active,
                // free track.
                for (int i = 0; i < 8; i++) {
                    int stationNumber = i + 1;
                    if (Contract.Origin.Station.Tracks.ContainsKey(stationNumber)) {
                        var track = Contract.Origin.Station.Tracks[stationNumber];
                        if (Contract.ReuseMode == ReuseMode.REUSE_EXIT) {                            
                            trackButtons[i].interactable = conversionTracks.Contains(track);                            
                        }
                        else {
                            trackButtons[i].interactable = track.Active && track.AllocationState == Railroad.Node.State.Free;
                        }
                        SetButtonVisibility(trackButtons[i], true);
                    }
                    else {
                        SetButtonVisibility(trackButtons[i], false);
                    }
                }
            }

            
            // NEW sets no status, so the expiry time written below stays visible.
            switch (Contract.Status) {
                case ContractStatus.ACCEPTED:
                    StatusText.text = "Accepted";
                    break;
                case ContractStatus.TRIAL:
                    StatusText.text = "Trial";
                    break;
                case ContractStatus.ACTIVE:
                    StatusText.text = "Active";
                    break;
                case ContractStatus.EXPIRED:
                    StatusText.text = "Expired";
                    break;
                case ContractStatus.REJECTED:
                    StatusText.text = "Rejected";
                    break;
                case ContractStatus.NEW:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            // On the frame the contract changes, the expiry text replaces any status set above.
            // For non-new contracts, later frames write the status again.
            if (!Contract.Equals(lastContract)) {
                ContractName.text = "Contract #" + Contract.ContractNumber;
                TrainTypeText.text = $"<size=130%>{TrainTypeConfig.Name(Contract.TrainType)}<size=100%> train (max speed <size=130%>{Contract.MaxSpeed:0}</size> kmph) ({Contract.RoutingResult.Distance:0})";
                PaymentText.text = $"Payment: up to <size=130%>{Contract.PaymentPerTrain:n0}</size> per train";
                PenalizationsText.text = string.Empty;

                // destinations                 
                destinationList.ForEach(d => {
                    Destroy(d.gameObject);
                    Destroy(d);
                });
                destinationList.Clear();
                var first = Instantiate(DestinationLinePrefab, Destinations.transform, false).GetComponent<Destination>();                
                first.SetDestination(Contract.Origin);
                destinationList.Add(first);
                if (Contract.MandatoryStop != null) {
                    var mandatoryStop = Instantiate(DestinationLinePrefab, Destinations.transform, false).GetComponent<Destination>();
                    mandatoryStop.SetDestination(Contract.MandatoryStop);
                    destinationList.Add(mandatoryStop);
                }
                var last = Instantiate(DestinationLinePrefab, Destinations.transform, false).GetComponent<Destination>();                
                last.SetDestination(Contract.Destination);                
                destinationList.Add(last);

                // Highlights the board train of the contract's prototype; Reset removes the
                // highlight.
                if (Contract.Prototype != null && Contract.Prototype.BoardTrain != null)
                    Contract.Prototype.BoardTrain.IsHighlighted = true;

                // The deadline's ticks are shown as a clock time, e.g. 14 h 5 min shows as 14:05.
                StatusText.text = $"Expires at {new DateTime(Contract.OfferedUntil.Ticks):HH\\:mm}";
            }                                    

            // Active contracts show progress such as 3/10; other states show only the mandatory
            // count.
            CountText.text =
                Contract.Status == ContractStatus.ACTIVE
                    ? $"Dispatched: <size=130%>{Contract.DispatchedCount}/{Contract.MandatoryCount}</size>"
                    : $"To dispatch: <size=130%>{Contract.MandatoryCount}</size> mandatory trains";
            // Each line turns its own separator on, so the last one is hidden to end the list.
            if (destinationList.Count > 0) {
                destinationList.Last().Separator.gameObject.SetActive(false);
            }

            lastContract = Contract;
        }
                
        [UsedImplicitly]
        public void RejectContract() {
            ContractController.Reject(Contract);
        }

        [UsedImplicitly]
        public void ChooseTrack(Button button) {                                    
            // The station number is the button's position plus one, e.g. Track3 gives 3.
            var stationNumber = trackButtons.IndexOf(button) + 1;                        
            ContractController.RunTrial(Contract, stationNumber);
        }

        private void SetButtonVisibility(Button button, bool visible) {            
            button.gameObject.SetActive(visible);
        }

        /// <summary>
        /// Clearing lastContract as well forces a full rebuild even if the same contract is shown
        /// again.
        /// </summary>
        public void Reset() {
            if (Contract != null && Contract.Prototype != null && Contract.Prototype.BoardTrain != null) 
                Contract.Prototype.BoardTrain.IsHighlighted = false;
            Contract = null;
            lastContract = null;
        }
    }
}
