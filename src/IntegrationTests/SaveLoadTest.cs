/*
 * Integration tests checking that GameController.Save followed by Load brings back what was saved:
 * game time, train positions, trains left to dispatch, score, money and switch allocation. Each
 * test builds the scene, loads a level, saves under a name and loads it back, then asserts on the
 * restored state. SetUp points the PERSISTENT_DATA_PATH environment variable at a new temporary
 * folder, and TearDown restores the old value and deletes that folder. Two tests share the
 * PlayLevel1WithScore25 coroutine, and TrainStates turns the trains into a sorted list of strings
 * so two snapshots can be compared.
 */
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
        /// A GUID in the name gives each test its own directory, even when an earlier run left one
        /// behind.
        /// </summary>
        private string folder;
        /// <summary>
        /// Null when the variable was unset; passing null back in TearDown removes the variable
        /// again.
        /// </summary>
        private string oldDataPath;

        [SetUp]
        public void UseTemporaryFolder()
        {
            folder = Path.Combine(Path.GetTempPath(), "saveLoadTest-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            oldDataPath = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", folder);
        }

        [TearDown]
        public void RestoreDataPath()
        {
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", oldDataPath);
            // Recursive, so any save files written during the test go with the folder.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Saves level1 with trains on the board, lets the game run on and changes score and money,
        /// then loads the save and expects the time, trains, score and money of the save back, and
        /// time running again.
        /// </summary>
        [UnityTest]
        public IEnumerator SaveAndLoad()
        {
            yield return PlayLevel1WithScore25();
            // Set before saving, so after the load 700 can be told apart from the 100 set later.
            GameController.LevelController.Wallet.InitWallet(700);

            TimeSpan savedTime = GameController.TimeController.CurrentTime;
            List<string> savedTrains = TrainStates();
            int savedToDispatch = GameController.TrainController.TrainsToDispatchCount();
            // Needs more than one train on the board, or the train comparisons below would show
            // little.
            Assert.Greater(savedTrains.Count, 1);
            GameController.Save("saveLoadTest");

            yield return new WaitForSeconds(4);
            // The trains must have moved, so the equality after the load proves they were restored
            // and not simply left unchanged.
            CollectionAssert.AreNotEqual(savedTrains, TrainStates());
            // Score and money are changed to 10 and 100, so the checks for 25 and 700 only pass if
            // Load put the saved values back.
            GameController.DecreasingScore.InitScore(10, (int) Time.fixedTime);
            GameController.LevelController.Wallet.InitWallet(100);

            GameController.Load("saveLoadTest");
            Assert.AreEqual(savedTime, GameController.TimeController.CurrentTime);
            CollectionAssert.AreEqual(savedTrains, TrainStates());
            Assert.AreEqual(savedToDispatch, GameController.TrainController.TrainsToDispatchCount());
            Assert.AreEqual(25, GameController.DecreasingScore.Score);
            Assert.AreEqual(700, GameController.LevelController.Wallet.MoneyAmount);
            // One more second of play checks that the clock runs after the load instead of staying
            // paused.
            yield return new WaitForSeconds(1);
            Assert.Greater(GameController.TimeController.CurrentTime, savedTime);
        }

        /// <summary>
        /// A level1 save loaded while tutorial1 runs: the saved score is shown and charged, and
        /// tutorial1 no longer reacts to the loaded level's events.
        /// </summary>
        [UnityTest]
        public IEnumerator LoadSaveOfAnotherLevel()
        {
            yield return PlayLevel1WithScore25();
            GameController.Save("otherLevel");

            // The second level is loaded and its dialog dismissed before the save of level1 is
            // loaded over it.
            GameController.LevelController.LoadLevel("tutorial1");
            GameController.ModalDialog.ContinueClicked();
            GameController.Load("otherLevel");
            Assert.AreEqual("Score: 25", GameController.DecreasingScore.ScoreInfo.ScoreText.text);
            Assert.IsTrue(GameController.DecreasingScore.ScoreInfo.gameObject.activeSelf);
            var train = GameController.TrainController.Trains.First();
            Assert.DoesNotThrow(() => EventManager.TriggerEvent("trainStoppedAtSemaphore", train));
            EventManager.TriggerEvent("trainDisposed", train);
            Assert.Less(GameController.DecreasingScore.Score, 25);
        }

        /// <summary>
        /// Two routes over one switch, each passed by its train: the switch is free, and a save
        /// loads it free.
        /// </summary>
        [UnityTest]
        public IEnumerator SwitchPassedOnTwoRoutesLoadsFree()
        {
            SetupScene();
            yield return new WaitForEndOfFrame();
            GameController.LevelController.LoadLevel("unitTest");
            var interlocking = GameController.Interlocking;
            // Names in the repository carry the "Node:" prefix, so callers pass only the rest.
            Game.Railroad.Node Node(string name) => Game.GameController.NodeRepository.GetNodeByName("Node:" + name);
            string[] passed = { "Semaphore:4:3", "Track:2:4,3-19,3", "Switch:19:3" };
            foreach (var destination in new[] { "Track:2:21,2-26,2", "Track:2:21,3-26,3" })
            {
                // Both routes start at Semaphore:4:3 and run through Switch:19:3 to one of two
                // tracks.
                Assert.IsNotNull(interlocking.CreatePath(Node("Semaphore:4:3"), Node(destination), false));
                foreach (var name in passed)
                {
                    // Freeing the route's nodes by hand stands for the train having passed them.
                    Node(name).AllocationState = Game.Railroad.Node.State.Free;
                }
            }

            GameController.Save("sharedSwitch");
            // Saved and loaded at once, so the check below tests only the round trip of the switch
            // state.
            GameController.Load("sharedSwitch");
            Assert.AreEqual(Game.Railroad.Node.State.Free, Node("Switch:19:3").AllocationState);
        }

        /// <summary>
        /// level1 played for five seconds with trains on the board, its score set to 25.
        /// </summary>
        private IEnumerator PlayLevel1WithScore25()
        {
            SetupScene();
            // One frame lets the scene start before a level is loaded into it.
            yield return new WaitForEndOfFrame();
            GameController.LevelController.LoadLevel("level1");
            GameController.ModalDialog.ContinueClicked();
            // Faster time makes the five seconds below enough to get trains onto the board.
            GameController.TimeController.TimeFaster();
            yield return new WaitForSeconds(5);
            GameController.DecreasingScore.InitScore(25, (int) Time.fixedTime);
        }

        private List<string> TrainStates()
        {
            // Each entry is "reportingNumber headName headPosition". Sorting makes the comparison
            // independent of the order of Trains.
            return GameController.TrainController.Trains
                .Select(train => $"{train.Schedule.ReportingNumber} {train.Head.Name} {train.HeadPosition}")
                .OrderBy(state => state)
                .ToList();
        }
    }
}
