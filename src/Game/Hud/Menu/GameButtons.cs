/*
 * Drives the main game menu. Build and Buy toggle editing modes that show a secondary button strip
 * and switch the game controller's mode, while Research, Contracts and Trains each toggle one side
 * panel. Every click first runs DeactivateAll, which hides both secondary strips, closes all
 * panels and resets every button sprite. ChangeMode then leaves the previous mode through the game
 * controller and marks the new one as selected. Because activeMode and activePanel track the
 * current state, clicking the same entry again turns it off.
 */
using System;
using Game.Board;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.Menu
{
    public class GameButtons : MonoBehaviour
    {
        public GameController GameController;
        public LevelController LevelController;
        public Colors Colors;
        public Button BuyButton;
        public Button BuildButton;
        public Button ResearchButton;
        public Button ContractsButton;
        public Button TrainsButton;
        public Button FinanceButton;

        public CanvasGroup BuyButtonsPanel;
        public CanvasGroup BuildButtonsPanel;
        public BuildButtons BuildButtons;
        public BuyButtons BuyButtons;
        public GameObject SecondaryButtonsPanel;

        public ResearchPanel ResearchPanel;
        public ContractsPanel ContractsPanel;
        public TrainsPanel TrainsPanel;

        /// <summary>
        /// Mode and panel are separate fields, but every click handler resets the panel to None,
        /// and the panel handlers also reset the mode to Default, so after any click at most one of
        /// them is active.
        /// </summary>
        GameMode activeMode = GameMode.Default;
        GamePanel activePanel = GamePanel.None;
        bool buildMode;
        bool buyMode;

        private void Awake()
        {
            // DeactivateAll is skipped when no secondary strip is assigned, since it shows and
            // hides that strip.
            if (SecondaryButtonsPanel != null)
            {
                DeactivateAll();
            }

            // The parent containers are hidden, not the buttons, so these menu entries start out
            // unavailable; Update shows Buy, Build and Research on levels that enable building.
            BuyButton.transform.parent.gameObject.SetActive(false);
            BuildButton.transform.parent.gameObject.SetActive(false);
            // Nothing in this class shows the Finance entry again.
            FinanceButton.transform.parent.gameObject.SetActive(false);
            ResearchButton.transform.parent.gameObject.SetActive(false);
        }

        private void Update()
        {
            if (LevelController.CurrentLevel == null)
            {
                return;
            }

            // Runs every frame, so a level change takes effect without an event. Research is only
            // shown or hidden and is never made non-interactive.
            var buildingsEnabled = LevelController.CurrentLevel.IsBuildingEnabled;
            BuildButton.interactable = buildingsEnabled;
            BuyButton.interactable = buildingsEnabled;
            BuyButton.transform.parent.gameObject.SetActive(buildingsEnabled);
            BuildButton.transform.parent.gameObject.SetActive(buildingsEnabled);
            ResearchButton.transform.parent.gameObject.SetActive(buildingsEnabled);
        }

		[UsedImplicitly]
        public void BuildClicked()
        {
            DeactivateAll();

            // DeactivateAll has already reset the sprites, so switching to Default here leaves
            // Build unselected and calls BuildModeOff.
            if (activeMode == GameMode.Build)
            {
                ChangeMode(GameMode.Default);
                return;
            }

            // ChangeMode runs before BuildModeOn, so the game controller leaves Buy mode before it
            // enters Build. The track tool is then selected as the first build action.
            ActivateSecondaryMenu(BuildButtonsPanel);
            ChangeMode(GameMode.Build);
            GameController.BuildModeOn();
            BuildButtons.BuildTrack();
        }

		[UsedImplicitly]
        public void BuyClicked()
        {
            DeactivateAll();

            if (activeMode == GameMode.Buy)
            {
                ChangeMode(GameMode.Default);
                return;
            }

            // Uses the same order as BuildClicked: the previous mode is left first, then buy mode
            // starts with platforms selected.
            ActivateSecondaryMenu(BuyButtonsPanel);
            ChangeMode(GameMode.Buy);
            GameController.BuyModeOn();
            BuyButtons.BuyPlatform();
        }

		[UsedImplicitly]
        public void ResearchClicked()
        {
            // Read before DeactivateAll, which resets activePanel to None. Clicking the entry of
            // the open panel closes it; any other panel's entry opens that panel.
            var wasOpen = activePanel == GamePanel.Research;
            DeactivateAll();
            // Opening or closing a panel also leaves Build or Buy mode.
            ChangeMode(GameMode.Default);

            ResearchButton.image.sprite = wasOpen ? Colors.NormalMenuButton : Colors.SelectedMenuButton;
            ResearchPanel.gameObject.SetActive(!wasOpen);
            activePanel = wasOpen ? GamePanel.None : GamePanel.Research;
        }

		[UsedImplicitly]
        public void ContractsClicked()
        {
            var wasOpen = activePanel == GamePanel.Contracts;
            DeactivateAll();
            ChangeMode(GameMode.Default);

            ContractsButton.image.sprite = wasOpen ? Colors.NormalMenuButton : Colors.SelectedMenuButton;
            ContractsPanel.gameObject.SetActive(!wasOpen);
            activePanel = wasOpen ? GamePanel.None : GamePanel.Contracts;
        }

		[UsedImplicitly]
        public void TrainsClicked()
        {
            var wasOpen = activePanel == GamePanel.Trains;
            DeactivateAll();
            ChangeMode(GameMode.Default);
            TrainsButton.image.sprite = wasOpen ? Colors.NormalMenuButton : Colors.SelectedMenuButton;
            TrainsPanel.gameObject.SetActive(!wasOpen);
            activePanel = wasOpen ? GamePanel.None : GamePanel.Trains;
        }

        /// <summary>
        /// Reports whether a panel was open before the call, then hides all three panels and resets
        /// all five button sprites. The game mode is left unchanged.
        /// </summary>
        public bool CloseAllPanels()
        {
            var result = activePanel != GamePanel.None;

            ResearchPanel.gameObject.SetActive(false);
            ContractsPanel.gameObject.SetActive(false);
            TrainsPanel.gameObject.SetActive(false);
            activePanel = GamePanel.None;
            BuildButton.image.sprite = Colors.NormalMenuButton;
            BuyButton.image.sprite = Colors.NormalMenuButton;
            ResearchButton.image.sprite = Colors.NormalMenuButton;
            ContractsButton.image.sprite = Colors.NormalMenuButton;
            TrainsButton.image.sprite = Colors.NormalMenuButton;

            return result;
        }

        [UsedImplicitly]
        public void CloseAll()
        {
            CloseAllPanels();
        }

        private void DeactivateAll()
        {
            DeactivateSecondaryMenu(BuildButtonsPanel);
            DeactivateSecondaryMenu(BuyButtonsPanel);
            CloseAllPanels();
        }

        /// <summary>
        /// Leaves the current mode through the game controller and marks the new mode's button as
        /// selected; switching to the mode that is already active does nothing. Default sets no
        /// sprite and relies on DeactivateAll having reset them. Example: going from Buy to Build
        /// calls BuyModeOff and shows Build as selected.
        /// </summary>
        private void ChangeMode(GameMode newMode)
        {
            if (activeMode == newMode)
            {
                return;
            }

            switch (activeMode)
            {
                case GameMode.Build:
                    GameController.BuildModeOff();
                    break;
                case GameMode.Buy:
                    GameController.BuyModeOff();
                    break;
                case GameMode.Default:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            switch (newMode)
            {
                case GameMode.Build:
                    BuildButton.image.sprite = Colors.SelectedMenuButton;
                    break;
                case GameMode.Buy:
                    BuyButton.image.sprite = Colors.SelectedMenuButton;
                    break;
            }

            activeMode = newMode;
        }

        /// <summary>
        /// Shows both the shared strip and the chosen group; callers hide both groups first, so
        /// only one group is visible.
        /// </summary>
        private void ActivateSecondaryMenu(CanvasGroup canvasGroup)
        {
            canvasGroup.gameObject.SetActive(true);
            SecondaryButtonsPanel.SetActive(true);
        }

        /// <summary>
        /// Also hides the shared strip, so hiding either group hides the whole strip.
        /// </summary>
        private void DeactivateSecondaryMenu(CanvasGroup canvasGroup)
        {
            canvasGroup.gameObject.SetActive(false);
            SecondaryButtonsPanel.SetActive(false);
        }

        enum GameMode
        {
            Default,
            Build,
            Buy
        }

        enum GamePanel
        {
            None,
            Research,
            Contracts,
            Trains
        }
    }
}
