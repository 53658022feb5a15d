/*
 * Runs the third tutorial as a numbered sequence held in step. Most handlers act only when step,
 * the station or node, and the train's reporting number all match; they then advance step and
 * change which events are listened to. Start shows the first hint and sets step to 1. After that,
 * TrainStopped, TrainRightClicked, TrainDetached, TrainStoppedAtSemaphore and TrainAttached pass
 * control between them up to step 11. CreateTimetable supplies train Os1000, and TrainStopped
 * later adds Os1001. That train is split from its locomotive, the locomotive is shunted and
 * reattached, and the final stop opens the next-level dialog.
 */
using System;
using System.Collections.Generic;
using Game.Railroad;
using Game.Schedule;
using Game.Time;
using Game.Train;

namespace Game.Level
{
    /// <summary>
    /// Unscored, endless level with building turned off; Name must match the string that
    /// LoadNextLevel maps to level2.
    /// </summary>
    public class Tutorial3 : LevelDefinition
    {
        private readonly GameController gameController;
        private readonly Timetable timetable;
        private readonly NodeRepository nodeRepository;

        /// <summary>
        /// Tutorial position: 0 before Start, 1 after it, and 11 before the final stop. The
        /// handlers that compare it ignore events arriving at any other step.
        /// </summary>
        private int step;
        /// <summary>
        /// Track where Os1001 stopped at step 5; TrainRightClicked later places its step-9 hint
        /// here.
        /// </summary>
        private Track detachedTrainTrack;
        private readonly TimeController timeController;

        public Tutorial3(GameController gameController,
            Timetable timetable,
            NodeRepository nodeRepository,
            TimeController timeController,
            Dictionary<string, Station> levelStations)
        {
            this.timeController = timeController;
            this.gameController = gameController;
            this.timetable = timetable;
            this.nodeRepository = nodeRepository;
        }

        public string Name { get { return "tutorial3"; } }

        public bool IsEndless
        {
            get { return true; }
        }

        public bool IsBuildingEnabled
        {
            get { return false; }
        }

        public bool IsScored { get { return false; } }

        public int InitialScore { get { throw new NotImplementedException("LevelInstance not scored"); } }

        public List<ScheduledTrain> CreateTimetable(Dictionary<string, Station> stations)
        {
            // Setup receives the level's stations before any library train is built; TrainStopped
            // builds Os1001 from the same library later.
            TrainLibray.Setup(stations);
            var trains = new List<ScheduledTrain>();
            var train = TrainLibray.EastToIronFalls("Os1000", new TimeSpan(8,1,00));
            // Overrides the To time of the second visit (index 1) to 8:06, five minutes after the
            // 8:01 time passed in.
            train.Visits[1].To = new TimeSpan(8,6,00);
            trains.Add(train);
            return trains;
        }

        public void Start()
        {
            gameController.GameBoard.ActivateAll();

            var track241 = nodeRepository.GetNodeByName("Node:Track:60:10-65:10");
            gameController.DisplayBoardDialog(track241.GetBoardNode().GetPosition(),
                "Create path for this train to its next station. Be aware of the correct platform.");
            EventManager.StartListening("trainStopped", TrainStopped);

            // step becomes 1 here, which the first branch of TrainStopped requires.
            step++;
        }

        private void TrainStopped(object[] args)
        {
            var track = (Track)args[1];
            var train = (Train.Train)args[0];

            if (step == 1 && track.Station.LevelChar == 'c' && train.Schedule.ReportingNumber == "Os1000")
            {
                // Step 1: Os1000 stops at the station with LevelChar 'c'. The right-click listener
                // is added so that TrainRightClicked can handle step 2.
                timeController.TimeNormal();
                gameController.DisplayBoardDialog(track.BoardTrack.GetPosition(),
                    "Good. The next station is in the opposite direction. You can change train's direction by right clicking the train. Note that you can only change the direciton when train is stopped.");
                EventManager.StartListening("trainRightClicked", TrainRightClicked);
                step++;
            }
            else if (step == 3 && track.Station.LevelChar == 'f' && train.Schedule.ReportingNumber == "Os1000")
            {
                timeController.TimeNormal();
                gameController.DisplayBoardDialog(track.BoardTrack.GetPosition(), "Train arrived but late. We'll do better next time not sending train there with locomotive at the back.");

                // Os1001 is scheduled at least 10 seconds ahead and rounded up to a whole minute.
                // For example, at 8:20:35 the sum is 8:20:45, which becomes 8:21:00. Minutes that
                // reach 60 carry into hours because the TimeSpan constructor normalises them.
                var startTime = timeController.CurrentTimeOfDay.Add(TimeSpan.FromSeconds(10));
                if (startTime.Seconds != 0)
                {
                    startTime = new TimeSpan(startTime.Hours, startTime.Minutes + 1, 0);
                }
                var train2 = TrainLibray.EastToIronFalls("Os1001", startTime);
                timetable.AddTrain(train2);
                // step becomes 4, so a later stop of Os1000 no longer matches; only Os1001 can
                // advance the next branches.
                step++;
            }
            else if (step == 4 && track.Station.LevelChar == 'e' && train.Schedule.ReportingNumber == "Os1001")
            {
                // Step 4: Os1001 stops at the station with LevelChar 'e'; no listener changes
                // here, because TrainStopped also handles step 5.
                timeController.TimeNormal();
                gameController.DisplayBoardDialog(track.BoardTrack.GetPosition(),
                    "Send this train to next station according schedule. We'll change the locomotive there.");
                step++;
            }
            else if (step == 5 && track.Station.LevelChar == 'c' && train.Schedule.ReportingNumber == "Os1001")
            {
                timeController.TimeNormal();
                gameController.DisplayBoardDialog(track.BoardTrack.GetPosition(),
                    "Ok, now detach the locomotive by clicking 'Detach' in the train detail.");
                detachedTrainTrack = track;
                step++;
                // TrainStopped is dropped here, as steps 6 to 10 are advanced by other events;
                // TrainAttached subscribes it again for the final stop.
                EventManager.StopListening("trainStopped", TrainStopped);
                EventManager.StartListening("trainDetached", TrainDetached);
            }
            else if (step == 11 && track.Station.LevelChar == 'f' && train.Schedule.ReportingNumber == "Os1001")
            {
                // Step 11 is reached only after TrainAttached has subscribed this handler again.
                // The handler then unsubscribes for good and passes 5000 to ShowNextLevelDialog.
                timeController.TimeNormal();
                gameController.DisplayBoardDialog(track.BoardTrack.GetPosition(),
                    "Good! Now you can use shunting to modify the trains composition. Let's proceed to another level.");
                EventManager.StopListening("trainStopped", TrainStopped);

                gameController.ShowNextLevelDialog(5000);
            }
        }

        private void TrainRightClicked(object[] args)
        {
            var train = (Train.Train)args[0];

            // Step 2 reverses Os1000. The listener is then dropped, and it is added again at step
            // 8 for the locomotive.
            if (step == 2 && train.Schedule.ReportingNumber == "Os1000")
            {
                timeController.TimeNormal();
                gameController.DisplayBoardDialog(train.Head.GetBoardNode().GetPosition(),
                    "Nice. Train will depature according schedule. Build its path to the destination. Notice how slow is train when locomotive is at the back. You can increase the speed of time with '>>' / '>>>' buttons in rigth upper corner (Space Bar cycles through them).");
                step++;
                EventManager.StopListening("trainRightClicked", TrainRightClicked);
            }
            else if(step == 9 && train.Schedule.ReportingNumber == "Lo000")
            {
                // Step 9 expects the locomotive running alone as Lo000 to be reversed once its
                // shunting path back to the train exists.
                timeController.TimeNormal();
                gameController.DisplayBoardDialog(detachedTrainTrack.GetBoardNode().GetPosition(), "Once close enough, locomotive will automatically attach to the train on the shunting track.");
                step++;
                EventManager.StopListening("trainRightClicked", TrainRightClicked);
                // trainAttached is subscribed only now, so an attach before this step is not
                // handled.
                EventManager.StartListening("trainAttached", TrainAttached);
            }
        }

        /// <summary>
        /// Checks neither step nor its arguments. It is subscribed only while step is 6, and it
        /// moves step to 7.
        /// </summary>
        private void TrainDetached(object[] args)
        {
            var track70= nodeRepository.GetNodeByName("Node:Track:11:9-16:9");

            timeController.TimeNormal();
            gameController.DisplayBoardDialog(track70.GetBoardNode().GetPosition(),
                "This track segment is enclosed by shunting semaphores (you can skip them when building normal paths). Send locomotive to the shunting segment.");
            step++;
            EventManager.StopListening("trainDetached", TrainDetached);
            EventManager.StartListening("trainStoppedAtSemaphore", TrainStoppedAtSemaphore);
        }

        private void TrainStoppedAtSemaphore(object[] args)
        {
            // After the detach, the train reported here is the locomotive, checked by the node its
            // head stands on.
            var locomotive = (Train.Train)args[0];

            // Step 7 is the locomotive stopping with its head on the first shunting segment, west of
            // Central.
            if (step == 7 && locomotive.Head.Name == "Node:Track:11:9-16:9")
            {
                var track184 = nodeRepository.GetNodeByName("Node:Track:50:11-55:11");

                timeController.TimeNormal();
                gameController.DisplayBoardDialog(track184.GetBoardNode().GetPosition(),
                    "Now send the locomotive to opposite shunting segemnt. Don't forget the locomotive is facing the opposite direction so you need to reverse it by the right click.");
                step++;
            }
            else if(step == 8 && locomotive.Head.Name == "Node:Track:50:11-55:11")
            {
                // Step 8 needs the head on the opposite shunting segment. Listening for semaphore
                // stops ends here, and right clicks are listened to again for step 9.
                timeController.TimeNormal();
                gameController.DisplayBoardDialog(locomotive.Head.GetBoardNode().GetPosition(),
                    "Now we needs to send this locomotive back to its train. As the track is occupied, normal path can not be built to it, we shall switch the semaphore to the shunting mode.\nClick the semaphore to start building the path and then hold CTRL to highligh possible shunting tracks the locomotive can be sent to. Click the track with the train to finish building the path.\nThen reverse the locomotive to move back to its train.");
                EventManager.StopListening("trainStoppedAtSemaphore", TrainStoppedAtSemaphore);
                EventManager.StartListening("trainRightClicked", TrainRightClicked);
                step++;
            }
        }

        /// <summary>
        /// Moves step from 10 to 11 without checking it, and subscribes TrainStopped again for its
        /// final branch.
        /// </summary>
        private void TrainAttached(object[] args)
        {
            var train = (Train.Train) args[0];

            timeController.TimeNormal();
            gameController.DisplayBoardDialog(train.Head.GetBoardNode().GetPosition(), "Great, now send train to its final destination – full speed ahead!");
            EventManager.StopListening("trainAttached", TrainAttached);
            EventManager.StartListening("trainStopped", TrainStopped);
            step++;
        }
    }
}
