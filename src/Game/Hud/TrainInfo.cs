/*
 * Keeps a train info panel up to date each frame for whichever `Train` is assigned. It shows the
 * reporting number, speed in km/h with the first stop reason, a list of destination rows, and text
 * about trains this one forms from or changes into. Destination rows are destroyed and rebuilt
 * whenever `Train.Stops` does not compare equal to the copy saved at the last rebuild. Prototype
 * schedules list the stops plus any contract stations not already among them. The previously shown
 * train is tracked so its board highlight can be cleared when the panel switches trains, and
 * `Reset` clears both the highlight and the references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Contract;
using Game.Hud;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud {
  [RequireComponent(typeof(CanvasGroup))]
  public class TrainInfo : MonoBehaviour {
    /// <summary>
    /// Set from outside and not serialized; while null, `Update` only disables the buttons.
    /// </summary>
    [NonSerialized] public Train.Train Train;

    public GameObject DestinationLinePrefab;
    public TrainController TrainController;
    public GameController GameController;
    public TextMeshProUGUI TrainName;
    public TextMeshProUGUI Velocity;
    public GameObject Destinations;
    public Button Detach;
    public Button ShowContract;
    public Button ChangeDirection;
    public TextMeshProUGUI ConvertInfo;

    private List<Destination> destinationList = new List<Destination>();
    /// <summary>
    /// Copy of the stop list the rows were last built from; null until the first build, so the
    /// first frame always builds.
    /// </summary>
    private List<StationVisit> displayedVisits;
    /// <summary>
    /// Train shown on the previous frame, kept so its board highlight can be turned off when a
    /// different train is assigned.
    /// </summary>
    private Train.Train lastTrain;

    private void Update() {
      // Buttons are updated before the null check so they end up disabled when no train is shown.
      Detach.interactable = Train != null && Train.CanDetachLocomotive();
      ChangeDirection.interactable = Train != null && Train.CanChangeDirection();

      if (Train == null) {
        return;
      }

      TrainName.text = Train.Schedule.ReportingNumber;
      // Both speeds are multiplied by 3.6 and rounded to whole numbers, so a velocity of 25 shows
      // as 90.
      string velocity = String.Format("<size=130%>{0:0} / {1:0}</size> kmph",  Train.CurrentVelocity * 3.6, Train.MaxSpeed * 3.6);


      if (Train.StopReasons.Count > 0) {
        string main=Train.CurrentVelocity>0 ? "stopping" : "stopped";
        string reason=null;
        // Only the first stop reason is reported; a reason not handled below leaves `reason` null,
        // and then no suffix is added.
        switch (Train.StopReasons.First()) {
          case StopReason.AutoBlock:
          case StopReason.Semaphore:
            reason = "at semaphore";
            break;
          case StopReason.Station:
            reason = "at station";
            break;
          case StopReason.Shunting:
            reason = "at shunting track";
            break;
          case StopReason.Train:
            reason = "to join trains";
            break;
        }
        if (reason != null) {
          velocity = String.Format("{0}, {1} {2}", velocity, main,reason);
        }
      }

      Velocity.text = velocity;

      // On a switch to another train, the old train's highlight is removed and the contract button
      // is re-evaluated; on other frames it keeps its value.
      if (!Train.Equals(lastTrain)) {
        if(lastTrain!=null && lastTrain.BoardTrain!=null) lastTrain.BoardTrain.IsHighlighted = false;
        lastTrain = Train;
        ShowContract.interactable = Train.Schedule != null && Train.Schedule.Contract != null;
      }

      if (!Train.Stops.Equals(displayedVisits)) {
        // Both the row's GameObject and its `Destination` component are destroyed.
        destinationList.ForEach(destination => {
          Destroy(destination.gameObject);
          Destroy(destination);
        });
        destinationList.Clear();

        if (Train.Schedule.Origin != null) {
          Destination originDestination = Instantiate(DestinationLinePrefab, Destinations.transform, false).GetComponent<Destination>();
          originDestination.SetCustomDestination(String.Format("<i>from</i> {0}", Train.Schedule.Origin));
          destinationList.Add(originDestination);
        }

        // Prototype schedules get their rows from the train's stops plus contract stations; other
        // schedules list every scheduled visit.
        if (Train.Schedule.IsPrototype) {
          FillPrototypeDestinationTable();
        }else {
          Train.Schedule.Visits.ForEach(stop => {
            Destination destination = Instantiate(DestinationLinePrefab, Destinations.transform, false).GetComponent<Destination>();
            destination.SetDestination(Train, stop);
            destinationList.Add(destination);
          });
        }

        if (Train.Schedule.Destination!=null){
          Destination continuationLine = Instantiate(DestinationLinePrefab, Destinations.transform, false).GetComponent<Destination>();
          continuationLine.SetCustomDestination(String.Format("<i>continues to</i> {0}", Train.Schedule.Destination));
          destinationList.Add(continuationLine);
        }

        if (destinationList.Count > 0) {
          // The last row's separator is hidden so no divider trails the list.
          destinationList.Last().Separator.gameObject.SetActive(false);
        }

        // A new list is stored, so later changes to `Train.Stops` are not reflected in this
        // snapshot.
        displayedVisits = new List<StationVisit>(Train.Stops);
      }

      // Re-applied every frame while the train is shown; `Reset` or switching trains turns it off.
      Train.BoardTrain.IsHighlighted = true;

      string convert = string.Empty;

      if (Train.Schedule.ConvertsFrom != null) {
        convert = string.Format("The train was formed from <b>{0}</b>.",Train.Schedule.ConvertsFrom.ReportingNumber);
      }

      if (Train.Schedule.ConvertsTo != null) {
        // When both texts are present they are joined with a newline.
        if (convert != string.Empty) convert += "\n";
        convert += string.Format("The train will change to <b>{0}</b> in the last station.",Train.Schedule.ConvertsTo.ReportingNumber);
      }

      if (convert == string.Empty) {
        ConvertInfo.enabled = false;
      }else {
        ConvertInfo.text = convert;
        ConvertInfo.enabled = true;
      }

    }

    /**
     * UI ONLY
     */
    [UsedImplicitly]
    public void ChangeDirectionClicked() {
      TrainController.ChangeTrainDirection(Train);
    }

    /**
     * UI ONLY
     */
    [UsedImplicitly]
    public void DeatachLocomotiveClicked() {
      TrainController.DetachLocomotive(Train);
    }

    private void FillPrototypeDestinationTable() {
      Train.Stops.ForEach(stop => {
        Destination destination = Instantiate(DestinationLinePrefab, Destinations.transform, false).GetComponent<Destination>();
        destination.SetDestination(Train, stop);
        destinationList.Add(destination);
      });
      Contract.Contract contract = Train.Schedule.Contract;

      var remainingStations = Train.Stops.Select(visit => visit.Station).ToList();

      // `Remove` returns false when the station is not among the remaining stops, so the contract
      // origin gets its own row only if the train does not already stop there; each match consumes
      // one entry.
      if (contract != null && !remainingStations.Remove(contract.Origin.Station)) {
        Destination destination = Instantiate(DestinationLinePrefab, Destinations.transform, false).GetComponent<Destination>();
        destination.SetDestination(contract.Origin);
        destinationList.Add(destination);
      }

      // The mandatory stop is optional on a contract, hence the null-conditional check.
      if (contract?.MandatoryStop != null && !remainingStations.Remove(contract.MandatoryStop.Station)) {
        Destination destination = Instantiate(DestinationLinePrefab, Destinations.transform, false).GetComponent<Destination>();
        destination.SetDestination(contract.MandatoryStop);
        destinationList.Add(destination);
        remainingStations.Remove(contract.Origin.Station);
      }

      if (contract != null && !remainingStations.Remove(contract.Destination.Station)) {
        Destination destination = Instantiate(DestinationLinePrefab, Destinations.transform, false).GetComponent<Destination>();
        destination.SetDestination(contract.Destination);
        destinationList.Add(destination);
      }

    }

    /**
     * UI ONLY
     */
    public void ConvertToClicked() {
      // Opens the info panel for the schedule this train changes into.
      GameController.ShowTrainInfo(Train.Schedule.ConvertsTo);
    }

    public void Reset() {
      // Clears the highlight only if a board train exists and is highlighted, then forgets both
      // the current and the last train.
      if (Train != null && Train.BoardTrain!=null && Train.BoardTrain.IsHighlighted) {
        Train.BoardTrain.IsHighlighted = false;
      }

      Train = null;
      lastTrain = null;
    }
  }
}
