/*
 * Defines the first fixed-timetable level: not endless, no building, automatic routing, and
 * decreasing-score scoring starting at 30. `CreateTimetable` prepares the train library with the
 * level's stations and builds named trains at set departure times. Two pairs of local trains are
 * linked so one train becomes another. `Start` activates the whole board and shows a dialog
 * explaining how the score falls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Level;
using Game.Railroad;
using Game.Schedule;

namespace Game.Level {
  public class Level1 : LevelDefinition {
    private readonly GameController gameController;

    public Level1(GameController gameController) {
      this.gameController = gameController;
    }

    public string Name => "level1";

    public bool IsEndless => false;

    public bool IsBuildingEnabled => false;

    public ScoringModel ScoringModel => ScoringModel.DECREASING_SCORE;

    public int InitialScore => 30;
    public bool IsAutoRouted => true;

    public List<ScheduledTrain> CreateTimetable(Dictionary<string, Station> stations) {
      // The library is given the station map before any of its route helpers are called below.
      TrainLibray.Setup(stations);
      List<ScheduledTrain> timetable = new List<ScheduledTrain>();

      ScheduledTrain os1811 = TrainLibray.WestToCentral("Os1811", new TimeSpan(8, 1, 0));
      ScheduledTrain os2621 = TrainLibray.CentralToEast("Os2621", new TimeSpan(8, 19, 0));
      // Links the pair so Os1811, after reaching Central, continues as Os2621 towards East; the
      // reverse pair below works the same way.
      os1811.SetConversion(os2621);
      timetable.Add(os1811);
      timetable.Add(os2621);

      ScheduledTrain os2512 = TrainLibray.EastToCentral("Os2512", new TimeSpan(8, 2, 0));
      ScheduledTrain os1771 = TrainLibray.CentralToWest("Os1771", new TimeSpan(8, 20, 0));
      os2512.SetConversion(os1771);
      timetable.Add(os2512);
      timetable.Add(os1771);

      ScheduledTrain ic178 = TrainLibray.WestToEast("IC178", new TimeSpan(8, 5, 0));
      timetable.Add(ic178);

      ScheduledTrain ic175 = TrainLibray.EastToWest("IC175", new TimeSpan(8, 10, 0));
      timetable.Add(ic175);

      ScheduledTrain os5211 = TrainLibray.IronFallsToMinestown("Os5211", new TimeSpan(8, 2, 0));
      // The last visit of each mining-line train is given a time of 8:30 and marked as a terminus,
      // overriding what the library route set.
      os5211.Visits.Last().To = new TimeSpan(8, 30, 0);
      os5211.Visits.Last().Terminus = true;

      ScheduledTrain os5109 = TrainLibray.MinestownToIronFalls("Os5109", new TimeSpan(8, 3, 0));
      os5109.Visits.Last().To = new TimeSpan(8, 30, 0);
      os5109.Visits.Last().Terminus = true;

      timetable.Add(os5109);
      timetable.Add(os5211);

      ScheduledTrain ex115 = TrainLibray.CoachYardToIronFalls("Ex115", new TimeSpan(8, 21, 0));
      timetable.Add(ex115);

      ScheduledTrain ex81 = TrainLibray.EastToCoachYard("Ex81", new TimeSpan(8, 5, 0));
      timetable.Add(ex81);

      ScheduledTrain ex21 = TrainLibray.WestToIronFalls("Ex21", new TimeSpan(8, 15, 0));
      timetable.Add(ex21);

      // Two trains on the same route, twelve minutes apart.
      ScheduledTrain co2281 = TrainLibray.IndustrialToIronFalls("Co2281", new TimeSpan(8, 12, 0));
      timetable.Add(co2281);

      ScheduledTrain co2282 = TrainLibray.IndustrialToIronFalls("Co2282", new TimeSpan(8, 24, 0));
      timetable.Add(co2282);

      return timetable;
    }

    /// <summary>
    /// Unlike `Level2`, this level explains the scoring to the player as it begins.
    /// </summary>
    public void Start() {
      gameController.GameBoard.ActivateAll();

      gameController.ModalDialog.ShowModalDialog("Scoring",
          "In the level, trains run along simple timetable, you route them and your score decreases:\n\n- 1 point for every minute the train is delayed on arrival\n- 1 point for bad platform on the departure of the train\n- 1 for real time minute you play the level\n- 30 points for missing the station completely\n\nThe level starst with 30 points and when your score reaches zero, it's game over. As you can see, playing as fast as possible with minimum mistakes is the key to the best score!");
    }
  }
}
