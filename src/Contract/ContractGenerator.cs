/*
 * Draws random contracts by roulette wheel. It first picks a train type, then, for freight, a
 * routing that says whether each end is a border or an inner station, then stations weighted by
 * their per-type weights, and sometimes a mandatory stop. Only the freight branch builds a
 * contract; the other types give null, which the controller's loops answer with another draw.
 * Weights fed to the wheel must total 1 and contain no zero.
 */
using System;
using System.Linq;
using Game.Railroad;
using Game.Schedule;
using Random = System.Random;

namespace Game.Contract
{
    class ContractGenerator
    {
        private ContractController contractController;
        private StationConnections stationConnections;
        private Random random = new Random();

        public ContractGenerator(ContractController contractController)
        {
            this.contractController = contractController;
            stationConnections = new StationConnections();
        }

        public Contract RandomContract()
        {
            // Cumulative cut points are 0.3, 0.44, 0.65 and 1.0, so a draw of 0.5 lands in index
            // 2, the Reg branch.
            switch (RouletteWheel(0.3, 0.14, 0.21, 0.35))
            {
                case 0:
                    return RandomFreightContract();
                case 1:
                    return RandomICContract();
                case 2:
                    return RandomRegContract();
                default:
                    return RandomCommuterContract();
            }
        }

        private Contract RandomFreightContract()
        {
            // The index is cast to TrainRouting, so these weights follow that enum's declared
            // order.
            var routing = (TrainRouting) RouletteWheel(0.5, 0.2, 0.2, 0.1);

            // The origin is drawn among border stations when the routing starts at a border,
            // otherwise among inner stations.
            var originStation = RandomStation(routing == TrainRouting.BORDER2BORDER || routing == TrainRouting.BORDER2STATION, TrainType.FREIGHT);
            var origin = new ContractedStationVisit(originStation, !(routing == TrainRouting.STATION2BORDER || routing == TrainRouting.STATION2STATION), false);

            var destinationStation = RandomStation(routing == TrainRouting.BORDER2BORDER || routing == TrainRouting.STATION2BORDER, TrainType.FREIGHT);
            var endsInStation = routing == TrainRouting.BORDER2STATION || routing == TrainRouting.STATION2STATION;
            // The destination's first flag marks a border end and the second an inner-station end;
            // exactly one of them is set.
            var destination = new ContractedStationVisit(destinationStation, !endsInStation, endsInStation);

            ContractedStationVisit mandatoryStop = null;
            // Half of the contracts get a mandatory stop, and every contract whose origin and
            // destination coincide gets one.
            if (random.NextDouble() < 0.5 || originStation == destinationStation)
            {
                Station midStation;
                // Retries until the drawn station is neither origin nor destination. With no other
                // eligible inner station there is no contract; the caller draws another.
                if (contractController.GameBoard.Stations.Values
                    .All(s => s.IsBorder || !s.Weights.ContainsKey(TrainType.FREIGHT) || s.Weights[TrainType.FREIGHT] == 0
                        || s == originStation || s == destinationStation))
                    return null;
                do
                {
                    midStation = RandomStation(false, TrainType.FREIGHT);
                } while (midStation == originStation || midStation == destinationStation);
                mandatoryStop = new ContractedStationVisit(midStation, false, false);
            }

            // Gives 3 to 12 minutes; the contract starts that long after the current time of day.
            var period = random.Next(10) + 3;
            var startFrom = contractController.TimeController.CurrentTimeOfDay + TimeSpan.FromMinutes(period);

            // Contract numbers run from 100 to 998, since Next excludes its upper bound.
            var contract = new Contract(TrainType.FREIGHT, random.Next(100, 999), origin, destination, mandatoryStop, TimeSpan.FromMinutes(10), 5, startFrom);

            return contract;
        }

        private Contract RandomICContract()
        {
            return null;
        }

        private Contract RandomCommuterContract()
        {
            return null;
        }

        private Contract RandomRegContract()
        {
            return null;
        }

        private Station RandomStation(bool borderStation, TrainType trainType)
        {
            // Candidates are stations on the requested side of the border flag that carry a
            // nonzero weight for the train type.
            var stations = contractController.GameBoard.Stations.Values
                .Where(s => s.IsBorder == borderStation)
                .Where(s => s.Weights.ContainsKey(trainType))
                .Where(s => s.Weights[trainType] != 0)
                .ToList();
            var weights = stations.Select(s => s.Weights[trainType]).ToList();
            var sum = weights.Sum();
            // Dividing by the sum scales the weights to total 1, as RouletteWheel requires.
            var normalized = weights.Select(w => w / sum).ToArray();

            return stations[RouletteWheel(normalized)];
        }
        
        /// <summary>
        /// Picks an index with a probability equal to its weight: cumulative sums split 0 to 1 into
        /// intervals, and the interval holding the uniform draw is returned. The sum must be within
        /// 1e-10 of 1 and no weight may be 0, or ArgumentException is thrown.
        /// </summary>
        private int RouletteWheel(params double[] weights)
        {
            if (Math.Abs(weights.Sum() - 1) > 0.0000000001)
                throw new ArgumentException("weights shall be 1 in total");

            if (weights.Any(w => w == 0))
                throw new ArgumentException("some weight is 0");

            double[] intervals = new double[weights.Length + 1];
            intervals[0] = 0;
            double sum = 0;
            for (int i = 0; i < weights.Length; i++)
            {
                sum += weights[i];
                intervals[i + 1] = sum;
            }

            var rand = random.NextDouble();

            for (int i = 0; i < intervals.Length - 1; i++)
            {
                if (rand > intervals[i] && rand <= intervals[i + 1])
                    return i;
            }

            throw new Exception("big error in code");
        }
    }
}
