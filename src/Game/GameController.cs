/*
 * Central MonoBehaviour that holds the scene's gameplay subsystems and routes player input, mode
 * switches, dialogs, saving and loading between them. A single instance is found lazily and
 * reached through Current. The node, scheduled-train and station repositories are static fields
 * shared program-wide, and CreateRepositories replaces them wholesale. Each frame Update advances
 * the decreasing score and checks for game over or level completion. Saving builds a nested
 * SavedGame from every subsystem and writes it with BinaryFormatter. Loading clears the board,
 * recreates the repositories, deserializes through a binder that admits only listed types, and
 * restores the subsystems in a fixed order.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Game.Board;
using Game.Board.Build;
using Game.Contract;
using Game.Hud;
using Game.Hud.Menu;
using Game.Railroad;
using Game.Schedule;
using Game.Score;
using Game.Time;
using Game.Train;
using JetBrains.Annotations;
using UnityEngine;

namespace Game {
    /// <summary>
    /// Main controller for gameplay.
    /// You can get reference to current instance through <see cref="Current" />
    /// </summary>    
    public class GameController : MonoBehaviour {
        /// <summary>
        /// Because these are static, every caller sees the same repository. Awake and Load replace
        /// them with new empty instances, and ClearBoard empties one only when it is not null.
        /// </summary>
        public static NodeRepository NodeRepository;
        public static ScheduledTrainRepository ScheduledTrainRepository;
        public static StationRepository StationRepository;
        public GameBoard GameBoard;
        public BoardDialog BoardDialogPrefab;
        public DecreasingScore DecreasingScore;
        public ModalDialog ModalDialog;
        public LevelController LevelController;
        public TimeController TimeController;
        public TrainController TrainController;
        public RoutingController RoutingController;
        public BuyController BuyController;
        public Interlocking Interlocking;
        public Timetable Timetable;
        public GameGrid GameGrid;
        public ContractController ContractController;
        
        public DetailPanel DetailPanel;
        public TimetableInfo TimetableInfo;
        public GameButtons GameButtons;        
        public CameraController CameraController;
        public Colors Colors;
        public AnalyticsController AnalyticsController;

        /// <summary>
        /// The single board dialog, created on the first DisplayBoardDialog and set back to null
        /// when hidden, so the next call creates a fresh one.
        /// </summary>
        private BoardDialog boardDialog;
        private Action modalAction;

        /// <summary>
        /// Decides what a node click does in NodeSelected. It starts as Routing and is switched by
        /// the buy and build mode methods.
        /// </summary>
        private GameMode actualGameMode;

        private static GameController current;

        /// <summary>
        /// Returns the cached instance, otherwise searches the scene. Unity's bool conversion is
        /// false for a destroyed object, so a destroyed cached controller also triggers a new
        /// search. Logs an error and returns null when no controller exists.
        /// </summary>
        public static GameController Current {
            get {
                if (current)
                    return current;

                current = FindObjectOfType<GameController>();                

                if (!current)
                    Debug.LogError(
                        "There needs to be one active GameController script on a GameObject in your scene.");

                return current;
            }
        }

        /// <summary>
        /// Starts in routing mode and replaces the static repositories with empty ones.
        /// </summary>
        private void Awake() {
            actualGameMode = GameMode.Routing;
            CreateRepositories();
        }

        private void Update() {
            // Only levels scored with a decreasing score are timed. Real time is passed every
            // frame in whole seconds, e.g. fixedTime 125.8 becomes 125, and the game-over dialog
            // is shown whenever the score reports game over.
            if (LevelController.CurrentLevel != null && LevelController.CurrentLevel.ScoringModel == Level.ScoringModel.DECREASING_SCORE) {
                DecreasingScore.UpdateRealTime((int) UnityEngine.Time.fixedTime);
                if (DecreasingScore.IsGameOver()) {
                    ShowGameOverDialog();
                }
            }
            
            // The remaining count is pushed to the HUD every frame. A non-endless level with
            // nothing left to dispatch opens the next-level dialog.
            var trainsToDispatch = TrainController.TrainsToDispatchCount();
            TimetableInfo.SetRemainingTrains(trainsToDispatch);
            if (LevelController.CurrentLevel != null && !LevelController.CurrentLevel.IsEndless && trainsToDispatch == 0) {
                ShowNextLevelDialog();
            }
        }

        /// <summary>
        /// A semaphore click always goes to routing, whatever the current mode.
        /// </summary>
        public void NodeSelected(Semaphore newSelectedSemaphore) {
            RoutingController.NodeSelectedForRoute(newSelectedSemaphore);
        }

        public void NodeSelected(Node node) {
            // Building mode ignores node clicks here, Buying buys the node, and any other value
            // throws.
            switch (actualGameMode) {
                case GameMode.Routing:
                    RoutingController.NodeSelectedForRoute(node);
                    break;
                case GameMode.Building:
                    break;
                case GameMode.Buying:
                    BuyController.BuyNode(node);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The one dialog is created under the game board on first use; later calls only move it
        /// and change its text.
        /// </summary>
        public void DisplayBoardDialog(Vector3 pointTo, string text) {
            if (boardDialog == null) {
                boardDialog = Instantiate(BoardDialogPrefab);
                boardDialog.transform.SetParent(GameBoard.transform);
            }

            boardDialog.UpdateContent(pointTo, text);
        }

        public void HideBoardDialog() {
            if (boardDialog != null) {
                Destroy(boardDialog.gameObject);
                boardDialog = null;
            }
        }

        /// <summary>
        /// Schedules the parameterless overload by name after a delay in seconds, e.g. 2500 ms
        /// becomes 2.5 s.
        /// </summary>
        public void ShowNextLevelDialog(long milliseconds) {
            Invoke(nameof(ShowNextLevelDialog), milliseconds / 1000f);
        }

        /// <summary>
        /// The dialog's action restarts the level, and its text appends the score's summary.
        /// </summary>
        public void ShowGameOverDialog() {
            ModalDialog.ShowModalDialog("Game Over",
                "Sorry, you have failed.\n\n" + DecreasingScore.Resume,
                LevelController.RestartLevel);
        }

        /// <summary>
        /// Uses the same restart action as the score game over, with the two train names in the
        /// message.
        /// </summary>
        public void TrainCrashGameOver(string train1, string train2) {
            ModalDialog.ShowModalDialog("Game Over",
                $"Trains {train1} and {train2} have crashed. Try again.\n",
                LevelController.RestartLevel);
        }

        public void ShowNextLevelDialog() {
            ModalDialog.ShowModalDialog("Great",
                "Good job!\n\n" + DecreasingScore.Resume,                                
                LevelController.LoadNextLevel);
        }

        public void ClearSelection(bool notify = false) {
            RoutingController.ClearSelection(notify);
        }

        public void ShowTrainInfo(ScheduledTrain scheduledTrain) {
            Debug.Log("TODO show scheduled train info");
        }

        public void HideDetailPanel() {
            DetailPanel.Hide();
        }

        /// <summary>
        /// Releases the route set from this semaphore to the next one. The selection is cleared
        /// first, and nothing happens unless the semaphore is allocated and acting.
        /// </summary>
        public void DeletePathFromSemaphore(Semaphore semaphore) {            
            ClearSelection();
            if (semaphore.AllocationState != Node.State.Allocated || !semaphore.IsActing) {
                return;
            }

            var path = semaphore.PathToNextSemaphore();

            // check that the path is not blocked by an occupied track for shunting in
            int count = path.Count(node => !(node is Sink) && node.AllocationState != Node.State.Allocated && node.AllocationState != Node.State.Shunting);
            if (count > 0) {
                // something in path is blocked, deletion not allowed
                return;
            }

            // first turn all allocated into free            
            path.Where(node => node.AllocationState == Node.State.Allocated).ForEach(node => { node.AllocationState = Node.State.Free; });
            // then unblock locomotives blocked for shunting (if any)
            path.OfType<Track>().Where(track => track.AllocationState == Node.State.Shunting && track.Trains.Count == 1).ForEach(track => {
                track.AllocationState = Node.State.Occupied;
                track.UpdateShunting();
            });
        }

        /// <summary>
        /// Writes the snapshot to saveName plus .gd in the persistent data folder. File.Create
        /// overwrites an existing save with the same name.
        /// </summary>
        public void Save(string saveName = "savedGame") {
            var formatter = new BinaryFormatter();
            var file = File.Create(GetSaveName(saveName));
            var savedGame = new SavedGame(this);
            formatter.Serialize(file, savedGame);
            file.Close();
        }

        public void Load(string saveName = "savedGame") {
            // The board is cleared and the repositories recreated before reading, so
            // SavedGame.Load fills empty repositories. If reading or restoring throws, the file is
            // still closed but the board stays cleared.
            ClearBoard();
            CreateRepositories();
            // The binder resolves every type named in the file and rejects any that IsAllowed
            // refuses, which aborts deserialization with a SerializationException.
            var formatter = new BinaryFormatter { Binder = new SavedGameBinder() };
            var file = File.OpenRead(GetSaveName(saveName));
            try {
                var savedGame = (SavedGame) formatter.Deserialize(file);
                savedGame.Load(this);
            } finally {
                file.Close();
            }
        }

        public static bool SaveGameExist(string saveName) {
            return File.Exists(GetSaveName(saveName));
        }

        /// <summary>
        /// The file's last write time serves as the save time, since Save rewrites the file each
        /// time.
        /// </summary>
        public static DateTime GetSaveGameTime(string saveName) {
            return File.GetLastWriteTime(GetSaveName(saveName));
        }

        /// <summary>
        /// E.g. saveName "savedGame" maps to savedGame.gd inside Unity's persistent data folder.
        /// </summary>
        private static string GetSaveName(string saveName) {
            return System.IO.Path.Combine(Application.persistentDataPath, saveName + ".gd");
        }

        public void LoadNextLevel() {
            LevelController.LoadNextLevel();
        }

        public void RestartLevel() {
            LevelController.RestartLevel();
        }

        /// <summary>
        /// Closes panels, resets time speed and clears each subsystem, then empties the board and
        /// grid. The static repositories are emptied only if they exist and are not recreated here;
        /// Load recreates them afterwards.
        /// </summary>
        public void ClearBoard() {
            GameButtons.CloseAllPanels();
            TimeController.TimeNormal();
            RoutingController.Clear();
            TrainController.Clear();
            Interlocking.Clear();
            Timetable.Clear();
            if (NodeRepository != null)
                NodeRepository.Clear();
            if (ScheduledTrainRepository != null)
                ScheduledTrainRepository.Clear();
            ContractController.Clear();
            if (StationRepository != null)
                StationRepository.Clear();
            GameBoard.ClearBoard();
            GameGrid.Clear();
            HideDetailPanel();
            HideBoardDialog();
        }

        /// <summary>
        /// Each mode switch clears the selection first. Entering buy or build mode stops time;
        /// leaving it resumes time and returns to routing.
        /// </summary>
        public void BuyModeOn() {
            ClearSelection();
            actualGameMode = GameMode.Buying;
            TimeController.StopTime();
            BuyController.SwitchToBuyMode();
        }

        public void BuyModeOff() {
            ClearSelection();
            actualGameMode = GameMode.Routing;
            TimeController.ResumeTime();
            BuyController.SwitchFromBuyMode();
        }

        public void BuildModeOn() {
            ClearSelection();
            actualGameMode = GameMode.Building;
            TimeController.StopTime();
            LevelController.SwitchToBuildMode();
        }

        public void BuildModeOff() {
            ClearSelection();
            actualGameMode = GameMode.Routing;
            TimeController.ResumeTime();
            LevelController.SwitchFromBuildMode();
        }
        
        [Serializable]
        public class SavedGame {
            private readonly Interlocking.SavedInterlocking savedInterlocking;
            private readonly TrainController.SavedTrainController savedTrainController;            
            private readonly LevelController.SavedLevelController savedLevelController;            
            private readonly ContractController.SavedContractController savedContractController;
            private readonly TimeController.SavedTimeController savedTimeController;
            private readonly Timetable.SavedTimetable savedTimetable;
            private readonly NodeRepository.SavedNodeRepository savedNodeRepository;
            private readonly BuyController.SavedBuyController savedBuyController;
            private readonly ScheduledTrainRepository.SavedScheduledTrainRepository savedSchedulerTrainRepository;
            private readonly BoardCamera.SavedBoardCamera savedBoardCamera;
            private readonly AnalyticsController.SavedAnalyticsController savedAnalyticsController;
            private readonly DecreasingScore.SavedDecreasingScore savedDecreasingScore;
            private readonly CryptoCurrencyWallet.SavedCryptoCurrencyWallet savedWallet;

            /// <summary>
            /// Each nested Saved object is built from its subsystem when Save is called. The camera
            /// snapshot is built without an argument.
            /// </summary>
            public SavedGame(GameController gameController) {
                savedInterlocking = new Interlocking.SavedInterlocking(gameController.Interlocking);
                savedTrainController = new TrainController.SavedTrainController(gameController.TrainController);
                savedLevelController = new LevelController.SavedLevelController(gameController.LevelController);                
                savedContractController = new ContractController.SavedContractController(gameController.ContractController);
                savedTimeController = new TimeController.SavedTimeController(gameController.TimeController);
                savedTimetable = new Timetable.SavedTimetable(gameController.Timetable);
                savedNodeRepository = new NodeRepository.SavedNodeRepository(NodeRepository);
                savedBuyController = new BuyController.SavedBuyController(gameController.BuyController);
                savedSchedulerTrainRepository = new ScheduledTrainRepository.SavedScheduledTrainRepository(ScheduledTrainRepository);
                savedBoardCamera = new BoardCamera.SavedBoardCamera();
                savedAnalyticsController = new AnalyticsController.SavedAnalyticsController(gameController.AnalyticsController);
                savedDecreasingScore = new DecreasingScore.SavedDecreasingScore(gameController.DecreasingScore);
                savedWallet = new CryptoCurrencyWallet.SavedCryptoCurrencyWallet(gameController.LevelController.Wallet);
            }

            /// <summary>
            /// Order follows the dependencies the arguments show. Scheduled trains are restored
            /// with the contract controller, so contracts come first. Contract prototypes need both
            /// contracts and trains, so they follow the train controller. The wallet is reached
            /// through the level controller, which is restored first.
            /// </summary>
            public void Load(GameController gameController) {
                savedLevelController.Load(gameController.LevelController);               
                savedInterlocking.Load(gameController.Interlocking);
                savedTimeController.Load(gameController.TimeController);
                savedContractController.Load(gameController.ContractController);
                savedSchedulerTrainRepository.Load(ScheduledTrainRepository, gameController.ContractController);
                savedTrainController.Load(gameController.TrainController);
                savedContractController.LoadPrototypes(gameController.ContractController, gameController.TrainController);
                savedTimetable.Load(gameController.Timetable);
                savedNodeRepository.Load(NodeRepository);
                savedBuyController.Load(gameController.BuyController);
                savedBoardCamera.Load();
                savedAnalyticsController.Load(gameController.AnalyticsController);
                savedDecreasingScore.Load(gameController.DecreasingScore);
                savedWallet.Load(gameController.LevelController.Wallet);
            }
        }

        /// <summary>
        /// Restricts the types that may be read from a saved game file.
        /// </summary>
        private sealed class SavedGameBinder : SerializationBinder {
            /// <summary>
            /// Tries the assembly-qualified name first, then the bare name in the game's assembly.
            /// An unresolved or refused type throws, which stops the whole load.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName) {
                var type = Type.GetType($"{typeName}, {assemblyName}") ?? typeof(GameController).Assembly.GetType(typeName);
                if (type == null || !IsAllowed(type))
                    throw new SerializationException($"Type {typeName} is not allowed in a saved game.");
                return type;
            }

            /// <summary>
            /// Arrays are judged by element type, e.g. int[][] by int. Delegates and types whose
            /// names contain Delegate or start with Comparison are refused even in the game
            /// assembly, because that check comes first. Generic types need every type argument
            /// allowed, e.g. Dictionary&lt;string, int&gt; passes via System and
            /// System.Collections.Generic. Otherwise only the game assembly and the System,
            /// System.Collections.Generic and UnityEngine namespaces pass; a type without a
            /// namespace is refused.
            /// </summary>
            private static bool IsAllowed(Type type) {
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                if (typeof(Delegate).IsAssignableFrom(type) || type.Name.Contains("Delegate") || type.Name.StartsWith("Comparison"))
                    return false;
                if (type.IsGenericType && !type.GetGenericArguments().All(IsAllowed))
                    return false;
                if (type.Assembly == typeof(GameController).Assembly)
                    return true;
                var typeNamespace = type.Namespace ?? string.Empty;
                return typeNamespace == "System" || typeNamespace == "System.Collections.Generic" || typeNamespace.StartsWith("UnityEngine");
            }
        }

        /// <summary>
        /// Building and Buying are entered with time stopped; Routing is the normal running mode.
        /// </summary>
        private enum GameMode {
            Routing,
            Building,
            Buying
        }

        /// <summary>
        /// This method is called before assembly reload triggered, for example, by modifying scripts.
        /// </summary>
        public void OnBeforeAssemblyReload() {
            // Saves to the "redeploy" slot before clearing, so the state survives the reload and
            // OnAfterAssemblyReload can read it back.
            Debug.Log("Before Assembly Reload");
            Save("redeploy");
            ClearBoard();
        }
        
        /// <summary>
        /// This method is called after assembly reload triggered, for example, by modifying scripts.
        /// <see cref="OnBeforeAssemblyReload"/>
        /// </summary>
        public void OnAfterAssemblyReload() {
            Load("redeploy");
            Debug.Log("After Assembly Reload");
        }

        /// <summary>
        /// Assigns new empty instances; any code still holding an old repository reference keeps
        /// the old object.
        /// </summary>
        public static void CreateRepositories() {
            NodeRepository = new NodeRepository();
            ScheduledTrainRepository = new ScheduledTrainRepository();
            StationRepository = new StationRepository();            
        }

        /// <summary>
        /// The board node is refreshed after Active is set, so its display matches the new state.
        /// </summary>
        public void ActivateNode(Node node) {
            node.Active = true;
            node.GetBoardNode().Refresh();
        }

        /// <summary>
        /// Tries to spawn a free locomotive on a shunting track found next to provided track in given direction.
        /// </summary>
        /// <param name="nextTo">Track next to which the shunting track is searched</param>
        /// <param name="inDirection">Direction in which the shunting track is searched</param>
        /// <returns>Generated free locomotive or null if no suitable shunting track was found</returns>
        public Train.Train SpawnFreeLocomotive(Track nextTo, RailroadDirection inDirection) {
            // Searches from the neighbour on the given side, e.g. East uses nextTo.East. Among the
            // reachable non-shunting destinations, the first track with shunting semaphores at
            // both ends is taken.
            var node = inDirection == RailroadDirection.East ? nextTo.East : nextTo.West;
            var track = Interlocking.GetPossibleDestinations(node, shunting: false).OfType<Track>().FirstOrDefault(t => {
                var east = t.East as Semaphore;
                if (east == null || !east.IsShunting) return false;
                var west = t.West as Semaphore;
                if (west == null || !west.IsShunting) return false;
                return true;
            });
            if (track == null) {
                Debug.Log($"Unable to find unique shunting track for {nextTo}");
                return null;
            }

            // The locomotive gets the opposite of the search direction, e.g. West when searching
            // East.
            return TrainController.SpawnFreeLocomotive(track, inDirection.Opposite());
        }
    }
}
