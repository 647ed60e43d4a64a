/*
 * Defines the second fixed-timetable level with the same settings as `Level1` except a starting
 * score of 100. Its timetable uses the same trains and times but links the local trains
 * differently. Os1811 from West turns back as Os1771 to West, and Os2512 from East turns back as
 * Os2621 to East. `Start` only activates the board and shows no scoring dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Level;
using Game.Railroad;
using Game.Schedule;

namespace Game.Level {
  public class Level2 : LevelDefinition {
    private readonly GameController gameController;

    public Level2(GameController gameController) {
      this.gameController = gameController;
    }

    public string Name => "level2";

    public bool IsEndless => false;

    public bool IsBuildingEnabled => false;

    public ScoringModel ScoringModel => ScoringModel.DECREASING_SCORE;

    public int InitialScore => 100;
    public bool IsAutoRouted => true;

    public List<ScheduledTrain> CreateTimetable(Dictionary<string, Station> stations) {
      TrainLibray.Setup(stations);
      List<ScheduledTrain> timetable = new List<ScheduledTrain>();

      ScheduledTrain os1811 = TrainLibray.WestToCentral("Os1811", new TimeSpan(8, 1, 0));
      ScheduledTrain os1771 = TrainLibray.CentralToWest("Os1771", new TimeSpan(8, 20, 0));
      // Pairs each arrival at Central with the departure back towards its own origin.
      os1811.SetConversion(os1771);

      ScheduledTrain os2512 = TrainLibray.EastToCentral("Os2512", new TimeSpan(8, 2, 0));
      ScheduledTrain os2621 = TrainLibray.CentralToEast("Os2621", new TimeSpan(8, 19, 0));
      os2512.SetConversion(os2621);

      timetable.Add(os1811);
      timetable.Add(os2621);
      timetable.Add(os2512);
      timetable.Add(os1771);

      ScheduledTrain ic178 = TrainLibray.WestToEast("IC178", new TimeSpan(8, 5, 0));
      timetable.Add(ic178);

      ScheduledTrain ic175 = TrainLibray.EastToWest("IC175", new TimeSpan(8, 10, 0));
      timetable.Add(ic175);

      ScheduledTrain os5211 = TrainLibray.IronFallsToMinestown("Os5211", new TimeSpan(8, 2, 0));
      // Same terminus setup as in `Level1`: the final visit gets 8:30 and is marked as a terminus.
      os5211.Visits.Last().To = new TimeSpan(8, 30, 0);
      os5211.Visits.Last().Terminus = true;

      ScheduledTrain os5109 = TrainLibray.MinestownToIronFalls("Os5109", new TimeSpan(8, 3, 0));
      os5109.Visits.Last().To = new TimeSpan(8, 30, 0);
      os5109.Visits.Last().Terminus = true;

      timetable.Add(os5109);
      timetable.Add(os5211);

      ScheduledTrain ex115 = TrainLibray.CoachYardToIronFalls("Ex115", new TimeSpan(8, 21, 0));
      // Moves the second visit of Ex115 to track 6; this is the only per-visit track change in the
      // level.
      ex115.Visits[1].ChangeTrackNumber(6);
      timetable.Add(ex115);

      ScheduledTrain ex81 = TrainLibray.EastToCoachYard("Ex81", new TimeSpan(8, 5, 0));
      timetable.Add(ex81);

      ScheduledTrain ex21 = TrainLibray.WestToIronFalls("Ex21", new TimeSpan(8, 15, 0));
      timetable.Add(ex21);

      ScheduledTrain co2281 = TrainLibray.IndustrialToIronFalls("Co2281", new TimeSpan(8, 12, 0));
      timetable.Add(co2281);

      ScheduledTrain co2282 = TrainLibray.IndustrialToIronFalls("Co2282", new TimeSpan(8, 24, 0));
      timetable.Add(co2282);

      return timetable;
    }

    public void Start() {
      gameController.GameBoard.ActivateAll();
    }
  }
}
