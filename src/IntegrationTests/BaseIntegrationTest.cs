/*
 * Each test's SetUp selects the "unitTest" level and loads the Main scene. The test then calls
 * SetupScene to fetch that scene's GameController.
 */
using Game;
using Game.Board;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace IntegrationTests
{
    public abstract class BaseIntegrationTest
    {
        protected GameController GameController;

        [SetUp]
        public void Setup()
        {
            LevelConfiguration.CurrentLevel = "unitTest";
            SceneManager.LoadScene("Main");
        }

        protected void SetupScene()
        {
            // SceneManager.LoadScene finishes on the next frame, so this lookup has to run after
            // SetUp, once the scene is active.
            GameController = Object.FindObjectOfType<GameController>();
            Assert.IsNotNull(GameController);
        }

        protected BoardSemaphore GetBoardSemaphore(int row, int column)
        {
            // Semaphore objects are named with column before row. For example, row 2, column 5
            // looks up "Game Board/Node:Semaphore:5:2".
            BoardSemaphore foundBoardSemaphore = GameObject.Find("Game Board/Node:Semaphore:" + column + ":" + row).GetComponent<BoardSemaphore>();
            Assert.NotNull(foundBoardSemaphore);
            return foundBoardSemaphore;
        }
    }
}
