/*
 * Holds a station's name, platforms and per-train-type weights as a Unity asset, and claims each
 * platform track for itself when initialized. Two stations are equal when their names match.
 */
using System;
using System.Collections.Generic;
using Game.Board;
using Game.Contract;
using UnityEngine;

namespace Game.Railroad
{
    [Serializable]
    public class Station : ScriptableObject
    {
        public char LevelChar;

        public string Name;

        public StationSign StationSign;

        public Dictionary<int, Track> Tracks;

        public bool IsBorder;

        public Dictionary<TrainType, double> Weights;

        public void InitStation(
            string stationName,
            StationSign stationSign,
            char levelChar,
            bool isBorder,
            Dictionary<int, Track> tracks,
            Dictionary<TrainType, double> weights)
        {
            // A non-empty name marks the station as initialized, so a second call throws.
            if (!string.IsNullOrEmpty(Name))
                throw new Exception("Station already intialized");

            Name = stationName;
            StationSign = stationSign;
            LevelChar = levelChar;
            IsBorder = isBorder;
            Tracks = tracks;
            Weights = weights;
            foreach (var pair in tracks)
            {
                var track = pair.Value;
                // Each track learns its station and platform number, which also deactivates it and
                // its neighbours.
                track.SetStation(this, pair.Key);
            }
        }

        protected bool Equals(Station other)
        {
            return string.Equals(Name, other.Name);
        }

        /// <summary>
        /// Equality uses only Name, matching GetHashCode, and requires the exact same runtime type.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((Station) obj);
        }

        public override int GetHashCode()
        {
            return Name != null ? Name.GetHashCode() : 0;
        }
    }
}
