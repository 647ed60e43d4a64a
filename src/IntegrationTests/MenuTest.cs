using System.Collections;
using Game;
using Game.Hud.Menu;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

namespace IntegrationTests
{
    /// <summary>
    /// The menu entries a player presses to build and buy.
    /// </summary>
    public class MenuTest : BaseIntegrationTest
    {
        [UnityTest]
        public IEnumerator BuildEntryOnlyOnBuildingLevels()
        {
            SetupScene();
            yield return null;
            var buildButton = Object.FindObjectOfType<GameButtons>().BuildButton;

            GameController.LevelController.LoadLevel("debug");
            yield return null;
            Assert.IsTrue(buildButton.gameObject.activeInHierarchy && buildButton.IsInteractable());

            GameController.LevelController.LoadLevel("level1");
            yield return null;
            Assert.IsFalse(buildButton.gameObject.activeInHierarchy && buildButton.IsInteractable());
        }

        [UnityTest]
        public IEnumerator BuyRefusedWithoutMoney()
        {
            SetupScene();
            yield return null;
            GameController.LevelController.LoadLevel("campaign");
            var gameButtons = Object.FindObjectOfType<GameButtons>();
            var wallet = GameController.LevelController.Wallet;
            wallet.InitWallet(999);
            var autoBlock = GameController.NodeRepository.GetNodeByName("Node:AutoBlock:24:33");

            gameButtons.BuyClicked();
            GameController.NodeSelected(autoBlock);
            gameButtons.BuyClicked();
            Assert.IsFalse(autoBlock.Active);
            Assert.AreEqual(999, wallet.MoneyAmount);
        }
    }
}
