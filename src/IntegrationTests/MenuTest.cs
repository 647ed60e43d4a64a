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

        /// <summary>
        /// A platform costs 500 per station owned and 500 for its own (Central and East End owned:
        /// 1500), an autoblock 1000; what the wallet can't pay for is refused.
        /// </summary>
        [UnityTest]
        public IEnumerator BuyRefusedWithoutMoney()
        {
            SetupScene();
            yield return null;
            GameController.LevelController.LoadLevel("campaign");
            var gameButtons = Object.FindObjectOfType<GameButtons>();
            var wallet = GameController.LevelController.Wallet;
            wallet.InitWallet(1500);
            var platform = GameController.NodeRepository.GetNodeByName("Node:Track:2:17,33-24,33");
            var autoBlock = GameController.NodeRepository.GetNodeByName("Node:AutoBlock:24:33");

            gameButtons.BuyClicked();
            GameController.NodeSelected(platform);
            GameController.NodeSelected(autoBlock);
            gameButtons.BuyClicked();
            Assert.IsTrue(platform.Active);
            Assert.IsFalse(autoBlock.Active);
            Assert.AreEqual(0, wallet.MoneyAmount);
        }
    }
}
