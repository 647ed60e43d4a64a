using System;
using System.Collections;
using System.Linq;
using Game.Board;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using NUnit.Framework;
using UnityEngine.TestTools;

namespace IntegrationTests
{
    /// <summary>
    /// A train is drawn over the part of it that stands on board tracks, and no further.
    /// </summary>
    public class BoardTrainTest : BaseIntegrationTest
    {
        /// <summary>
        /// A train placed on a sink track while time stands still has its head at the track's
        /// start and its vehicles still in the sink, so nothing of it is drawn.
        /// </summary>
        [UnityTest]
        public IEnumerator TrainStillInSinkIsNotDrawn()
        {
            SetupScene();
            yield return null;
            LevelInstance levelInstance = GameController.LevelController.LoadLevel("debug");
            GameController.TimeController.StopTime();
            ScheduledTrain scheduledTrain = new ScheduledTrainBuilder("Os 1000", TimeSpan.Zero, RailroadDirection.West)
                .WithStop(levelInstance.Stations["East End"], 1).HavingLocomotive().HavingPassengerCars(2).Build();
            GameController.Timetable.AddTrain(scheduledTrain);
            yield return null;
            Train train = GameController.TrainController.TrainHistory[scheduledTrain];

            Assert.AreEqual(0f, train.HeadPosition);
            Assert.AreEqual(0f, DrawnLength(train));
        }

        /// <summary>
        /// A train whose locomotive has just entered an autoblock off the board is drawn only over
        /// the cars and the locomotive's rest still on the board.
        /// </summary>
        [UnityTest]
        public IEnumerator TrainEnteringAutoBlockIsDrawnOverItsBoardPart()
        {
            SetupScene();
            yield return null;
            LevelInstance levelInstance = GameController.LevelController.LoadLevel("unitTest");
            ScheduledTrain scheduledTrain = new ScheduledTrainBuilder("Os 1000", TimeSpan.Zero, RailroadDirection.East)
                .WithPass(levelInstance.Stations["Central"], 2).HavingPassengerCars(2).HavingLocomotive().Build();
            GameController.Timetable.AddTrain(scheduledTrain);
            yield return null;
            Train train = GameController.TrainController.TrainHistory[scheduledTrain];
            Assert.IsNotNull(GameController.Interlocking.CreatePath(Game.GameController.NodeRepository.GetNodeByName("Node:Semaphore:26:3"),
                Game.GameController.NodeRepository.GetNodeByName("Node:AutoBlock:31:3"), false));
            GameController.TimeController.TimeFaster();
            do
            {
                yield return null;
            } while (!(train.Head is AutoBlock));

            Assert.Less(train.HeadPosition, TrainMetrics.PieceLength);
            Assert.AreEqual(train.Length - train.HeadPosition, DrawnLength(train), 0.01f);
        }

        private static float DrawnLength(Train train)
        {
            return train.BoardTrain.TrackOverlays()
                .Sum(trackOverlay => trackOverlay.Overlay.Skip(1).Select((point, i) => (point - trackOverlay.Overlay[i]).magnitude).Sum());
        }
    }
}
