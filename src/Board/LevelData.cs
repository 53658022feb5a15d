/*
 * Two data holders: LevelInstance carries the stations built for a loaded level, and LevelData
 * carries a parsed grid together with its station builders and size.
 */
using System.Collections.Generic;
using Game.Railroad;

namespace Game.Board
{
    public class LevelInstance
    {
        public readonly Dictionary<string, Station> Stations;

        public LevelInstance(Dictionary<string, Station> stations)
        {
            Stations = stations;
        }
    }

    public class LevelData
    {
        /// <summary>
        /// As built by LoadLevelResource, indexed [row][column], with row 0 being the last grid
        /// line of the text.
        /// </summary>
        public readonly char[][] Level;
        public readonly Dictionary<char, StationBuilder> StationMap;
        public readonly int LevelRows;
        public readonly int MaxColumns;

        public LevelData(char[][] level, Dictionary<char, StationBuilder> stationMap, int levelRows, int maxColumns)
        {
            Level = level;
            StationMap = stationMap;
            LevelRows = levelRows;
            MaxColumns = maxColumns;
        }
    }
}
