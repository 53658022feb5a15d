/*
 * Runs the trains on the board. Each Update performs one tick in a fixed order: log station
 * arrivals, depart or retire trains whose stop time has passed, remove trains that reached sinks,
 * spawn queued and newly due scheduled trains onto free tracks, move every train, then merge
 * trains meeting on a shunting track. trains holds the live trains, waitingForTrack holds
 * schedules that found no free track, and trainHistory maps each schedule to the train spawned for
 * it. SavedTrainController snapshots and restores this state. DetachLocomotive and MergeTrains
 * split and join trains through an ad-hoc train made of a single locomotive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Board.Build;
using Game.Hud;
using Game.Railroad;
using Game.Schedule;
using Game.Time;
using Game.Train;
using InputControl;
using UnityEngine;

namespace Game
{
    public class TrainController : MonoBehaviour
    {
        public Timetable Timetable;
        public Score Score;
        public GameBoard GameBoard;
        public BoardTrain TrainPrefab;

        public TimeController TimeController;
        public TrainInfo TrainInfo;

        /// <summary>
        /// A null value means the schedule is known but not yet spawned; InitTrainHistory seeds it
        /// that way. Entries are not removed on disposal; the train is marked Disposed instead, and
        /// TrainsToDispatchCount relies on that.
        /// </summary>
        private readonly Dictionary<ScheduledTrain, Train.Train> trainHistory = new Dictionary<ScheduledTrain, Train.Train>();
        private List<Train.Train> trains = new List<Train.Train>();
        private List<ScheduledTrain> waitingForTrack = new List<ScheduledTrain>();

        /// <summary>
        /// Minimum dwell for non-prototype schedules; prototype schedules use DEFAULT_STOP_DURATION
        /// instead.
        /// </summary>
        public static readonly TimeSpan SHORTEST_POSSIBLE_STOP = TimeSpan.FromSeconds(30);
        public static readonly TimeSpan DEFAULT_STOP_DURATION = TimeSpan.FromMinutes(1);

        public Dictionary<ScheduledTrain, Train.Train> TrainHistory => trainHistory;

        [Serializable]
        public class SavedTrainController
        {
            private readonly List<SavedTrainFull> trains;
            private readonly List<ScheduledTrain.SavedScheduledTrainReference> waitingForTrack;

            public SavedTrainController(TrainController trainController)
            {
                trains = trainController.trains.Select(train => new SavedTrainFull(train)).ToList();
                waitingForTrack = trainController.waitingForTrack.Select(train =>
                        new ScheduledTrain.SavedScheduledTrainReference(train))
                    .ToList();
            }

            /// <summary>
            /// Clears the current trains first, destroying their board objects, then creates a
            /// fresh BoardTrain under GameBoard for each saved train before linking it.
            /// </summary>
            public void Load(TrainController trainController)
            {
                trainController.Clear();
                trainController.trains = trains.Select(savedTrain =>
                    {
                        var boardTrain = Instantiate(trainController.TrainPrefab);
                        boardTrain.transform.SetParent(trainController.GameBoard.transform, false);

                        var train = savedTrain.Load(boardTrain);
                        train.BoardTrain.Refresh();
                        return train;
                    })
                    .ToList();
                // The history is kept, its entries pointed at the loaded schedules; entries are
                // overwritten only for trains that are on the board.
                trainController.TrainHistory.ToList().ForEach(entry =>
                {
                    trainController.TrainHistory.Remove(entry.Key);
                    trainController.TrainHistory[GameController.ScheduledTrainRepository.GetTrainByName(entry.Key.ReportingNumber)] = entry.Value;
                });
                // Waiting schedules are restored from saved references rather than copies.
                trainController.waitingForTrack = waitingForTrack.Select(train => train.Load()).ToList();
                // An ad-hoc train (a detached locomotive) was never in the history, so it stays out.
                trainController.trains.Where(train => !train.AdHoc).ToList().ForEach(train =>
                {
                    trainController.TrainHistory[train.Schedule] = train;
                });
            }
        }

        [Serializable]
        private class SavedTrainFull
        {
            private readonly RailroadDirection direction;
            private readonly float headPosition;
            private readonly float targetVelocity;
            private readonly List<StopReason> stopReasons;
            private readonly int currentStopIndex;
            private readonly List<StationVisit.SavedStationVisit> stops;
            private readonly float currentVelocity;
            private readonly SavedNodeReference head;
            private readonly ScheduledTrain.SavedScheduledTrainReference schedule;
            private readonly List<Vehicle.SavedVehicle> savedVehicles;
            private readonly bool adHoc;

            /// <summary>
            /// Stores only the head node as a reference; the other occupied nodes are not saved.
            /// </summary>
            public SavedTrainFull(Train.Train train)
            {
                direction = train.Direction;
                headPosition = train.HeadPosition;
                targetVelocity = train.TargetVelocity;
                stopReasons = new List<StopReason>(train.StopReasons);
                currentStopIndex = train.CurrentStopIndex;
                stops = train.Stops.Select(stop => new StationVisit.SavedStationVisit(stop)).ToList();
                currentVelocity = train.CurrentVelocity;
                head = new SavedNodeReference(train.Head);
                savedVehicles = train.Vehicles.Select(vehicle => new Vehicle.SavedVehicle(vehicle)).ToList();
                schedule = new ScheduledTrain.SavedScheduledTrainReference(train.Schedule);
                adHoc = train.AdHoc;
            }

            /// <summary>
            /// Rebuilds a train with only its head as an occupied node. If the saved node cannot be
            /// found, it logs a warning and the train occupies nothing. The BoardTrain and the
            /// Train are linked both ways.
            /// </summary>
            public Train.Train Load(BoardTrain boardTrain)
            {
                var train = ScriptableObject.CreateInstance<Train.Train>();
                train.Direction = direction;
                train.HeadPosition = headPosition;
                train.TargetVelocity = targetVelocity;
                // Stop reasons are stored as a list and restored as a set.
                train.StopReasons = new HashSet<StopReason>(stopReasons);
                train.CurrentStopIndex = currentStopIndex;
                train.Stops = stops.Select(stop => stop.Load()).ToList();
                train.CurrentVelocity = currentVelocity;
                train.Schedule = schedule.Load();
                train.AdHoc = adHoc;
                if (head.GetNode() == null)
                {
                    Debug.LogWarning("Not found node: " + head.Name);
                    train.OccupiedNodes = new List<Node>();
                }
                else
                {
                    train.OccupiedNodes = new List<Node> {head.GetNode()};
                }

                train.Vehicles = savedVehicles.Select(vehicle => vehicle.Load()).ToList();
                train.BoardTrain = boardTrain;
                boardTrain.Train = train;
                return train;
            }
        }

        private void Update()
        {
            Tick();
        }

        /// <summary>
        /// Spawning runs before MoveTrains, so new trains move in the same frame. MergeTrains sees
        /// positions after this frame's movement.
        /// </summary>
        private void Tick()
        {
            LogVisits();
            Depart();
            Dispose();
            SpawnWaiting();
            SpawnNew();
            MoveTrains();
            MergeTrains();
        }

        /// <summary>
        /// Hides and clears each train's board object and empties both lists. TrainHistory is left
        /// untouched.
        /// </summary>
        public void Clear()
        {
            trains.ForEach(train =>
            {
                if (train.BoardTrain != null)
                {
                    train.BoardTrain.Clear();
                }
                
            });
            trains.Clear();
            waitingForTrack.Clear();
        }


        /// <summary>
        /// Seeds every schedule with a null train. Dictionary.Add throws if the same schedule
        /// appears twice.
        /// </summary>
        public void InitTrainHistory(List<ScheduledTrain> scheduledTrains)
        {
            TrainHistory.Clear();
            scheduledTrains.ForEach(train =>
            {
                TrainHistory.Add(train, null);
            });
        }

        /// <summary>
        /// Returns the first train with that reporting number, or null if there is none.
        /// </summary>
        public Train.Train GetTrainByReportingNumber(string reportingNumber)
        {
            return trains.Find(train => train.Schedule.ReportingNumber == reportingNumber);
        }

        private void MoveTrains()
        {
            trains.ForEach(train => { train.BoardTrain.Move(); });
        }

        /// <summary>
        /// Considers only trains lying entirely on one node (head equals tail) that is a station
        /// track they should visit.
        /// </summary>
        private void LogVisits()
        {
            if (trains == null)
            {
                return;
            }

            trains.ForEach(train =>
            {
                    
                if (train.Head == null || train.Tail == null)
                {
                    return;
                }

                if (train.Head != train.Tail)
                {
                    return;
                }
            

                if (train.StationTrackToVisit(train.Head))
                {
                    LogVisit(train, (Track) train.Head);
                }
            });
        }

        /// <summary>
        /// Finds the schedule visit for the track's station. A non-stop visit records only the
        /// passing time. A stopped train gets a departure time equal to the later of the scheduled
        /// To and now plus the minimum dwell. Example: now 10:00:00, To 10:00:20, non-prototype:
        /// the minimum is 10:00:30, so it departs at 10:00:30; with To 10:05 it departs at 10:05.
        /// </summary>
        private void LogVisit(Train.Train train, Track track)
        {
            var station = track.Station;
            var stop = train.Schedule.Visits.Find(it => Equals(it.Station, station));
            if (stop == null)
            {
                Debug.Log("Destination not found in train schedule");
                return;
            }

            StationVisit newStop;
            if (stop.NonStop)
            {
                newStop = new StationVisit(TimeController.CurrentTimeOfDay, station, track, train.Direction);
            }
            else if(train.CurrentVelocity == 0f)
            {
                var scheduleTime = stop.To;
                var minimumTime = TimeController.CurrentTimeOfDay.Add(train.Schedule.Prototype
                    ? DEFAULT_STOP_DURATION
                    : SHORTEST_POSSIBLE_STOP);
                var timeToStop = scheduleTime.CompareTo(minimumTime) > 0 ? scheduleTime : minimumTime;
                newStop = new StationVisit(TimeController.CurrentTimeOfDay, timeToStop, station, track, stop.Terminus, train.Direction);
            }
            else
            {
                // A moving train at a regular stop logs nothing yet. The stop is recorded on a
                // later frame once its velocity reaches zero.
                return;
            }

            train.AddVisit(newStop);
            EventManager.TriggerEvent("trainStopped", train, track);
            Score.TrainStopped(train);
        }

        /// <summary>
        /// Picks trains whose last stop is not departed and whose departure time is strictly before
        /// now, so they depart in the first frame after that time.
        /// </summary>
        private void Depart()
        {
            if (trains == null)
            {
                return;
            }

            trains.Where(train =>
                    train.LastStop != null && train.LastStop.Departed == false &&
                    train.LastStop.To.CompareTo(TimeController.CurrentTimeOfDay) < 0)
                .ToList()
                .ForEach(train =>
                {
                    List<StationVisit> visits = train.Schedule.Visits;
                    // At the schedule's last station, a converting train is disposed but its
                    // BoardTrain is kept. The ConvertsTo schedule is spawned on the same track
                    // with that BoardTrain, inheriting position, velocity, stop reasons, vehicles
                    // and direction.
                    if (Equals(visits.Last().Station, train.LastStop.Station))
                    { //destination has been reached
                        if (train.Schedule.ConvertsTo != null)
                        {
                            var track = (Track) train.Head;
                            DisposeTrain(train, false);
                                
                            // SpawnNew skips schedules with ConvertsFrom, so a converted schedule
                            // is spawned only here.
                            var newTrain = SpawnTrain(train.Schedule.ConvertsTo, track, train.BoardTrain);
                            newTrain.HeadPosition = train.HeadPosition;
                            newTrain.StopReasons = new HashSet<StopReason>(train.StopReasons);
                            newTrain.CurrentVelocity = train.CurrentVelocity;
                            newTrain.Vehicles = new List<Vehicle>(train.Vehicles);
                            newTrain.Direction = train.Direction;
                            train.BoardTrain.Refresh();
                            return;
                        }
                        else if (visits.Last().Terminus)
                        {
                            DisposeTrain(train);
                            return;
                        }
                    }

                    // Marking the stop departed keeps it from being selected again on later ticks.
                    train.StopReasons.Remove(StopReason.Station);
                    train.LastStop.Departed = true;
                });
        }

        private void Dispose()
        {
            if (trains == null)
            {
                return;
            }

            // A train is removed only once both its head and tail are on Sink nodes.
            trains.Where(train => train.Head is Sink && train.Tail is Sink)
                .ToList()
                .ForEach(DisposeTrain);
        }

        /// <summary>
        /// Takes at most one newly due schedule per tick from the timetable. If no track is free,
        /// the schedule is queued instead of dropped.
        /// </summary>
        private void SpawnNew()
        {
            var newTrain = Timetable.NextToPrepare(TimeController.CurrentTimeOfDay);
            if (newTrain == null)
            {
                return;
            }

            if (newTrain.ConvertsFrom != null)
            {
                return; // this was spawned by converted train, dont spawn it itself
            }

            var trackToPut = FindFreeTrack(newTrain);

            if (trackToPut == null)
            {
                waitingForTrack.Add(newTrain);
            }
            else
            {
                SpawnTrain(newTrain, trackToPut);
            }
        }

        /// <summary>
        /// Registers the schedule in the repository and queues it; SpawnWaiting places it once a
        /// track is free.
        /// </summary>
        public void AddWaitng(ScheduledTrain scheduledTrain)
        {
            GameController.ScheduledTrainRepository.AddTrain(scheduledTrain);
            waitingForTrack.Add(scheduledTrain);
        }

        private void SpawnWaiting()
        {
            if (waitingForTrack == null)
            {
                return;
            }

            // Iterates over a copy so spawned entries can be removed from the queue during the
            // loop. Entries are handled in queue order.
            waitingForTrack.ToList().ForEach(train =>
            {
                var trackToPut = FindFreeTrack(train);
                if (trackToPut != null)
                {
                    waitingForTrack.Remove(train);
                    SpawnTrain(train, trackToPut);
                }
            });
        }

        private Train.Train SpawnTrain(ScheduledTrain newTrain, Track trackToPut)
        {
            var boardTrain = Instantiate(TrainPrefab);
            boardTrain.transform.SetParent(GameBoard.transform, false);
            return SpawnTrain(newTrain, trackToPut, boardTrain);
        }

        /// <summary>
        /// Overwrites the null placeholder in the history with the new train.
        /// </summary>
        private Train.Train SpawnTrain(ScheduledTrain newTrain, Track trackToPut, BoardTrain boardTrain)
        {
            var train = ScriptableObject.CreateInstance<Train.Train>();
            train.InitTrain(newTrain, trackToPut, boardTrain);

            TrainHistory[train.Schedule] = train;
            trains.Add(train);
            return train;
        }


        /// <summary>
        /// Only creates and links a board object for an already built train. It adds nothing to
        /// trains or the history; the caller does that.
        /// </summary>
        private void SpawnLoadedTrain(Train.Train train)
        {
            var boardTrain = Instantiate(TrainPrefab);
            boardTrain.transform.SetParent(GameBoard.transform, false);
            train.BoardTrain = boardTrain;
            boardTrain.Train = train;
            train.BoardTrain.Refresh();
        }

        public void DisposeTrain(Train.Train train)
        {
            DisposeTrain(train, true);
        }

        /// <summary>
        /// The train leaves the live list and releases its nodes, but stays in the history flagged
        /// Disposed. destroyBoardTrain is false when a conversion reuses the BoardTrain. The event
        /// fires last.
        /// </summary>
        private void DisposeTrain(Train.Train train, bool destroyBoardTrain)
        {
            trains.Remove(train);

            train.OccupiedNodes.ForEach(node => { node.ReleaseTrain(train); });

            Score.TrainDisposed(train);

            train.Disposed = true;

            if (destroyBoardTrain)
            {
                BoardTrain boardTrain = train.BoardTrain;
                Destroy(boardTrain.gameObject);
            }

            EventManager.TriggerEvent("trainDisposed", train);
        }

        /// <summary>
        /// Uses the preparation track if it is Free. Otherwise it scans the station's tracks
        /// without stopping early, so the last Free track in iteration order wins. Returns null if
        /// none is free.
        /// </summary>
        private static Track FindFreeTrack(ScheduledTrain newTrain)
        {
            Track trackToPut = null;        
            if (newTrain.PrepareTrack.AllocationState == Node.State.Free)
            {
                trackToPut = newTrain.PrepareTrack;
            }
            else
            {
                foreach (var track in newTrain.PrepareTrack.Station.Tracks.Values)
                {
                    if (track.AllocationState == Node.State.Free)
                    {
                        trackToPut = track;
                    }
                }
            }
            return trackToPut;
        }

        /// <summary>
        /// Works on the train shown in TrainInfo. A locomotive first in the vehicle list makes a
        /// West-bound train; a locomotive last makes an East-bound one; the first position is
        /// checked first. If neither end has a locomotive, nothing happens.
        /// </summary>
        public void DetachLocomotive()
        {
            var train = TrainInfo.Train;
            var last = train.Vehicles.Count - 1;
            Locomotive locomotive;
            RailroadDirection newTrainDirection;
            if (train.Vehicles[0] is Locomotive)
            {
                locomotive = train.Vehicles[0] as Locomotive;
                newTrainDirection = RailroadDirection.West;
            }
            else if (train.Vehicles[last] is Locomotive)
            {
                locomotive = train.Vehicles[last] as Locomotive;
                newTrainDirection = RailroadDirection.East;
            }
            else
            {
                return; // locomotive not at the edge of the train
            }

            float newHeadPosition;
            float newTrainHeadPosition;

            // A new direction opposite the train's is allowed only when the whole train lies on
            // one node. The new head is the tail's position measured from the node's other end.
            // Example: node length 100, HeadPosition 80, Lenght 30 gives offset 50 and a new head
            // at 50.
            if (newTrainDirection != train.Direction)
            {
                if (train.Head != train.Tail)
                {
                    return; // locomotive at the edge, but in the middle of the train, can't detach from the middle wagons
                }

                var offset = train.HeadPosition - train.Lenght;
                var headLenght = train.Head.Length;
                
                newHeadPosition = headLenght - offset;
                newTrainHeadPosition = train.HeadPosition;
            }
            else
            {
                // The locomotive leaves from the front: the new train takes the old head position,
                // and the remaining train's head moves back one PieceLength.
                newHeadPosition = train.HeadPosition;
                newTrainHeadPosition = train.HeadPosition - TrainMetrics.PieceLength;
            }

            // The new train occupies only the old head node and is flagged AdHoc. Its empty
            // schedule is registered in the repository but not added to the history.
            var newTrain = ScriptableObject.CreateInstance<Train.Train>();
            newTrain.OccupiedNodes = new List<Node> { train.Head};
            newTrain.Schedule = new ScheduledTrain("Lo000", 55.555557f, new List<StationVisit>(),
                new List<Vehicle>(), false, null);
            newTrain.StopReasons = new HashSet<StopReason>();
            newTrain.Direction = newTrainDirection;
            newTrain.Stops = new List<StationVisit>();
            newTrain.Vehicles = new List<Vehicle>{locomotive};
            newTrain.HeadPosition = newHeadPosition;
            newTrain.CurrentVelocity = train.CurrentVelocity;
            newTrain.AdHoc = true;
            GameController.ScheduledTrainRepository.AddTrain(newTrain.Schedule);

            train.HeadPosition = newTrainHeadPosition;
            train.Vehicles.Remove(locomotive);
            train.BoardTrain.Refresh();
            
            SpawnLoadedTrain(newTrain);
            trains.Add(newTrain);

            EventManager.TriggerEvent("trainDetached", train, newTrain);
        }

        /// <summary>
        /// Collects the distinct shunting tracks occupied by trains that have board objects.
        /// TrainsToMerge returns null when there is nothing to merge; otherwise its first two
        /// trains are joined.
        /// </summary>
        public void MergeTrains()
        {
            var shuntings = trains
                .Where(train => train.BoardTrain != null)
                .SelectMany(train => train.OccupiedNodes)
                .OfType<Track>()
                .Where(track => track.AllocationState == Node.State.Shunting)
                .Distinct() //we dont want duplicates
                .Select(track => track.Shunting)
                .ToList();

            foreach (var shunting in shuntings)
            {
                var mergingTrains = shunting.TrainsToMerge();
                if (mergingTrains == null) continue;
                var train1 = mergingTrains[0];
                var train2 = mergingTrains[1];

                if (!train1.AdHoc && !train2.AdHoc)
                {
                    throw new NotImplementedException("if both trains not being ad hoc, merging does not work yet");
                }

                // The non-ad-hoc train becomes the master. If both are ad-hoc, train2 becomes the
                // master.
                var masterTrain = train1.AdHoc ? train2 : train1;
                var slaveTrain = ReferenceEquals(train1, masterTrain) ? train2 : train1;

                // The merged vehicles keep train1's vehicles before train2's, whichever train is
                // the master.
                if (ReferenceEquals(slaveTrain, train2))
                {
                    masterTrain.Vehicles.AddRange(slaveTrain.Vehicles);
                }
                else
                {
                    masterTrain.Vehicles.InsertRange(0, slaveTrain.Vehicles);
                }

                // The head moves forward by the slave's length when the master is train1 heading
                // East or train2 heading West.
                if(masterTrain.Direction == RailroadDirection.East && ReferenceEquals(masterTrain, train1) || masterTrain.Direction == RailroadDirection.West && ReferenceEquals(masterTrain, train2))
                {
                    masterTrain.HeadPosition += slaveTrain.Lenght;
                }

                if (masterTrain.Direction == slaveTrain.Direction)
                {
                    masterTrain.ChangeDirection();
                }
                else
                {
                    masterTrain.BoardTrain.Refresh();
                }
                
                // Clears the shunting stop reason on the master; the slave is then disposed and
                // its board object destroyed.
                masterTrain.StopReasons.Remove(StopReason.Shunting);

                EventManager.TriggerEvent("trainAttached", masterTrain);
                DisposeTrain(slaveTrain);
            }
        }

        /// <summary>
        /// Counts every history entry, including schedules not yet spawned.
        /// </summary>
        public int TotalTrainsCount()
        {
            return TrainHistory.Count;
        }

        /// <summary>
        /// Counts schedules not yet spawned and trains still running; disposed trains are excluded.
        /// Ad-hoc trains are not in the history, so they are never counted.
        /// </summary>
        public int TrainsToDispatchCount()
        {
            return TrainHistory.Values.Count(train => train == null || train.Disposed == false);
        }

    }
}
