using System;
using System.Collections;
using System.Linq;
using Game.Railroad;
using Game.Schedule;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

namespace IntegrationTests
{
    public class TimetableTest : BaseIntegrationTest
    {
        /// <summary>
        /// A train added after another was handed out, with an earlier prepare time, is handed out
        /// in its turn, and the one handed out before is not handed out again.
        /// </summary>
        [UnityTest]
        public IEnumerator EarlierTrainAddedLaterIsPrepared()
        {
            SetupScene();
            yield return new WaitForEndOfFrame();
            var stations = GameController.LevelController.LoadLevel("shuntingTest").Stations;
            TimeSpan now = GameController.TimeController.CurrentTime;
            var first = new ScheduledTrainBuilder("Os 1000", now, RailroadDirection.East)
                .WithStop(stations["Central"], 2).HavingPassengerCars(2).HavingLocomotive().Build();
            GameController.Timetable.AddTrain(first);
            yield return new WaitForEndOfFrame();
            var earlier = new ScheduledTrainBuilder("Os 1002", now - TimeSpan.FromMinutes(5), RailroadDirection.East)
                .WithStop(stations["Central"], 1).HavingPassengerCars(2).HavingLocomotive().Build();
            GameController.Timetable.AddTrain(earlier);
            yield return new WaitForSeconds(1);

            Assert.IsTrue(GameController.TrainController.TrainHistory.ContainsKey(earlier));
            Assert.AreEqual(1, GameController.TrainController.Trains.Count(train => train.Schedule == first));
        }

    }
}
