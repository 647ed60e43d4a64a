/*
 * Runs the pause menu. Showing it stops game time through TimeController and activates the menu
 * object, and closing reverses both. The buttons save to or load from one fixed slot through
 * GameController. While the menu is active, each frame updates whether Load can be used and the
 * time of the last save.
 */
using System.Collections;
using Game.Time;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Game {
    public class PauseController : MonoBehaviour {
        private const string SaveName = "game";
        
        public TimeController TimeController;
        public GameController GameController;
        public Button LoadButton;
        public TMPro.TextMeshProUGUI LastSavedTime, SaveText, LoadText, LoadTextLast;
        
        private bool shown;

        /// <summary>
        /// Unity does not call Update on an inactive object, so starting hidden limits the save
        /// check to frames when the menu is open.
        /// </summary>
        private void Awake() {
            gameObject.SetActive(false);
        }

        private void Update() {
            var saved = GameController.SaveGameExist(SaveName);
            if (!saved) {
                LoadButton.enabled = false;
                LastSavedTime.text = "none";
            }
            else {
                LoadButton.enabled = true;
                // The "g" format gives the current culture's short date and short time.
                LastSavedTime.text = $"{GameController.GetSaveGameTime(SaveName):g}";
            }
        }

        public void TogglePauseMenu() {
            if (shown) {
                ClosePauseMenu();
            }
            else {
                ShowPauseMenu();
            }
        }

        private void ShowPauseMenu() {
            TimeController.StopTime();
            gameObject.SetActive(true);
            shown = true;
            // Deactivating the object stops a running UpdateSaveText, which can leave the label at
            // "Saved", so it is reset here.
            SaveText.text = "Save";
        }

        [UsedImplicitly]
        public void ClosePauseMenu() {
            TimeController.ResumeTime();
            gameObject.SetActive(false);
            shown = false;
        }

        [UsedImplicitly]
        public void Quit() {
            Application.Quit();
        }
        
        [UsedImplicitly]
        public void Save() {
            GameController.Save(SaveName);
            StartCoroutine(UpdateSaveText());
        }

        private IEnumerator UpdateSaveText() {
            SaveText.text = "Saved";
            yield return new WaitForSeconds(2);
            SaveText.text = "Save";
        }

        [UsedImplicitly]
        public void Load() {
            StartCoroutine(LoadSavedGame());
        }

        private IEnumerator LoadSavedGame() {
            LoadText.text = "Loading...";
            LoadTextLast.gameObject.SetActive(false);
            yield return new WaitForFixedUpdate();
            GameController.Load(SaveName);
            // Closing deactivates this object, which ends the coroutine at its next yield; the
            // label resets below still run in this step.
            ClosePauseMenu();
            LoadText.text = "Load";
            LoadTextLast.gameObject.SetActive(true);
            yield return null;
        }
    }
}
