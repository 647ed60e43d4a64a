/*
 * Defines an endless Prague level with economy scoring, automatic routing, no building and a
 * starting score of 0. `Start` activates the board, spawns three free locomotives at fixed station
 * tracks, and subscribes to four events. When one of those locomotives is shown in train info, a
 * one-time hint appears on the board. When a train whose front-end vehicle lacks a control post
 * changes direction, and a route from the signal ahead reaches a track holding a free locomotive,
 * a second one-time hint appears. It marks that track, and the train's direction change is
 * reversed. A right-click on empty space, or disabled routing, hides whichever hint is up.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Level;
using Game.Railroad;
using Game.Train;
using UnityEngine;

namespace Game.Level {
  public class PragueLevel : LevelDefinition {
    private readonly GameController gameController;
    /// <summary>
    /// True while a hint dialog from this level is shown; both hide events check it so they do
    /// nothing otherwise.
    /// </summary>
    private bool dialogUp=false;

    /// <summary>
    /// Holds the locomotives spawned by `Start`; membership is what makes a train count as a free
    /// locomotive for both hints.
    /// </summary>
    private readonly HashSet<Train.Train> locomotives = new HashSet<Train.Train>();

    public PragueLevel(GameController gameController) {
      this.gameController = gameController;
    }

    public string Name => "prague";

    public bool IsEndless => true;

    public bool IsBuildingEnabled => false;

    public ScoringModel ScoringModel => ScoringModel.ECONOMY;

    public int InitialScore => 0;

    public bool IsAutoRouted => true;

    public List<Schedule.ScheduledTrain> CreateTimetable(Dictionary<string, Station> stations) {
      return new List<Schedule.ScheduledTrain>();
    }

    public void Start() {
      gameController.GameBoard.ActivateAll();

      // The set is cleared first, so calling `Start` again does not keep locomotives from an
      // earlier start.
      locomotives.Clear();
      locomotives.Add(gameController.SpawnFreeLocomotive(gameController.GameBoard.Stations["Liben"].Tracks[4], RailroadDirection.West));
      locomotives.Add(gameController.SpawnFreeLocomotive(gameController.GameBoard.Stations["Wilson Station"].Tracks[4], RailroadDirection.East));
      locomotives.Add(gameController.SpawnFreeLocomotive(gameController.GameBoard.Stations["Vrsovice"].Tracks[3], RailroadDirection.East));

      EventManager.StartListening("trainInfoShown", TrainInfoShown);
      EventManager.StartListening("nothingRightClicked", RightClicked);
      EventManager.StartListening("routingDisabled", RightClicked);
      EventManager.StartListening("trainDirectionChanged",TrainDirectionChanged);
    }

    private void TrainInfoShown(object[] attributes) {
      Train.Train train = (Train.Train) attributes[0];
      // Only the free locomotives trigger this hint.
      if (!locomotives.Contains(train)) {
        return;
      }

      gameController.DisplayBoardDialog(train.Head.GetBoardNode().GetPosition(),
          "This is a free locomotive. You can use it for pulling trains with their original locomotive at the opposite end.\n\nRight-click to blank space to hide this hint!");
      dialogUp = true;
      // Unsubscribes after the first display, so this hint is shown once per subscription.
      EventManager.StopListening("trainInfoShown", TrainInfoShown);
    }

    private void RightClicked(object[] attributes) {
      if (dialogUp) {
        gameController.HideBoardDialog();
        dialogUp = false;
      }
    }

    private void TrainDirectionChanged(object[] attributes) {
      Train.Train train = (Train.Train) attributes[0];
      // The vehicle at the leading end in the new direction: the last vehicle when heading East,
      // otherwise the first.
      Vehicle controlVehicle = train.Direction == RailroadDirection.East ? train.Vehicles.Last() : train.Vehicles.First();
      // If that end has a control post, the train can drive in this direction and no hint is
      // needed.
      if (controlVehicle.HasControlPost) {
        return;
      }

      Track track = train.Head as Track;
      if (track == null) {
        return;
      }

      // The node directly beyond the head track in the direction of travel; the hint continues
      // only when that node is a semaphore.
      Node nodeAhead = train.Direction == RailroadDirection.East ? track.East : track.West;

      Semaphore semaphore = nodeAhead as Semaphore;
      if (semaphore == null) {
        return;
      }

      // Picks the first track reachable from that semaphore that holds one of the free
      // locomotives.
      Track destinationTrack = gameController.Interlocking.GetPossibleDestinations(semaphore, true).OfType<Track>()
          .FirstOrDefault(t => t.Trains.Any(tr => locomotives.Contains(tr)));

      if (destinationTrack == null) {
        return;
      }
      gameController.DisplayBoardDialog(destinationTrack.GetBoardNode().GetPosition(),
          "Use this locomotive for pulling the train, it will go faster. Create shunting route for the locomotive to the occupied track. It will attach to the train automatically.\n\nPress & hold 'Ctrl' to enter shunting mode while creating the route to the occupied track!");
      dialogUp = true;
      // Reverses the direction change the player just made, while the hint points to the
      // locomotive.
      train.ChangeDirection();
      // Unsubscribes so this hint appears at most once.
      EventManager.StopListening("trainDirectionChanged",TrainDirectionChanged);
    }
  }
}
