/*
 * Holds the state of one running train: its schedule, the nodes it occupies with the head first,
 * the head position, vehicles, direction and velocity. InitTrain places it once on a starting
 * track. Move then rebuilds the stop reasons from semaphores, auto-blocks, station stops and
 * shunting, picks a target velocity, and speeds up or brakes toward it at MaxAcceleration, scaled
 * by TimeController.GetTimeDelta. Visited stations are kept in Stops, and CurrentStopIndex points
 * into Schedule.Visits. StopReasons is copied to a list during serialization because Unity does
 * not serialize HashSet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Railroad;
using Game.Schedule;
using Game.Time;
using UnityEngine;

namespace Game.Train {
    public class Train : ScriptableObject, ISerializationCallbackReceiver {
        public ScheduledTrain Schedule;

        /// <summary>
        /// Ordered from head to tail. Assigning this field directly skips the node notifications
        /// that the OccupiedNodes setter sends.
        /// </summary>
        public List<Node> occupiedNodes = new List<Node>();

        public float HeadPosition;

        public List<Vehicle> Vehicles;

        /// <summary>
        /// Not serialized; OnAfterDeserialize rebuilds it from StopReasonsSerialized.
        /// </summary>
        [NonSerialized] public HashSet<StopReason> StopReasons;
        public List<StopReason> StopReasonsSerialized;

        public RailroadDirection Direction;

        public List<StationVisit> Stops;

        public float CurrentVelocity;

        private const float MaxAcceleration = 1.0f;

        public float Lenght => Vehicles.Count * TrainMetrics.PieceLength;
        public float TargetVelocity { get; set; }

        public float MaxSpeed => Schedule.MaxSpeed;

        public BoardTrain BoardTrain;

        /// <summary>
        /// Only the difference is sent to nodes. For example, going from [A, B] to [C, A] makes C
        /// receive the train and B release it, while A is not told anything. Receive calls are made
        /// before release calls.
        /// </summary>
        public List<Node> OccupiedNodes {
            get { return occupiedNodes; }
            set {
                foreach (Node node in value.Where(node => !occupiedNodes.Contains(node))) node.ReceiveTrain(this);

                foreach (Node node in occupiedNodes.Where(node => !value.Contains(node))) node.ReleaseTrain(this);

                occupiedNodes = value;
            }
        }

        /// <summary>
        /// When the train covers a single node, Head and Tail are the same node, which
        /// CanDetachLocomotive relies on.
        /// </summary>
        public Node Head => occupiedNodes == null ? null : occupiedNodes[0];
        public Node Tail => occupiedNodes == null ? null : occupiedNodes[occupiedNodes.Count - 1];

        public bool AdHoc;

        public bool Disposed;

        /// <summary>
        /// Must be called only once, because a set Schedule makes it throw. Assigning through
        /// OccupiedNodes makes the track receive the train. The first visit must carry a Direction.
        /// BoardTrain is linked in both directions. The vehicle list is a new list, but it holds
        /// the schedule's own Vehicle objects.
        /// </summary>
        public void InitTrain(ScheduledTrain schedule, Track track, BoardTrain boardTrain) {
            if (Schedule != null) throw new Exception("Train already initialized.");

            OccupiedNodes = new List<Node> {track};
            Schedule = schedule;


            StopReasons = new HashSet<StopReason>();
            if (!Schedule.Visits[0].Direction.HasValue)
                throw new Exception("Invalid configuration - first stop does not contain Direction");
            Direction = Schedule.Visits[0].Direction.Value;

            Stops = new List<StationVisit>();

            BoardTrain = boardTrain;
            boardTrain.Train = this;

            Vehicles = new List<Vehicle>(schedule.Vehicles);

            float trackLength = ((BoardTrack) track.GetBoardNode()).Length;

            // This simplifies to sqrt(trackLength + Lenght − SafetyMargin). With a track of 100,
            // Lenght 40 and a margin of 10, that is sqrt(130), about 11.4. Its braking distance
            // v²/2 is then 65.
            CurrentVelocity = (float) Math.Sqrt((2 * (trackLength + Lenght) / 2) - TrainMetrics.SafetyMargin);


            // The first train created for a contract becomes its prototype; later trains leave it
            // unchanged.
            if (schedule.Contract != null && schedule.Contract.Prototype == null) {
                schedule.Contract.Prototype = this;
            }
        }

        /// <summary>
        /// Returns the schedule's first visit to this node's station, but only if the node is a
        /// Track with a Station that is not yet in Stops. Otherwise it returns null.
        /// </summary>
        public StationVisit ScheduledUnvisited(Node node) {
            if (!(node is Track)) return null;

            Track track = (Track) node;

            if (track.Station == null) return null;

            Station station = track.Station;
            
            if (Stops.Any(stop => Equals(stop.Station, station))) return null;

            StationVisit stationVisit = Schedule.Visits.FirstOrDefault(stop => Equals(stop.Station, station));

            if (stationVisit == null) return null;

            return stationVisit;
        }

        /// <summary>
        /// Unlike StationTrackToVisit, this returns false for non-stop visits.
        /// </summary>
        public bool StationTrackToStopAt(Node node) {
            StationVisit stationVisit = ScheduledUnvisited(node);

            if (stationVisit == null) return false;

            return !stationVisit.NonStop;
        }

        public bool StationTrackToVisit(Node node) {
            StationVisit stationVisit = ScheduledUnvisited(node);

            if (stationVisit == null) return false;

            return true;
        }

        /// <summary>
        /// Braking distance v²/(2a): at velocity 10 with MaxAcceleration 1, it is 50.
        /// </summary>
        public float NecessaryLookahead => CurrentVelocity * CurrentVelocity / MaxAcceleration / 2f;

        public StationVisit LastStop => Stops.Count == 0 ? null : Stops[Stops.Count - 1];

        /// <summary>
        /// Increased only by AddVisit, so it equals Stops.Count unless it is set from outside.
        /// </summary>
        [SerializeField] public int CurrentStopIndex;

        public StationVisit NextStop() {
            if (Schedule == null) return null;

            // Null once every visit has been consumed or when no schedule is set.
            return Schedule.Visits.Count <= CurrentStopIndex ? null : Schedule.Visits[CurrentStopIndex];
        }

        public void AddVisit(StationVisit stationVisit) {
            Stops.Add(stationVisit);
            CurrentStopIndex++;
        }

        public void Move() {
            List<Node> toAllocate = Head.NodesAhead(HeadPosition, NecessaryLookahead + TrainMetrics.SafetyMargin, Direction);

            // Stop for any semaphore ahead that faces this direction and is not yet allocated to a
            // route.
            bool shallStop = toAllocate.OfType<Semaphore>().Any(semaphore => semaphore.Direction == Direction && semaphore.AllocationState != Node.State.Allocated);

            if (shallStop && !StopReasons.Contains(StopReason.Semaphore))
                StopReasons.Add(StopReason.Semaphore);

            if (!shallStop && StopReasons.Contains(StopReason.Semaphore))
                StopReasons.Remove(StopReason.Semaphore);
            

            // The auto-block check runs only while the head node itself is an AutoBlock.
            if (Head is AutoBlock)
            {
                AutoBlock autoBlock = (AutoBlock) Head;
                bool autoblockShallStop = autoBlock.ShallStop(HeadPosition, NecessaryLookahead + TrainMetrics.SafetyMargin, Direction);
                
                if (autoblockShallStop && !StopReasons.Contains(StopReason.AutoBlock))
                    StopReasons.Add(StopReason.AutoBlock);
                if (!autoblockShallStop && StopReasons.Contains(StopReason.AutoBlock))
                    StopReasons.Remove(StopReason.AutoBlock);
            }
            
            //Station shall stop?
            bool stationShallStop = ShallStopInStation();

            if (stationShallStop && !StopReasons.Contains(StopReason.Station))
                StopReasons.Add(StopReason.Station);

            // NONE clears the Train reason, BRAKING sets it, and COLISION sets it and also halts
            // the train at once.
            Shunting.StopMode shuntingShallStop = ShallStopBesideTrain();
            switch (shuntingShallStop) {
                case Shunting.StopMode.NONE:
                    StopReasons.Remove(StopReason.Train);
                    break;
                case Shunting.StopMode.BRAKING:
                    StopReasons.Add(StopReason.Train);
                    break;
                case Shunting.StopMode.COLISION:
                    StopReasons.Add(StopReason.Train);
                    CurrentVelocity = 0.0f;
                    break;
            }

            // The leading vehicle is the last one when moving East and the first otherwise.
            Vehicle firstVehicle = Direction == RailroadDirection.East ? Vehicles.Last() : Vehicles.First();
            // Order of precedence: no locomotive or any stop reason gives 0; a leading vehicle
            // without a control post gives 8.33; a shunting track ahead gives Shunting.MaxSpeed;
            // otherwise the head node's limit applies. The schedule's MaxSpeed then caps the
            // result.
            if (!Vehicles.OfType<Locomotive>().Any())
                TargetVelocity = 0.0f;
            else if (StopReasons.Any()) {
                TargetVelocity = 0.0f;
            } else if (!firstVehicle.HasControlPost) {
                TargetVelocity = 8.33f;
            } else if (toAllocate.OfType<Track>().Any(track => track.AllocationState == Node.State.Shunting)) {
                TargetVelocity = Shunting.MaxSpeed;
            } else {
                TargetVelocity = Head.MaxSpeed;
            }

            TargetVelocity = Math.Min(TargetVelocity, MaxSpeed);

            // Moves at most GetTimeDelta × MaxAcceleration toward the target per call, clamped so
            // it never overshoots: 5 toward 10 with a delta of 0.1 gives 5.1. While time is
            // stopped the delta is 0, so the velocity holds.
            float oldVelocity = CurrentVelocity;
            if (CurrentVelocity < TargetVelocity) {
                CurrentVelocity = Math.Min(CurrentVelocity + TimeController.GetTimeDelta() * MaxAcceleration,
                    TargetVelocity);
            }

            if (CurrentVelocity > TargetVelocity) {
                CurrentVelocity = Math.Max(CurrentVelocity - TimeController.GetTimeDelta() * MaxAcceleration,
                    TargetVelocity);
            }

            // Because braking clamps to exactly the target, the event fires once, on the call
            // where velocity first reaches 0 while a semaphore holds the train.
            if(CurrentVelocity == 0 &&  oldVelocity > 0 && StopReasons.Contains(StopReason.Semaphore))
                EventManager.TriggerEvent("trainStoppedAtSemaphore", this);
        }

        public void OnBeforeSerialize() {
            StopReasonsSerialized = StopReasons.ToList().ToList();
        }

        public void OnAfterDeserialize() {
            StopReasons = new HashSet<StopReason>(StopReasonsSerialized);
        }

        /// <summary>
        /// Shunting can stop the train only while its head is a Track allocated for shunting that
        /// has a Shunting object.
        /// </summary>
        private Shunting.StopMode ShallStopBesideTrain() {
            if (!(Head is Track)) return Shunting.StopMode.NONE;

            if (Head.AllocationState != Node.State.Shunting) return Shunting.StopMode.NONE;

            if (!(Head is Track) || ((Track) Head).Shunting == null) return Shunting.StopMode.NONE;

            return ((Track) Head).Shunting.ShallStopBesideTrain(this);
        }

        /// <summary>
        /// Each stop track ahead gets a stopping point of min(length − SafetyMargin, (length +
        /// Lenght) / 2). For example, a track of 100 with Lenght 40 and a margin of 10 gives
        /// min(90, 70) = 70. On the head track, the train stops once HeadPosition plus braking
        /// distance reaches 70. A track further ahead counts if it lies within braking distance
        /// minus the stopping point.
        /// </summary>
        private bool ShallStopInStation() {
            List<Node> ahead = Head.NodesAhead(HeadPosition, NecessaryLookahead + TrainMetrics.SafetyMargin, Direction);
            bool passingStationTracks = ahead.OfType<Track>().Any(track => {
                if (track == null || !StationTrackToStopAt(track)) return false;

                float trackLength = ((BoardTrack) track.GetBoardNode()).Length;

                float trackReducedLength = trackLength - TrainMetrics.SafetyMargin;

                float stoppingPoint = Math.Min(trackReducedLength, (trackLength + Lenght) / 2);

                if (Head == track) return HeadPosition + NecessaryLookahead >= stoppingPoint;

                return Head.NodesAhead(HeadPosition, NecessaryLookahead - stoppingPoint, Direction).Contains(track);
            });

            return passingStationTracks;
        }

        /// <summary>
        /// Allowed only while stopped. HeadPosition is re-measured from the new head. On one node
        /// of length 100 with Lenght 40, a position of 70 becomes 40 + 100 − 70 = 70. On several
        /// nodes, the lengths of the inner nodes are subtracted. The list is reversed in place, so
        /// no node is notified.
        /// </summary>
        public void ChangeDirection() {
            if (CurrentVelocity > 0) return;
            if (OccupiedNodes.Count == 1) {
                HeadPosition = Lenght + Head.Length - HeadPosition;
            } else {
                float polozeneChvostu = OccupiedNodes
                    .Where((node, i) => i != 0 && i != OccupiedNodes.Count - 1)
                    .Sum(track => track.Length);
                HeadPosition = Lenght - polozeneChvostu - HeadPosition;
            }

            Direction = Direction.Opposite();
            occupiedNodes.Reverse();
            BoardTrain.Refresh();
        }

        /// <summary>
        /// Needs a stopped train of at least two vehicles, not held for shunting, lying on a single
        /// node, with a locomotive at one end.
        /// </summary>
        public bool CanDetachLocomotive() {
            if (CurrentVelocity > 0) return false;
            if (Vehicles.Count < 2) return false;
            if (StopReasons.Contains(StopReason.Shunting)) return false;
            if (Head != Tail) return false;

            if (Vehicles[0] is Locomotive) return true;
            if (Vehicles[Vehicles.Count - 1] is Locomotive) return true;

            return false;
        }

        /// <summary>
        /// Stores only the schedule's reporting number; Load looks the train up again through
        /// TrainController.
        /// </summary>
        [Serializable]
        public class SavedTrainReference {
            private readonly string reportingNumber;

            public SavedTrainReference(Train train) {
                reportingNumber = train.Schedule.ReportingNumber;
            }

            public Train Load(TrainController trainController) {
                return trainController.GetTrainByReportingNumber(reportingNumber);
            }
        }
    }
}
