/*
 * Toolbar for build mode. Each button handler tells the grid what to place or bulldoze, resets all
 * buttons, and then marks itself as the selected tool.
 */
using Game.Board;
using Game.Board.Build;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.Menu {
    public class BuildButtons : MonoBehaviour {
        public GameGrid GameGrid;
        public Colors Colors;
        public Button BuildTrackButton;
        public Button BuildSemaphoreButton;
        public Button BuildShuntingSemaphoreButton;
        public Button BuldozeButton;
        
        [UsedImplicitly]
        public void BuildTrack() {
            GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Track);
            EnableAll();
            Select(BuildTrackButton);
        }

        [UsedImplicitly]
        public void BuildSemaphore() {
            GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Semaphore);            
            EnableAll();
            Select(BuildSemaphoreButton);
        }

        [UsedImplicitly]
        public void BuildShuntingSemaphore() {
            GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.ShuntingSemaphore);
            EnableAll();
            Select(BuildShuntingSemaphoreButton);
        }

        [UsedImplicitly]
        public void Buldoze() {
            GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            EnableAll();
            Select(BuldozeButton);
        }

        /// <summary>
        /// Resets all four buttons to clickable with the normal sprite, so only the chosen one ends
        /// up selected.
        /// </summary>
        private void EnableAll() {
            BuildTrackButton.enabled = true;
            BuildSemaphoreButton.enabled = true;
            BuildShuntingSemaphoreButton.enabled = true;
            BuldozeButton.enabled = true;

            BuildTrackButton.image.sprite = Colors.NormalMenuButton;
            BuildSemaphoreButton.image.sprite = Colors.NormalMenuButton;
            BuildShuntingSemaphoreButton.image.sprite = Colors.NormalMenuButton;
            BuldozeButton.image.sprite = Colors.NormalMenuButton;
        }

        private void Select(Button button) {
            // Disabling the Button component stops further clicks on the tool already in use,
            // while the selected sprite marks it.
            button.enabled = false;
            button.image.sprite = Colors.SelectedMenuButton;
        }
    }
}
