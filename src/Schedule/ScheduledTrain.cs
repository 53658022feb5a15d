/*
 * Describes a timetabled train, builds its list of station visits and releases trains by time.
 * ScheduledTrainBuilder moves a time cursor forward from the spawn time as stops, passes and
 * transits are added, gives a direction only to the first visit, and Build hands the collected
 * lists to a ScheduledTrain. Timetable registers its trains in
 * GameController.ScheduledTrainRepository and, through NextToPrepare, returns them in PrepareTime
 * order once their prepare time is reached. The Saved classes keep trains as reporting numbers and
 * visits as station and track references, so the repository must be loaded before a saved
 * timetable or train reference is resolved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Contract;
using Game.Railroad;
using Game.Train;
using UnityEngine;

namespace Game.Schedule
{
    // Complete information about scheduled train.
    public class ScheduledTrain
    {
        /// <summary>
        /// Key under which the repository stores the train and by which saved references find it
        /// again.
        /// </summary>
        public string ReportingNumber;

        public List<Vehicle> Vehicles { get; private set; }
        /// <summary>
        /// The builder stores km/h divided by 3.6 here, e.g. 160 gives about 44.4.
        /// </summary>
        public float MaxSpeed;

        public List<StationVisit> Visits;

        public string Origin;
        public string Destination;

        /// <summary>
        /// Linked in both directions by SetConversion; after a load they are restored by the
        /// repository's LoadConversions pass.
        /// </summary>
        public ScheduledTrain ConvertsTo = null;
        public ScheduledTrain ConvertsFrom = null;

        public bool Prototype = false;
        public Contract.Contract Contract;

        [Serializable]
        public class SavedScheduledTrainReference
        {
            /// <summary>
            /// Only the reporting number is kept; Load looks the train up in
            /// GameController.ScheduledTrainRepository, which throws ArgumentException if it is not
            /// there.
            /// </summary>
            private readonly string reportingNumber;

            public SavedScheduledTrainReference(ScheduledTrain scheduledTrain)
            {
                reportingNumber = scheduledTrain.ReportingNumber;
            }

            public ScheduledTrain Load()
            {
                return GameController.ScheduledTrainRepository.GetTrainByName(reportingNumber);
            }
        }

        public ScheduledTrain (string reportingNumber, float maxSpeed, List<StationVisit> visits, List<Vehicle> vehicles, bool prototype, Contract.Contract contract)
        {
            // Visits must be non-null; PrepareTime and PrepareTrack also read Visits[0], so an
            // empty list fails there instead.
            if (visits == null)
            {
                throw new ArgumentNullException ("visits");
            }
            ReportingNumber = reportingNumber;
            MaxSpeed = maxSpeed;
            Visits = visits;
            Vehicles = vehicles;
            Prototype = prototype;
            Contract = contract;
        }

        /// <summary>
        /// A pass is prepared at its passing time and a stop one minute before arrival, e.g. a
        /// first stop from 08:00 gives 07:59. Timetable sorts and releases trains by this value.
        /// </summary>
        public TimeSpan PrepareTime { get { return Visits[0].NonStop ? Visits[0].From : Visits[0].From.Subtract (TimeSpan.FromMinutes (1f)); } }

        public Track PrepareTrack { get { return Visits[0].Track; } }

        /// <summary>
        /// Makes the follow-on train start where this one ends: its first visit begins at this
        /// train's last departure time on the same track. Both must share that station or an
        /// Exception is thrown, and the two links are already assigned when that check runs.
        /// </summary>
        public void SetConversion(ScheduledTrain convertsTo)
        {
            ConvertsTo = convertsTo;
            convertsTo.ConvertsFrom = this;
            if (!convertsTo.Visits.First().Station.Equals(Visits.Last().Station))
            {
                throw new Exception("Bad station for conversion train.");
            }
            convertsTo.Visits.First().From = Visits.Last().To;
            convertsTo.Visits.First().Track = Visits.Last().Track;
        }
    }

    /// <summary>
    /// One call of a train at a station; From and To are arrival and departure times of day, equal
    /// for a non-stop pass.
    /// </summary>
    public class StationVisit
    {
        public TimeSpan From;
        public TimeSpan To;
        public Station Station;
        public Track Track;
        public bool NonStop;
        public bool Terminus;
        /// <summary>
        /// Meaningful only while firstVisit is true; read it through Direction.
        /// </summary>
        private RailroadDirection direction;
        private bool firstVisit;
        public bool Departed = false;

        public StationVisit (TimeSpan from, TimeSpan to, Station station, Track track, bool terminus, RailroadDirection? direction = null)
        {
            From = from;
            To = to;
            Station = station;
            Track = track;
            Terminus = terminus;
            Direction = direction;
            NonStop = false;
        }

        /// <summary>
        /// Non-stop pass: arrival and departure are the same instant and Terminus is false.
        /// </summary>
        public StationVisit (TimeSpan at, Station station, Track track, RailroadDirection? direction = null)
        {
            From = at;
            To = at;
            Station = station;
            Track = track;
            Terminus = false;
            Direction = direction;
            NonStop = true;
        }

        /// <summary>
        /// A null value stores East with firstVisit false, and the getter hides that by returning
        /// null; any other value sets firstVisit true. The builder passes a direction only for a
        /// train's first visit.
        /// </summary>
        public RailroadDirection? Direction {
            get { return firstVisit ? direction : (RailroadDirection?) null; }
            set {
                if (!value.HasValue)
                {
                    direction = RailroadDirection.East;
                    firstVisit = false;
                    return;
                }
                firstVisit = true;
                direction = value.GetValueOrDefault ();
            }
        }

        /// <summary>
        /// Looks the track up by number in the current station's Tracks.
        /// </summary>
        public void ChangeTrackNumber (int newTrackNumber)
        {
            Track = Station.Tracks[newTrackNumber];
        }

        [Serializable]
        public class SavedStationVisit
        {
            /// <summary>
            /// Keeps the raw direction and firstVisit fields so Load can rebuild the nullable
            /// Direction.
            /// </summary>
            private readonly TimeSpan from;
            private readonly TimeSpan to;
            private readonly SavedStationReference stationReference;
            private readonly SavedNodeReference track;
            private readonly RailroadDirection direction;
            private readonly bool firstVisit;
            private readonly bool departed;
            private readonly bool nonStop;
            private readonly bool terminus;

            public SavedStationVisit(StationVisit stationVisit)
            {
                from = stationVisit.From;
                to = stationVisit.To;
                stationReference = new SavedStationReference(stationVisit.Station);
                // Track stays null when the visit had none, as the builder produces for track
                // numbers of zero or less, and Load maps it back to null.
                if (stationVisit.Track != null)
                {
                    track = new SavedNodeReference(stationVisit.Track);
                }
                direction = stationVisit.direction;
                firstVisit = stationVisit.firstVisit;
                departed = stationVisit.Departed;
                nonStop = stationVisit.NonStop;
                terminus = stationVisit.Terminus;
            }

            public StationVisit Load()
            {
                StationVisit stationVisit;
                // Only a first visit gets its direction back; others pass null, which the
                // Direction setter turns into firstVisit false again.
                RailroadDirection? newDirection = firstVisit ? (RailroadDirection?)direction : null;

                // The pass constructor takes a single time, so a saved non-stop visit with
                // different from and to cannot be rebuilt and throws ArgumentException.
                if (nonStop)
                {
                    if (from != to)
                    {
                        throw new ArgumentException("If nonStop = true, from == to must be");
                    }
                    stationVisit = new StationVisit(from, stationReference.Load(), track != null ? (Track)track.GetNode() : null, newDirection);
                }else{
                	stationVisit = new StationVisit(from, to, stationReference.Load(), track != null ? (Track) track.GetNode() : null, terminus, newDirection);
                }
                // Departed is not a constructor argument, so it is copied after construction.
                stationVisit.Departed = departed;

                return stationVisit;
            }
        }
    }

    /// <summary>
    /// Fluent builder whose calls depend on order, because each stop starts at the current time
    /// cursor and pushes it forward. Example: spawn 08:00, WithStop(a, 1, 2 min) gives 08:00 to
    /// 08:02, WithTransit(10 min) moves to 08:12, WithPass(b, 2) then passes at 08:12.
    /// </summary>
    public class ScheduledTrainBuilder
    {
		/// <summary>
		/// 160 km/h expressed in m/s, about 44.4.
		/// </summary>
		public static readonly float DEFAULT_MAX_SPEED = 160f/3.6f;
        private List<StationVisit> Stations = new List<StationVisit>();
        private List<Vehicle> Vehicles = new List<Vehicle>();

        private readonly string reportingNumber;
        private TimeSpan time;
        private RailroadDirection direction;
        private float maxSpeed;
        private string origin;
        private string destination;
        /// <summary>
        /// Only the first visit added gets the builder's direction; every later visit gets null.
        /// </summary>
        private bool firstStation = true;
        private bool prototype = false;
        private Contract.Contract contract;

        public ScheduledTrainBuilder (string reportingNumber, TimeSpan spawnTime, RailroadDirection direction)
        {
            this.reportingNumber = reportingNumber;
            time = spawnTime;
            this.direction = direction;
            maxSpeed = DEFAULT_MAX_SPEED;
        }

        /// <summary>
        /// The visit spans from the cursor to the cursor plus duration, and the cursor is left at
        /// its departure time.
        /// </summary>
        private ScheduledTrainBuilder WithStop(Station station, int trackNumber, TimeSpan duration, bool terminus)
        {
            TimeSpan from = time;
            time += duration;
            Track track = StationTrack(station, trackNumber);
            StationVisit stop;
            if (firstStation)
            {
                stop = new StationVisit (from, time, station, track, terminus, direction);
                firstStation = false;
            } else {
                stop= new StationVisit (from, time, station, track, terminus);
            }
            Stations.Add (stop);
            return this;
        }

        public ScheduledTrainBuilder WithStop (Station station, int trackNumber, TimeSpan duration)
        {
            return WithStop(station, trackNumber, duration, false);
        }

        public ScheduledTrainBuilder WithTerminus (Station station, int trackNumber, TimeSpan duration)
        {
            return WithStop(station, trackNumber, duration, true);
        }

        public ScheduledTrainBuilder WithStop (Station station, int trackNumber)
        {
            return WithStop (station, trackNumber, TrainController.DEFAULT_STOP_DURATION, false);
        }

        public ScheduledTrainBuilder WithTerminus (Station station, int trackNumber)
        {
            return WithStop (station, trackNumber, TrainController.DEFAULT_STOP_DURATION, true);
        }

        /// <summary>
        /// A pass does not move the time cursor; travel time comes only from WithTransit and stop
        /// durations.
        /// </summary>
        public ScheduledTrainBuilder WithPass (Station station, int trackNumber)
        {
            StationVisit pass;
            Track track = StationTrack(station, trackNumber);
            if (firstStation)
            {
                pass = new StationVisit (time, station, track, direction);
                firstStation = false;
            }
            else
            {
                pass = new StationVisit (time, station, track);
            }
            Stations.Add (pass);
            return this;
        }

        /// <summary>
        /// Requires PrototypeForContract first so contract is set; maps the contracted visit to a
        /// pass, a terminus or a plain stop.
        /// </summary>
        public ScheduledTrainBuilder WithContractedStationVisit (ContractedStationVisit visit, int trackNumber)
        {
            if (contract == null)
            {
                throw new Exception("WithContractedStationVisit can be called only after PrototypeForContract call.");
            }
            if (visit.NonStop)
            {
                return WithPass (visit.Station, trackNumber);
            }
            if (visit.IsTerminus)
            {
                return WithTerminus(visit.Station, trackNumber, visit.Duration);
            }
            return WithStop (visit.Station, trackNumber, visit.Duration);
        }

        /// <summary>
        /// Same mapping without a track: -1 makes StationTrack return null, so the visit has no
        /// assigned track.
        /// </summary>
        public ScheduledTrainBuilder WithContractedStationVisit (ContractedStationVisit visit)
        {
            if (contract == null)
            {
                throw new Exception("WithContractedStationVisit can be called only after PrototypeForContract call.");
            }
            if (visit.NonStop)
            {
                return WithPass (visit.Station, -1);
            }
            if (visit.IsTerminus)
            {
                return WithTerminus(visit.Station, -1, visit.Duration);
            }
            return WithStop(visit.Station, -1, visit.Duration);
        }

        public ScheduledTrainBuilder WithTransit (TimeSpan duration)
        {
            time += duration;
            return this;
        }

        public ScheduledTrainBuilder Origin(string station)
        {
            origin = station;
            return this;
        }

        public ScheduledTrainBuilder Destination(string station)
        {
            destination = station;
            return this;
        }

        public ScheduledTrainBuilder HavingPassengerCars (int count)
        {
            for (int i = 0; i < count; i++)
            {
                Vehicles.Add(new PassengerCar ());
            }
            return this;
        }

        public ScheduledTrainBuilder HavingCargoCars (int count)
        {
            for (int i = 0; i < count; i++)
            {
                Vehicles.Add(new CargoCar ());
            }
            return this;
        }

        public ScheduledTrainBuilder HavingLocomotive()
        {
            Vehicles.Add(new Locomotive());
            return this;
        }

        /// <summary>
        /// Converts km/h to m/s, e.g. 120 gives about 33.3.
        /// </summary>
        public ScheduledTrainBuilder HavingMaxSpeed (int speedKmph)
        {
            maxSpeed = speedKmph/3.6f;
            return this;
        }

        public ScheduledTrainBuilder PrototypeForContract(Contract.Contract contract)
        {
            prototype = true;
            this.contract = contract;
            return this;
        }

        /// <summary>
        /// Numbers above zero must exist in the station's Tracks or an Exception is thrown; zero or
        /// negative means no track and returns null.
        /// </summary>
        private Track StationTrack (Station station, int trackNumber)
        {
            Track track = null;
            if (trackNumber > 0)
            {
                if (!station.Tracks.ContainsKey (trackNumber))
                {
                    throw new Exception("Wrong track number [" + trackNumber + "] for station: " + station.Name);
                }

                track = station.Tracks [trackNumber];
            }
            return track;
        }

        /// <summary>
        /// Stations and Vehicles are handed to the train as they are, so later calls on this
        /// builder would also change this train's lists.
        /// </summary>
        public ScheduledTrain Build()
        {
            ScheduledTrain train = new ScheduledTrain (reportingNumber, maxSpeed, Stations, Vehicles, prototype, contract)
                                   {
                                     Destination = destination,
                                     Origin = origin,
                                   };
            return train;
        }
    }

    /// <summary>
    /// Entries up to dispatchedIdx have been handed out; the rest wait, in PrepareTime order once
    /// sorted. -1 means nothing dispatched yet.
    /// </summary>
    public class Timetable : MonoBehaviour
    {
        private List<ScheduledTrain> scheduledTrains = new List<ScheduledTrain>();
        private int dispatchedIdx = -1;

        private bool sorted = false;

        /// <summary>
        /// Time passed to the previous NextToPrepare call that got past the early checks; a smaller
        /// time later signals that the day started over.
        /// </summary>
        private TimeSpan previousTimeOfDay;

        public Timetable AddTrain(ScheduledTrain scheduledTrain)
        {
            scheduledTrains.Add (scheduledTrain);
            GameController.ScheduledTrainRepository.AddTrain (scheduledTrain);
            sorted = false;
            return this;
        }

        /// <summary>
        /// Drains every train whose prepare time is at or before timeOfDay, so jumping ahead does
        /// not release the skipped trains afterwards.
        /// </summary>
        public void RewindToTime (TimeSpan timeOfDay)
        {
            ScheduledTrain train;

            do {
                train = NextToPrepare (timeOfDay);
            }
            while (train != null);
        }

        /// <summary>
        /// Returns at most one train per call, the earliest undispatched one if its PrepareTime is
        /// not after timeOfDay, otherwise null; callers loop as RewindToTime does to collect all
        /// due trains.
        /// </summary>
        public ScheduledTrain NextToPrepare (TimeSpan timeOfDay)
        {
            if (!scheduledTrains.Any ())
            {
                return null;
            }

            // Sorting is deferred until first use after the list changes, so adding many trains
            // costs one sort. Only the trains not handed out yet are sorted, so the dispatch index
            // still points past the dispatched ones; a train added late comes next.
            if(!sorted){
                scheduledTrains.Sort (dispatchedIdx + 1, scheduledTrains.Count - dispatchedIdx - 1, Comparer<ScheduledTrain>.Create ((t1, t2) => t1.PrepareTime.CompareTo(t2.PrepareTime)));
                sorted = true;
            }

            if (dispatchedIdx == scheduledTrains.Count - 1)
            {
                // we moved back from the last stop to first, so reset timetable; the next call
                // sorts the whole day again
                if (timeOfDay < previousTimeOfDay)
                {
                    dispatchedIdx = -1;
                    sorted = false;
                } else
                {
                    // all trains dispatched
                    return null;
                }
            }

            previousTimeOfDay = timeOfDay;

            // E.g. trains prepared at 07:59 and 08:10 with timeOfDay 08:05: the first call returns
            // the 07:59 train, later calls return null until 08:10.
            ScheduledTrain train = scheduledTrains [dispatchedIdx + 1];
            if (train.PrepareTime.CompareTo (timeOfDay) > 0)
            {
                return null;
            }

            ++dispatchedIdx;

            return train;
        }

        /// <summary>
        /// Unlike SetTrains, this leaves the repository untouched.
        /// </summary>
        public void Clear ()
        {
            scheduledTrains.Clear ();
            dispatchedIdx = -1;
            sorted = false;
        }

        public void SetTrains (IEnumerable<ScheduledTrain> levelScheduledTrains)
        {
            // An array is reused and any other sequence is materialised once, so the list and the
            // repository see the same trains without enumerating twice.
            IEnumerable<ScheduledTrain> scheduledTrainsArray = levelScheduledTrains as ScheduledTrain[] ?? levelScheduledTrains.ToArray ();
            scheduledTrains = new List<ScheduledTrain> (scheduledTrainsArray);
            // The repository adds with Dictionary.Add, so a reporting number already stored there
            // throws.
            GameController.ScheduledTrainRepository.SetTrains (scheduledTrainsArray);
            sorted = false;
            dispatchedIdx = -1;
        }

        [Serializable]
        public class SavedTimetable
        {
            /// <summary>
            /// The trains are saved as reporting numbers in their current order, so the dispatch
            /// position points at the same train once they are taken from the loaded repository.
            /// </summary>
            private readonly List<ScheduledTrain.SavedScheduledTrainReference> scheduledTrains;
            private readonly int dispatchedIdx;
            private readonly bool sorted;

            public SavedTimetable(Timetable timetable)
            {
                scheduledTrains = timetable.scheduledTrains.Select (train => new ScheduledTrain.SavedScheduledTrainReference (train)).ToList ();
                dispatchedIdx = timetable.dispatchedIdx;
                sorted = timetable.sorted;
            }

            /// <summary>
            /// GameController.ScheduledTrainRepository must already be loaded, since each reference
            /// is resolved there by reporting number.
            /// </summary>
            public void Load(Timetable timetable)
            {
                timetable.scheduledTrains = scheduledTrains.Select (train => train.Load ()).ToList ();
                timetable.dispatchedIdx = dispatchedIdx;
                timetable.sorted = sorted;
            }
        }
    }
}
