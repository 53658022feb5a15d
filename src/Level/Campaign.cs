/*
 * Defines an endless, unscored level with building enabled. Its timetable is empty and Start does
 * nothing.
 */
using System.Collections.Generic;
using Game.Railroad;
using Game.Schedule;

namespace Game.Level
{
    public class Campaign : LevelDefinition
    {
        public string Name => "campaign";

        public bool IsEndless => true;

        public bool IsBuildingEnabled => true;

        public bool IsScored => false;

        /// <summary>
        /// Unscored, so there is no starting score to read.
        /// </summary>
        public int InitialScore => throw new System.NotImplementedException("LevelInstance not scored");

        public List<ScheduledTrain> CreateTimetable(Dictionary<string, Station> stations)
        {
            return new List<ScheduledTrain>();
        }

        public void Start() { }

    }
}
