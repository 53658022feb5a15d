/*
 * Maps station names to Station objects for lookup by name.
 */
using System.Collections.Generic;
using Game.Railroad;

namespace Game
{
    public class StationRepository
    {
        private Dictionary<string, Station> stations = new Dictionary<string, Station>();

        /// <summary>
        /// Copies the entries, so later changes to the caller's dictionary are not seen here.
        /// </summary>
        public void SetStations(Dictionary<string, Station> stations)
        {
            this.stations = new Dictionary<string, Station> (stations);
        }

        public Station GetStationByName (string name)
        {
            // An unknown name throws KeyNotFoundException.
            return stations [name];
        }

        public void Clear()
        {
            stations.Clear();
        }
    }
}
