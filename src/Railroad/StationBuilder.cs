/*
 * Gathers a station's settings through chained calls, then Build creates the Station asset and
 * initializes it with them.
 */
using System.Collections.Generic;
using System.Globalization;
using Game.Board;
using Game.Contract;

namespace Game.Railroad
{
    public class StationBuilder
    {
        private readonly Dictionary<int, Track> stationTracks = new Dictionary<int, Track>();

        /// <summary>
        /// Private, so instances come from Create; weights start empty and IsBorder false until
        /// BeingBorder is called.
        /// </summary>
        private StationBuilder(string name, char levelChar)
        {
            this.LevelChar = levelChar;
            this.Name = name;
            this.Weights = new Dictionary<TrainType, double>();
        }

        public char LevelChar { get; private set; }

        public string Name { get; private set; }

        public StationSign StationSign { get; private set; }

        public bool IsBorder { get; private set; }

        public Dictionary<TrainType, double> Weights { get; private set; }

        public static StationBuilder Create(string name, char levelChar)
        {
            return new StationBuilder(name, levelChar);
        }

        public StationBuilder WithStationSign(StationSign stationSign)
        {
            this.StationSign = stationSign;
            return this;
        }

        /// <summary>
        /// Adding a platform number twice throws, since the tracks are kept in a dictionary.
        /// </summary>
        public StationBuilder AddTrack(int number, Track track)
        {
            this.stationTracks.Add(number, track);
            return this;
        }

        public void ClearTracks()
        {
            this.stationTracks.Clear();
        }

        /// <summary>
        /// Text that double.Parse cannot read throws a FormatException.
        /// </summary>
        public StationBuilder AddWeight(TrainType trainType, string weight)
        {
            // Parsed with the invariant culture, so the level files read alike in every locale;
            // repeated types overwrite.
            this.Weights[trainType] = double.Parse(weight, CultureInfo.InvariantCulture);
            return this;
        }

        /// <summary>
        /// After trimming, only B, which sets the border flag, or I, which clears it, is accepted;
        /// anything else, including lowercase, throws.
        /// </summary>
        public StationBuilder BeingBorder(string borderFlag)
        {
            borderFlag = borderFlag.Trim();
            if (borderFlag == "B")
            {
                IsBorder = true;
                return this;
            }

            if (borderFlag == "I")
            {
                IsBorder = false;
                return this;
            }

            throw new System.ArgumentException("borderFlag shall be 'B' or 'I', is " + borderFlag);
        }

        /// <summary>
        /// Tracks are copied, so later AddTrack or ClearTracks calls leave a built station
        /// unchanged, while the weights dictionary is passed as is and stays shared with this
        /// builder. InitStation then assigns each track to the new station.
        /// </summary>
        public Station Build()
        {
            var station = UnityEngine.ScriptableObject.CreateInstance<Station>();
            station.InitStation(this.Name, this.StationSign, this.LevelChar, this.IsBorder, new Dictionary<int, Track>(this.stationTracks), this.Weights);
            return station;
        }
    }
}
