using System.Collections.Generic;
using Game.Railroad;
using Game.Schedule;

namespace Game.Level
{
    /// <summary>
    /// A playable level: its rules, its timetable and what happens when it starts.
    /// </summary>
    public interface LevelDefinition
    {
        string Name { get; }

        bool IsEndless { get; }

        bool IsBuildingEnabled { get; }

        bool IsScored { get; }

        int InitialScore { get; }

        List<ScheduledTrain> CreateTimetable(Dictionary<string, Station> stations);

        void Start();
    }
}
