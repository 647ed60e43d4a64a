using System;
using System.Collections;
using Game.Board;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

namespace IntegrationTests
{
    public class PragueHintTest : BaseIntegrationTest
    {
        /// <summary>
        /// A freight train with its locomotive at the east end crawls West to the signal at Liben 4.
        /// Reversing it so that the locomotive leads is kept without a hint; reversing it back gives
        /// the hint pointing at the free locomotive Lo0 beyond that signal, and is undone.
        /// </summary>
        [UnityTest]
        public IEnumerator ReverseHintOnlyWhenLocomotiveTrails()
        {
            SetupScene();
            yield return new WaitForEndOfFrame();
            LevelInstance levelInstance = GameController.LevelController.LoadLevel("prague");
            ScheduledTrain scheduledTrain = new ScheduledTrainBuilder("Fr8970", TimeSpan.Zero, RailroadDirection.West)
                .WithPass(levelInstance.Stations["Liben"], 4).HavingCargoCars(2).HavingLocomotive().Build();
            GameController.Timetable.AddTrain(scheduledTrain);
            yield return new WaitForEndOfFrame();
            Train train = GameController.TrainController.TrainHistory[scheduledTrain];
            Train lo0 = GameController.TrainController.GetTrainByReportingNumber("Lo0");
            GameController.TimeController.TimeFaster();
            float fastest = 0;
            do
            {
                fastest = Math.Max(fastest, train.TargetVelocity);
                yield return null;
            } while (train.CurrentVelocity > 0 || lo0.CurrentVelocity > 0);
            // Going West the first vehicle leads, so the locomotive at the east end only crawls.
            Assert.AreEqual(8.33f, fastest);

            GameController.TrainController.ChangeTrainDirection(train);
            Assert.AreEqual(RailroadDirection.East, train.Direction);
            Assert.IsNull(UnityEngine.Object.FindObjectOfType<BoardDialog>());

            GameController.TrainController.ChangeTrainDirection(train);
            Assert.AreEqual(RailroadDirection.East, train.Direction);
            BoardDialog hint = UnityEngine.Object.FindObjectOfType<BoardDialog>();
            Assert.AreEqual(lo0.Head.GetBoardNode().GetPosition().x, hint.transform.position.x);
            Assert.AreEqual(lo0.Head.GetBoardNode().GetPosition().z, hint.transform.position.z);
        }
    }
}
