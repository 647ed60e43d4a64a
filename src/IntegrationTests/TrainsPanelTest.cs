/*
 * Plays the unitTest level with one eastbound train stopping at West End and checks the two lists
 * of the opened trains panel. At the fastest time rate the train shows up both as waiting at a
 * semaphore and as just arrived. Once Interlocking sets a path from that signal, the waiting row
 * goes while the just-arrived row stays.
 */
using System;
using System.Collections;
using Game.Hud.Menu;
using Game.Railroad;
using Game.Schedule;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Object = UnityEngine.Object;

namespace IntegrationTests
{
    public class TrainsPanelTest : BaseIntegrationTest
    {
        /// <summary>
        /// A train just arrived at West End waits at its signal and is listed twice; once its route
        /// is set it leaves the waiting list and keeps its just-arrived item.
        /// </summary>
        [UnityTest]
        public IEnumerator TrainLeavingOneListKeepsTheOtherItem()
        {
            SetupScene();
            yield return new WaitForEndOfFrame();
            var stations = GameController.LevelController.LoadLevel("unitTest").Stations;
            var scheduledTrain = new ScheduledTrainBuilder("Os 1000", TimeSpan.Zero, RailroadDirection.East)
                .WithStop(stations["West End"], 1).WithStop(stations["Central"], 2)
                .HavingPassengerCars(1).HavingLocomotive().Build();
            GameController.Timetable.AddTrain(scheduledTrain);
            var gameButtons = Object.FindObjectOfType<GameButtons>();
            gameButtons.TrainsClicked();
            var trainsPanel = gameButtons.TrainsPanel;
            GameController.TimeController.TimeFaster();
            // The check relies on five real seconds at TimeFaster being enough for the train to
            // reach the West End signal.
            yield return new WaitForSeconds(5);
            Assert.AreEqual(1, trainsPanel.AtSemaphoreContent.transform.childCount);
            Assert.AreEqual(1, trainsPanel.JustArriveContent.transform.childCount);
            var item = trainsPanel.JustArriveContent.transform.GetChild(0).GetComponent<TrainsPanelItem>();

            Assert.IsNotNull(GameController.Interlocking.CreatePath(
                Game.GameController.NodeRepository.GetNodeByName("Node:Semaphore:4:3"),
                Game.GameController.NodeRepository.GetNodeByName("Node:Track:2:21,3-26,3"), false));
            // Three frames pass before the counts are read again, so the panel can react to the
            // new path.
            yield return null;
            yield return null;
            yield return null;
            Assert.AreEqual(0, trainsPanel.AtSemaphoreContent.transform.childCount);
            // Unity's overloaded != treats a destroyed component as null, so this proves the row
            // was kept, not merely still referenced.
            Assert.IsTrue(item != null);
            Assert.AreEqual("Os 1000", item.ReportingNumber.text);
        }
    }
}
