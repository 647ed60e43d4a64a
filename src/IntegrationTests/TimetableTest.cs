/*
 * Integration tests checking when the Timetable hands out trains. Each test adds ScheduledTrains,
 * built with ScheduledTrainBuilder or taken from TrainLibray, to GameController.Timetable and lets
 * frames run. It then checks TrainController's TrainHistory and Trains to see which trains were
 * put on the board and where they got to.
 */
using System;
using System.Collections;
using System.Linq;
using Game.Level;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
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
            // Prepare times are set relative to the current game clock.
            TimeSpan now = GameController.TimeController.CurrentTime;
            var first = new ScheduledTrainBuilder("Os 1000", now, RailroadDirection.East)
                .WithStop(stations["Central"], 2).HavingPassengerCars(2).HavingLocomotive().Build();
            GameController.Timetable.AddTrain(first);
            // One frame lets the first train be handed out before the earlier one is added.
            yield return new WaitForEndOfFrame();
            // Its time is five minutes before the first train's.
            var earlier = new ScheduledTrainBuilder("Os 1002", now - TimeSpan.FromMinutes(5), RailroadDirection.East)
                .WithStop(stations["Central"], 1).HavingPassengerCars(2).HavingLocomotive().Build();
            GameController.Timetable.AddTrain(earlier);
            yield return new WaitForSeconds(1);

            Assert.IsTrue(GameController.TrainController.TrainHistory.ContainsKey(earlier));
            // Exactly one train for that schedule shows it was not handed out a second time.
            Assert.AreEqual(1, GameController.TrainController.Trains.Count(train => train.Schedule == first));
        }

        /// <summary>
        /// The Central to East End run, timetabled on level1 and routed from Central 3 to East End
        /// 2, gets there.
        /// </summary>
        [UnityTest]
        public IEnumerator CentralToEastReachesEastEnd()
        {
            SetupScene();
            yield return new WaitForEndOfFrame();
            var stations = GameController.LevelController.LoadLevel("level1").Stations;
            GameController.ModalDialog.ContinueClicked();
            ScheduledTrain scheduledTrain = TrainLibray.CentralToEast("Os2623", GameController.TimeController.CurrentTime);
            GameController.Timetable.AddTrain(scheduledTrain);
            yield return new WaitForEndOfFrame();
            // The indexer throws if the train was not handed out within that one frame.
            Train train = GameController.TrainController.TrainHistory[scheduledTrain];
            Game.Railroad.Node Node(string name) => Game.GameController.NodeRepository.GetNodeByName("Node:" + name);
            // A non-null path sets the route from Central 3 to East End 2.
            Assert.IsNotNull(GameController.Interlocking.CreatePath(Node("Semaphore:34:7"), Node("Track:2:51,9-58,9"), false));
            GameController.TimeController.TimeFaster();
            yield return new WaitForSeconds(10);

            Assert.AreSame(stations["East End"], train.LastStation.Station);
        }
    }
}
