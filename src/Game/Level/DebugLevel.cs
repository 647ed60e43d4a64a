/*
 * Defines an endless debug level with building enabled, automatic routing, economy scoring and a
 * starting score of 0. It has no timetable, and `Start` activates the whole board.
 */
using System.Collections.Generic;
using Game.Level;
using Game.Railroad;
using Game.Schedule;

namespace Game.Level {
  public class DebugLevel : LevelDefinition {
    private readonly GameController gameController;

    public DebugLevel(GameController gameController) {
      this.gameController = gameController;
    }

    public string Name => "debug";

    public bool IsEndless => true;

    public bool IsBuildingEnabled => true;
    public bool IsAutoRouted => true;

    public ScoringModel ScoringModel => ScoringModel.ECONOMY;

    public int InitialScore => 0;

    public List<ScheduledTrain> CreateTimetable(Dictionary<string, Station> stations) {
      return new List<ScheduledTrain>();
    }

    public void Start() {
      gameController.GameBoard.ActivateAll();

    }
  }
}
