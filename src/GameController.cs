/*
 * Central MonoBehaviour that ties the board, HUD and controllers together. It owns the static
 * node, scheduled-train and station repositories, and sends node clicks to routing or buying
 * depending on the current mode. Each frame it updates the score clock and the remaining-train
 * count, and checks for game over and level completion, opening modal dialogs for those results.
 * Switching to build or buy mode stops time, and switching back restores routing and normal time.
 * Saving writes a SavedGame snapshot of every controller and repository with BinaryFormatter.
 * Loading first recreates the repositories and then restores the snapshot into them in a fixed
 * order.
 */
using System;
using System.IO;
using System.Linq;
using Game.Board.Build;
using Game.Contract;
using Game.Hud;
using Game.Hud.Menu;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using UnityEngine;
using UnityEngine.UI;
using Application = UnityEngine.Application;

namespace Game {
    public class GameController : MonoBehaviour {
        /// <summary>
        /// Routing is the mode set in Awake. In Building mode node clicks are ignored, and in
        /// Buying mode they go to BuyController.
        /// </summary>
        private enum GameMode {
            Routing,
            Building,
            Buying
        }

        /// <summary>
        /// These are static so other classes can reach the repositories without a reference.
        /// createRepositories replaces all three with empty instances, both in Awake and at the
        /// start of Load.
        /// </summary>
        public static NodeRepository NodeRepository;
        public static ScheduledTrainRepository ScheduledTrainRepository;
        public static StationRepository StationRepository;

        public Board.GameBoard GameBoard;
        public Board.BoardDialog BoardDialogPrefab;
        public Score Score;
        public ModalDialog ModalDialog;

        public LevelController LevelController;
        public Time.TimeController TimeController;
        public TrainController TrainController;
        public RoutingController RoutingController;
        public BuyController BuyController;

        public Interlocking Interlocking;
        public Timetable Timetable;
        public GameGrid GameGrid;

        public ContractController ContractController;

        private DetailPanel detailPanel;
        private TimetableInfo timetableInfo;
        private Board.BoardDialog boardDialog;
        private Action modalAction;

        private GameMode actualGameMode;

        private void Awake() {
            actualGameMode = GameMode.Routing;
            detailPanel = GetComponentInChildren<DetailPanel>();
            timetableInfo = GetComponentInChildren<TimetableInfo>();
            createRepositories();
        }

        private void Update() {
            // The real-time score only advances while a scored level is loaded. fixedTime is
            // truncated to whole seconds, so 12.8 s passes 12.
            if (LevelController.CurrentLevel != null && LevelController.CurrentLevel.IsScored) {
                Score.UpdateRealTime((int) UnityEngine.Time.fixedTime);
            }

            // The failure dialog's continue action restarts the current level.
            if (Score.IsGameOver()) {
                ShowGameOverDialog();
            }

            // The remaining count goes to the timetable HUD every frame. A count of zero on a
            // non-endless level means the level is finished, and the next-level dialog is shown.
            var trainsRemains = TrainController.TrainsToDispatchCount();
            timetableInfo.SetRemainingTrains(trainsRemains);

            if (LevelController.CurrentLevel != null && !LevelController.CurrentLevel.IsEndless && trainsRemains == 0) {
                ShowNextLevelDialog();
            }
        }

        /// <summary>
        /// A semaphore click always goes to routing, whatever the mode, unlike the Node overload
        /// below.
        /// </summary>
        public void NodeSelected(Semaphore newSelectedSemaphore) {
            RoutingController.NodeSelectedForRoute(newSelectedSemaphore);
        }

        public void NodeSelected(Node node) {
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
                    // This is reached only if a GameMode value has no case here.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Only one board dialog exists. It is created from the prefab under the board on first
        /// use, and after that it is only updated with a new anchor point and text.
        /// </summary>
        public void DisplayBoardDialog(Vector3 pointTo, string text) {
            if (this.boardDialog == null) {
                this.boardDialog = Instantiate(BoardDialogPrefab);
                this.boardDialog.transform.SetParent(GameBoard.transform);
            }

            this.boardDialog.UpdateContent(pointTo, text);
        }

        /// <summary>
        /// Destroying the dialog and nulling the field makes the next DisplayBoardDialog build a
        /// fresh instance.
        /// </summary>
        public void HideBoardDialog() {
            if (this.boardDialog != null) {
                Destroy(this.boardDialog.gameObject);
                this.boardDialog = null;
            }
        }

        /// <summary>
        /// Schedules the parameterless overload by name after a delay given in milliseconds; for
        /// example, 2500 becomes 2.5 s.
        /// </summary>
        public void ShowNextLevelDialog(long milis) {
            Invoke("ShowNextLevelDialog", milis / 1000f);
        }

        public void ShowGameOverDialog() {
            ShowModalDialog("Sorry, you have failed.\n\n" + Score.Resume, LevelController.RestartLevel);
        }

        public void ShowNextLevelDialog() {
            ShowModalDialog("Good job!\n\n" + Score.Resume, LevelController.LoadNextLevel);
        }

        public void ShowModalDialog(string text, Action continueAction) {
            ModalDialog.ShowModalDialog(text, continueAction);
        }

        public void ShowModalDialog(string text, Action continueAction, string skipText, Action skipAction) {
            ModalDialog.ShowModalDialog(text, continueAction, skipText, skipAction);
        }

        /// <summary>
        /// With a null action, Continue only closes the dialog and restarts time.
        /// </summary>
        public void ShowModalDialog(string text) {
            ModalDialog.ShowModalDialog(text, null);
        }

        public void ClearSelection(bool notify = false) {
            RoutingController.ClearSelection(notify);
        }

        /// <summary>
        /// The panel is shown only when the history holds a live train for this schedule entry. A
        /// missing, null or disposed train leaves the panel unchanged.
        /// </summary>
        public void ShowTrainInfo(ScheduledTrain scheduledTrain) {
            Train.Train train;
            if (TrainController.TrainHistory.TryGetValue(scheduledTrain, out train) && train != null && !train.Disposed) {
                detailPanel.ShowTrain(train);
            }
        }

        public void HideDetailPanel() {
            detailPanel.HideAll();
        }

        /// <summary>
        /// The bounds start at the first renderer and grow to enclose the rest. With no renderers
        /// they stay at the default zero-size box at the origin.
        /// </summary>
        public void ResetCamera() {
            Bounds bounds = new Bounds();

            var initialized = false;
            foreach (var renderer in GameBoard.GetComponentsInChildren<Renderer>()) {
                if (!initialized) {
                    bounds = renderer.bounds;
                    initialized = true;
                } else {
                    bounds.Encapsulate(renderer.bounds);
                }
            }

            // The zoom depends only on the screen aspect, not on the bounds. For example, an
            // aspect of 2 gives 1766 before PixelPerfectZoom is applied.
            Camera.main.orthographicSize = BoardCamera.PixelPerfectZoom(3532/Camera.main.aspect);
            // The camera sits at height 100, offset by -10 on x and z from the bounds centre, and
            // the position is passed through PixelPerfectPosition.
            Camera.main.transform.position =
                BoardCamera.PixelPerfectPosition(new Vector3(bounds.center.x - 10, 100, bounds.center.z - 10));
        }

        /// <summary>
        /// Frees the allocated path ahead of a semaphore, but only when the semaphore is allocated
        /// and acting and every non-Sink node on the path is still allocated. Otherwise nothing
        /// changes, though the selection is cleared either way.
        /// </summary>
        public void DeletePathFromSemaphore(Semaphore semaphore) {
            ClearSelection();
            if (semaphore.AllocationState != Node.State.Allocated || !semaphore.IsActing) {
                return;
            }

            var nodes = semaphore.PathToNextSemaphore();
            if (nodes.Count(node => !(node is Sink) && node.AllocationState != Node.State.Allocated) > 0) {
                return;
            }

            // All nodes on the path are freed together, Sinks included, so this method never
            // leaves a path partly released.
            nodes.ForEach(node => node.AllocationState = Node.State.Free);
        }

        public void ChangeTrainDirection(Train.Train train) {
            train.ChangeDirection();
        }

        /// <summary>
        /// Snapshot of the whole game for BinaryFormatter. Private fields are serialized, so every
        /// nested Saved type must itself be serializable.
        /// </summary>
        [Serializable]
        public class SavedGame {
            private readonly Interlocking.SavedInterlocking savedInterlocking;
            private readonly TrainController.SavedTrainController savedTrainController;
            private readonly LevelController.SavedLevelController savedLevelController;
            private readonly ContractController.SavedContractController savedContractController;
            private readonly Time.TimeController.SavedTimeController savedTimeController;
            private readonly Timetable.SavedTimetable savedTimetable;
            private readonly NodeRepository.SavedNodeRepository savedNodeRepository;
            private readonly ScheduledTrainRepository.SavedScheduledTrainRepository savedScheduledTrainRepository;

            /// <summary>
            /// Controllers are captured from the given GameController, but the repositories come
            /// from the static fields.
            /// </summary>
            public SavedGame(GameController gameController) {
                savedInterlocking = new Interlocking.SavedInterlocking(gameController.Interlocking);
                savedTrainController = new TrainController.SavedTrainController(gameController.TrainController);
                savedLevelController = new LevelController.SavedLevelController(gameController.LevelController);
                savedContractController = new ContractController.SavedContractController(gameController.ContractController);
                savedTimeController = new Time.TimeController.SavedTimeController(gameController.TimeController);
                savedTimetable = new Timetable.SavedTimetable(gameController.Timetable);
                savedNodeRepository = new NodeRepository.SavedNodeRepository(NodeRepository);
                savedScheduledTrainRepository = new ScheduledTrainRepository.SavedScheduledTrainRepository(ScheduledTrainRepository);
            }

            /// <summary>
            /// Restore order differs from capture order: the level controller comes first, and the
            /// scheduled-train repository is loaded before the train controller, with that
            /// controller passed to it.
            /// </summary>
            public void Load(GameController gameController) {
                savedLevelController.Load(gameController.LevelController);
                savedInterlocking.Load(gameController.Interlocking);
                savedTimeController.Load(gameController.TimeController);
                savedScheduledTrainRepository.Load(ScheduledTrainRepository, gameController.TrainController);
                savedTrainController.Load(gameController.TrainController);
                savedTimetable.Load(gameController.Timetable);
                savedContractController.Load(gameController.ContractController);
                savedNodeRepository.Load(NodeRepository);
            }
        }

        /// <summary>
        /// Writes to persistentDataPath as name plus ".gd", and File.Create overwrites any existing
        /// file with that name.
        /// </summary>
        public void Save(string saveName = "savedGame") {
            var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            var file =
                File.Create(System.IO.Path.Combine(Application.persistentDataPath, saveName + ".gd"));
            var savedGame = new SavedGame(this);
            bf.Serialize(file, savedGame);
            file.Close();
        }

        /// <summary>
        /// Repositories are recreated before deserializing, so the snapshot loads into empty ones
        /// instead of merging with the current board. File.OpenRead throws if the save file does
        /// not exist.
        /// </summary>
        public void Load(string saveName = "savedGame") {
            createRepositories();
            var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            using var file =
                File.OpenRead(System.IO.Path.Combine(Application.persistentDataPath, saveName + ".gd"));
            var saved = (SavedGame) bf.Deserialize(file);

            saved.Load(this);
        }

        public void LoadNextLevel() {
            LevelController.LoadNextLevel();
        }

        public void RestartLevel() {
            LevelController.RestartLevel();
        }

        public void ClearBoard() {
            // The selection is dropped with its highlights, since pooled board objects keep their
            // state for the next level.
            RoutingController.ClearSelection();
            TrainController.Clear();
            ContractController.Clear();
            Interlocking.Clear();
            Timetable.Clear();
            Interlocking.Clear();
            // Here the static repositories are emptied in place, not replaced as in
            // createRepositories.
            NodeRepository.Clear();
            ScheduledTrainRepository.Clear();
            StationRepository.Clear();
            GameBoard.ClearBoard();
            GameGrid.Hide();
            HideDetailPanel();
            HideBoardDialog();
        }

        /// <summary>
        /// Entering buy mode clears the route selection and stops the clock. BuyModeOff resets the
        /// mode to routing and time to normal, whatever the clock was before.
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
            TimeController.TimeNormal();
            BuyController.SwitchFromBuyMode();
        }

        /// <summary>
        /// Follows the same pattern as buy mode, handing the board to LevelController's build mode.
        /// </summary>
        public void BuildModeOn() {
            ClearSelection();
            actualGameMode = GameMode.Building;
            TimeController.StopTime();
            LevelController.SwitchToBuildMode();
        }

        public void BuildModeOff() {
            ClearSelection();
            actualGameMode = GameMode.Routing;
            TimeController.TimeNormal();
            LevelController.SwitchFromBuildMode();
        }

        /// <summary>
        /// Paired with OnAfterAssemblyReload: the game is saved under "redeploy" and the board is
        /// cleared, then the reload handler loads that save back.
        /// </summary>
        public void OnBeforeAssemblyReload() {
            Debug.Log("Before Assembly Reload");
            Save("redeploy");
            ClearBoard();
        }

        public void OnAfterAssemblyReload() {
            Load("redeploy");
            Debug.Log("After Assembly Reload");
        }

        private void createRepositories() {
            NodeRepository = new NodeRepository();
            ScheduledTrainRepository = new ScheduledTrainRepository();
            StationRepository = new StationRepository();
        }

        /// <summary>
        /// Marks the node active and refreshes its board object so the change is visible
        /// immediately.
        /// </summary>
        public void ActiveNode(Node node) {
            node.Active = true;
            node.GetBoardNode().Refresh();
        }
    }
}
