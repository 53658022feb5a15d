/*
 * Drives the game with text commands through Play.Run and Session: loading a save, pressing named
 * buttons, pointing at nodes or grid cells, clicking, waiting, and listing nodes or trains. Each
 * assertion searches the output printed after a given command. Platforms are bought first, then
 * track is built between them, and the tests check how the track splits into nodes at switches and
 * signals and how it is offered for routing.
 */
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
        /// <summary>
        /// Buys platforms 1 of West Border (columns 0 to 4) and Alder (13 to 18). The second press
        /// of Buy ends buying.
        /// </summary>
        private const string WestAndAlderBought = "load campaign\nbutton Continue\nwait 1\nbutton Buy\n"
            + "point Node:Track:0:0-4:0\nclick\npoint Node:Track:13:0-18:0\nclick\nbutton Buy";

        /// <summary>
        /// Clicks West Border's east platform end (column 4) and then Alder's west end (column 13),
        /// which lays track along row 0 between them.
        /// </summary>
        private const string TrackBetweenThem = "point cell 0 4\nclick\npoint cell 0 13\nclick";

        [Fact]
        public void TrackBuiltBetweenTwoPlatformsAndALoopSwitchedOntoItCanBeRouted()
        {
            // The clicks at columns 6 and 11 on row 0 and at 7 and 10 on row 1 add a loop that
            // leaves the new track at 6 and rejoins it at 11. That loop creates the switches at
            // those cells and splits the row into 4–6 and 6–11.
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
            // The pattern matches only node names with a single number after Track, because the
            // digits must be followed directly by ': '. For example, Node:Track:4:0-6:0 fails
            // since ':0' follows the 4. Exactly two such nodes must be free and active.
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
            // The right click removes the signal, so no node matches Semaphore:10 any more.
            Assert.Equal("", output.After("nodes Semaphore:10", 2));
            Assert.Contains("Node:Track:4:0-13:0: Free, active, Normal", output.After("nodes Track:4"));
            Assert.Contains("Node:Track:13:0-18:0: Free, active, PossibleRouteDestination", output.After("nodes Track:13"));
        }

        /// <summary>
        /// The contract's origin is drawn at random, so the player reads it first. Trains set off
        /// from West Border eastward (a sink lies west of its platforms) and from the others
        /// westward; the track is built to the neighbouring station on that side.
        /// </summary>
        [Fact]
        public void AContractsPrototypeIsRoutedOverTrackBuiltFromItsPlatform()
        {
            var names = new[] { "West Border", "Alder", "Birch", "Cedar", "East Border" };
            var ends = new (int West, int East)[] { (0, 4), (13, 18), (27, 32), (41, 46), (55, 60) };
            Func<int, string> platform = station => $"Node:Track:{ends[station].West}:0-{ends[station].East}:0";

            using (var game = new Session())
            {
                var details = game.Step("load campaign", "button Continue", "wait 1", "button OpenContract", "show");
                var number = Regex.Match(details, @"contract details: #(\d{3})").Groups[1].Value;
                var origin = Array.IndexOf(names, Regex.Match(details, @"contract details: .*\n  (.+?)  ").Groups[1].Value);
                // West Border's neighbour is Alder, to its east. Every other station's neighbour
                // is the one to its west; for example, Cedar (3) gives Birch (2).
                var next = origin == 0 ? 1 : origin - 1;
                // The pair is ordered so that track runs from the western platform's east end to
                // the eastern one's west end. For example, origin 3 and next 2 give cells 0 32 to
                // 0 41.
                var (west, east) = (Math.Min(origin, next), Math.Max(origin, next));

                game.Step("button Buy", "point " + platform(west), "click", "point " + platform(east), "click", "button Buy",
                    "button Build", $"point cell 0 {ends[west].East}", "click", $"point cell 0 {ends[east].West}", "click", "button Build");
                var spawned = game.Step("button OpenContract", "button Track1", "wait 30", "trains");
                // This is the signal at the platform end that faces the direction of travel:
                // column 4 for West Border, and the west end elsewhere, such as 13 for Alder.
                var signal = origin == 0 ? $"Node:Semaphore:{ends[0].East}:0" : $"Node:Semaphore:{ends[origin].West}:0";
                var routed = game.Step("point " + signal, "click", "point " + platform(next), "click", "nodes");
                var moved = game.Step("button TimeFaster", "wait 10", "trains");

                // The prototype's name is Fr, then the three-digit contract number, then 0;
                // contract #123 gives Fr1230.
                Assert.Contains($"Fr{number}0: {platform(origin)} at", spawned);
                Assert.Matches(@"Node:Track:\d+: Allocated", routed);
                Assert.Contains(platform(next) + ": Allocated", routed);
                Assert.DoesNotContain($"Fr{number}0: {platform(origin)}", moved);
                // After ten faster seconds the prototype may have left the board. If it is still
                // listed, it must stand on the next platform.
                Assert.True(!moved.Contains($"Fr{number}0:") || moved.Contains($"Fr{number}0: {platform(next)} at"), moved);
            }
        }
    }
}
