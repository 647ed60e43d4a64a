using System.Collections;
using System.Collections.Generic;
using Game;
using Game.Board;
using Game.Railroad;
using Game.Schedule;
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
            // Yields to the end of the frame after SetupScene, so the scene setup has a frame to
            // take effect before any level is loaded.
            yield return new WaitForEndOfFrame();
            LevelInstance levelInstance = GameController.LevelController.LoadLevel("unitTest");
            Assert.AreEqual(2,levelInstance.Stations.Count);
            CollectionAssert.Contains(levelInstance.Stations.Keys,"Central");
            CollectionAssert.Contains(levelInstance.Stations.Keys,"West End");
            // These loads assert nothing. The test fails on them only if loading one of these
            // levels throws.
            GameController.LevelController.LoadLevel("tutorial1");
            GameController.LevelController.LoadLevel("tutorial2");
            GameController.LevelController.LoadLevel("level1");
            GameController.LevelController.LoadLevel("campaign");
            GameController.LevelController.LoadLevel("debug");
            GameController.LevelController.LoadLevel("unitTest2");
        }
    }
}
