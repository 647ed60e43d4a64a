using System;
using System.Collections;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

namespace IntegrationTests
{
    public class ModalDialogTest : BaseIntegrationTest
    {
        /// <summary>
        /// Game Over on level1, shown on two frames as GameController.Update shows it, then
        /// Continue: the reloaded level's opening dialog holds the clock, and its Continue lets
        /// the clock run again.
        /// </summary>
        [UnityTest]
        public IEnumerator ContinueAfterGameOverRunsTimeAgain()
        {
            SetupScene();
            yield return new WaitForEndOfFrame();
            GameController.LevelController.LoadLevel("level1");
            GameController.ModalDialog.ContinueClicked();
            GameController.ShowGameOverDialog();
            yield return null;
            GameController.ShowGameOverDialog();
            GameController.ModalDialog.ContinueClicked();
            Assert.IsTrue(GameController.ModalDialog.IsEnabled());
            TimeSpan start = GameController.TimeController.CurrentTime;
            yield return new WaitForSeconds(1);
            Assert.AreEqual(start, GameController.TimeController.CurrentTime);

            GameController.ModalDialog.ContinueClicked();
            yield return new WaitForSeconds(1);
            Assert.Greater(GameController.TimeController.CurrentTime, start);
        }

        /// <summary>
        /// A Continue that opens another dialog: that dialog holds the clock and keeps its own
        /// Continue.
        /// </summary>
        [UnityTest]
        public IEnumerator ContinueOpeningAnotherDialogKeepsItsAction()
        {
            SetupScene();
            yield return new WaitForEndOfFrame();
            var modalDialog = GameController.ModalDialog;
            var secondContinued = false;
            modalDialog.ShowModalDialog("First", "",
                () => modalDialog.ShowModalDialog("Second", "", () => secondContinued = true));
            modalDialog.ContinueClicked();
            Assert.AreEqual("Second", modalDialog.TitleText.text);
            TimeSpan start = GameController.TimeController.CurrentTime;
            yield return new WaitForSeconds(1);
            Assert.AreEqual(start, GameController.TimeController.CurrentTime);

            modalDialog.ContinueClicked();
            Assert.IsTrue(secondContinued);
        }

        /// <summary>
        /// The next-level dialog asked for after 500 ms shows within a second.
        /// </summary>
        [UnityTest]
        public IEnumerator NextLevelDialogAfterMilliseconds()
        {
            SetupScene();
            yield return new WaitForEndOfFrame();
            GameController.ShowNextLevelDialog(500);
            Assert.IsFalse(GameController.ModalDialog.IsEnabled());
            yield return new WaitForSeconds(1);
            Assert.IsTrue(GameController.ModalDialog.IsEnabled());
            Assert.AreEqual("Great", GameController.ModalDialog.TitleText.text);
        }
    }
}
