/*
 * Holds per-train-type settings, one contracted station visit, and a contract, along with
 * serializable saved forms of the visit and the contract. The saved forms copy plain values and
 * store station and train references in their own saved-reference types. Each Load resolves those
 * references and rebuilds the object, restoring values as saved instead of recomputing them.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Contract
{
    /// <summary>
    /// Each lookup switches on TrainType; an unlisted value gives null for the text lookups and 0
    /// for the numbers.
    /// </summary>
    public class TrainTypeConfig
    {
        public static string Name(TrainType type)
        {
            switch (type)
            {
                case TrainType.FREIGHT:
                    return "Freight train";
                case TrainType.IC:
                    return "InterCity train";
                case TrainType.REG:
                    return "Regional train";
                case TrainType.COMMUTER:
                    return "Commuter train";
                default:
                    return null;
            }
        }
        
        public static string Prefix(TrainType type)
        {
            switch (type)
            {
                case TrainType.FREIGHT:
                    return "Fr";
                case TrainType.IC:
                    return "IC";
                case TrainType.REG:
                    return "Reg";
                case TrainType.COMMUTER:
                    return "Com";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only freight trains have cargo cars (4); the other types carry 5, 4 or 3 passenger cars.
        /// </summary>
        public static int CargoCars(TrainType type)
        {
            switch (type)
            {
                case TrainType.FREIGHT:
                    return 4;
                case TrainType.IC:
                    return 0;
                case TrainType.REG:
                    return 0;
                case TrainType.COMMUTER:
                    return 0;
                default:
                    return 0;
            }
        }
        
        public static int PassengerCars(TrainType type)
        {
            switch (type)
            {
                case TrainType.FREIGHT:
                    return 0;
                case TrainType.IC:
                    return 5;
                case TrainType.REG:
                    return 4;
                case TrainType.COMMUTER:
                    return 3;
                default:
                    return 0;
            }
        }
        
        public static int MaxSpeed(TrainType type)
        {
            switch (type)
            {
                case TrainType.FREIGHT:
                    return 80;
                case TrainType.IC:
                    return 200;
                case TrainType.REG:
                    return 160;
                case TrainType.COMMUTER:
                    return 120;
                default:
                    return 0;
            }
        }
    }
    
    public class ContractedStationVisit
    {
        [NotNull]
        public readonly Railroad.Station Station;
        public readonly bool NonStop;
        public readonly bool IsTerminus;
        public readonly TimeSpan Duration;

        /// <summary>
        /// Station must not be null, and the check throws even where the attribute is not enforced.
        /// A non-stop visit gets zero duration; any other visit uses TrainController's default stop
        /// duration.
        /// </summary>
        public ContractedStationVisit([NotNull] Railroad.Station station, bool nonStop, bool isTerminus)
        {
            if (station == null)
            {
                throw new ArgumentNullException("station");
            }
            Station = station;
            NonStop = nonStop;
            IsTerminus = isTerminus;
            Duration = NonStop ? TimeSpan.Zero : TrainController.DEFAULT_STOP_DURATION;
        }

        /// <summary>
        /// Used only when loading, so a saved duration is restored as stored rather than derived
        /// from NonStop.
        /// </summary>
        private ContractedStationVisit([NotNull] Railroad.Station station, bool nonStop, bool isTerminus, TimeSpan duration)
        {
            if (station == null)
            {
                throw new ArgumentNullException("station");
            }
            Station = station;
            NonStop = nonStop;
            IsTerminus = isTerminus;
            Duration = duration;
        }

        /// <summary>
        /// Stores the station as a saved reference instead of the station object.
        /// </summary>
        [Serializable]
        public class SavedContractedStationVisit
        {
            [NotNull]
            private readonly Railroad.SavedStationReference stationReference;
            private readonly bool nonStop;
            private readonly bool isTerminus;
            private readonly TimeSpan duration;

            public SavedContractedStationVisit(ContractedStationVisit contractedStationVisit)
            {
                stationReference = new Railroad.SavedStationReference(contractedStationVisit.Station);
                nonStop = contractedStationVisit.NonStop;
                isTerminus = contractedStationVisit.IsTerminus;
                duration = contractedStationVisit.Duration;
            }

            /// <summary>
            /// Resolves the station reference first; the private constructor then repeats the null
            /// check on the result.
            /// </summary>
            public ContractedStationVisit Load()
            {
                var station = stationReference.Load();
                var contractedStationVisit = new ContractedStationVisit(station, nonStop, isTerminus, duration);
                return contractedStationVisit;
            }
        }
    }
    public class Contract
    {
        public readonly TrainType TrainType;
        public readonly int ContractNumber;
        public readonly ContractedStationVisit Origin;
        public readonly ContractedStationVisit Destination;
        /// <summary>
        /// May be null; the saved form stores null and loads it back as null.
        /// </summary>
        public readonly ContractedStationVisit MandatoryStop;
        public readonly TimeSpan Period;
        public readonly int Count;

        public readonly TimeSpan OfferedUntil;

        public Contract(TrainType trainType, int contractNumber, ContractedStationVisit origin, ContractedStationVisit destination, ContractedStationVisit mandatoryStop, TimeSpan period, int count, TimeSpan offeredUntil)
        {
            TrainType = trainType;
            ContractNumber = contractNumber;
            Origin = origin;
            Destination = destination;
            MandatoryStop = mandatoryStop;
            Period = period;
            Count = count;
            OfferedUntil = offeredUntil;
        }

        public Train.Train Prototype { get; set; }
        public int MaxSpeed => TrainTypeConfig.MaxSpeed(TrainType);
        public bool IsRejected { get; set; }

        /// <summary>
        /// Rejectable when no prototype train is set or it has no stops. Otherwise it is rejectable
        /// only while the prototype's head is on the track of its first stop.
        /// </summary>
        public bool IsRejectable
        {
            get
            {
                if (Prototype == null)
                {
                    return true;
                }

                if (!Prototype.Stops.Any())
                {
                    return true;
                }
                
                var thisStop = Prototype.Stops.First();
                var headOnStop = Prototype.Head == thisStop.Track;

                return headOnStop;
            }
        }

        /// <summary>
        /// The prototype and mandatory-stop fields stay null when the contract had none, and Load
        /// checks both before resolving them.
        /// </summary>
        [Serializable]
        public class SavedContract
        {
            private readonly TrainType trainType;
            private readonly int contractNumber;
            private readonly ContractedStationVisit.SavedContractedStationVisit origin;
            private readonly ContractedStationVisit.SavedContractedStationVisit destination;
            private readonly ContractedStationVisit.SavedContractedStationVisit mandatoryStop;
            private readonly TimeSpan period;
            private readonly int count;
            private readonly TimeSpan offeredUntil;
            private readonly Train.Train.SavedTrainReference prototype;
            private readonly bool isRejected;

            public SavedContract(Contract contract)
            {
                trainType = contract.TrainType;
                contractNumber = contract.ContractNumber;
                period = contract.Period;
                count = contract.Count;
                offeredUntil = contract.OfferedUntil;
                if (contract.Prototype != null)
                {
                    prototype = new Train.Train.SavedTrainReference(contract.Prototype);
                }
                origin = new ContractedStationVisit.SavedContractedStationVisit(contract.Origin);
                destination = new ContractedStationVisit.SavedContractedStationVisit(contract.Destination);
                
                if (contract.MandatoryStop != null)
                {
                    mandatoryStop = new ContractedStationVisit.SavedContractedStationVisit(contract.MandatoryStop);
                }

                isRejected = contract.IsRejected;
            }

            /// <summary>
            /// trainController may be null and is handed unchanged to the prototype reference's
            /// Load.
            /// </summary>
            public Contract Load([CanBeNull] TrainController trainController)
            {
                var originContractedStationVisit = origin.Load();
                var destinationContractedStationVisit = destination.Load();
                var mandatoryStopContractedStationVisit = mandatoryStop?.Load();
                var contract =
                    new Contract(trainType, contractNumber, originContractedStationVisit, destinationContractedStationVisit, mandatoryStopContractedStationVisit, period, count, offeredUntil)
                    {
                        IsRejected = isRejected
                    };
                // The prototype is set through its setter after construction, because the
                // constructor takes no train.
                if (prototype != null)
                {
                    contract.Prototype = prototype.Load(trainController);
                }

                return contract;
            }
        }
    }
}
