/*
 * Runs a scripted tutorial as a chain of event handlers, each of which advances the tutorial by
 * one step. Start shows the welcome dialog, opens the first route in code and subscribes the first
 * handler. Each handler then checks the clicked node or created path and, on a match, resets time
 * to normal speed, unsubscribes itself, shows the next board hint and subscribes the next handler.
 * The step string and the EventManager subscriptions are the shared state, and a handler keeps
 * reacting until it is unsubscribed. The last handler moves on with LoadNextLevel.
 */
using System;
using System.Collections.Generic;
using Game.Railroad;
using Game.Schedule;
using Game.Time;

namespace Game.Level
{
    public class Tutorial1 : LevelDefinition
    {
        private readonly GameController gameController;
        private readonly LevelController levelController;
        private readonly Interlocking interlocking;
        private readonly NodeRepository nodeRepository;
        private readonly TimeController timeController;

        /// <summary>
        /// Handlers compare this against string literals, so a mismatched literal means that check
        /// never passes. It starts empty and Start sets it first.
        /// </summary>
        private string step = string.Empty;

        public Tutorial1(GameController gameController,
            LevelController levelController,
            Interlocking interlocking,
            NodeRepository nodeRepository,
            TimeController timeController)
        {
            this.gameController = gameController;
            this.levelController = levelController;
            this.interlocking = interlocking;
            this.nodeRepository = nodeRepository;
            this.timeController = timeController;
        }

        public string Name
        {
            get { return "tutorial1"; }
        }

        public bool IsEndless
        {
            get { return true; }
        }

        public bool IsBuildingEnabled
        {
            get { return false; }
        }

        public bool IsScored
        {
            get { return false; }
        }

        /// <summary>
        /// The level is unscored, so this getter always throws NotImplementedException. Callers
        /// have to check IsScored before reading it.
        /// </summary>
        public int InitialScore
        {
            get { throw new NotImplementedException("LevelInstance not scored"); }
        }

        public void Start()
        {
            // The dialog's skip action loads level1 through LoadLevel1.
            gameController.GameBoard.ActivateAll();
            gameController.ShowModalDialog(
                "Welcome to RailRoute concept preview.\n\nYou are a railroad traffic dispatcher. You work on a railroad scheme comprising tracks and semaphores. Your responsibility is to route trains to reach their destinations on time.\n\nMove with 'W', 'S' 'A', 'D' and zoom with mouse wheel.\n\nButtons '>' / '>>' / '>>>' in upper right corner control the speed of time, 'Space bar' cycles through them.\n\n.",
                null,
                "Skip tutorial",
                () => LoadLevel1()
            );

            // Opens the route from semaphore 4:3 to track 13:3-18:3 in code, so the scheduled
            // train can move before the player has done anything.
            Node semaphore = nodeRepository.GetNodeByName("Node:Semaphore:4:3");
            Node track = nodeRepository.GetNodeByName("Node:Track:13:3-18:3");
            interlocking.CreatePath(semaphore, track, false);

            gameController.DisplayBoardDialog(semaphore.GetBoardNode().GetPosition(), "This is a semaphore acting in eastward direction. Train runs until semaphores in its direction are green and route is reserved (tracks have green color).\n\nFast-fast forward (2 × 'Space bar') until the train stops at the next semaphore!");
            // The handler is subscribed and the step set after the dialogs are shown.
            EventManager.StartListening("trainStoppedAtSemaphore", trainStoppedAtSemaphore);
            step = "stopAtSemaphore";
        }

        /// <summary>
        /// Detaches only the first-stage handler before switching levels. Handlers subscribed at
        /// later stages are left as they are.
        /// </summary>
        private void LoadLevel1()
        {
            EventManager.StopListening("trainStoppedAtSemaphore", trainStoppedAtSemaphore);

            levelController.LoadLevel("level1");
        }

        /// <summary>
        /// Acts only while step is stopAtSemaphore. TimeNormal undoes the fast-forward the player
        /// was told to use. The handler unsubscribes itself, so later stop events are no longer
        /// received, and then hands over to nodeClicked.
        /// </summary>
        private void trainStoppedAtSemaphore(params object[] args)
        {
            if (step == "stopAtSemaphore")
            {
                timeController.TimeNormal();
                EventManager.StopListening("trainStoppedAtSemaphore", trainStoppedAtSemaphore);

                Node semaphore = nodeRepository.GetNodeByName("Node:Semaphore:18:3");
                gameController.DisplayBoardDialog(semaphore.GetBoardNode().GetPosition(), "To create next part of the route, click this semaphore first!");
                step = "selectTrack";
                EventManager.StartListening("nodeClicked", nodeClicked);
            }
        }

        /// <summary>
        /// The cast needs args[0] to be a Node. Both the step and the node name must match. Other
        /// clicks leave this handler subscribed and the step unchanged.
        /// </summary>
        private void nodeClicked(params object[] args)
        {
            var node = (Node)args[0];
            if (step == "selectTrack" && node.Name == "Node:Semaphore:18:3")
            {
                timeController.TimeNormal();

                Node tracks = nodeRepository.GetNodeByName("Node:Track:28:3-33:3");
                gameController.DisplayBoardDialog(tracks.GetBoardNode().GetPosition(), "You can see one possible destination being highlighted.\n\nClick this track to finish the route!");
                step = "switchNote";
                EventManager.StopListening("nodeClicked", nodeClicked);
                EventManager.StartListening("pathCreated", pathCreated);
            }
        }

        /// <summary>
        /// Accepts a path only if it contains both the 18:3 semaphore and the 28:3-33:3 track. Any
        /// other path is ignored and the handler stays subscribed.
        /// </summary>
        private void pathCreated(params object[] args)
        {
            var path = (List<Node>) args[0];
            if (step == "switchNote" 
                && path.Contains(nodeRepository.GetNodeByName("Node:Semaphore:18:3"))
                && path.Contains(nodeRepository.GetNodeByName("Node:Track:28:3-33:3"))
            )
            {
                timeController.TimeNormal();
                EventManager.StopListening("pathCreated", pathCreated);
                
                var node = nodeRepository.GetNodeByName("Node:Track:28:3-33:3");
                gameController.DisplayBoardDialog(node.GetBoardNode().GetPosition(), "Great! You created the route, the semaphore is green and the train is moving on again. Note that you do not have to operate switches – they are set automatically.\n\nWait until the train leaves the board!");
                step = "delete1";
                EventManager.StartListening("trainDisposed", trainDisposed);
            }
        }

        /// <summary>
        /// Has no step check, so the first trainDisposed event after subscribing advances the
        /// tutorial.
        /// </summary>
        private void trainDisposed(params object[] args)
        {
            timeController.TimeNormal();
            EventManager.StopListening("trainDisposed", trainDisposed);

            gameController.DisplayBoardDialog(nodeRepository.GetNodeByName("Node:Semaphore:18:2").GetBoardNode().GetPosition(), "Create route from Central platform #2 to East End platform #1!");
            step = "createC2E1";
            EventManager.StartListening("pathCreated", createdC2E1);
        }

        /// <summary>
        /// On a path through semaphore 18:2 and track 28:3-33:3, it builds two more routes in code,
        /// 4:3 to 13:2-18:2 and 18:2 to 28:2-33:2, which the next steps ask the player to delete.
        /// The step stays createC2E1.
        /// </summary>
        private void createdC2E1(params object[] args)
        {
            var path = (List<Node>)args[0];
            var semaphore = nodeRepository.GetNodeByName("Node:Semaphore:18:2");
            var tracks = nodeRepository.GetNodeByName("Node:Track:28:3-33:3");
            if (step == "createC2E1"
                 && path.Contains(semaphore)
                && path.Contains(tracks))
            {
                timeController.TimeNormal();
                EventManager.StopListening("pathCreated", createdC2E1);

                Node semaphoreW1 = nodeRepository.GetNodeByName("Node:Semaphore:4:3");
                Node trackW1 = nodeRepository.GetNodeByName("Node:Track:13:2-18:2");
                interlocking.CreatePath(semaphoreW1, trackW1, false);
                Node semaphoreC2 = nodeRepository.GetNodeByName("Node:Semaphore:18:2");
                Node trackC2 = nodeRepository.GetNodeByName("Node:Track:28:2-33:2");
                interlocking.CreatePath(semaphoreC2, trackC2, false);

                gameController.DisplayBoardDialog(nodeRepository.GetNodeByName("Node:Semaphore:4:3").GetBoardNode().GetPosition(), "Assume this route was created by mistake and you want to delete it.\n\nRight-click this semaphore to delete first section of the route");
                EventManager.StartListening("nodeRightClicked", deletedW1C2);
            }
        }

        /// <summary>
        /// Matches on the node name only, not on the step. It unsubscribes before subscribing
        /// deletedC2E2 to the same nodeRightClicked event.
        /// </summary>
        private void deletedW1C2(params object[] args)
        {
            var node = (Node)args[0];
            if (node.Name == "Node:Semaphore:4:3")
            {
                EventManager.StopListening("nodeRightClicked", deletedW1C2);
                timeController.TimeNormal();

                Node semaphoreC2 = nodeRepository.GetNodeByName("Node:Semaphore:18:2");
                gameController.DisplayBoardDialog(semaphoreC2.GetBoardNode().GetPosition(), "Well, first section of the route is deleted. Right-click always deletes subsequent section of the route.\n\nRight-click this semaphore to delete rest of the route!");

                step = "deleted";
                EventManager.StartListening("nodeRightClicked", deletedC2E2);
            }
        }

        /// <summary>
        /// Also checks only the node name, then waits for the reverse route through createdE1C1.
        /// </summary>
        private void deletedC2E2(params object[] args)
        {
            var node = (Node)args[0];
            if (node.Name == "Node:Semaphore:18:2")
            {
                timeController.TimeNormal();
                EventManager.StopListening("nodeRightClicked", deletedC2E2);

                gameController.DisplayBoardDialog(nodeRepository.GetNodeByName("Node:Track:28:3-33:3").GetBoardNode().GetPosition(), "Create route from East End platform #1 to Central platform #1!");
                step = "createE1C1";
                EventManager.StartListening("pathCreated", createdE1C1);
            }
        }

        /// <summary>
        /// The path must include semaphore 28:3 and track 13:3-18:3. deletedE1C1 then expects a
        /// right-click on that same semaphore.
        /// </summary>
        private void createdE1C1(params object[] args)
        {
            var path = (List<Node>)args[0];
            if (step == "createE1C1"
                && path.Contains(nodeRepository.GetNodeByName("Node:Semaphore:28:3"))
                && path.Contains(nodeRepository.GetNodeByName("Node:Track:13:3-18:3"))
            )
            {
                timeController.TimeNormal();
                EventManager.StopListening("pathCreated", createdE1C1);

                gameController.DisplayBoardDialog(nodeRepository.GetNodeByName("Node:Track:13:3-18:3").GetBoardNode().GetPosition(), "Great! Now delete it!");
                step = "deleteE1C1";
                EventManager.StartListening("nodeRightClicked", deletedE1C1);
            }
        }

        /// <summary>
        /// Last stage. It needs step deleteE1C1 and semaphore 28:3, and it calls LoadNextLevel
        /// instead of naming a level as LoadLevel1 does.
        /// </summary>
        private void deletedE1C1(params object[] args)
        {
            var node = (Node)args[0];
            if (step == "deleteE1C1"
                && node.Name == "Node:Semaphore:28:3")
            {
                timeController.TimeNormal();
                EventManager.StopListening("nodeRightClicked", deletedE1C1);

                gameController.LoadNextLevel();
            }
        }

        /// <summary>
        /// Returns a new list holding one eastbound train, Os 1000, that starts at 08:00 and passes
        /// West End, Central and East End. The indexer throws KeyNotFoundException if any of those
        /// names is missing.
        /// </summary>
        public List<ScheduledTrain> CreateTimetable(Dictionary<string, Station> stations)
        {
            List<ScheduledTrain> result = new List<ScheduledTrain>();

            ScheduledTrain pe = new ScheduledTrainBuilder(
                    "Os 1000",
                    new TimeSpan(8, 0, 0),
                    RailroadDirection.East
                )
                .WithPass(stations["West End"], 1)
                .WithPass(stations["Central"], 1)
                .WithPass(stations["East End"], 1)
                .HavingPassengerCars(2)
                .HavingLocomotive()
                .Build();

            result.Add(pe);
            return result;
        }
    }
}
