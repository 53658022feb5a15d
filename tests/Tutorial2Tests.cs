/*
 * Plays the second tutorial: a route is chained through two autoblocks, the train first goes to
 * the wrong platform, and the player fixes the route by the timetable. Each constant is the
 * previous command string plus more steps, so later tests start from a later point of the same
 * play.
 */
using Xunit;

namespace Tests
{
    public class Tutorial2Tests
    {
        /// <summary>
        /// Continue closes the first tutorial's welcome, then tutorial2 is loaded and a route is
        /// chained from semaphore 52:4 over AutoBlock 40:4 and 21:4 to Track:8:5-15:5.
        /// </summary>
        private const string ToPlatform3 = "button Continue\nload tutorial2\n"
            + "point Node:Semaphore:52:4\nclick\npoint Node:AutoBlock:40:4\nclick\npoint Node:Track:30:4-34:4\nclick\n"
            + "point Node:AutoBlock:21:4\nclick\npoint Node:Track:8:5-15:5\nclick";

        /// <summary>
        /// A right-click at 1500 2000 ends routing, a new route starts at semaphore 8:5, and wait
        /// 30 lets the train arrive and stop.
        /// </summary>
        private const string ToTrainStopped = ToPlatform3 + "\npoint 1500 2000\nclick right\n"
            + "point Node:Semaphore:8:5\nclick\npoint Node:Track:3:3-5:3\nclick\nwait 30";

        /// <summary>
        /// The right-click drops the route from the wrong start signal 52:4, and it is set again
        /// from 52:3.
        /// </summary>
        private const string ToStartFixed = ToTrainStopped + "\npoint Node:Semaphore:52:4\nclick right\n"
            + "point Node:Semaphore:52:3\nclick\npoint Node:AutoBlock:40:4\nclick";

        /// <summary>
        /// Os1100 is selected, routing is left, and 21:4 loses its next section by a right-click
        /// before being routed to Track:8:4-15:4 instead of 8:5-15:5.
        /// </summary>
        private const string ToEndFixed = ToStartFixed + "\npoint train Os1100\nclick\npoint 1500 2000\nclick right\n"
            + "point Node:Semaphore:21:4\nclick right\nclick\npoint Node:Track:8:4-15:4\nclick";

        [Fact]
        public void TheChainedRouteRunsThroughBothAutoblocksToPlatform3()
        {
            var output = Play.Run(ToPlatform3, "nodes 4", "show");

            var nodes = output.After("nodes 4");
            Assert.Contains("Node:AutoBlock:40:4: Allocated", nodes);
            Assert.Contains("Node:AutoBlock:21:4: Allocated", nodes);
            // The semaphore between the two autoblocks is Allocated but not acting, because the
            // chained route runs through it.
            Assert.Contains("Node:Semaphore:34:4: Allocated, active, Normal, facing East, not acting", nodes);
            Assert.Contains("Node:Track:15:5-17:4: Allocated", nodes);
            // Track:8:4-15:4 stays Free because this route ends on 8:5-15:5.
            Assert.Contains("Node:Track:8:4-15:4: Free", nodes);
            Assert.Contains("Right-click to blank space to exit routing", output.After("show"));
        }

        [Fact]
        public void LeavingRoutingAndStartingItAgainAtTheNextSignalBringsTheTrain()
        {
            var output = Play.Run(ToTrainStopped, "nodes 3:3-5:3", "trains", "show");

            Assert.Contains("Node:Track:3:3-5:3: Allocated", output.After("nodes 3:3-5:3"));
            Assert.Contains("Os1100: Node:Track:52:3-57:3", output.After("trains"));
            Assert.Contains("stop reasons: Station", output.After("trains"));
            Assert.Contains("route is created from a wrong platform", output.After("show"));
        }

        [Fact]
        public void TheWrongPlatformIsFixedWithARightClickOnItsSignal()
        {
            var output = Play.Run(ToStartFixed, "nodes 52", "show");

            Assert.Contains("Node:Semaphore:52:4: Free", output.After("nodes 52"));
            Assert.Contains("Node:Semaphore:52:3: Allocated", output.After("nodes 52"));
            Assert.Contains("Click the train to see its details", output.After("show"));
        }

        [Fact]
        public void ClickingTheTrainShowsItsTimetable()
        {
            var output = Play.Run(ToStartFixed, "point train Os1100", "click", "show");

            var shown = output.After("show");
            Assert.Contains("train details: Os1100, 0 / 160 km/h, stopped at station", shown);
            Assert.Contains("Iron Falls (2)", shown);
            Assert.Contains("Minestown (1)", shown);
            Assert.Contains("Fix the route according to the timetable", shown);
        }

        [Fact]
        public void TheTrainReachingMinestown1LoadsTheNextLevel()
        {
            var output = Play.Run(ToEndFixed, "show", "key Space", "key Space", "wait 30");

            Assert.Contains("You fixed the route", output.After("show"));
            Assert.Contains("Analytics: level complete tutorial2", output.After("wait 30"));
            Assert.Contains("Loading level: level1", output.After("wait 30"));
        }

        [Fact]
        public void TheTrainEndingOnAnotherPlatformOffersARestart()
        {
            // Sending the train back to Track:8:5-15:5 brings up the bad-platform dialog, and
            // Continue reloads tutorial2 from its first step.
            var output = Play.Run(ToEndFixed, "point Node:Semaphore:21:4", "click right", "click",
                "point Node:Track:8:5-15:5", "click", "key Space", "key Space", "wait 30", "show", "button Continue", "show");

            var shows = output.Split("> show\n");
            Assert.Contains("dialog: Train arrived to a bad destination platform", shows[1]);
            Assert.Contains("Loading level: tutorial2", output.After("button Continue"));
            Assert.Contains("Click this semaphore to start routing", shows[2]);
        }
    }
}
