// The host's part: builds the scene as the game's Unity scene holds it, with the real classes
// wired through their public fields.
using Game;
using Game.Board;
using Game.Board.Build;
using Game.Contract;
using Game.Hud;
using Game.Hud.Menu;
using Game.Railroad;
using Game.Schedule;
using Game.Time;
using InputControl;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Builds the game's objects in code, wires their public fields to one another and keeps the
    /// pieces that Commands reads and drives. Everything is finished in the constructor, so an
    /// instance is ready as soon as it is made.
    /// </summary>
    public class Scene
    {
        /// <summary>
        /// Maps each name given to ButtonOn or Register to its button; the "button" command looks
        /// names up here. A later registration under the same name replaces the earlier one.
        /// </summary>
        public readonly Dictionary<string, Button> Buttons = new Dictionary<string, Button>();

        /// <summary>
        /// These fields are filled once in the constructor and read by Commands.
        /// </summary>
        public GameController GameController;
        public LevelController LevelController;
        public TimeController TimeController;
        public TimeInfo TimeInfo;
        public TrainController TrainController;
        public GameBoard GameBoard;
        public GameGrid GameGrid;
        public Score Score;
        public ScoreMessagePanel ScoreMessagePanel;
        public ModalDialog ModalDialog;
        public TrainInfo TrainInfo;
        public ContractDetails ContractDetails;
        public ContractInfo ContractInfo;
        public TimetableInfo TimetableInfo;

        /// <summary>
        /// Parent of every scene object. It stays inactive until the last line of the constructor.
        /// </summary>
        private GameObject root;
        /// <summary>
        /// Parent of all templates. It is never activated, so the templates under it never wake.
        /// </summary>
        private GameObject prefabs;

        /// <summary>
        /// Everything is made under an inactive root and wired first, then woken at once, as Unity
        /// loads a scene.
        /// </summary>
        public Scene()
        {
            root = new GameObject("Scene");
            root.SetActive(false);
            // Prefabs are assets, not scene objects: they wait under an inactive parent.
            prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);

            // The "MainCamera" tag is what lets Camera.main find this camera, which Commands.Point
            // uses to map world points to the screen.
            var camera = Make<Camera>("Main Camera");
            camera.gameObject.tag = "MainCamera";
            var boardCamera = camera.gameObject.AddComponent<BoardCamera>();
            boardCamera.moveSpeedMinZoom = 1000;
            boardCamera.moveSpeedMaxZoom = 3000;

            // One shared Colors component, handed to TimeInfo, GameButtons, BuildButtons and
            // BuyButtons below; each value is RGB in the 0–1 range.
            var colors = Make<Colors>("Colors");
            colors.DefaultColor = new Color(0.8f, 0.8f, 0.8f);
            colors.PossibleColor = new Color(1, 1, 0);
            colors.HighlightedColor = new Color(1, 0.5f, 0);
            colors.OccupiedColor = new Color(1, 0, 0);
            colors.AllocatedColor = new Color(0, 1, 0);
            colors.ShuntingColor = new Color(0, 0, 1);
            colors.SemaphoreSelectedColor = new Color(0, 1, 1);
            colors.NonActiveColor = new Color(0.3f, 0.3f, 0.3f);
            colors.PossibleBuildColor = new Color(1, 0, 1);
            colors.LocomotiveColor = new Color(0.5f, 0, 0);
            colors.PassangerCarColor = new Color(0, 0.5f, 0);
            colors.CargoCarColor = new Color(0, 0, 0.5f);
            colors.SelectedButtonColor = new Color(0.5f, 0.5f, 1);

            Make<EventManager>("EventManager");
            var interlocking = Make<Interlocking>("Interlocking");
            // Tagged, and also wired directly into GameController, LevelController and the routing
            // controller below.
            interlocking.gameObject.tag = "Interlocking";
            var timetable = Make<Timetable>("Timetable");

            GameBoard = Make<GameBoard>("GameBoard");
            GameBoard.TrackPrefab = TrackPrefab();
            GameBoard.SemaphorePrefab = SemaphorePrefab();
            GameBoard.AutoBlockPrefab = AutoBlockPrefab();
            GameBoard.StationSignPrefab = Prefab<StationSign>("StationSign");
            // The station sign template gets a 3D text child named "Name".
            Text3D(GameBoard.StationSignPrefab.gameObject, "Name");

            GameGrid = Make<GameGrid>("GameGrid");
            GameGrid.GridColors = GameGrid.gameObject.AddComponent<GridColors>();
            GameGrid.GridColors.DefaultColor = new Color(0.1f, 0.1f, 0.1f);
            GameGrid.GridColors.WallColor = new Color(0.4f, 0.2f, 0);
            GameGrid.GridColors.TrackColor = new Color(0.8f, 0.8f, 0.8f);
            GameGrid.GridColors.HighlighColor = new Color(1, 0.5f, 0);
            GameGrid.GridColors.PossibleBuildColor = new Color(1, 0, 1);
            // The grid and the board share one track template object.
            GameGrid.GridCellPrefab = GridCellPrefab();
            GameGrid.BoardTrackPrefab = GameBoard.TrackPrefab;
            GameGrid.GameBoard = GameBoard;

            TimeController = Make<TimeController>("TimeController");
            TrainController = Make<TrainController>("TrainController");
            var routingController = Make<RoutingController>("RoutingController");
            var buyController = Make<BuyController>("BuyController");
            var contractController = Make<ContractController>("ContractController");
            LevelController = Make<LevelController>("LevelController");

            // All three input components sit on one object; InputController reaches the other two
            // through fields set near the end.
            var input = Make<InputController>("InputController");
            var routingInput = input.gameObject.AddComponent<RoutingInputController>();
            var buildInput = input.gameObject.AddComponent<BuildInputController>();

            // The HUD
            var canvas = new GameObject("Canvas");
            // Parent for the HUD objects: Make with a parent puts them here instead of under root.
            canvas.transform.SetParent(root.transform);

            GameController = Make<GameController>("GameController", canvas);
            // DetailPanel sits under GameController, and TrainInfo and ContractDetails sit under
            // DetailPanel. Deactivating a parent therefore hides its children too, as seen by
            // activeInHierarchy in Commands.
            var detailPanel = Make<DetailPanel>("DetailPanel", GameController.gameObject);
            TrainInfo = Make<TrainInfo>("TrainInfo", detailPanel.gameObject);
            ContractDetails = Make<ContractDetails>("ContractDetails", detailPanel.gameObject);
            TimetableInfo = Make<TimetableInfo>("TimetableInfo", GameController.gameObject);
            // This is the only text under TimetableInfo, so it is the one that Commands.Show
            // prints.
            Text(TimetableInfo.gameObject, "Text");

            TimeInfo = Make<TimeInfo>("TimeInfo", canvas);
            TimeInfo.Colors = colors;
            TimeInfo.timeText = Text(TimeInfo.gameObject, "Time");
            // Each time button is registered under its own name and calls the TimeController
            // method given.
            TimeInfo.timeNormal = ButtonOn(TimeInfo.gameObject, "TimeNormal", TimeController.TimeNormal).image;
            TimeInfo.timeFast = ButtonOn(TimeInfo.gameObject, "TimeFast", TimeController.TimeFast).image;
            TimeInfo.timeFaster = ButtonOn(TimeInfo.gameObject, "TimeFaster", TimeController.TimeFaster).image;

            ScoreMessagePanel = Make<ScoreMessagePanel>("ScoreMessagePanel", canvas);
            // The CanvasGroup is what Commands.Shown reads the alpha from.
            ScoreMessagePanel.gameObject.AddComponent<CanvasGroup>();
            ScoreMessagePanel.gameObject.AddComponent<RectTransform>();
            ScoreMessagePanel.ScoreMessage = Text(ScoreMessagePanel.gameObject, "Text");
            ScoreMessagePanel.DetailPanel = detailPanel;
            // The panel itself becomes a button, registered as "ScoreMessage", whose click opens
            // the train detail.
            Register("ScoreMessage", ScoreMessagePanel.gameObject.AddComponent<Button>(), ScoreMessagePanel.OpenTrainDetail);

            Score = Make<Score>("Score", canvas);
            Score.gameObject.AddComponent<CanvasGroup>();
            Score.ScoreText = Text(Score.gameObject, "Text");
            Score.ScoreMessagePanel = ScoreMessagePanel;
            Score.LevelController = LevelController;

            ModalDialog = Make<ModalDialog>("ModalDialog", canvas);
            ModalDialog.GameController = GameController;
            ModalDialog.TimeController = TimeController;
            ModalDialog.Text = Text(ModalDialog.gameObject, "Text");
            ButtonOn(ModalDialog.gameObject, "Continue", ModalDialog.ContinueClicked);
            ModalDialog.SkipButton = ButtonOn(ModalDialog.gameObject, "Skip", ModalDialog.SkipClicked);
            // The Skip label is a legacy UI Text on a child of the Skip button; Commands.Show
            // prints it.
            ModalDialog.SkipButtonText = Child(ModalDialog.SkipButton.gameObject, "Text").AddComponent<UnityEngine.UI.Text>();

            ContractInfo = Make<ContractInfo>("ContractInfo", canvas);
            ContractInfo.gameObject.AddComponent<CanvasGroup>();
            ContractInfo.DetailPanel = detailPanel;
            ContractInfo.ContractController = contractController;
            ContractInfo.ContractName = Text(ContractInfo.gameObject, "Name");
            ButtonOn(ContractInfo.gameObject, "OpenContract", ContractInfo.OpenPrototypeDetail);
            ButtonOn(ContractInfo.gameObject, "RejectContract", ContractInfo.RejectContract);

            // One Destination row template, shared by TrainInfo and ContractDetails.
            var destinationLine = DestinationLinePrefab();

            detailPanel.TrainInfo = TrainInfo;
            detailPanel.ContractDetails = ContractDetails;
            // TrainInfo starts hidden, so Commands.Show leaves it out until alpha is raised above
            // 0.
            Hidden(TrainInfo.gameObject.AddComponent<CanvasGroup>());
            TrainInfo.destinationLinePrefab = destinationLine;
            TrainInfo.GameController = GameController;
            TrainInfo.trainName = Text(TrainInfo.gameObject, "Name");
            TrainInfo.velocity = Text(TrainInfo.gameObject, "Velocity");
            TrainInfo.stop = Text(TrainInfo.gameObject, "Stop");
            TrainInfo.convertInfo = Text(TrainInfo.gameObject, "ConvertInfo");
            TrainInfo.destinations = Child(TrainInfo.gameObject, "Destinations");
            TrainInfo.detach = ButtonOn(TrainInfo.gameObject, "Detach", TrainController.DetachLocomotive);
            // the conversion text is the button's graphic
            Register("ConvertTo", TrainInfo.convertInfo.gameObject.AddComponent<Button>(), TrainInfo.ConvertToClicked);

            // ContractDetails starts hidden as well.
            Hidden(ContractDetails.gameObject.AddComponent<CanvasGroup>());
            ContractDetails.destinationLinePrefab = destinationLine;
            ContractDetails.ContractController = contractController;
            ContractDetails.ContractName = Text(ContractDetails.gameObject, "Name");
            ContractDetails.TrainTypeText = Text(ContractDetails.gameObject, "TrainType");
            ContractDetails.MaxSpeedText = Text(ContractDetails.gameObject, "MaxSpeed");
            ContractDetails.destinations = Child(ContractDetails.gameObject, "Destinations");
            ContractDetails.RunTrainPanel = Child(ContractDetails.gameObject, "RunTrainPanel");
            // The text is made under RunTrainPanel, not directly under ContractDetails.
            ContractDetails.UnalocatedText = Text(ContractDetails.RunTrainPanel, "Unallocated");
            ContractDetails.Reject = ButtonOn(ContractDetails.gameObject, "Reject", ContractDetails.RejectContract);
            // Six track buttons named Track1 to Track6 under RunTrainPanel, each registered under
            // its object name.
            var trackButtons = new Button[6];
            for (var i = 0; i < 6; i++)
            {
                // trackButton is declared inside the loop body, so each lambda keeps its own
                // button. Capturing i instead would see its final value of 6.
                var trackButton = trackButtons[i] = Child(ContractDetails.RunTrainPanel, "Track" + (i + 1)).AddComponent<Button>();
                trackButton.gameObject.AddComponent<Image>();
                Register(trackButton.gameObject.name, trackButton, () => ContractDetails.ChooseTrack(trackButton));
            }

            ContractDetails.Track1 = trackButtons[0];
            ContractDetails.Track2 = trackButtons[1];
            ContractDetails.Track3 = trackButtons[2];
            ContractDetails.Track4 = trackButtons[3];
            ContractDetails.Track5 = trackButtons[4];
            ContractDetails.Track6 = trackButtons[5];

            var gameButtons = Make<GameButtons>("GameButtons", canvas);
            var buildButtons = Make<BuildButtons>("BuildButtons", canvas);
            var buyButtons = Make<BuyButtons>("BuyButtons", canvas);
            gameButtons.GameController = GameController;
            gameButtons.LevelController = LevelController;
            gameButtons.Colors = colors;
            gameButtons.BuildButton = ButtonOn(gameButtons.gameObject, "Build", gameButtons.BuildClicked);
            gameButtons.BuyButton = ButtonOn(gameButtons.gameObject, "Buy", gameButtons.BuyClicked);
            // Hidden returns the group, so the Build and Buy panels start hidden while their
            // groups are assigned in the same line.
            gameButtons.BuildButtonsPanel = Hidden(buildButtons.gameObject.AddComponent<CanvasGroup>());
            gameButtons.BuyButtonsPanel = Hidden(buyButtons.gameObject.AddComponent<CanvasGroup>());
            gameButtons.BuildButtons = buildButtons;
            gameButtons.BuyButtons = buyButtons;
            buildButtons.GameGrid = GameGrid;
            buildButtons.Colors = colors;
            buildButtons.BuildTrackButton = ButtonOn(buildButtons.gameObject, "BuildTrack", buildButtons.BuildTrack);
            buildButtons.BuildSemaphoreButton = ButtonOn(buildButtons.gameObject, "BuildSemaphore", buildButtons.BuildSemaphore);
            buyButtons.Colors = colors;
            buyButtons.BuyController = buyController;
            buyButtons.BuyPlatformButton = ButtonOn(buyButtons.gameObject, "BuyPlatform", buyButtons.BuyPlatform);

            // The game's objects, wired to one another
            GameController.GameBoard = GameBoard;
            // The board dialog template is built here, alongside the rest of the GameController
            // wiring.
            GameController.BoardDialogPrefab = BoardDialogPrefab();
            GameController.Score = Score;
            GameController.ModalDialog = ModalDialog;
            GameController.LevelController = LevelController;
            GameController.TimeController = TimeController;
            GameController.TrainController = TrainController;
            GameController.RoutingController = routingController;
            GameController.BuyController = buyController;
            GameController.Interlocking = interlocking;
            GameController.Timetable = timetable;
            GameController.GameGrid = GameGrid;
            GameController.ContractController = contractController;

            LevelController.GameBoard = GameBoard;
            LevelController.GameController = GameController;
            LevelController.TimeController = TimeController;
            LevelController.TrainController = TrainController;
            LevelController.GameGrid = GameGrid;
            LevelController.Interlocking = interlocking;
            LevelController.Score = Score;
            LevelController.Timetable = timetable;
            LevelController.InputController = input;

            TimeController.TimeInfo = TimeInfo;
            TimeController.ModalDialog = ModalDialog;

            TrainController.Timetable = timetable;
            TrainController.Score = Score;
            TrainController.GameBoard = GameBoard;
            TrainController.TrainPrefab = TrainPrefab();
            TrainController.TimeController = TimeController;
            TrainController.TrainInfo = TrainInfo;

            routingController.Interlocking = interlocking;
            buyController.GameBoard = GameBoard;

            contractController.TimeController = TimeController;
            contractController.TrainController = TrainController;
            contractController.GameBoard = GameBoard;
            contractController.Timetable = timetable;
            contractController.LevelController = LevelController;

            input.TimeController = TimeController;
            input.RoutingInputController = routingInput;
            input.BuildInputController = buildInput;
            routingInput.GameController = GameController;
            routingInput.DetailPanel = detailPanel;
            buildInput.GameGrid = GameGrid;

            // Every component made above wakes together at this point. Wiring placed after this
            // line would not be in place when they wake.
            root.SetActive(true);
        }

        private T Make<T>(string name, GameObject parent = null) where T : Component
        {
            // With no parent the object goes under root.
            return Child(parent ?? root, name).AddComponent<T>();
        }

        private T Prefab<T>(string name) where T : Component
        {
            // Templates go under the inactive prefabs object.
            return Child(prefabs, name).AddComponent<T>();
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            // Passing false keeps the child's local position, rotation and scale unchanged under
            // its parent.
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        /// <summary>
        /// UI text, for HUD objects.
        /// </summary>
        private static TextMeshProUGUI Text(GameObject parent, string name)
        {
            return Child(parent, name).AddComponent<TextMeshProUGUI>();
        }

        /// <summary>
        /// World-space text for board objects; the MeshRenderer is added before the TextMeshPro
        /// component on the same child.
        /// </summary>
        private static TextMeshPro Text3D(GameObject parent, string name)
        {
            var text = Child(parent, name);
            text.AddComponent<MeshRenderer>();
            return text.AddComponent<TextMeshPro>();
        }

        /// <summary>
        /// Sets alpha to 0 and turns off raycasts and interaction. Commands.Shown treats alpha 0 as
        /// not shown.
        /// </summary>
        private static CanvasGroup Hidden(CanvasGroup canvasGroup)
        {
            canvasGroup.alpha = 0;
            canvasGroup.blocksRaycasts = false;
            canvasGroup.interactable = false;
            return canvasGroup;
        }

        private Button ButtonOn(GameObject parent, string name, UnityAction onClick)
        {
            // Each button gets an Image as well, on a child named after the button.
            var button = Child(parent, name).AddComponent<Button>();
            button.gameObject.AddComponent<Image>();
            // The child's name becomes the registry key, so the "button" command uses the same
            // name as the object.
            Register(name, button, onClick);
            return button;
        }

        private void Register(string name, Button button, UnityAction onClick)
        {
            // AddListener appends to the button's click listeners; the dictionary entry is
            // overwritten if the name already exists.
            button.onClick.AddListener(onClick);
            Buttons[name] = button;
        }

        private static GameObject MeshChild<T>(GameObject parent, string name) where T : Component
        {
            // A child with a mesh filter, a mesh renderer and the given component.
            var child = Child(parent, name);
            child.AddComponent<MeshFilter>();
            child.AddComponent<MeshRenderer>();
            child.AddComponent<T>();
            return child;
        }

        private BoardTrack TrackPrefab()
        {
            var track = Prefab<BoardTrack>("BoardTrack");
            MeshChild<TrackMesh>(track.gameObject, "TrackMesh");
            Text3D(track.gameObject, "PlatformText");
            return track;
        }

        private BoardSemaphore SemaphorePrefab()
        {
            var semaphore = Prefab<BoardSemaphore>("BoardSemaphore");
            // The semaphore is drawn with a sprite, and its box collider is what
            // Commands.BoxCenter aims at.
            semaphore.gameObject.AddComponent<SpriteRenderer>();
            var collider = semaphore.gameObject.AddComponent<BoxCollider>();
            collider.size = new Vector3(40, 0, 60);
            // All six sprite fields are given empty Sprite objects.
            semaphore.generalMainSemaphoreSprite = new Sprite();
            semaphore.levelOneMainSemaphoreSprite = new Sprite();
            semaphore.generalShuntingSemaphoreSprite = new Sprite();
            semaphore.levelOneShuntingSemaphoreSprite = new Sprite();
            semaphore.generalNotActingSemaphoreSprite = new Sprite();
            semaphore.levelOneNotActingSemaphoreSprite = new Sprite();
            return semaphore;
        }

        private BoardAutoBlock AutoBlockPrefab()
        {
            var autoBlock = Prefab<BoardAutoBlock>("BoardAutoBlock");
            MeshChild<AutoBlockMesh>(autoBlock.gameObject, "AutoBlockMesh");
            Text3D(autoBlock.gameObject, "DirectionText");
            // The auto block's train info template also sits under the inactive prefabs object,
            // with its own 3D text child.
            autoBlock.TrainInfoPrefab = Prefab<BoardAutoBlockTrainInfo>("BoardAutoBlockTrainInfo");
            Text3D(autoBlock.TrainInfoPrefab.gameObject, "Text");
            return autoBlock;
        }

        private BoardTrain TrainPrefab()
        {
            // TrainController spawns trains from this template. The TrainMesh child is the one
            // whose MeshCollider Commands.Point looks for.
            var train = Prefab<BoardTrain>("BoardTrain");
            MeshChild<TrainMesh>(train.gameObject, "TrainMesh");
            Text3D(train.gameObject, "Text");
            return train;
        }

        private BoardDialog BoardDialogPrefab()
        {
            var dialog = Prefab<BoardDialog>("BoardDialog");
            var line = Child(dialog.gameObject, "Line").AddComponent<LineRenderer>();
            // The line is given six fixed positions before any dialog is made from the template.
            line.positionCount = 6;
            line.SetPositions(new[]
            {
                Vector3.zero, new Vector3(60, 0, 250), Vector3.zero, Vector3.zero, Vector3.zero, new Vector3(0, 0, 250)
            });
            MeshChild<DialogMesh>(dialog.gameObject, "DialogMesh");
            Text3D(dialog.gameObject, "Text");
            return dialog;
        }

        private GridCell GridCellPrefab()
        {
            var cell = Prefab<GridCell>("GridCell");
            // The layer is looked up by its name.
            cell.gameObject.layer = LayerMask.NameToLayer("BuildGrid");
            // The cell's box collider is what Commands.BoxCenter aims at for "point cell row
            // column".
            cell.gameObject.AddComponent<BoxCollider>().size = new Vector3(96, 0, 96);
            cell.gameObject.AddComponent<MeshFilter>();
            cell.MeshRenderer = cell.gameObject.AddComponent<MeshRenderer>();
            cell.DebugText = Text3D(cell.gameObject, "DebugText");
            return cell;
        }

        private GameObject DestinationLinePrefab()
        {
            // Each row has a Destination and a Time text, in that order, which is the order
            // Commands.Lines prints them, plus a Separator child.
            var line = Prefab<Destination>("Destination").gameObject;
            Text(line, "Destination");
            Text(line, "Time");
            Child(line, "Separator");
            return line;
        }
    }
}
