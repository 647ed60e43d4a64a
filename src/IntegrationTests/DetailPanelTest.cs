/*
 * Plays the scene on the shuntingTest level with one train stopping at Central, then drives the
 * detail panel through show, hide and show-contract calls. After each it checks the panel's
 * CanvasGroup, the train the panel holds and the train's highlight.
 */
using System;
using System.Collections;
using Game.Railroad;
using Game.Schedule;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

namespace IntegrationTests
{
    public class DetailPanelTest : BaseIntegrationTest
    {
        /// <summary>
        /// A train's view shown and then hidden ends out of view, its train reset and no longer
        /// highlighted.
        /// </summary>
        [UnityTest]
        public IEnumerator HiddenViewEndsOutOfViewAndReset()
        {
            SetupScene();
            yield return new WaitForEndOfFrame();
            var stations = GameController.LevelController.LoadLevel("shuntingTest").Stations;
            var scheduledTrain = new ScheduledTrainBuilder("Os 1000", TimeSpan.Zero, RailroadDirection.East)
                .WithStop(stations["Central"], 2).HavingPassengerCars(2).HavingLocomotive().Build();
            GameController.Timetable.AddTrain(scheduledTrain);
            // The train is read from TrainHistory only after a frame has run since it was added to
            // the timetable.
            yield return new WaitForEndOfFrame();
            var train = GameController.TrainController.TrainHistory[scheduledTrain];
            var trainInfo = GameController.DetailPanel.TrainInfo;

            GameController.DetailPanel.ShowTrain(train);
            // One frame passes after ShowTrain before the highlight is checked.
            yield return null;
            Assert.IsTrue(train.BoardTrain.IsHighlighted);
            GameController.DetailPanel.Hide();
            // The one-second wait lets the hide finish before its end state is checked.
            yield return new WaitForSeconds(1);
            Assert.AreEqual(0f, trainInfo.GetComponent<CanvasGroup>().alpha);
            Assert.IsFalse(trainInfo.GetComponent<CanvasGroup>().interactable);
            Assert.IsNull(trainInfo.Train);
            Assert.IsFalse(train.BoardTrain.IsHighlighted);

            // Its contract asked for, a train without one keeps its view.
            GameController.DetailPanel.ShowTrain(train);
            GameController.DetailPanel.ShowContractForDisplayedTrain();
            yield return new WaitForSeconds(1);
            // Alpha 1 after a second, where Hide led to 0, shows the view stayed in view.
            Assert.AreEqual(1f, trainInfo.GetComponent<CanvasGroup>().alpha);
            Assert.AreSame(train, trainInfo.Train);
        }
    }
}
