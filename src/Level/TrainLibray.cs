/*
 * Builds the scheduled trains for the level from a fixed set of stations and shared segment
 * durations. Setup looks up the stations by name once and stores them, with three destination
 * names, in static fields. Each factory method then chains a ScheduledTrainBuilder through stops,
 * passes and transits in travel order and calls Build. Setup has to run before any factory method,
 * otherwise the builder is handed null stations. Because the passenger routes share segment
 * durations, each one takes the same transit time as its reverse.
 */
using System;
using System.Collections.Generic;
using Game.Railroad;
using Game.Schedule;

namespace Game.Level
{
    public class TrainLibray
    {
        /// <summary>
        /// Each segment duration is used in both directions. For example, EastToWest adds 4 minutes
        /// from East End to Central and 3 more to West End, 7 minutes of transit in all.
        /// </summary>
        private static readonly TimeSpan west2CentralDuration = new TimeSpan(0, 3, 0);
        private static readonly TimeSpan central2EastDuration = new TimeSpan(0, 4, 0);
        private static readonly TimeSpan minestownToGreatDam = TimeSpan.FromMinutes(4);
        private static readonly TimeSpan greatDamToIronFalls = TimeSpan.FromMinutes(6);
        private static readonly TimeSpan coachYard2CentralDuration = TimeSpan.FromMinutes(1);
        private static readonly TimeSpan central2IronFallsDuration = TimeSpan.FromMinutes(4);

        /// <summary>
        /// Only Setup assigns these, so they stay null until it runs.
        /// </summary>
        private static Station eastEnd;
        private static Station central;
        private static Station westEnd;
        private static Station minestown;
        private static Station greatDam;
        private static Station ironFalls;
        private static Station coachYard;
        private static Station industrial;

        /// <summary>
        /// Plain names passed to Origin and Destination. They are not looked up in the stations
        /// dictionary.
        /// </summary>
        private static string manchester;
        private static string liverpool;
        private static string redmouth;

        /// <summary>
        /// Uses the dictionary indexer with exact names, so a missing or differently spelled key
        /// throws KeyNotFoundException. Fields assigned before that key keep their new values and
        /// the rest keep their old ones. Calling Setup again replaces every station.
        /// </summary>
        public static void Setup(Dictionary<string, Station> stations)
        {
            TrainLibray.eastEnd = stations["East End"];
            TrainLibray.central = stations["Central"];
            TrainLibray.westEnd = stations["West End"];
            TrainLibray.minestown = stations["Minestown"];
            TrainLibray.greatDam = stations["Great Dam"];
            TrainLibray.ironFalls = stations["Iron Falls"];
            TrainLibray.coachYard = stations["Coach Yard"];
            TrainLibray.industrial = stations["Industrial spur – Mines"];
            TrainLibray.manchester = "Manchester";
            TrainLibray.redmouth = "Redmouth";
            TrainLibray.liverpool = "Liverpool";
        }

        /// <summary>
        /// The two freight directions use different transit times: 23 minutes here and 18 in
        /// CoachYardToIndustrial.
        /// </summary>
        internal static ScheduledTrain IndustrialToCoachYard(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.East)
                .WithStop(industrial, 1)
                .WithTransit(new TimeSpan(0, 23, 0))
                .WithStop(coachYard, 1)
                .HavingCargoCars(3)
                .HavingLocomotive()
                .Build();
        }

        internal static ScheduledTrain CoachYardToIndustrial(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.East)
                .WithStop(coachYard, 1)
                .WithTransit(new TimeSpan(0, 18, 0))
                .WithStop(industrial, 1)
                .HavingCargoCars(3)
                .HavingLocomotive()
                .Build();
        }

        /// <summary>
        /// A through passenger train that passes East End and West End and stops only at Central,
        /// with the Manchester and Liverpool names placed around those points. Its transits add 4 +
        /// 3 = 7 minutes.
        /// </summary>
        internal static ScheduledTrain EastToWest(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.West)
                .Origin(manchester)
                .WithPass(eastEnd, 1)
                .WithTransit(central2EastDuration)
                .WithStop(central, 1)
                .WithTransit(west2CentralDuration)
                .WithPass(westEnd, 1)
                .Destination(liverpool)
                .HavingLocomotive()
                .HavingPassengerCars(4)
                .Build();
        }

        /// <summary>
        /// Mirrors EastToWest in the East direction with the segments reversed: 3 minutes West End
        /// to Central, then 4 to East End. The integer argument is 2 at each point instead of 1.
        /// </summary>
        internal static ScheduledTrain WestToEast(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.East)
                .Origin(liverpool)
                .WithPass(westEnd, 2)
                .WithTransit(west2CentralDuration)
                .WithStop(central, 2)
                .WithTransit(central2EastDuration)
                .WithPass(eastEnd, 2)
                .Destination(manchester)
                .HavingPassengerCars(4)
                .HavingLocomotive()
                .Build();
        }

        /// <summary>
        /// A shuttle capped by HavingMaxSpeed(100) that stops at both ends instead of passing. It
        /// uses the same 4-minute segment as EastToCentral.
        /// </summary>
        internal static ScheduledTrain CentralToEast(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.East)
                .WithStop(central, 3)
                .WithTransit(central2EastDuration)
                .WithStop(eastEnd, 2)
                .HavingMaxSpeed(100)
                .HavingPassengerCars(2)
                .HavingLocomotive()
                .Build();
        }

        /// <summary>
        /// Unlike CentralToEast, the first stop gets an explicit one-minute TimeSpan. WestToCentral
        /// and both Minestown–Iron Falls runs do the same.
        /// </summary>
        internal static ScheduledTrain EastToCentral(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.West)
                .WithStop(eastEnd, 1, TimeSpan.FromMinutes(1))
                .WithTransit(central2EastDuration)
                .WithStop(central, 3)
                .HavingMaxSpeed(100)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .Build();
        }

        /// <summary>
        /// Western counterpart of CentralToEast, using the 3-minute West End–Central segment.
        /// </summary>
        internal static ScheduledTrain CentralToWest(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.West)
                .WithStop(central, 4)
                .WithTransit(west2CentralDuration)
                .WithStop(westEnd, 1)
                .HavingMaxSpeed(100)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .Build();
        }

        internal static ScheduledTrain WestToCentral(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.East)
                .WithStop(westEnd, 2, TimeSpan.FromMinutes(1))
                .WithTransit(west2CentralDuration)
                .WithStop(central, 4)
                .HavingMaxSpeed(100)
                .HavingPassengerCars(2)
                .HavingLocomotive()
                .Build();
        }

        /// <summary>
        /// The two transits come in travel order, 6 then 4 minutes. A train starting at 09:00
        /// therefore has 10 minutes of transit before Minestown. Speed is capped at 80.
        /// </summary>
        internal static ScheduledTrain IronFallsToMinestown(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.West)
                .WithStop(ironFalls, 2, TimeSpan.FromMinutes(1))
                .WithTransit(greatDamToIronFalls)
                .WithStop(greatDam, 1)
                .WithTransit(minestownToGreatDam)
                .WithStop(minestown, 1)
                .HavingMaxSpeed(80)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .Build();
        }

        internal static ScheduledTrain MinestownToIronFalls(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.East)
                .WithStop(minestown, 1, TimeSpan.FromMinutes(1))
                .WithTransit(minestownToGreatDam)
                .WithStop(greatDam, 2)
                .WithTransit(greatDamToIronFalls)
                .WithStop(ironFalls, 2)
                .HavingMaxSpeed(80)
                .HavingPassengerCars(2)
                .HavingLocomotive()
                .Build();
        }

        /// <summary>
        /// Passes the coach yard instead of stopping there, then takes 1 minute to Central and 4 to
        /// Iron Falls. Redmouth is given as the destination with no Origin call.
        /// </summary>
        internal static ScheduledTrain CoachYardToIronFalls(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.East)
                .WithPass(coachYard, 1)
                .WithTransit(coachYard2CentralDuration)
                .WithStop(central, 4)
                .WithTransit(central2IronFallsDuration)
                .WithStop(ironFalls, 1)
                .Destination(redmouth)
                .HavingPassengerCars(3)
                .HavingLocomotive()
                .Build();
        }

        /// <summary>
        /// Enters by passing East End, takes 4 minutes to Central and 1 more to the coach yard, and
        /// ends on a pass with no Destination.
        /// </summary>
        public static ScheduledTrain EastToCoachYard(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.West)
                .WithPass(eastEnd, 1)
                .WithTransit(central2EastDuration)
                .WithStop(central, 5)
                .WithTransit(coachYard2CentralDuration)
                .WithPass(coachYard, 1)
                .HavingLocomotive()
                .HavingPassengerCars(3)
                .Build();
        }

        /// <summary>
        /// The only route here that ends with WithTerminus. Its five-minute TimeSpan on the Central
        /// stop is the longest explicit stop time in the class.
        /// </summary>
        public static ScheduledTrain EastToIronFalls(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.West)
                .WithStop(eastEnd, 1)
                .WithTransit(central2EastDuration)
                .WithStop(central, 4, TimeSpan.FromMinutes(5))
                .WithTransit(central2IronFallsDuration)
                .WithTerminus(ironFalls, 1)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .Build();
        }

        /// <summary>
        /// A cargo run made only of passes, with four cargo cars. The 6-minute Great Dam–Iron Falls
        /// segment is the one transit it is given.
        /// </summary>
        public static ScheduledTrain IndustrialToIronFalls(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.East)
                .WithPass(industrial, 1)
                .WithPass(greatDam, 2)
                .WithTransit(greatDamToIronFalls)
                .WithPass(ironFalls, 1)
                .Destination(redmouth)
                .HavingCargoCars(4)
                .HavingLocomotive()
                .Build();
        }

        /// <summary>
        /// Runs the same Central–Iron Falls leg as CoachYardToIronFalls but enters from West End,
        /// for 3 + 4 = 7 minutes of transit.
        /// </summary>
        public static ScheduledTrain WestToIronFalls(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.East)
                .WithPass(westEnd, 2)
                .WithTransit(west2CentralDuration)
                .WithStop(central, 6)
                .WithTransit(central2IronFallsDuration)
                .WithStop(ironFalls, 1)
                .Destination(redmouth)
                .HavingPassengerCars(2)
                .HavingLocomotive()
                .Build();
        }
    }
}
