/*
 * Defines an endless, scored level with building disabled. It has an empty timetable, starts at
 * 100 points, and on Start activates everything on the board through the injected GameController.
 */
using System.Collections.Generic;
using Game.Railroad;
using Game.Schedule;

namespace Game.Level
{
    public class DebugLevel : LevelDefinition
    {
        private GameController gameController;

        public DebugLevel(GameController gameController)
        {
            this.gameController = gameController;
        }

        public string Name =>  "debug";

        public bool IsEndless => true;

        public bool IsBuildingEnabled => false;
        public bool IsScored => true;

        public int InitialScore => 100;

        public List<ScheduledTrain> CreateTimetable(Dictionary<string, Station> stations)
        {
            return new List<ScheduledTrain>();
        }

        public void Start()
        {
            gameController.GameBoard.ActivateAll();
        }
    }
}
