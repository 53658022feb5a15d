/*
 * Plays the first tutorial through Play.Run: the opening dialog, clock speeds, routing by clicking
 * a signal and then a track, ending routing, deleting a route section, train details and reversal,
 * camera controls, and finishing into tutorial2. Most tests start from ToFirstStop, where the
 * tutorial train already waits at its first signal.
 */
using Xunit;

namespace Tests
{
    public class Tutorial1Tests
    {
        /// <summary>
        /// Play.Run joins its arguments with newlines, so this one argument turns into four
        /// commands; wait 40 gives the train time to reach the signal.
        /// </summary>
        private const string ToFirstStop = "button Continue\nkey Space\nkey Space\nwait 40";

        [Fact]
        public void OpensOnTheWelcomeDialogWithTimeStopped()
        {
            var output = Play.Run("show", "wait 2", "show");

            // After returns the text of the last show, the one after wait 2, so an unchanged
            // 07.59:59 at x0 shows that time stands still while the welcome dialog is open.
            var shown = output.After("show");
            Assert.Contains("level: tutorial1", shown);
            Assert.Contains("dialog: Welcome", shown);
            Assert.Contains("[Skip: Skip tutorial]", shown);
            Assert.Contains("clock: 07.59:59 x0", shown);
        }

        [Fact]
        public void ContinueStartsTimeAndTheTrainStopsAtTheSignal()
        {
            var output = Play.Run(ToFirstStop, "trains", "show");

            Assert.Contains("Os 1000: Node:Track:13:3-18:3", output.After("trains"));
            Assert.Contains("stop reasons: Semaphore", output.After("trains"));
            Assert.Contains("click this semaphore first", output.After("show"));
        }

        [Fact]
        public void ClickingASignalThenATrackReservesTheRouteAndTheTrainLeaves()
        {
            var output = Play.Run(ToFirstStop,
                "point Node:Semaphore:18:3", "click", "nodes Track:28",
                "point Node:Track:28:3-33:3", "click", "nodes 23:3",
                "key Space", "key Space", "wait 30", "trains", "show");

            // Before the track is clicked it is only offered as a destination; after the click the
            // switch and track leading to it are Allocated.
            Assert.Contains("Node:Track:28:3-33:3: Free, active, PossibleRouteDestination", output.After("nodes Track:28"));
            Assert.Contains("Node:Switch:23:3: Allocated", output.After("nodes 23:3"));
            Assert.Contains("Node:Track:23:3-28:3: Allocated", output.After("nodes 23:3"));
            // After wait 30 the trains listing is empty, since the train has gone.
            Assert.Equal("", output.After("trains"));
            Assert.Contains("Create route from Central platform #2", output.After("show"));
        }

        [Fact]
        public void RightClickOnEmptySpaceEndsRouting()
        {
            var output = Play.Run(ToFirstStop,
                "point Node:Semaphore:18:3", "click", "point 1500 2000", "click right", "nodes Track:28");

            // The right-click ends routing, so the track is back to Normal instead of being
            // offered as a destination.
            Assert.Contains("Node:Track:28:3-33:3: Free, active, Normal", output.After("nodes Track:28"));
        }

        [Fact]
        public void RightClickOnALongDiagonalTrackAwayFromItsMiddleKeepsRouting()
        {
            // level1's track from Central to Iron Falls runs down eight rows
            var output = Play.Run("load level1", "point Node:Semaphore:35:10", "click",
                "point 5184 768", "click right", "nodes Track:67:2");

            Assert.Contains("Node:Track:67:2-72:2: Free, active, PossibleRouteDestination", output.After("nodes Track:67:2"));
        }

        [Fact]
        public void RightClickOnASignalDeletesTheNextSectionOfItsRoute()
        {
            var output = Play.Run("button Continue", "nodes Semaphore:4:3",
                "point Node:Semaphore:4:3", "click right", "nodes 9:3");

            // The semaphore itself stays Allocated, and only the two tracks after it are freed.
            Assert.Contains("Node:Semaphore:4:3: Allocated", output.After("nodes Semaphore:4:3"));
            Assert.Contains("Node:Track:4:3-9:3: Free", output.After("nodes 9:3"));
            Assert.Contains("Node:Track:9:3-13:3: Free", output.After("nodes 9:3"));
        }

        [Fact]
        public void ClickingATrainShowsItsDetailsAndARightClickReversesItWhenStopped()
        {
            var output = Play.Run(ToFirstStop, "wait 5",
                "point train Os 1000", "click", "show", "click right", "trains");

            // The train is clicked after it has stopped, so the details show 0 km/h, and the
            // right-click then turns it to face West on the same track.
            Assert.Contains("train details: Os 1000, 0 / 160 km/h, stopped at semaphore", output.After("show"));
            Assert.Contains("West End (1)", output.After("show"));
            Assert.Contains("Os 1000: Node:Track:13:3-18:3 at", output.After("trains"));
            Assert.Contains("West, stop reasons:", output.After("trains"));
        }

        [Fact]
        public void SpaceAndTheSpeedButtonsChangeTheClocksSpeed()
        {
            var output = Play.Run("button Continue", "key Space", "show",
                "button TimeFaster", "wait 1", "show", "button TimeNormal", "key Space", "key Space", "key Space", "wait 1", "show");

            var shows = output.Split("> show\n");
            Assert.Contains(" x5", shows[1]);
            // One second at x25 moves the clock 25 seconds, from 07.59:59 to 08.00:24.
            Assert.Contains("clock: 08.00:24 x25", shows[2]);
            // After TimeNormal, three Space presses are expected to come back around to x1.
            Assert.Contains(" x1", shows[3]);
        }

        [Fact]
        public void PlayedToItsEndTheTutorialLoadsTheSecondOne()
        {
            var output = Play.Run(ToFirstStop,
                "point Node:Semaphore:18:3", "click", "point Node:Track:28:3-33:3", "click",
                "key Space", "key Space", "wait 30",
                "point Node:Semaphore:18:2", "click", "point Node:Track:28:3-33:3", "click",
                "point Node:Semaphore:4:3", "click right", "point Node:Semaphore:18:2", "click right",
                "point Node:Semaphore:28:3", "click", "point Node:Track:13:3-18:3", "click",
                "point Node:Semaphore:28:3", "click right", "show");

            // After("click right") reads the output of the last command, the right-click on
            // semaphore 28:3, which is expected to load tutorial2.
            Assert.Contains("Loading level: tutorial2", output.After("click right"));
            Assert.Contains("level: tutorial2", output.After("show"));
            Assert.Contains("route from Iron Falls to Minestown", output.After("show"));
        }

        [Fact]
        public void WasdMoveAndTheWheelZoomsTheCamera()
        {
            var output = Play.Run("point 1632 288", "hold D", "wait 0.5", "release D", "point 1632 288",
                "hold A", "wait 0.5", "release A", "point 1632 288",
                "hold W", "wait 0.5", "release W", "point 1632 288", "scroll 1", "point 1632 288",
                "load level1", "scroll 1", "point 1632 288");

            // positions[1] is the pointer's reading before any movement, and each later slice
            // follows one camera change: D, A, W, the wheel, and the level1 load plus another
            // wheel step.
            var positions = output.Split("> point 1632 288\n");
            Assert.Contains("mouse at 975 567", positions[1]);
            // Half a second of D shifts the reading by 208 in x, and W does the same in y below.
            Assert.Contains("mouse at 767 567", positions[2]);
            // as far back as forth
            Assert.Contains("mouse at 975 567", positions[3]);
            Assert.Contains("mouse at 975 359", positions[4]);
            Assert.Contains("mouse at 985 269", positions[5]);
            // the level load resets the zoom to 2 px per track, and the wheel goes on from there
            Assert.Contains("mouse at 283 437", positions[6]);
        }
    }
}
