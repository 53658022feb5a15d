/*
 * Keeps the list of open contracts and adds to it: two when a level with stations first runs, then
 * at random as game time passes. On levels without building, each new contract also gets a route
 * through the track graph and a prototype train that waits to run it. When that prototype is
 * disposed, the trainDisposed handler copies its timetable Count times, each copy a further Period
 * later. Rejecting a contract removes it and disposes its prototype, and the nested saved form
 * rebuilds the list on load and relinks prototypes to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Railroad;
using Game.Schedule;
using Game.Time;
using Game.Train;
using UnityEngine;
using UnityEngine.Events;
using Random = System.Random;

namespace Game.Contract
{
    public class ContractController : MonoBehaviour
    {
        public TimeController TimeController;
        public TrainController TrainController;
        public GameBoard GameBoard;
        public Timetable Timetable;
        public LevelController LevelController;

        private Random random = new Random();

        public List<Contract> Contracts = new List<Contract>();
        private ContractGenerator contractGenerator;
        private StationConnections stationConnections;
        /// <summary>
        /// Set once some station lacks weights; only Clear resets it, so no contract is made until
        /// then.
        /// </summary>
        private bool disabled = false;
        /// <summary>
        /// Set after the first two contracts; it stays false while there are no stations or while
        /// contracts already exist, for example after loading.
        /// </summary>
        private bool initialized;

        private void Awake()
        {
            contractGenerator = new ContractGenerator(this);
            stationConnections = new StationConnections();

            // Prototype trains raise this event once they are disposed, and the handler turns them
            // into their scheduled copies.
            EventManager.StartListening("trainDisposed", ScheduleFromPrototype);
        }

        /// <summary>
        /// Game time of the last random roll; comparing only its Seconds part makes the roll run
        /// once each time the second changes.
        /// </summary>
        private TimeSpan previousExecution;

        private void Update()
        {
            if (disabled)
                return;

            // A station that has tracks but no weights stops contract creation until the board is
            // cleared for another level.
            if (GameBoard.Stations.Values.Any(station => station.Tracks.Any() && station.Weights.Any() == false))
            {
                // Lists every station without weights, including those with no tracks, for the
                // log.
                var somethingElse = GameBoard.Stations.Values.Where(station => station.Weights.Any() == false).Select(station => station.Name).ToArray();
                Debug.Log("Contracts disabled, stations not initialized: " + string.Join(" ", somethingElse));
                disabled = true;
                return;
            }

            if (!initialized)
            {
                if (Contracts.Any() == false && GameBoard.Stations.Any())
                {
                    // Two starting contracts; each NewContract call loops until one is added.
                    for (int i = 0; i < 2; i++)
                    {
                        NewContract();
                    }
                    initialized = true;
                }
            }

            // Runs at most once for each new game second, not once per frame.
            if (TimeController.CurrentTimeOfDay.Seconds != previousExecution.Seconds)
            {
                previousExecution = TimeController.CurrentTimeOfDay;

                // A chance of 0.00625 per game second gives on average one new contract every 160
                // game seconds.
                if (random.NextDouble() < 0.00625)
                {
                    NewContract();
                }
            }
        }

        /// <summary>
        /// Drops the contracts of the level being left, so the next level starts afresh. The
        /// disposed trains are listened to anew (once), since a level load drops all listeners.
        /// </summary>
        public void Clear()
        {
            Contracts.Clear();
            disabled = false;
            initialized = false;
            EventManager.StopListening("trainDisposed", ScheduleFromPrototype);
            EventManager.StartListening("trainDisposed", ScheduleFromPrototype);
        }

        private void NewContract()
        {
            // Where players may build, no route need exist yet, so the contract comes without a
            // prototype train.
            if (LevelController.CurrentLevel.IsBuildingEnabled)
                NewContractWithoutPrototype();
            else
                NewContractWithPrototype();
        }

        private void NewContractWithoutPrototype()
        {
            var created = false;
            do
            {
                var contract = contractGenerator.RandomContract();

                // A null draw is retried; the loop ends only once a contract is added.
                if (contract == null)
                    continue;

                Contracts.Add(contract);
                created = true;
            } while (!created);
        }

        private void NewContractWithPrototype()
        {
            var created = false;
            do
            {
                var contract = contractGenerator.RandomContract();

                if (contract == null)
                    continue;

                // Routes from any track of the origin to the destination station; with a mandatory
                // stop, only routes whose tracks pass that station count. A contract without any
                // such route is dropped and another is drawn.
                var possibleConnections = stationConnections.Connections(contract.Origin.Station, contract.Destination.Station)
                    .Where(c => contract.MandatoryStop == null || c.Tracks.Any(track => track.Station == contract.MandatoryStop.Station)).ToList();

                if (!possibleConnections.Any())
                    continue;

                Contracts.Add(contract);
                SpawnPrototype(contract, possibleConnections);

                created = true;
            } while (!created);
        }

        private void SpawnPrototype(Contract contract, List<Connection> connections)
        {
            // The prototype number is the type prefix, the contract number and a trailing 0, so
            // contract 123 gives prefix plus 1230; its copies take 1231, 1232 and so on.
            var number = TrainTypeConfig.Prefix(contract.TrainType) + contract.ContractNumber + "0";

            // Prefers routes whose origin and destination track numbers are both even for
            // eastbound trains and both odd for westbound ones; if none fits, every route stays in
            // play.
            var preferredDirection = connections.Where(c => (c.Direction == RailroadDirection.East ? 0 : 1) == c.Origin.StationNumber % 2 && c.Destination.StationNumber % 2 == (c.Direction == RailroadDirection.East ? 0 : 1)).ToList();
            if (preferredDirection.Any())
                connections = preferredDirection;

            // Fewest hops wins; on equal hops the later route in the list is kept.
            var shortestConnection = connections.Aggregate((a, b) => a.DistanceHops < b.DistanceHops ? a : b);

            var builder = new ScheduledTrainBuilder(number, TimeController.CurrentTimeOfDay, shortestConnection.Direction).PrototypeForContract(contract)
                .WithContractedStationVisit(contract.Origin, shortestConnection.Origin.StationNumber);

            if (contract.MandatoryStop != null)
            {
                // The route's track at the mandatory stop station gives the track number for that
                // visit; one exists because the routes were filtered on it.
                var stopTrack = shortestConnection.Tracks.First(track => track.Station == contract.MandatoryStop.Station);
                builder.WithContractedStationVisit(contract.MandatoryStop, stopTrack.StationNumber);
            }

            builder.WithContractedStationVisit(contract.Destination, shortestConnection.Destination.StationNumber);

            // The locomotive is added before the cars on westbound trains and after them on
            // eastbound ones.
            if (shortestConnection.Direction == RailroadDirection.West)
                builder.HavingLocomotive();

            builder.HavingMaxSpeed(contract.MaxSpeed);
            builder.HavingCargoCars(TrainTypeConfig.CargoCars(contract.TrainType));
            builder.HavingPassengerCars(TrainTypeConfig.PassengerCars(contract.TrainType));
            
            if (shortestConnection.Direction == RailroadDirection.East)
                builder.HavingLocomotive();
            
            var train = builder.Build();

            TrainController.AddWaitng(train);
        }

        /// <summary>
        /// Builds a prototype from a chosen origin track number without a route search: the train
        /// heads east when that track's west neighbour is a Sink and west otherwise, and the stop
        /// and destination get no track number.
        /// </summary>
        public void SpawnPrototype(Contract contract, int originTrack)
        {
            var number = TrainTypeConfig.Prefix(contract.TrainType) + contract.ContractNumber + "0";

            var shortestConnection = contract.Origin.Station.Tracks[originTrack].West is Sink ? RailroadDirection.East : RailroadDirection.West;

            var builder = new ScheduledTrainBuilder(number, TimeController.CurrentTimeOfDay, shortestConnection).PrototypeForContract(contract)
                .WithContractedStationVisit(contract.Origin, originTrack);

            if (contract.MandatoryStop != null)
            {
                builder.WithContractedStationVisit(contract.MandatoryStop);
            }

            builder.WithContractedStationVisit(contract.Destination);

            if (shortestConnection == RailroadDirection.West)
                builder.HavingLocomotive();

            builder.HavingMaxSpeed(contract.MaxSpeed);
            builder.HavingCargoCars(TrainTypeConfig.CargoCars(contract.TrainType));
            builder.HavingPassengerCars(TrainTypeConfig.PassengerCars(contract.TrainType));

            if (shortestConnection == RailroadDirection.East)
                builder.HavingLocomotive();

            var train = builder.Build();

            TrainController.AddWaitng(train);
        }

        private void ScheduleFromPrototype(object[] args)
        {
            // The event's first argument is the disposed train.
            var train = (Train.Train)args[0];

            // Only prototypes whose contract is still open spawn copies; a rejected contract has
            // already left the list.
            if (!train.Schedule.Prototype)
                return;

            if (!Contracts.Contains(train.Schedule.Contract))
                return;

            var contract = train.Schedule.Contract;
            // The first copy starts one Period after the prototype and each later one a further
            // Period on: a Period of 10 minutes and a Count of 5 give offsets of 10, 20, 30, 40
            // and 50 minutes.
            var offset = contract.Period;

            for (var i = 0; i < contract.Count; i++)
            {
                // Copy names follow the prototype's: contract 123 with copy index 0 gives prefix
                // plus 1231.
                var name = TrainTypeConfig.Prefix(contract.TrainType) + (contract.ContractNumber * 10 + i + 1);

                // Each visit of the prototype's run is shifted by the offset and rounded with
                // Ceil; non-stop visits carry only one time.
                var visits = train.Stops.Select(visit =>
                    visit.NonStop
                        ? new StationVisit(Ceil(visit.From, offset), visit.Station, visit.Track, visit.Direction)
                        : new StationVisit(Ceil(visit.From, offset), Ceil(visit.To, offset), visit.Station, visit.Track, visit.Terminus, visit.Direction)
                ).ToList();

                var duplicated = new ScheduledTrain(name, train.MaxSpeed, visits, Vehicle.DeepCopy(train.Vehicles), false, contract);

                offset += contract.Period;
                Timetable.AddTrain(duplicated);
            }
        }

        /// <summary>
        /// Adds the offset and moves to the start of the following minute, wrapping past midnight.
        /// For example, 08:12:30 plus 10 minutes is 08:22:30, giving 08:23:00, and 23:59:30 gives
        /// 24:00, which wraps to 00:00; any day part of the sum is dropped.
        /// </summary>
        private static TimeSpan Ceil(TimeSpan baze, TimeSpan offset)
        {
            var entered = baze + offset;
            return TimeSpan.FromTicks(new TimeSpan(entered.Hours, entered.Minutes + 1, 0).Ticks % TimeSpan.TicksPerDay);
        }

        public void Reject(Contract contract)
        {
            // Removed before the prototype is disposed, so if disposing raises trainDisposed, the
            // handler finds the contract gone and schedules no copies.
            Contracts.Remove(contract);
            contract.IsRejected = true;

            if (contract.Prototype != null)
            {
                TrainController.DisposeTrain(contract.Prototype);
            }
        }

        /// <summary>
        /// Serializable snapshot of the contract list, taken in the constructor and restored by
        /// Load.
        /// </summary>
        [Serializable]
        public class SavedContractController
        {
            private readonly List<Contract.SavedContract> contracts;

            public SavedContractController(ContractController contractController)
            {
                contracts = contractController.Contracts.Select(contract => new Contract.SavedContract(contract)).ToList();
            }

            public void Load(ContractController contractController)
            {
                contractController.Contracts.Clear();
                contractController.Contracts = contracts.Select(savedContract => savedContract.Load(contractController.TrainController)).ToList();
                // A running prototype's schedule loaded a copy of its contract; it is pointed at the
                // contract held here, so the prototype still gets its copies once it leaves.
                contractController.Contracts.Where(contract => contract.Prototype != null).ForEach(contract => contract.Prototype.Schedule.Contract = contract);

                contractController.contractGenerator = new ContractGenerator(contractController);
            }
        }
    }
}
