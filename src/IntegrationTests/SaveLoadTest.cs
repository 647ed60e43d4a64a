using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

namespace IntegrationTests
{
    public class SaveLoadTest : BaseIntegrationTest
    {
        /// <summary>
        /// Saves level1 with trains on the board, lets the game run on, then loads the save and
        /// expects the time and the trains of the save back, and time running again.
        /// </summary>
        [UnityTest]
        public IEnumerator SaveAndLoad()
        {
            SetupScene();
            yield return new WaitForEndOfFrame();
            GameController.LevelController.LoadLevel("level1");
            GameController.ModalDialog.ContinueClicked();
            GameController.TimeController.TimeFaster();
            yield return new WaitForSeconds(5);

            string folder = Path.Combine(Path.GetTempPath(), "saveLoadTest-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", folder);
            TimeSpan savedTime = GameController.TimeController.CurrentTime;
            List<string> savedTrains = TrainStates();
            int savedToDispatch = GameController.TrainController.TrainsToDispatchCount();
            Assert.Greater(savedTrains.Count, 1);
            GameController.Save("saveLoadTest");

            yield return new WaitForSeconds(4);
            CollectionAssert.AreNotEqual(savedTrains, TrainStates());

            GameController.Load("saveLoadTest");
            Assert.AreEqual(savedTime, GameController.TimeController.CurrentTime);
            CollectionAssert.AreEqual(savedTrains, TrainStates());
            Assert.AreEqual(savedToDispatch, GameController.TrainController.TrainsToDispatchCount());
            yield return new WaitForSeconds(1);
            Assert.Greater(GameController.TimeController.CurrentTime, savedTime);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// A level1 save loaded while tutorial1 runs: the saved score is shown and charged, and
        /// tutorial1 no longer reacts to the loaded level's events.
        /// </summary>
        [UnityTest]
        public IEnumerator LoadSaveOfAnotherLevel()
        {
            SetupScene();
            yield return new WaitForEndOfFrame();
            GameController.LevelController.LoadLevel("level1");
            GameController.ModalDialog.ContinueClicked();
            yield return new WaitForSeconds(31);
            int savedScore = GameController.DecreasingScore.Score;
            Assert.Less(savedScore, 30);
            string folder = Path.Combine(Path.GetTempPath(), "saveLoadTest-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", folder);
            GameController.Save("otherLevel");

            GameController.LevelController.LoadLevel("tutorial1");
            GameController.ModalDialog.ContinueClicked();
            GameController.Load("otherLevel");
            Assert.AreEqual("Score: " + savedScore, GameController.DecreasingScore.ScoreInfo.ScoreText.text);
            Assert.IsTrue(GameController.DecreasingScore.ScoreInfo.gameObject.activeSelf);
            var train = GameController.TrainController.Trains.First();
            Assert.DoesNotThrow(() => EventManager.TriggerEvent("trainStoppedAtSemaphore", train));
            EventManager.TriggerEvent("trainDisposed", train);
            Assert.Less(GameController.DecreasingScore.Score, savedScore);
            Directory.Delete(folder, true);
        }

        private List<string> TrainStates()
        {
            return GameController.TrainController.Trains
                .Select(train => $"{train.Schedule.ReportingNumber} {train.Head.Name} {train.HeadPosition}")
                .OrderBy(state => state)
                .ToList();
        }
    }
}
