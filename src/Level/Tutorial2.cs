/*
 * Runs the second tutorial as a chain of event handlers. Start shows the first hint and subscribes
 * to nodeClicked. Each handler, once its condition holds, calls TimeNormal, unsubscribes itself,
 * shows the next hint at a named node and subscribes the handler that follows it. The path
 * handlers accept a pathCreated event only when the created node list holds both the expected
 * start semaphore and the target node, so any other path leaves the current step waiting. Midway,
 * path6Created adds the level's only train to the timetable. The chain ends in trainDisposed,
 * which loads the next level or offers a restart, depending on the platform the train ended on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;
using Game.Schedule;
using Game.Time;

namespace Game.Level
{
    /// <summary>
    /// Unscored, endless level with building turned off. Its only progress state is which handler
    /// is currently subscribed, so the handlers must stay in the order in which each one subscribes
    /// the next.
    /// </summary>
    public class Tutorial2 : LevelDefinition
    {
        private readonly GameController gameController;
        private readonly Timetable timetable;
        private readonly NodeRepository nodeRepository;
        /// <summary>
        /// Level stations keyed by name. path6Created looks up the train's stop and terminus here,
        /// so the keys it uses must exist in this level.
        /// </summary>
        private readonly Dictionary<string, Station> stations;
        private readonly TimeController timeController;

        /// <summary>
        /// Only stores its dependencies; nothing is subscribed until Start, which LevelController
        /// calls after the timetable is set.
        /// </summary>
        public Tutorial2(GameController gameController,
            Timetable timetable,
            NodeRepository nodeRepository,
            TimeController timeController,
            Dictionary<string, Station> stations)
        {
            this.timeController = timeController;
            this.gameController = gameController;
            this.timetable = timetable;
            this.nodeRepository = nodeRepository;
            this.stations = stations;
        }

        /// <summary>
        /// Returns an empty list, so the level begins with no trains; the only train is added later
        /// by path6Created through timetable.AddTrain.
        /// </summary>
        public List<ScheduledTrain> CreateTimetable(Dictionary<string, Station> stations)
        {
            return new List<ScheduledTrain>();
        }

        /// <summary>
        /// Must match the string LevelController switches on, because LoadNextLevel maps it to
        /// level1 and RestartLevel reloads the level by this name.
        /// </summary>
        public string Name { get { return "tutorial2"; } }

        public bool IsEndless { get { return true; } }
        public bool IsBuildingEnabled { get { return false; } }
        public bool IsScored { get { return false; } }

        /// <summary>
        /// LevelController reads InitialScore only when IsScored is true, so this throw is not
        /// reached from there.
        /// </summary>
        public int InitialScore { get { throw new NotImplementedException("LevelInstance not scored"); } }

        public void Start()
        {
            gameController.GameBoard.ActivateAll();

            var semaphore1 = nodeRepository.GetNodeByName("Node:Semaphore:52:4");
            gameController.DisplayBoardDialog(semaphore1.GetBoardNode().GetPosition(), "Let's move to a complex scenario. Assume you are going to create a route from Iron Falls to Minestown.\n\nClick this semaphore to start routing!");
            // semaphore1Clicked filters clicks by node name, so clicks on other nodes are ignored
            // and the handler stays subscribed.
            EventManager.StartListening("nodeClicked", semaphore1Clicked);

            gameController.ResetCamera();
        }

        private void semaphore1Clicked(object[] args)
        {
            var node = (Node) args[0];
            if (node.Name == "Node:Semaphore:52:4")
            {
                timeController.TimeNormal();
                // Unsubscribed before the next listener is added, so clicking this semaphore again
                // does not repeat the autoblock hint.
                EventManager.StopListening("nodeClicked", semaphore1Clicked);
                
                node = nodeRepository.GetNodeByName("Node:AutoBlock:40:4");
                gameController.DisplayBoardDialog(node.GetBoardNode().GetPosition(), "The dashed section is an autoblock. Autoblocks are long tracks (much longer than displayed) split by automatic semaphores to several blocks. You can send another train to autoblock as soon as its first block is free. All trains in one autoblock must go in same direction.\n\nClick anywhere inside this autoblock to finish first part of the route!");

                EventManager.StartListening("pathCreated", pathToAutoblockCreated);
            }
        }

        private void pathToAutoblockCreated(object[] args)
        {
            var nodes = (List<Node>)args[0];

            // The path must contain both the semaphore the player clicked and the autoblock; a
            // path missing either one leaves this handler subscribed for the next pathCreated
            // event.
            if (nodes.Contains(nodeRepository.GetNodeByName("Node:Semaphore:52:4"))
                && nodes.Contains(nodeRepository.GetNodeByName("Node:AutoBlock:40:4")))
            {
                timeController.TimeNormal();
                EventManager.StopListening("pathCreated", pathToAutoblockCreated);

                var node = nodeRepository.GetNodeByName("Node:Track:30:4-34:4");
                gameController.DisplayBoardDialog(node.GetBoardNode().GetPosition(), "Note the highlighted semaphores and tracks. It indicates that routing is still on.\n\nExtend the route by clicking this track!");
                // Each later step listens to the same pathCreated event but checks a new pair of
                // nodes: a semaphore and the next target named in the hint.
                EventManager.StartListening("pathCreated", path3Created);
            }
        }

        private void path3Created(object[] args)
        {
            var nodes = (List<Node>)args[0];

            if (nodes.Contains(nodeRepository.GetNodeByName("Node:Semaphore:40:4"))
                && nodes.Contains(nodeRepository.GetNodeByName("Node:Track:30:4-34:4")))
            {
                timeController.TimeNormal();
                EventManager.StopListening("pathCreated", path3Created);

                var node = nodeRepository.GetNodeByName("Node:AutoBlock:21:4");
                gameController.DisplayBoardDialog(node.GetBoardNode().GetPosition(), "So, you can chain routing commands to speed up route creation.\n\nExtend the route to this autoblock!");
                EventManager.StartListening("pathCreated", path4Created);
            }
        }

        private void path4Created(object[] args)
        {
            var nodes = (List<Node>)args[0];

            if (nodes.Contains(nodeRepository.GetNodeByName("Node:Semaphore:30:4"))
                && nodes.Contains(nodeRepository.GetNodeByName("Node:AutoBlock:21:4")))
            {
                timeController.TimeNormal();
                EventManager.StopListening("pathCreated", path4Created);

                var node = nodeRepository.GetNodeByName("Node:Track:8:5-15:5");
                gameController.DisplayBoardDialog(node.GetBoardNode().GetPosition(), "Remember that just one click is needed to extend the route if routing is on. Ignore semaphore acting in opposite direction. Focus on what is highlighted.\n\nExtend the route to this track (#3)! ");
                EventManager.StartListening("pathCreated", path5Created);
            }
        }

        private void path5Created(object[] args)
        {
            var nodes = (List<Node>)args[0];

            if (nodes.Contains(nodeRepository.GetNodeByName("Node:Semaphore:21:4"))
                && nodes.Contains(nodeRepository.GetNodeByName("Node:Track:8:5-15:5")))
            {
                timeController.TimeNormal();
                EventManager.StopListening("pathCreated", path5Created);

                var node = nodeRepository.GetNodeByName("Node:Semaphore:15:5");
                gameController.DisplayBoardDialog(node.GetBoardNode().GetPosition(), "Good! You have created a long route. Note that the semaphores acting in opposite direction switched to a different symbol ('='). Trains ignore them.\n\nRight-click to blank space to exit routing!");
                // routingExited does not inspect its arguments, so the first routingDisabled event
                // of any kind moves the tutorial on.
                EventManager.StartListening("routingDisabled", routingExited);
            }
        }

        private void routingExited(object[] args)
        {
            timeController.TimeNormal();
            EventManager.StopListening("routingDisabled", routingExited);

            var track = nodeRepository.GetNodeByName("Node:Track:3:3-5:3");
            gameController.DisplayBoardDialog(track.GetBoardNode().GetPosition(), "To start routing again, you have to click the semaphore at the beginning of the subsequent route.\n\nExtend the route to this track (two clicks needed)!");
            // The check in path6Created starts from Semaphore:8:5, so only the route continued
            // from there completes this step.
            EventManager.StartListening("pathCreated", path6Created);
        }

        private void path6Created(object[] args)
        {
            var nodes = (List<Node>)args[0];

            if (nodes.Contains(nodeRepository.GetNodeByName("Node:Semaphore:8:5"))
                && nodes.Contains(nodeRepository.GetNodeByName("Node:Track:3:3-5:3")))
            {
                timeController.TimeNormal();
                EventManager.StopListening("pathCreated", path6Created);

                var node = nodeRepository.GetNodeByName("Node:Semaphore:15:5");
                gameController.DisplayBoardDialog(node.GetBoardNode().GetPosition(), "You have finished the route for a train. All tracks, switches and semaphores are set and allocated for the train.\n\nWatch the train approaching the station!");

                // The format item pads 100 to three digits, which gives the reporting number
                // Os1100.
                string reportingNumber = $"Os1{100:000}";
                // The start time is 25 seconds after the current time of day, heading West. The
                // train stops at Iron Falls with 2, transits for 180 seconds and ends at Minestown
                // with 1, the value trainDisposed later compares against StationNumber.
                var train = new ScheduledTrainBuilder(reportingNumber, timeController.CurrentTimeOfDay.Add(TimeSpan.FromSeconds(25)), RailroadDirection.West)
                    .WithStop(stations["Iron Falls"], 2)
                    .WithTransit(TimeSpan.FromSeconds(180))
                    .WithTerminus(stations["Minestown"], 1)
                    .HavingLocomotive()
                    .HavingPassengerCars(3)
                    .Build();
                timetable.AddTrain(train);
                // trainStopped reacts to the first stop of any train; this is the only train the
                // level adds.
                EventManager.StartListening("trainStopped", trainStopped);
            }
        }

        private void trainStopped(object[] args)
        {
            timeController.TimeNormal();
            EventManager.StopListening("trainStopped", trainStopped);

            var node = nodeRepository.GetNodeByName("Node:Semaphore:52:4");
            gameController.DisplayBoardDialog(node.GetBoardNode().GetPosition(), "Oops, the route is created from a wrong platform (our mistake, we apologize).\n\nFix the route so that the train can leave the station! (Remember what right click does...)");
            // routeBeginFixed reuses pathCreated, but with a different start semaphore from the
            // first route.
            EventManager.StartListening("pathCreated", routeBeginFixed);
        }

        private void routeBeginFixed(object[] args)
        {
            var nodes = (List<Node>)args[0];

            // Semaphore:52:3 must be in the path together with the same autoblock, so recreating
            // the original path from Semaphore:52:4 does not complete this step.
            if (nodes.Contains(nodeRepository.GetNodeByName("Node:Semaphore:52:3"))
                && nodes.Contains(nodeRepository.GetNodeByName("Node:AutoBlock:40:4")))
            {
                timeController.TimeNormal();
                EventManager.StopListening("pathCreated", routeBeginFixed);

                var node = nodeRepository.GetNodeByName("Node:Semaphore:15:5");
                gameController.DisplayBoardDialog(node.GetBoardNode().GetPosition(), "Each train has a timetable. You can see it in train info box that displays after clicking a train.\n\nClick the train to see its details!");

                EventManager.StartListening("trainInfoShown", trainInfoShown);
            }
        }

        private void trainInfoShown(object[] args)
        {
            timeController.TimeNormal();
            EventManager.StopListening("trainInfoShown", trainInfoShown);

            var node = nodeRepository.GetNodeByName("Node:Semaphore:15:5");
            gameController.DisplayBoardDialog(node.GetBoardNode().GetPosition(), "You can see the stations as well as platform numbers train should stop at. Each stop has given arrival and departure time. You must follow the timetables and route trains to their destinations.\n\nFix the route according to the timetable (hint: platform number matters).");

            EventManager.StartListening("pathCreated", routeEndFixed);
        }

        private void routeEndFixed(object[] args)
        {
            var nodes = (List<Node>)args[0];

            // Looked up once because it is both part of the check and the position of the final
            // dialog.
            var endTrack = nodeRepository.GetNodeByName("Node:Track:8:4-15:4");

            // The route must now reach Track:8:4-15:4 from Semaphore:21:4, whereas the earlier
            // route ended on Track:8:5-15:5.
            if (nodes.Contains(nodeRepository.GetNodeByName("Node:Semaphore:21:4"))
                && nodes.Contains(endTrack))
            {
                timeController.TimeNormal();
                EventManager.StopListening("pathCreated", routeEndFixed);

                gameController.DisplayBoardDialog(endTrack.GetBoardNode().GetPosition(), "You fixed the route. You can watch the train reaching its destination. As the train passes the route, track and semaphores are freed again and ready for another route.\n\nUse buttons in upper right corner to control the speed of time. Try using 'Space bar' to cycle through them!");

                EventManager.StartListening("trainDisposed", trainDisposed);
            }
        }

        private void trainDisposed(object[] args)
        {
            var train = (Train.Train) args[0];
            // Unsubscribed before branching, so whichever outcome happens handles only the first
            // disposed train.
            EventManager.StopListening("trainDisposed", trainDisposed);

            // Success requires the last stop's track to have StationNumber 1, the number given to
            // the terminus when the train was built. Otherwise RestartLevel is passed as the
            // modal's callback, and it reloads the level through LoadLevel, which runs Start
            // again.
            if (train.Stops.Last() != null && train.Stops.Last().Track.StationNumber == 1)
                gameController.LoadNextLevel();
            else
                gameController.ShowModalDialog("Train arrived to a bad destination platform. Please, try again!", gameController.RestartLevel);
        }
    }
}
