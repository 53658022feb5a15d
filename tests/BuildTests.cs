using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The campaign's platforms 1 lie on row 0, with empty cells between the stations. A click
    /// points at a grid cell, which lies over the track there; a signal is drawn beside its cell's
    /// centre, so turning one points at the signal itself.
    /// </summary>
    public class BuildTests
    {
        private const string WestAndAlderBought = "load campaign\nbutton Continue\nwait 1\nbutton Buy\n"
            + "point Node:Track:0:0-4:0\nclick\npoint Node:Track:13:0-18:0\nclick\nbutton Buy";

        private const string TrackBetweenThem = "point cell 0 4\nclick\npoint cell 0 13\nclick";

        [Fact]
        public void TrackBuiltBetweenTwoPlatformsAndALoopSwitchedOntoItCanBeRouted()
        {
            var output = Play.Run(WestAndAlderBought, "button Build", "show", "wait 1", "show", TrackBetweenThem,
                "point cell 0 6", "click", "point cell 1 7", "click", "point cell 1 10", "click", "point cell 0 11", "click",
                "button Build", "nodes", "point Node:Semaphore:4:0", "click", "nodes Track:13");

            Assert.Contains(" x0", output.After("show", 1));
            Assert.Equal(output.After("show", 1), output.After("show", 2));
            var built = output.After("nodes");
            Assert.Contains("Node:Switch:6:0: Free, active", built);
            Assert.Contains("Node:Switch:11:0: Free, active", built);
            Assert.Contains("Node:Track:4:0-6:0: Free, active", built);
            Assert.Contains("Node:Track:6:0-11:0: Free, active", built);
            Assert.Equal(2, Regex.Matches(built, @"Node:Track:\d+: Free, active").Count);
            Assert.Contains("Node:Track:13:0-18:0: Free, active, PossibleRouteDestination", output.After("nodes Track:13"));
        }

        [Fact]
        public void ASignalIsPlacedOnBuiltTrackTurnedAndRemoved()
        {
            var output = Play.Run(WestAndAlderBought, "button Build", TrackBetweenThem, "button BuildSemaphore",
                "point cell 0 10", "click", "nodes :0", "point Node:Semaphore:10:0", "click", "nodes Semaphore:10",
                "click right", "nodes Semaphore:10", "button Build", "nodes Track:4",
                "point Node:Semaphore:4:0", "click", "nodes Track:13");

            var placed = output.After("nodes :0");
            Assert.Contains("Node:Semaphore:10:0: Free, active, Normal, facing East", placed);
            Assert.Contains("Node:Track:4:0-10:0: Free, active", placed);
            Assert.Contains("Node:Semaphore:10:0: Free, active", output.After("nodes Semaphore:10", 1));
            Assert.Contains("facing West", output.After("nodes Semaphore:10", 1));
            Assert.Equal("", output.After("nodes Semaphore:10", 2));
            Assert.Contains("Node:Track:4:0-13:0: Free, active, Normal", output.After("nodes Track:4"));
            Assert.Contains("Node:Track:13:0-18:0: Free, active, PossibleRouteDestination", output.After("nodes Track:13"));
        }
    }
}
