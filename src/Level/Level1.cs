using System;
using System.Collections.Generic;
using System.Linq;
using Game.Hud;
using Game.Railroad;
using Game.Schedule;

namespace Game.Level
{
    /// <summary>
    /// The lessons of the Level1 are following.
    /// * At the beginning, you route the remaining sections of the 2 tracks west of Central station. The idea is not to crash the 2 existing trains running there.
    ///   Also new IC178 arrives from west, Os2621 sets off in the east.
    /// * Then, you have to handle that the two trains are in fact shuttles and they keep coming in and out.
    /// * Then you'll see IC175 coming in shortly. This is from introduction "three trains". Do not let IC175 stop in Yard.
    /// * You find a Coach Yard near Central. However, your passenger train Ex81 in fact brings 9 carriages and the shunting track then has a capacity of only 6 carriages.
    /// Ex81 must drop 3 carriages at Iron Falls and you have to manage it.
    /// </summary>
    public class Level1 : LevelDefinition
    {
        private GameController gameController;
        private NodeRepository nodeRepository;
        public Level1(GameController gameController, NodeRepository nodeRepository)
        {
            this.gameController = gameController;
            this.nodeRepository = nodeRepository;
        }

        public string Name => "level1";

        public bool IsEndless => false;

        public bool IsBuildingEnabled => false;
        public bool IsScored => true;

        public int InitialScore => 30;

        /// <summary>
        /// Setup must run before any route builder so the stations are known.
        /// </summary>
        public List<ScheduledTrain> CreateTimetable(Dictionary<string, Station> stations)
        {
            TrainLibray.Setup(stations);
            var lst = new List<ScheduledTrain>();
            var train = TrainLibray.WestToCentral("Os1811", new TimeSpan(08, 1, 0));
            var converted = TrainLibray.CentralToEast("Os2621", new TimeSpan(08, 19, 0));
            // Os1811 turns into Os2621 at Central; both the arriving train and its converted one
            // are listed.
            train.SetConversion(converted);
            lst.Add(train);
            lst.Add(converted);

            var train1 = TrainLibray.EastToCentral("Os2512", new TimeSpan(08, 02, 0));
            var converted1 = TrainLibray.CentralToWest("Os1771", new TimeSpan(08, 20, 0));
            train1.SetConversion(converted1);
            lst.Add(train1);
            lst.Add(converted1);

            var train2 = TrainLibray.WestToEast("IC178", new TimeSpan(08, 05, 0));
            lst.Add(train2);
            var train3 = TrainLibray.EastToWest("IC175", new TimeSpan(08, 10, 0));
            lst.Add(train3);

            var train4 = TrainLibray.IronFallsToMinestown("Os5211", new TimeSpan(08, 02, 0));
            // The Iron Falls and Minestown locals end at their last visit as a terminus waiting
            // until 8:30, which also exempts that visit from the bad platform penalty.
            train4.Visits.Last().To = new TimeSpan(8, 30, 0);
            train4.Visits.Last().Terminus = true;

            var train5 = TrainLibray.MinestownToIronFalls("Os5109", new TimeSpan(08, 03, 0));
            train5.Visits.Last().To = new TimeSpan(8, 30, 0);
            train5.Visits.Last().Terminus = true;
            lst.Add(train5);
            lst.Add(train4);

            var train6 = TrainLibray.CoachYardToIronFalls("Ex115", new TimeSpan(08, 21, 0));
            lst.Add(train6);

            var train7 = TrainLibray.EastToCoachYard("Ex81", new TimeSpan(08, 5, 0));
            lst.Add(train7);

            var train8 = TrainLibray.WestToIronFalls("Ex21", new TimeSpan(08, 15, 0));
            lst.Add(train8);

            var train9 = TrainLibray.IndustrialToIronFalls("Co2281", new TimeSpan(08, 12, 0));
            lst.Add(train9);
            var train10 = TrainLibray.IndustrialToIronFalls("Co2282", new TimeSpan(08, 24, 0));
            lst.Add(train10);

            return lst;
        }

        /// <summary>
        /// Shows the rules dialog; its points must match the Score penalties and InitialScore.
        /// </summary>
        public void Start()
        {
            gameController.GameBoard.ActivateAll();
            // Text states that missing a station costs 30, matching SecondsForPoint in Score.
            gameController.ShowModalDialog("In the level, trains run along simple timetable, you route them and your score decreases:\n\n– 1 point for every minute the train is delayed on arrival\n– 1 point for bad platform on the departure of the train\n– 1 for real time minute you play the level\n– 30 points for missing the station completely\n\nThe level starst with 30 points and when your score reaches zero, it's game over. As you can see, playing as fast as possible with minimum mistakes is the key to the best score!");

        }
    }
}
