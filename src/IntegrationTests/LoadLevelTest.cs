/*
 * Unity integration tests for level loading, run as coroutines. Each test builds a fresh scene,
 * waits a frame, then loads a level through the level controller or feeds hand-made rows straight
 * to the board. The checks cover the station names of a level, each named level loading without
 * throwing, how a reloaded level's topology links its stations, and station signs on rows of
 * unequal length.
 */
using System.Collections;
using System.Collections.Generic;
using Game;
using Game.Board;
using Game.Railroad;
using Game.Schedule;
using Game.Topology;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;

namespace IntegrationTests
{
    public class LoadLevelTest : BaseIntegrationTest
    {
        public LoadLevelTest() 
        {
        }

        [UnityTest]
        public IEnumerator CreateLevel()
        {
            SetupScene();
            // Gives the scene a frame after SetupScene before any level is loaded.
            yield return new WaitForEndOfFrame();
            // LoadLevel returns the built LevelInstance, and the "unitTest" level must yield
            // exactly two stations keyed "Central" and "West End".
            LevelInstance levelInstance = GameController.LevelController.LoadLevel("unitTest");
            Assert.AreEqual(2,levelInstance.Stations.Count);
            CollectionAssert.Contains(levelInstance.Stations.Keys,"Central");
            CollectionAssert.Contains(levelInstance.Stations.Keys,"West End");
            // The remaining loads have no assertions, so each one passes as long as that named
            // level builds without throwing.
            GameController.LevelController.LoadLevel("tutorial1");
            GameController.LevelController.LoadLevel("tutorial2");
            GameController.LevelController.LoadLevel("level1");
            GameController.LevelController.LoadLevel("campaign");
            GameController.LevelController.LoadLevel("debug");
            GameController.LevelController.LoadLevel("unitTest2");
        }

        /// <summary>
        /// A level loaded again links its stations through its own autoblock only.
        /// </summary>
        [UnityTest]
        public IEnumerator ReloadedLevelTopologyHasItsOwnAutoBlocks()
        {
            SetupScene();
            yield return null;
            GameController.LevelController.LoadLevel("campaign");
            // The double load is the point: the assertion below fails if West End is also linked
            // to anything left from the first load.
            GameController.LevelController.LoadLevel("campaign");
            var autoBlock = GameController.NodeRepository.GetNodeByName("Node:AutoBlock:24:33");
            var westEnd = GameController.GameBoard.Stations["West End"];
            // The neighbour values must equal the single auto block node exactly, so any duplicate
            // or extra entry makes the comparison fail.
            CollectionAssert.AreEqual(new[] { autoBlock }, GameController.GameBoard.StationsTopology.NeighboursConnectionValues(westEnd));
        }

        /// <summary>
        /// A station letter may end a row that is shorter than the widest one.
        /// </summary>
        [UnityTest]
        public IEnumerator StationSignAtTheEndOfAShortRow()
        {
            SetupScene();
            yield return null;
            // Two rows of unequal length: the first has six chars, the second only two, and it
            // ends with the station letter 'c'.
            var level = new[] { ">_1c_<".ToCharArray(), " c".ToCharArray() };
            var stations = new Dictionary<char, StationBuilder> { { 'c', StationBuilder.Create("Central", 'c') } };
            GameController.ClearBoard();
            // The trailing 2 and 6 match the row count and the widest row's length, and the
            // topology graph is created from null.
            GameController.GameBoard.LoadBoardForLevel(new LevelData(level, stations, new TopologyGraph<char, char>(null), 2, 6));
            Assert.IsNotNull(GameController.GameBoard.Stations["Central"].StationSign);
        }
    }
}
