/*
 * Builds the Main scene in code: a camera, the event system and event manager, a set of
 * controllers, the board, grid and input roots, a HUD canvas and a holder of templates. Build
 * creates each root inactive, adds components, sets colors, assembles the board and HUD templates
 * and the live HUD, then assigns every cross-reference between the scripts. Only then are the
 * roots activated one by one, so each script wakes with its fields already set, in the order of
 * those SetActive calls. The helpers at the end make named children, triggers, texts and buttons,
 * and bind template buttons to their clone's own component through ClickHook.
 */
using Game;
using Game.Board;
using Game.Board.Build;
using Game.Contract;
using Game.Hud;
using Game.Hud.Menu;
using Game.Railroad;
using Game.Schedule;
using Game.Score;
using Game.Time;
using InputControl;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Scenes
{
    /// <summary>
    /// The "Main" scene built in code; SceneManager.LoadScene("Main") calls Build. Every root is made
    /// inactive, filled and wired, then activated in the order the scripts' Awake calls need. The
    /// prefabs are templates under one inactive holder: they never Awake, their clones do.
    /// </summary>
    public static class MainScene
    {
        public static void Build()
        {
            // NameToLayer gives -1 when the project's layer settings have no layer of that name.
            // The board layer goes on semaphores, switches, auto-block meshes and train meshes;
            // the grid layer goes on grid cells only.
            var boardLayer = LayerMask.NameToLayer("ActiveBoardElement");
            var gridLayer = LayerMask.NameToLayer("BuildGrid");

            // Each root starts inactive, so the components added below neither Awake nor OnEnable
            // until the SetActive calls at the end of Build; their children keep activeSelf true
            // and wake together with their root.
            var cameraRoot = Root("Main Camera");
            var eventSystemRoot = Root("EventSystem");
            var eventManagerRoot = Root("EventManager");
            var controllers = Root("Controllers");
            var boardRoot = Root("Game Board");
            var gridRoot = Root("Game Grid");
            var inputRoot = Root("Input");
            var canvasRoot = UiRoot("Canvas");
            var prefabs = Root("Prefabs");

            // Camera: orthographic, looking down on the X-Z board plane.
            var camera = cameraRoot.AddComponent<Camera>();
            // orthographicSize is half the visible height in world units: 500 shows 1000 units
            // from top to bottom, with the width following the screen's aspect ratio.
            camera.orthographic = true;
            camera.orthographicSize = 500;
            cameraRoot.tag = "MainCamera";
            cameraRoot.transform.position = new Vector3(0, 100, 0);
            // Euler(90, 0, 0) turns the camera's forward axis from +Z to -Y and its up axis to +Z,
            // so from a height of 100 it looks straight down on the board with +Z toward the top
            // of the screen.
            cameraRoot.transform.rotation = Quaternion.Euler(90, 0, 0);
            var boardCamera = cameraRoot.AddComponent<BoardCamera>();
            boardCamera.moveSpeedMinZoom = 500;
            boardCamera.moveSpeedMaxZoom = 2000;

            // The EventSystem with its StandaloneInputModule feeds pointer input to the
            // GraphicRaycasters below; without it no HUD button gets a click.
            eventSystemRoot.AddComponent<EventSystem>();
            eventSystemRoot.AddComponent<StandaloneInputModule>();
            eventManagerRoot.AddComponent<EventManager>();

            // Controllers, one GameObject each.
            var gameController = Child(controllers, "GameController").AddComponent<GameController>();
            var levelController = Child(controllers, "LevelController").AddComponent<LevelController>();
            var timeController = Child(controllers, "TimeController").AddComponent<TimeController>();
            var trainController = Child(controllers, "TrainController").AddComponent<TrainController>();
            var routingController = Child(controllers, "RoutingController").AddComponent<RoutingController>();
            var buyController = Child(controllers, "BuyController").AddComponent<BuyController>();
            var interlocking = Child(controllers, "Interlocking").AddComponent<Interlocking>();
            var timetable = Child(controllers, "Timetable").AddComponent<Timetable>();
            var contractController = Child(controllers, "ContractController").AddComponent<ContractController>();
            var researchController = Child(controllers, "ResearchController").AddComponent<ResearchController>();
            var manualRoutingController = Child(controllers, "ManualRoutingController").AddComponent<ManualRoutingController>();
            var analyticsController = Child(controllers, "AnalyticsController").AddComponent<AnalyticsController>();
            var decreasingScore = Child(controllers, "DecreasingScore").AddComponent<DecreasingScore>();
            var wallet = Child(controllers, "CryptoCurrencyWallet").AddComponent<CryptoCurrencyWallet>();
            var cameraController = Child(controllers, "CameraController").AddComponent<CameraController>();
            // Colors sits under the controllers root, so it wakes with them and before the board
            // root, as the activation order at the end needs.
            var colors = Child(controllers, "Colors").AddComponent<Colors>();
            var gridColors = Child(controllers, "GridColors").AddComponent<GridColors>();

            var gameBoard = boardRoot.AddComponent<GameBoard>();
            var gameGrid = gridRoot.AddComponent<GameGrid>();

            var inputController = inputRoot.AddComponent<InputController>();
            var autoRoutingInput = Child(inputRoot, "AutoRoutingInputController").AddComponent<AutoRoutingInputController>();
            var manualRoutingInput = Child(inputRoot, "ManualRoutingInputController").AddComponent<ManualRoutingInputController>();
            var buildInput = Child(inputRoot, "BuildInputController").AddComponent<BuildInputController>();

            // The Canvas root already has a RectTransform from UiRoot; its GraphicRaycaster is
            // what lets the EventSystem find the HUD buttons under it.
            canvasRoot.AddComponent<Canvas>();
            canvasRoot.AddComponent<GraphicRaycaster>();

            // Shared tints for board and HUD; GridColors below does the same for the build grid,
            // and its highlight, possible-build and selected tones equal HighlightedColor,
            // PossibleBuildColor and SemaphoreSelectedColor here.
            colors.DefaultColor = new Color(0.85f, 0.85f, 0.85f);
            colors.PossibleColor = new Color(0.3f, 0.6f, 1f);
            colors.HighlightedColor = new Color(1f, 1f, 0.3f);
            colors.OccupiedColor = new Color(1f, 0.25f, 0.25f);
            colors.AllocatedColor = new Color(0.25f, 0.85f, 0.25f);
            colors.ShuntingColor = new Color(1f, 0.6f, 0.1f);
            colors.SemaphoreSelectedColor = new Color(0.2f, 1f, 1f);
            colors.NonActiveColor = new Color(0.35f, 0.35f, 0.35f);
            colors.PossibleBuildColor = new Color(0.7f, 0.4f, 1f);
            colors.LocomotiveColor = new Color(0.9f, 0.1f, 0.5f);
            colors.PassangerCarColor = new Color(0.1f, 0.4f, 0.9f);
            colors.CargoCarColor = new Color(0.55f, 0.35f, 0.15f);
            // Resources.Load returns null when no sprite exists at that path under a Resources
            // folder.
            colors.SelectedMenuButton = Resources.Load<Sprite>("Sprites/button-active");
            colors.NormalMenuButton = Resources.Load<Sprite>("Sprites/button");

            gridColors.DefaultColor = new Color(0.1f, 0.1f, 0.1f);
            gridColors.WallColor = new Color(0.3f, 0.3f, 0.3f);
            gridColors.TrackColor = new Color(0.8f, 0.8f, 0.8f);
            gridColors.HighlighColor = new Color(1f, 1f, 0.3f);
            gridColors.PossibleBuildColor = new Color(0.7f, 0.4f, 1f);
            gridColors.SelectedColor = new Color(0.2f, 1f, 1f);

            // Board prefabs.
            var trackRoot = Child(prefabs, "BoardTrack");
            // Each template is a child of the inactive Prefabs root with its own activeSelf left
            // true, so it never wakes in this scene while copies of it can.
            Kinematic(trackRoot);
            var trackMeshObject = Child(trackRoot, "TrackMesh");
            // The mesh child gets a kinematic Rigidbody of its own, so its TrackMesh script
            // receives trigger and mouse callbacks itself rather than through the track root.
            Kinematic(trackMeshObject);
            trackMeshObject.AddComponent<TrackMesh>();
            WorldText(trackRoot, "PlatformNumber");
            var trackPrefab = trackRoot.AddComponent<BoardTrack>();

            var semaphoreRoot = Child(prefabs, "BoardSemaphore");
            semaphoreRoot.layer = boardLayer;
            // The sprite sits 24 units beside the grid point; the collider covers the point itself.
            Box(semaphoreRoot, new Vector3(24, 0, 0), new Vector3(48, 1, 48));
            var semaphorePrefab = semaphoreRoot.AddComponent<BoardSemaphore>();

            var switchRoot = Child(prefabs, "BoardSwitch");
            switchRoot.layer = boardLayer;
            // The switch keeps this height as its elevation above the tracks.
            switchRoot.transform.position = new Vector3(0, 0.1f, 0);
            // Centered on the switch point, the 48 by 48 box spans local X and Z from -24 to 24,
            // one unit high.
            Box(switchRoot, Vector3.zero, new Vector3(48, 1, 48));
            var switchTracks = Child(switchRoot, "Tracks");
            // The Tracks child starts with an empty MeshFilter and a MeshRenderer; no mesh or
            // material is set in this method.
            switchTracks.AddComponent<MeshFilter>();
            switchTracks.AddComponent<MeshRenderer>();
            var switchPrefab = switchRoot.AddComponent<BoardSwitch>();

            var autoBlockRoot = Child(prefabs, "BoardAutoBlock");
            Kinematic(autoBlockRoot);
            var autoBlockMeshObject = Child(autoBlockRoot, "AutoBlockMesh");
            autoBlockMeshObject.layer = boardLayer;
            // A zero center and zero size leave this trigger covering no area as it is created.
            Box(autoBlockMeshObject, Vector3.zero, Vector3.zero);
            var autoBlockMesh = autoBlockMeshObject.AddComponent<AutoBlockMesh>();
            var arrow1 = Child(autoBlockRoot, "DirectionArrow1").AddComponent<SpriteRenderer>();
            var arrow2 = Child(autoBlockRoot, "DirectionArrow2").AddComponent<SpriteRenderer>();
            // The info panel does not sit under the HUD Canvas, so it gets a Canvas and a
            // GraphicRaycaster of its own for its button to be drawn and clicked.
            var infoPanel = UiChild(autoBlockRoot, "InfoPanel");
            infoPanel.AddComponent<Canvas>();
            infoPanel.AddComponent<GraphicRaycaster>();
            // A null handler leaves the button with no listener at build time; the Hook call below
            // binds it for each copy instead. Its caption starts as 0.
            var infoButton = NewButton(infoPanel, "Trains", "0", null);
            var autoBlockPrefab = autoBlockRoot.AddComponent<BoardAutoBlock>();
            // These references point inside the template's own hierarchy, so Instantiate redirects
            // each of them to the matching object of every copy.
            autoBlockPrefab.AutoBlockMesh = autoBlockMesh;
            autoBlockPrefab.DirectionArrow1 = arrow1;
            autoBlockPrefab.DirectionArrow2 = arrow2;
            autoBlockPrefab.InfoPanel = infoPanel;
            autoBlockPrefab.InfoPanelText = Label(infoButton);
            // nameof keeps this binding in step with a rename of TrainInfoClicked; ClickHook looks
            // the method up by reflection in the copy's Awake, and GetMethod(string) finds public
            // methods only.
            Hook(infoButton, autoBlockPrefab, nameof(BoardAutoBlock.TrainInfoClicked));

            var stationSignRoot = Child(prefabs, "StationSign");
            WorldText(stationSignRoot, "Name");
            var stationSignPrefab = stationSignRoot.AddComponent<StationSign>();

            var dialogRoot = Child(prefabs, "BoardDialog");
            // One unit above the board plane and above a switch's 0.1, the dialog is nearer the
            // camera that looks down from a height of 100.
            dialogRoot.transform.position = new Vector3(0, 1, 0);
            var dialogPrefab = dialogRoot.AddComponent<BoardDialog>();
            dialogPrefab.SpriteRenderer = Child(dialogRoot, "Bubble").AddComponent<SpriteRenderer>();
            dialogPrefab.DialogText = WorldText(dialogRoot, "Text");

            var trainRoot = Child(prefabs, "BoardTrain");
            var trainMeshObject = Child(trainRoot, "TrainMesh");
            trainMeshObject.layer = boardLayer;
            // Like the track mesh, the train mesh carries both the board layer and its own
            // kinematic Rigidbody, so it is the part of a train that gets hits.
            Kinematic(trainMeshObject);
            trainMeshObject.AddComponent<TrainMesh>();
            WorldText(trainRoot, "ReportingNumber");
            var trainPrefab = trainRoot.AddComponent<BoardTrain>();

            var cellRoot = Child(prefabs, "GridCell");
            cellRoot.layer = gridLayer;
            var cellRenderer = cellRoot.AddComponent<MeshRenderer>();
            // The trigger is one board cell wide and deep, ScaleRatioX by ScaleRatioY, and has
            // zero height.
            Box(cellRoot, Vector3.zero, new Vector3(GameBoard.ScaleRatioX, 0, GameBoard.ScaleRatioY));
            var cellPrefab = cellRoot.AddComponent<GridCell>();
            cellPrefab.MeshRenderer = cellRenderer;
            cellPrefab.DebugText = WorldText(cellRoot, "DebugText");

            // HUD prefabs.
            var destinationRoot = UiChild(prefabs, "Destination");
            // HUD templates are UI objects with RectTransforms, and their texts start empty.
            var destinationPrefab = destinationRoot.AddComponent<Destination>();
            destinationPrefab.destination = NewText(destinationRoot, "Station", "");
            destinationPrefab.time = NewText(destinationRoot, "Time", "");
            UiChild(destinationRoot, "Separator").AddComponent<Image>();

            var contractItemRoot = UiChild(prefabs, "ContractsPanelItem");
            var contractItem = contractItemRoot.AddComponent<ContractsPanelItem>();
            contractItem.Title = NewText(contractItemRoot, "Title", "");
            contractItem.Price = NewText(contractItemRoot, "Price", "");
            contractItem.Type = NewText(contractItemRoot, "Type", "");
            contractItem.Destinations = UiChild(contractItemRoot, "Destinations");
            contractItem.RejectButton = NewButton(contractItemRoot, "Reject", "Reject", null);
            // Both buttons target this template's ContractsPanelItem; in a copy each ClickHook's
            // Target is redirected to the copy's own item, so Reject and Detail act on that row.
            Hook(contractItem.RejectButton, contractItem, nameof(ContractsPanelItem.Reject));
            Hook(NewButton(contractItemRoot, "Detail", "Detail", null), contractItem, nameof(ContractsPanelItem.ShowDetail));

            var researchItemRoot = UiChild(prefabs, "ResearchPanelItem");
            var researchItem = researchItemRoot.AddComponent<ResearchPanelItem>();
            researchItem.Title = NewText(researchItemRoot, "Title", "");
            researchItem.Description = NewText(researchItemRoot, "Description", "");
            researchItem.ProgressText = NewText(researchItemRoot, "Progress", "");
            researchItem.Slider = UiChild(researchItemRoot, "Slider").AddComponent<Slider>();
            researchItem.ResearchButton = NewButton(researchItemRoot, "Research", "Research", null);
            Hook(researchItem.ResearchButton, researchItem, nameof(ResearchPanelItem.ReseachButtonClicked));

            var trainItemRoot = UiChild(prefabs, "TrainsPanelItem");
            var trainItem = trainItemRoot.AddComponent<TrainsPanelItem>();
            var trainItemButton = NewButton(trainItemRoot, "Train", "", null);
            // The train button's caption is the reporting number; Label fetches the text that
            // NewButton made as the button's first child.
            trainItem.ReportingNumber = Label(trainItemButton);
            trainItem.Destination = NewText(trainItemRoot, "Destination", "");
            trainItem.Velocity = NewText(trainItemRoot, "Velocity", "");
            Hook(trainItemButton, trainItem, nameof(TrainsPanelItem.OnClick));

            // HUD: time, timetable and score.
            var timeInfoRoot = UiChild(canvasRoot, "TimeInfo");
            // Canvas objects are used as built, not copied, so plain AddListener calls with method
            // groups work for them. TimeInfo keeps only each speed button's Image, while the
            // clicks go straight to TimeController.
            var timeInfo = timeInfoRoot.AddComponent<TimeInfo>();
            timeInfo.Colors = colors;
            timeInfo.timeText = NewText(timeInfoRoot, "Time", "");
            timeInfo.timeNormal = NewButton(timeInfoRoot, ">", ">", timeController.TimeNormal).image;
            timeInfo.timeFast = NewButton(timeInfoRoot, ">>", ">>", timeController.TimeFast).image;
            timeInfo.timeFaster = NewButton(timeInfoRoot, ">>>", ">>>", timeController.TimeFaster).image;

            var timetableInfoText = NewText(canvasRoot, "TimetableInfo", "");
            // NewText returns the text component, and TimetableInfo is added beside it on the same
            // object.
            var timetableInfo = timetableInfoText.gameObject.AddComponent<TimetableInfo>();
            timetableInfo.Text = timetableInfoText;

            var scoreInfoRoot = UiChild(canvasRoot, "ScoreInfo");
            scoreInfoRoot.AddComponent<CanvasGroup>();
            var scoreInfo = scoreInfoRoot.AddComponent<ScoreInfo>();
            scoreInfo.ScoreText = NewText(scoreInfoRoot, "Score", "");

            var scoreMessageRoot = UiChild(canvasRoot, "ScoreMessage");
            scoreMessageRoot.AddComponent<CanvasGroup>();
            // Clickable turns the whole ScoreMessage object into a button with its Image as the
            // background, so a click anywhere on it calls OpenTrainDetail.
            var scoreMessageButton = Clickable(scoreMessageRoot);
            var scoreMessagePanel = scoreMessageRoot.AddComponent<ScoreMessagePanel>();
            scoreMessagePanel.ScoreMessage = NewText(scoreMessageRoot, "Message", "");
            scoreMessageButton.onClick.AddListener(scoreMessagePanel.OpenTrainDetail);
            scoreInfo.ScoreMessagePanel = scoreMessagePanel;

            // HUD: menu buttons; Buy, Build, Research and Finance each sit in their own container,
            // which GameButtons hides in Awake.
            var gameButtonsRoot = UiChild(canvasRoot, "GameButtons");
            var gameButtons = gameButtonsRoot.AddComponent<GameButtons>();
            gameButtons.BuyButton = NewButton(UiChild(gameButtonsRoot, "BuyGroup"), "Buy", "Buy", gameButtons.BuyClicked);
            gameButtons.BuildButton = NewButton(UiChild(gameButtonsRoot, "BuildGroup"), "Build", "Build", gameButtons.BuildClicked);
            gameButtons.ResearchButton = NewButton(UiChild(gameButtonsRoot, "ResearchGroup"), "Research", "Research", gameButtons.ResearchClicked);
            gameButtons.FinanceButton = NewButton(UiChild(gameButtonsRoot, "FinanceGroup"), "Finance", "Finance", null);
            // Contracts and Trains sit directly under GameButtons, outside any group, so hiding
            // the groups leaves these two visible. FinanceButton above gets no listener.
            gameButtons.ContractsButton = NewButton(gameButtonsRoot, "Contracts", "Contracts", gameButtons.ContractsClicked);
            gameButtons.TrainsButton = NewButton(gameButtonsRoot, "Trains", "Trains", gameButtons.TrainsClicked);

            // SecondaryButtons holds the build and buy rows; each row reaches GameButtons both as
            // its script and as a CanvasGroup added further down.
            var secondaryButtons = UiChild(gameButtonsRoot, "SecondaryButtons");
            var buildButtonsRoot = UiChild(secondaryButtons, "BuildButtons");
            var buildButtons = buildButtonsRoot.AddComponent<BuildButtons>();
            buildButtons.GameGrid = gameGrid;
            buildButtons.Colors = colors;
            buildButtons.BuildTrackButton = NewButton(buildButtonsRoot, "Track", "Track", buildButtons.BuildTrack);
            buildButtons.BuildSemaphoreButton = NewButton(buildButtonsRoot, "Semaphore", "Semaphore", buildButtons.BuildSemaphore);
            buildButtons.BuildShuntingSemaphoreButton = NewButton(buildButtonsRoot, "ShuntingSemaphore", "Shunting", buildButtons.BuildShuntingSemaphore);
            buildButtons.BuldozeButton = NewButton(buildButtonsRoot, "Bulldoze", "Bulldoze", buildButtons.Buldoze);
            var buyButtonsRoot = UiChild(secondaryButtons, "BuyButtons");
            var buyButtons = buyButtonsRoot.AddComponent<BuyButtons>();
            buyButtons.Colors = colors;
            buyButtons.BuyController = buyController;
            buyButtons.BuyPlatformButton = NewButton(buyButtonsRoot, "Platform", "Platform", buyButtons.BuyPlatform);

            gameButtons.GameController = gameController;
            gameButtons.LevelController = levelController;
            gameButtons.Colors = colors;
            // The CanvasGroups are added to the row objects after their buttons exist and are
            // handed over as BuildButtonsPanel and BuyButtonsPanel.
            gameButtons.BuildButtonsPanel = buildButtonsRoot.AddComponent<CanvasGroup>();
            gameButtons.BuyButtonsPanel = buyButtonsRoot.AddComponent<CanvasGroup>();
            gameButtons.BuildButtons = buildButtons;
            gameButtons.BuyButtons = buyButtons;
            gameButtons.SecondaryButtonsPanel = secondaryButtons;

            // HUD: panels opened from the menu; they start closed.
            var researchPanelRoot = UiChild(canvasRoot, "ResearchPanel");
            // Being inactive, each of these panels runs its Awake and OnEnable only when first
            // shown, after all the wiring below is done.
            researchPanelRoot.SetActive(false);
            var researchPanel = researchPanelRoot.AddComponent<ResearchPanel>();
            researchPanel.ResearchController = researchController;
            researchPanel.ResearchPanelItemPrefab = researchItem;
            researchPanel.Content = UiChild(researchPanelRoot, "Content");
            // Every panel's close button calls GameButtons.CloseAll rather than hiding only its
            // own panel.
            NewButton(researchPanelRoot, "Close", "X", gameButtons.CloseAll);

            var contractsPanelRoot = UiChild(canvasRoot, "ContractsPanel");
            contractsPanelRoot.SetActive(false);
            var contractsPanel = contractsPanelRoot.AddComponent<ContractsPanel>();
            contractsPanel.ContractController = contractController;
            contractsPanel.ContractsPanelItem = contractItem;
            contractsPanel.DestinationPrefab = destinationPrefab;
            contractsPanel.ZeroText = NewText(contractsPanelRoot, "ZeroText", "");
            contractsPanel.Content = UiChild(contractsPanelRoot, "Content");
            var autoAcceptRoot = UiChild(contractsPanelRoot, "AutoAccept");
            var autoAccept = autoAcceptRoot.AddComponent<Toggle>();
            NewText(autoAcceptRoot, "Label", "Auto accept");
            // onValueChanged passes the new bool, but AutoAcceptContractsChanged takes no
            // argument, so the lambda drops it.
            autoAccept.onValueChanged.AddListener(isOn => contractsPanel.AutoAcceptContractsChanged());
            contractsPanel.AutoAcceptContracts = autoAccept;
            NewButton(contractsPanelRoot, "Close", "X", gameButtons.CloseAll);

            var trainsPanelRoot = UiChild(canvasRoot, "TrainsPanel");
            trainsPanelRoot.SetActive(false);
            var trainsPanel = trainsPanelRoot.AddComponent<TrainsPanel>();
            trainsPanel.TrainController = trainController;
            trainsPanel.CameraController = cameraController;
            trainsPanel.TrainsPanelItem = trainItem;
            // Each list has a zero text and a content object; the trains panel test counts rows as
            // children of AtSemaphore and JustArrived.
            trainsPanel.AtSemaphoreZeroText = NewText(trainsPanelRoot, "AtSemaphoreZeroText", "No trains waiting at semaphores.");
            trainsPanel.AtSemaphoreContent = UiChild(trainsPanelRoot, "AtSemaphore");
            trainsPanel.JustArrivedZeroText = NewText(trainsPanelRoot, "JustArrivedZeroText", "No trains just arrived.");
            trainsPanel.JustArriveContent = UiChild(trainsPanelRoot, "JustArrived");
            NewButton(trainsPanelRoot, "Close", "X", gameButtons.CloseAll);

            gameButtons.ResearchPanel = researchPanel;
            gameButtons.ContractsPanel = contractsPanel;
            gameButtons.TrainsPanel = trainsPanel;

            // HUD: detail panel with the train and contract views.
            var detailPanelRoot = UiChild(canvasRoot, "DetailPanel");
            var detailPanel = detailPanelRoot.AddComponent<DetailPanel>();

            var trainInfoRoot = UiChild(detailPanelRoot, "TrainInfo");
            // Each detail view gets a CanvasGroup for PanelStates to show and hide and an Animator
            // carrying the two panel states.
            PanelStates(trainInfoRoot.AddComponent<CanvasGroup>(), trainInfoRoot.AddComponent<Animator>());
            var trainInfo = trainInfoRoot.AddComponent<TrainInfo>();
            // DestinationLinePrefab takes the Destination template's GameObject, not its
            // Destination component.
            trainInfo.DestinationLinePrefab = destinationRoot;
            trainInfo.TrainController = trainController;
            trainInfo.GameController = gameController;
            trainInfo.TrainName = NewText(trainInfoRoot, "Name", "");
            trainInfo.Velocity = NewText(trainInfoRoot, "Velocity", "");
            trainInfo.Destinations = UiChild(trainInfoRoot, "Destinations");
            trainInfo.Detach = NewButton(trainInfoRoot, "Detach", "Detach", trainInfo.DeatachLocomotiveClicked);
            trainInfo.ShowContract = NewButton(trainInfoRoot, "Contract", "Contract", detailPanel.ShowContractForDisplayedTrain);
            trainInfo.ChangeDirection = NewButton(trainInfoRoot, "Reverse", "Reverse", trainInfo.ChangeDirectionClicked);
            // TrainInfo keeps only the caption text of the ConvertInfo button, whose click calls
            // ConvertToClicked.
            trainInfo.ConvertInfo = Label(NewButton(trainInfoRoot, "ConvertInfo", "", trainInfo.ConvertToClicked));

            var contractDetailsRoot = UiChild(detailPanelRoot, "ContractDetails");
            PanelStates(contractDetailsRoot.AddComponent<CanvasGroup>(), contractDetailsRoot.AddComponent<Animator>());
            var contractDetails = contractDetailsRoot.AddComponent<ContractDetails>();
            contractDetails.DestinationLinePrefab = destinationRoot;
            contractDetails.ContractController = contractController;
            contractDetails.ContractName = NewText(contractDetailsRoot, "Name", "");
            contractDetails.TrainTypeText = NewText(contractDetailsRoot, "TrainType", "");
            contractDetails.CountText = NewText(contractDetailsRoot, "Count", "");
            contractDetails.PaymentText = NewText(contractDetailsRoot, "Payment", "");
            contractDetails.PenalizationsText = NewText(contractDetailsRoot, "Penalizations", "");
            contractDetails.StatusText = NewText(contractDetailsRoot, "Status", "");
            contractDetails.Destinations = UiChild(contractDetailsRoot, "Destinations");
            // Shown by ContractDetails while a NEW contract is on display.
            contractDetails.RunTrainPanel = UiChild(contractDetailsRoot, "RunTrain");
            // Its children are still created and wired below while it is inactive.
            contractDetails.RunTrainPanel.SetActive(false);
            contractDetails.Reject = NewButton(contractDetailsRoot, "Reject", "Reject", contractDetails.RejectContract);
            // Eight buttons, one per track slot: for i = 0 the object is Track1 with caption 1,
            // for i = 7 it is Track8 with caption 8.
            var trackButtons = new Button[8];
            for (var i = 0; i < trackButtons.Length; i++)
            {
                var trackButton = NewButton(contractDetails.RunTrainPanel, "Track" + (i + 1), (i + 1).ToString(), null);
                // trackButton is declared inside the loop body, so each lambda captures its own
                // button; capturing the loop variable i would give all eight listeners the final
                // value 8.
                trackButton.onClick.AddListener(() => contractDetails.ChooseTrack(trackButton));
                trackButtons[i] = trackButton;
            }

            // The fixed fields take the buttons in order, so ChooseTrack is always passed one of
            // these same eight objects.
            contractDetails.Track1 = trackButtons[0];
            contractDetails.Track2 = trackButtons[1];
            contractDetails.Track3 = trackButtons[2];
            contractDetails.Track4 = trackButtons[3];
            contractDetails.Track5 = trackButtons[4];
            contractDetails.Track6 = trackButtons[5];
            contractDetails.Track7 = trackButtons[6];
            contractDetails.Track8 = trackButtons[7];

            // The one DetailPanel is shared by the score message, contracts and trains panels, and
            // below by GameController and the routing input controllers.
            detailPanel.TrainInfo = trainInfo;
            detailPanel.ContractDetails = contractDetails;
            scoreMessagePanel.DetailPanel = detailPanel;
            contractsPanel.DetailPanel = detailPanel;
            trainsPanel.DetailPanel = detailPanel;

            // HUD: modal dialog and pause menu; both hide themselves in Awake.
            var modalRoot = UiChild(canvasRoot, "ModalDialog");
            var modalDialog = modalRoot.AddComponent<ModalDialog>();
            modalDialog.GameController = gameController;
            modalDialog.TimeController = timeController;
            modalDialog.TitleText = NewText(modalRoot, "Title", "");
            modalDialog.ContentText = NewText(modalRoot, "Content", "");
            // ModalDialog keeps Continue's caption, plus Skip's button and caption.
            modalDialog.ContinueButtonText = Label(NewButton(modalRoot, "Continue", "Continue", modalDialog.ContinueClicked));
            modalDialog.SkipButton = NewButton(modalRoot, "Skip", "Skip", modalDialog.SkipClicked);
            modalDialog.SkipButtonText = Label(modalDialog.SkipButton);

            var pauseRoot = UiChild(canvasRoot, "PauseMenu");
            var pauseController = pauseRoot.AddComponent<PauseController>();
            pauseController.TimeController = timeController;
            pauseController.GameController = gameController;
            NewButton(pauseRoot, "Resume", "Resume", pauseController.ClosePauseMenu);
            pauseController.SaveText = Label(NewButton(pauseRoot, "Save", "Save", pauseController.Save));
            pauseController.LoadButton = NewButton(pauseRoot, "Load", "Load", pauseController.Load);
            pauseController.LoadText = Label(pauseController.LoadButton);
            // LastSaved becomes the Load button's second child, after its caption, so Label's
            // GetChild(0) still reaches the caption; the Time text nests one level deeper, under
            // LastSaved.
            pauseController.LoadTextLast = NewText(pauseController.LoadButton.gameObject, "LastSaved", "Last saved:");
            pauseController.LastSavedTime = NewText(pauseController.LoadTextLast.gameObject, "Time", "none");
            NewButton(pauseRoot, "Quit", "Quit", pauseController.Quit);

            // Wiring of the scene objects.
            gameController.GameBoard = gameBoard;
            gameController.BoardDialogPrefab = dialogPrefab;
            gameController.DecreasingScore = decreasingScore;
            gameController.ModalDialog = modalDialog;
            gameController.LevelController = levelController;
            gameController.TimeController = timeController;
            gameController.TrainController = trainController;
            gameController.RoutingController = routingController;
            gameController.BuyController = buyController;
            gameController.Interlocking = interlocking;
            gameController.Timetable = timetable;
            gameController.GameGrid = gameGrid;
            gameController.ContractController = contractController;
            gameController.DetailPanel = detailPanel;
            gameController.TimetableInfo = timetableInfo;
            gameController.GameButtons = gameButtons;
            gameController.CameraController = cameraController;
            gameController.Colors = colors;
            gameController.AnalyticsController = analyticsController;

            // LevelController takes the widest set of references: board, grid, interlocking, both
            // scoring objects, timetable, input and camera.
            levelController.GameBoard = gameBoard;
            levelController.GameController = gameController;
            levelController.TimeController = timeController;
            levelController.TrainController = trainController;
            levelController.GameGrid = gameGrid;
            levelController.Interlocking = interlocking;
            levelController.DecreasingScore = decreasingScore;
            levelController.Wallet = wallet;
            levelController.Timetable = timetable;
            levelController.InputController = inputController;
            levelController.CameraController = cameraController;

            timeController.TimeInfo = timeInfo;

            trainController.Timetable = timetable;
            trainController.GameBoard = gameBoard;
            // TrainController gets the BoardTrain template, whose TrainMesh child already carries
            // the board layer and a kinematic body.
            trainController.TrainPrefab = trainPrefab;
            trainController.TimeController = timeController;
            trainController.ModalDialog = modalDialog;

            routingController.Interlocking = interlocking;

            buyController.GameBoard = gameBoard;
            buyController.CryptoCurrencyWallet = wallet;

            contractController.TimeController = timeController;
            contractController.TrainController = trainController;
            contractController.GameBoard = gameBoard;
            contractController.Timetable = timetable;
            contractController.ModalDialog = modalDialog;
            contractController.DetailPanel = detailPanel;

            analyticsController.TimeController = timeController;
            analyticsController.Wallet = wallet;
            analyticsController.ContractController = contractController;
            analyticsController.DecreasingScore = decreasingScore;

            // One ScoreInfo serves both scoring models; LevelController enables one of them.
            decreasingScore.ScoreInfo = scoreInfo;
            // The wallet also gets the ResearchController, which DecreasingScore does not.
            wallet.ScoreInfo = scoreInfo;
            wallet.ResearchController = researchController;

            cameraController.BoardCamera = boardCamera;
            cameraController.GameBoard = gameBoard;

            // GameGrid below gets this same BoardTrack template, so both draw from the one pool
            // that PooledObject creates lazily on that prefab.
            gameBoard.TrackPrefab = trackPrefab;
            gameBoard.SemaphorePrefab = semaphorePrefab;
            gameBoard.AutoBlockPrefab = autoBlockPrefab;
            gameBoard.SwitchPrefab = switchPrefab;
            gameBoard.StationSignPrefab = stationSignPrefab;

            gameGrid.GridColors = gridColors;
            gameGrid.GridCellPrefab = cellPrefab;
            gameGrid.BoardTrackPrefab = trackPrefab;
            gameGrid.GameBoard = gameBoard;

            inputController.GameController = gameController;
            inputController.GameButtons = gameButtons;
            inputController.TimeController = timeController;
            inputController.LevelController = levelController;
            inputController.PauseController = pauseController;
            inputController.ResearchController = researchController;

            autoRoutingInput.GameController = gameController;
            autoRoutingInput.TrainController = trainController;
            autoRoutingInput.DetailPanel = detailPanel;

            manualRoutingInput.GameController = gameController;
            manualRoutingInput.TrainController = trainController;
            manualRoutingInput.ManualRoutingController = manualRoutingController;
            manualRoutingInput.DetailPanel = detailPanel;

            // BuildInputController gets only the grid.
            buildInput.GameGrid = gameGrid;

            // Activation order: the EventManager before the controllers that subscribe in Awake,
            // the GameController (with Colors) before any board object, and the HUD last.
            // LevelController.Start then loads the level on the first frame. "Prefabs" stays
            // inactive.
            cameraRoot.SetActive(true);
            // SetActive(true) wakes a root and all its active children inside the call, so one
            // line's Awake calls finish before the next root starts.
            eventSystemRoot.SetActive(true);
            eventManagerRoot.SetActive(true);
            controllers.SetActive(true);
            boardRoot.SetActive(true);
            gridRoot.SetActive(true);
            inputRoot.SetActive(true);
            // The Canvas goes last; its closed panels still wait for their first showing, and
            // Prefabs is never activated, so the templates never wake.
            canvasRoot.SetActive(true);
        }

        private static GameObject Root(string name)
        {
            // Inactive from creation, so nothing added to it wakes until Build activates it.
            var gameObject = new GameObject(name);
            gameObject.SetActive(false);
            return gameObject;
        }

        private static GameObject UiRoot(string name)
        {
            var gameObject = new GameObject(name, typeof(RectTransform));
            gameObject.SetActive(false);
            return gameObject;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var gameObject = new GameObject(name);
            // worldPositionStays false keeps the new object's local position, rotation and scale
            // at identity under the parent instead of its world placement.
            gameObject.transform.SetParent(parent.transform, false);
            return gameObject;
        }

        private static GameObject UiChild(GameObject parent, string name)
        {
            // Created with a RectTransform, the object is a UI element from the start; unlike
            // Root, it stays active itself.
            var gameObject = new GameObject(name, typeof(RectTransform));
            gameObject.transform.SetParent(parent.transform, false);
            return gameObject;
        }

        private static void Kinematic(GameObject gameObject)
        {
            // Trigger and mouse callbacks reach a script only through a Rigidbody on its object.
            gameObject.AddComponent<Rigidbody>().isKinematic = true;
        }

        private static void Box(GameObject gameObject, Vector3 center, Vector3 size)
        {
            var box = gameObject.AddComponent<BoxCollider>();
            box.center = center;
            box.size = size;
            // As a trigger the box reports overlaps but never blocks or pushes other colliders.
            box.isTrigger = true;
        }

        private static TextMeshPro WorldText(GameObject parent, string name)
        {
            var textObject = Child(parent, name);
            // Lies flat on the board, facing the camera.
            textObject.transform.rotation = Quaternion.Euler(90, 0, 0);
            // The text child is named after the caller's name and returned for the caller to keep.
            return textObject.AddComponent<TextMeshPro>();
        }

        private static TextMeshProUGUI NewText(GameObject parent, string name, string text)
        {
            // The text component is added to a new UI child, so a button caption or panel label
            // never replaces the parent's own graphic.
            var textMesh = UiChild(parent, name).AddComponent<TextMeshProUGUI>();
            textMesh.text = text;
            return textMesh;
        }

        private static Button Clickable(GameObject gameObject)
        {
            var image = gameObject.AddComponent<Image>();
            var button = gameObject.AddComponent<Button>();
            // The Image becomes the button's target graphic, the one it tints for its normal,
            // pressed and disabled states.
            button.image = image;
            return button;
        }

        /// <summary>
        /// A button with an Image and its caption as the first child, a TextMeshProUGUI.
        /// </summary>
        private static Button NewButton(GameObject parent, string name, string caption, UnityAction onClick)
        {
            var button = Clickable(UiChild(parent, name));
            NewText(button.gameObject, "Label", caption);
            // Buttons made with null get their listener elsewhere, from Hook or a lambda, or none
            // at all.
            if (onClick != null)
            {
                button.onClick.AddListener(onClick);
            }

            return button;
        }

        /// <summary>
        /// A detail view's animator states: PanelMovesIn brings the view in; PanelMovesOut fades it out,
        /// not interactable, and ends with the Reset event. The view starts out.
        /// </summary>
        private static void PanelStates(CanvasGroup group, Animator animator)
        {
            void View(bool shown)
            {
                group.alpha = shown ? 1f : 0f;
                // Hidden means alpha 0 with interactable and blocksRaycasts off, so a faded view
                // neither shows nor takes clicks; shown turns all three back on.
                group.interactable = group.blocksRaycasts = shown;
            }

            animator.AddState("PanelMovesIn", 0.25f, () => View(true), null);
            animator.AddState("PanelMovesOut", 0.25f, () => View(false), "Reset");
            animator.Play("PanelMovesOut");
        }

        private static TextMeshProUGUI Label(Button button)
        {
            // GetChild(0) expects the caption as the first child, as NewButton makes it; a button
            // from Clickable alone has no children, and GetChild then throws.
            return button.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
        }

        /// <summary>
        /// Clicks on a template's button reach the clone's own component (see ClickHook).
        /// </summary>
        private static void Hook(Button button, MonoBehaviour target, string method)
        {
            // Target must lie in the button's own template hierarchy for Instantiate to redirect
            // it to the copy; a reference outside that hierarchy would stay on the template.
            var hook = button.gameObject.AddComponent<ClickHook>();
            hook.Button = button;
            hook.Target = target;
            hook.Method = method;
        }
    }
}
