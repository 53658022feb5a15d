/*
 * Builds the second level's timetable from TrainLibray routes, after Setup has registered the
 * station dictionary, and on Start activates the whole game board. It starts at 100 points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Hud;
using Game.Railroad;
using Game.Schedule;

namespace Game.Level
{
    /// <summary>
    /// The lessons of the Level2–the previous one in terms of introduction are following.
    /// You will meet exactly the same challenges as in the Level 1, but Core Yard becomes operational first time. Ex115 will not be able to reach the platform 4. Consequently, you have to use some 
    /// simple prefiguring track to set it to track 6.
    /// </summary>
    public class Level2 : LevelDefinition
    {
        private GameController gameController;
        private NodeRepository nodeRepository;
        public Level2(GameController gameController, NodeRepository nodeRepository)
        {
            this.gameController = gameController;
            this.nodeRepository = nodeRepository;
        }

        public string Name => "level2";

        public bool IsEndless => false;

        public bool IsBuildingEnabled => false;
        public bool IsScored => true;

        public int InitialScore => 100;

        public List<ScheduledTrain> CreateTimetable(Dictionary<string, Station> stations)
        {
            TrainLibray.Setup(stations);
            var lst = new List<ScheduledTrain>();
            // Each incoming shuttle converts into a train heading back the way it came: Os1811
            // west to Central becomes Os1771 to the west, and Os2512 from the east becomes Os2621
            // to the east.
            var train = TrainLibray.WestToCentral("Os1811", new TimeSpan(08, 1, 0));
            var converted = TrainLibray.CentralToWest("Os1771", new TimeSpan(08, 20, 0));
            train.SetConversion(converted);

            var train1 = TrainLibray.EastToCentral("Os2512", new TimeSpan(08, 02, 0));
            var converted1 = TrainLibray.CentralToEast("Os2621", new TimeSpan(08, 19, 0));
            train1.SetConversion(converted1);

            // Originals and their converted trains are all listed; list order has no effect on
            // their times.
            lst.Add(train);
            lst.Add(converted1);
            lst.Add(train1);
            lst.Add(converted);

            var train2 = TrainLibray.WestToEast("IC178", new TimeSpan(08, 05, 0));
            lst.Add(train2);
            var train3 = TrainLibray.EastToWest("IC175", new TimeSpan(08, 10, 0));
            lst.Add(train3);

            // Both local trains end with a Terminus visit that runs to 08:30, and the bad-platform
            // penalty skips Terminus visits.
            var train4 = TrainLibray.IronFallsToMinestown("Os5211", new TimeSpan(08, 02, 0));
            train4.Visits.Last().To = new TimeSpan(8, 30, 0);
            train4.Visits.Last().Terminus = true;

            var train5 = TrainLibray.MinestownToIronFalls("Os5109", new TimeSpan(08, 03, 0));
            train5.Visits.Last().To = new TimeSpan(8, 30, 0);
            train5.Visits.Last().Terminus = true;
            lst.Add(train5);
            lst.Add(train4);

            var train6 = TrainLibray.CoachYardToIronFalls("Ex115", new TimeSpan(08, 21, 0));
            // Moves the second scheduled visit of Ex115 to track 6, which changes the track its
            // bad-platform check compares against.
            train6.Visits[1].ChangeTrackNumber(6);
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

        public void Start()
        {
            // No intro dialog is shown, unlike the first level.
            gameController.GameBoard.ActivateAll();
        }
    }
}
