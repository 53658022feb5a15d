/*
 * Stores only a station's name and later resolves it back to a station through the game's lookup
 * by name.
 */
using System;
using UnityEngine;

namespace Game.Railroad
{
    [Serializable]
    public class SavedStationReference
    {
        private readonly string name;

        public SavedStationReference(Station station)
        {
            this.name = station.Name;
        }

        public Station Load()
        {
            return GameController.StationRepository.GetStationByName(this.name);
        }
    }
}
