/*
 * LevelConfiguration names the first level to load, and LevelController turns a level name into a
 * running level. LoadLevelCore reads the level data, rebuilds the board, stations, interlocking
 * and camera, and then chooses a LevelDefinition by name. LoadLevel then sets up scoring, the
 * timetable and the train history, and calls the level's Start. SavedLevelController restores a
 * level from saved grid symbols, while the build-mode switches rebuild the interlocking after the
 * player edits the grid.
 */
using System;
using Game.Board;
using Game.Board.Build;
using Game.Level;
using Game.Railroad;
using Game.Schedule;
using Game.Score;
using Game.Time;
using InputControl;
using JetBrains.Annotations;

namespace Game
{
    public static class LevelConfiguration
    {
        /// <summary>
        /// Static and writable; Start reads it once to choose the first level.
        /// </summary>
        public static string CurrentLevel = "tutorial1";
    }

    public class LevelController : UnityEngine.MonoBehaviour
    {
        public GameBoard GameBoard;
        [CanBeNull]
        public LevelDefinition CurrentLevel { get; private set; }
        public GameController GameController;
        public TimeController TimeController;
        public TrainController TrainController;
        public GameGrid GameGrid;
        public Interlocking Interlocking;
        public DecreasingScore DecreasingScore;
        public CryptoCurrencyWallet Wallet;

        public Timetable Timetable;
        public InputController InputController;
        public CameraController CameraController;

        private NodeRepository.SavedNodeRepository savedNodeRepository;
        private TrainController.SavedTrainController savedTrainController;
        private ScheduledTrainRepository.SavedScheduledTrainRepository savedScheduledTrainRepository;
        private Contract.ContractController.SavedContractController savedContractController;

        private void Awake()
        {
        }

        private void Start()
        {
            LoadLevel(LevelConfiguration.CurrentLevel);
        }

        /// <summary>
        /// CurrentLevel is tested twice because LoadLevelCore may replace it in between: the first
        /// test clears the old board, and the second sets up the new level.
        /// </summary>
        public LevelInstance LoadLevel(string levelName)
        {
            if (CurrentLevel != null)
            {
                this.GameController.ClearBoard();
            }
            var levelInstance = LoadLevelCore(levelName);
            if (CurrentLevel != null)
            {
                EnableScoring();

                // Runs after LoadLevelCore because it needs the stations that the freshly loaded
                // board produced.
                var trains = CurrentLevel.CreateTimetable(levelInstance.Stations);
                Timetable.SetTrains(trains);
                this.TrainController.InitTrainHistory(trains);
                // TimeController was reset inside LoadLevelCore, so the timetable is rewound to
                // that reset time.
                Timetable.RewindToTime(TimeController.CurrentTime);
                // Called last, so the level's handlers subscribe only after its trains and scoring
                // are in place.
                CurrentLevel.Start();
            }

            // Triggered even when no level matched, in which case the payload is null.
            EventManager.TriggerEvent("LevelStarted", CurrentLevel);

            return levelInstance;
        }

        /// <summary>
        /// Turns on the level's scoring model with its initial score; a Load then puts back the
        /// saved score.
        /// </summary>
        private void EnableScoring()
        {
            // Both are switched off first, so a level loaded again doesn't listen twice.
            DecreasingScore.Disable();
            Wallet.Disable();
            // InitialScore is read only in the first two cases; levels that throw from
            // InitialScore use NONE and reach the default.
            switch (CurrentLevel.ScoringModel)
            {
                case ScoringModel.DECREASING_SCORE:
                    Wallet.Disable();
                    DecreasingScore.Enable();
                    // fixedTime is cast to int, so fractional seconds are truncated.
                    DecreasingScore.InitScore(CurrentLevel.InitialScore, (int) UnityEngine.Time.fixedTime);
                   
                    break;
                case ScoringModel.ECONOMY:
                    DecreasingScore.Disable();
                    Wallet.Enable();
                    Wallet.InitWallet(CurrentLevel.InitialScore);
                    
                    break;
                default:
                    DecreasingScore.Disable();
                    Wallet.Disable();
                    break;
            }
        }

        private LevelInstance LoadLevelCore(string levelName)
        {
            var levelData = LevelData.LoadLevelResource(levelName);
            
            return LoadLevelCore(levelName, levelData);
        }
        
        /// <summary>
        /// Holds only the level name and grid symbols; Load takes the station map, topology and
        /// size from the level's resource file.
        /// </summary>
        [Serializable]
        public class SavedLevelController
        {
            private readonly string currentLevel;
            private readonly char[][] levelData;

            public SavedLevelController(LevelController levelController)
            {
                // Null when no level was loaded; that null is later passed to LoadLevelResource.
                currentLevel = levelController.CurrentLevel?.Name;
                this.levelData = levelController.GameGrid.GetLevelSymbols();
            }

            public void Load(LevelController levelController)
            {
                var oldLevelData = LevelData.LoadLevelResource(currentLevel);

                var levelData = new LevelData(this.levelData, oldLevelData.StationMap,
                    oldLevelData.StationsTopology,
                    oldLevelData.LevelRows, oldLevelData.MaxColumns);
                // This path does not call CreateTimetable or Start and triggers no LevelStarted
                // event; it only rebuilds the board and scoring.
                levelController.LoadLevelCore(currentLevel, levelData);
                levelController.EnableScoring();
            }

        }

        private LevelInstance LoadLevelCore(string levelName, LevelData levelData)
        {
            // The level that is replaced no longer reacts to events.
            if (CurrentLevel != null)
            {
                EventManager.StopListening(CurrentLevel);
            }
            // Time is reset before the board is built, so the new level starts from the reset
            // clock.
            TimeController.ResetTime();
            GameBoard.LoadBoardForLevel(levelData);

            // The same stations object is given to the StationRepository, and LoadLevel passes it
            // on to CreateTimetable.
            var levelInstance = new LevelInstance(GameBoard.Stations);
            GameController.StationRepository.SetStations(levelInstance.Stations);
            var builder = new InterlockingBuilder();
            // The interlocking is rebuilt from the nodes of the new board.
            builder.Build(Interlocking, GameBoard.Nodes);
            this.CameraController.ResetCamera();

            // The tutorials receive the controllers they subscribe to and drive, and Tutorial1
            // also gets this LevelController and the Interlocking; the other levels take only the
            // GameController.
            if (levelName == "tutorial1")
            {
                CurrentLevel = new Tutorial1(this.GameController, this, Interlocking,
                    Game.GameController.NodeRepository, TimeController);
            } else if (levelName == "tutorial2")
            {
                CurrentLevel = new Tutorial2(this.GameController, Timetable,
                    Game.GameController.NodeRepository, TimeController, levelInstance.Stations);
            } else if (levelName == "tutorial3")
            {
                CurrentLevel = new Tutorial3(this.GameController, Timetable,
                    Game.GameController.NodeRepository, TimeController, levelInstance.Stations);
            }
            else if (levelName == "level1")
            {
                CurrentLevel = new Level1(this.GameController);
            }
            else if (levelName == "level2")
            {
                CurrentLevel = new Level2(this.GameController);
            }
            else if (levelName == "debug")
            {
                CurrentLevel = new DebugLevel(this.GameController);
            }
            else if (levelName == "campaign")
            {
                CurrentLevel = new Campaign(this.GameController);
            }
            else if (levelName == "prague")
            {
                CurrentLevel = new Game.Level.PragueLevel(this.GameController);
            }
            else if (levelName == "unitTest")
            {
                CurrentLevel = new Game.Level.UnitTestLevel(this.GameController);
            }
            
            // Runs after the level is chosen and uses the LevelData that LoadBoardForLevel stored
            // on the board.
            GameGrid.LoadLevel(GameBoard.LevelData);
            return levelInstance;
        }

        public void LoadNextLevel()
        {
            // LevelCompleted is triggered while CurrentLevel is still the finished level.
            EventManager.TriggerEvent("LevelCompleted", CurrentLevel);
            var nextLevel=string.Empty;
            // Examples: "tutorial2" goes to "prague", and any name not listed reloads itself.
            switch (CurrentLevel.Name)
            {
                case "tutorial1":
                    nextLevel="tutorial2";
                    break;
                case "tutorial2":
                    nextLevel="prague";    
                    break;
                case "tutorial3":
                    nextLevel = "level2";
                    break;
                default:
                    nextLevel = CurrentLevel.Name;
                    break;
            }

            if (nextLevel != string.Empty)
            {
                LoadLevel(nextLevel);
            }
            
        }

        public void SwitchFromBuildMode()
        {
            GameGrid.FinishBuild();

            // Combines the edited grid symbols with the current board's station map, topology and
            // dimensions.
            var newLevelData = new LevelData(
                GameGrid.GetLevelSymbols(),
                GameBoard.LevelData.StationMap,
                GameBoard.LevelData.StationsTopology,
                GameBoard.LevelData.LevelRows,
                GameBoard.LevelData.MaxColumns);
            newLevelData.StationMap.Values.ForEach(builder => builder.ClearTracks());
            GameGrid.Hide();
            InputController.RoutingMode();
            // Old possible paths are cleared before the rebuild, so paths through removed track
            // are not kept.
            Interlocking.PossiblePaths.Clear();
            var b = new InterlockingBuilder();
            b.Build(Interlocking, GameBoard.Nodes);
        }

        public void SwitchToBuildMode()
        {
            // The detail panel is hidden before the input switches to build mode.
            this.GameController.HideDetailPanel();
            InputController.BuildMode();
            GameGrid.Show();
        }

        public void RestartLevel()
        {
            // LevelFailed carries the level being restarted; LoadLevel then clears the board again
            // through GameController.ClearBoard, because CurrentLevel is still set.
            EventManager.TriggerEvent("LevelFailed", CurrentLevel);
            GameBoard.ClearBoard();
            LoadLevel(CurrentLevel.Name);
        }
    }
}
