/*
 * Unity component that builds levels by name and hands control to the LevelDefinition chosen for
 * that name. LoadLevel clears the previous level's listeners and board. LoadLevelCore then
 * rebuilds the board, stations, interlocking and node repository and picks the level object.
 * LoadLevel next sets up the score, timetable and train history before calling the level's Start.
 * LoadNextLevel and RestartLevel both return through LoadLevel, while the build-mode methods
 * switch between the grid editor and routing.
 */
using System;
using Game.Board;
using Game.Contract;
using UnityEngine;
using UnityEngine.Analytics;
using Game.Level;
using InputControl;
using Game.Board.Build;
using Game.Hud;
using Game.Schedule;

namespace Game
{
    public class LevelController : MonoBehaviour
    {
        public GameBoard GameBoard;
        public GameController GameController;
        public Game.Time.TimeController TimeController;
        public TrainController TrainController;
        public GameGrid GameGrid;
        public Game.Railroad.Interlocking Interlocking;
        public Score Score;
        public Timetable Timetable;
        public InputController InputController;

        private NodeRepository.SavedNodeRepository savedNodeRepository;
        private TrainController.SavedTrainController savedTrainController;
        private ScheduledTrainRepository.SavedScheduledTrainRepository savedScheduledTrainRepository;
        private ContractController.SavedContractController savedContractController;
        public LevelDefinition CurrentLevel { get; private set; }

        private void Start()
        {
            // Unity calls Start once, and the game always opens on tutorial1.
            LoadLevel("tutorial1");
        }

        public void LoadLevel(string levelName)
        {
            if (CurrentLevel != null)
            {
                // The previous level's listeners go with its board, so a tutorial left midway does
                // not act on the new level; clearing the board then lets the contracts listen anew.
                EventManager.Clear();
                GameController.ClearBoard();
            }

            // Must run before the checks below, because it is what sets CurrentLevel for
            // levelName.
            var loadedLevel = LoadLevelCore(levelName);

            // CurrentLevel is still null only if the first name loaded is not in LoadLevelCore's
            // switch; in that case no timetable is set and no Start runs.
            if (CurrentLevel != null)
            {
                // InitialScore is read only for scored levels; the tutorials throw from it.
                if (CurrentLevel.IsScored)
                {
                    Score.InitScore(CurrentLevel.InitialScore, (int)UnityEngine.Time.fixedTime);
                }

                // The timetable is built from the freshly loaded stations, recorded in train
                // history and rewound to the current time of day, which LoadLevelCore has just
                // reset. Start runs last, so its listeners are added after EventManager.Clear and
                // after the trains exist.
                var timetable = CurrentLevel.CreateTimetable(loadedLevel.Stations);
                Timetable.SetTrains(timetable);
                TrainController.InitTrainHistory(timetable);
                Timetable.RewindToTime(TimeController.CurrentTimeOfDay);

                CurrentLevel.Start();
            }
            
            AnalyticsEvent.LevelStart(levelName);
        }

        private LevelInstance LoadLevelCore(string levelName)
        {
            TimeController.ResetTime();
            var loadedLevel = GameBoard.CreateLevel(levelName);
            GameController.StationRepository.SetStations(loadedLevel.Stations);

            new Railroad.InterlockingBuilder().Build(Interlocking, GameBoard.Nodes);
            // SetNodes throws ArgumentException on a node name it already holds, so same-named
            // nodes from an earlier level must be gone from the repository before this call.
            GameController.NodeRepository.SetNodes(GameBoard.Nodes);
            GameController.ResetCamera();
            
            // A name not listed here leaves CurrentLevel as it was.
            switch (levelName)
            {
                case "tutorial1":
                    CurrentLevel = new Tutorial1(GameController, this, Interlocking, GameController.NodeRepository, TimeController);
                    break;
                case "tutorial2":
                    CurrentLevel = new Tutorial2(GameController, Timetable, GameController.NodeRepository, TimeController, loadedLevel.Stations);
                    break;
                case "tutorial3":
                    CurrentLevel = new Tutorial3(GameController, Timetable, GameController.NodeRepository, TimeController, loadedLevel.Stations);
                    break;
                case "level1":
                    CurrentLevel = new Level1(GameController, GameController.NodeRepository);
                    break;
                case "level2":
                    CurrentLevel = new Level2(GameController, GameController.NodeRepository);
                    break;
                case "debug":
                    CurrentLevel = new DebugLevel(GameController);
                    break;
                case "campaign":
                    CurrentLevel = new Campaign();
                    break;
            }
            GameGrid.LoadLevel(GameBoard.LevelData);

            return loadedLevel;
        }

        public void LoadNextLevel()
        {
            var properties = new System.Collections.Generic.Dictionary<string, object>();
            if (CurrentLevel.IsScored)
            {
                properties.Add("score", Score.ScoreNum);
            }
            AnalyticsEvent.LevelComplete(CurrentLevel.Name, properties);

            var nextLevelName = string.Empty;
            // tutorial1 leads to tutorial2, tutorial2 to level1, tutorial3 to level2, and level1
            // to level1 again. Any other name leaves nextLevelName empty, so no level loads.
            switch (CurrentLevel.Name)
            {
                case "tutorial1":
                    nextLevelName = "tutorial2";
                    break;
                case "tutorial2":
                    nextLevelName = "level1";
                    break;
                case "level1":
                    nextLevelName = "level1";
                    break;
                case "tutorial3":
                    nextLevelName = "level2";
                    break;
                default:
                    break;
            }

            if (nextLevelName != string.Empty)
            {
                LoadLevel(nextLevelName);
            }
        }

        public void SwitchFromBuildMode()
        {
            // Rebuilds level data from the edited grid while keeping the board's station map, row
            // count and column count; each station builder then has its tracks cleared.
            LevelData levelData = new LevelData(GameGrid.LevelData(), GameBoard.LevelData.StationMap, GameBoard.LevelData.LevelRows, GameBoard.LevelData.MaxColumns);
            levelData.StationMap.Values.ForEach((builder) => builder.ClearTracks());

            GameGrid.Hide();

            InputController.RoutingMode();

            /* Build interlocking positions form new level data */
            Interlocking.PossiblePaths.Clear();
            new Game.Railroad.InterlockingBuilder().Build(Interlocking, GameBoard.Nodes);
        }

        public void SwitchToBuildMode()
        {
            GameController.HideDetailPanel();
            InputController.BuildMode();
            GameGrid.Show();
        }

        public void RestartLevel()
        {
            AnalyticsEvent.LevelFail(CurrentLevel.Name);
            // GameBoard is cleared here. LoadLevel then also clears EventManager and calls
            // GameController.ClearBoard, because CurrentLevel is already set.
            GameBoard.ClearBoard();
            LoadLevel(CurrentLevel.Name);
        }

    [Serializable]
        public class SavedLevelController
        {
            /// <summary>
            /// Only the level name is kept.
            /// </summary>
            private readonly string currentLevel;

            public SavedLevelController(LevelController levelController)
            {
                currentLevel = levelController.CurrentLevel.Name;
            }

            public void Load(LevelController levelController)
            {
                // Goes through LoadLevelCore, so the board and level object are rebuilt, but no
                // score, timetable or Start is set up here.
                levelController.LoadLevelCore(currentLevel);
            }
        }
    }
}
