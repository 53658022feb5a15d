/*
 * Drives the game host through Play.Run with scripted player commands and checks its printed
 * output for level loading, a full level1 timetable, the scoring of mistakes, train reversal,
 * autoblock following and shunting. Each test sends its whole command list at once and only then
 * inspects the output, so every assertion works on slices cut from one string. Splitting on an
 * echoed command such as "> show\n" leaves the text before the first echo at index 0. Index n then
 * holds what followed the n-th echo, up to the next echo of that same command. Wait commands
 * advance the game clock, so the numbers in the expectations depend on every earlier step keeping
 * its order.
 */
using Xunit;

namespace Tests
{
    public class LevelTests
    {
        [Fact]
        public void Tutorial3Level1AndLevel2LoadByNameAndTheTutorialLeftBehindDoesNotAct()
        {
            // Three levels are loaded by name in one run, and only level1 is then started and run
            // for twelve seconds. The later checks can therefore see whether the earlier tutorial
            // still reacts once another level has replaced it.
            var output = Play.Run("button Continue", "load tutorial3", "show", "nodes Track:11:9",
                "load level2", "show", "load level1", "show",
                "button Continue", "key Space", "key Space", "wait 12", "show", "trains");

            // shows[1] to shows[4] hold the output of the four show commands in order; each slice
            // runs up to the next show, so shows[1] also takes in the nodes output and the load of
            // level2.
            var shows = output.Split("> show\n");
            Assert.Contains("level: tutorial3", shows[1]);
            Assert.Contains("Create path for this train to its next station.", shows[1]);
            // After takes the text following the last nodes command, here the only one, so the
            // node state is read while tutorial3 is still loaded.
            Assert.Contains("Node:Track:11:9-16:9: Free, active", output.After("nodes Track:11:9"));
            Assert.Contains("level: level2", shows[2]);
            // Each level brings its own starting score, 100 here and 30 for level1 below, checked
            // straight after loading.
            Assert.Contains("score: Score: 100", shows[2]);
            Assert.Contains("level: level1", shows[3]);
            Assert.Contains("score: Score: 30", shows[3]);
            Assert.Contains("dialog: In the level, trains run along simple timetable", shows[3]);
            // trains wait at signals, and the first tutorial's steps no longer answer them
            Assert.Contains("stop reasons: Semaphore", output.After("trains"));
            // Two Space presses after Continue are expected to leave the clock at x25, the speed
            // Tutorial1Tests reaches with one Space and then TimeFaster.
            Assert.Contains(" x25", shows[4]);
            // The whole output is searched, so an error printed by any of the three loads fails
            // the test.
            Assert.DoesNotContain("Error", output);
        }

        [Fact]
        public void Level1PlayedThroughByItsTimetableEndsWithTheNextLevelDialogAndRepeats()
        {
            // Each commented block sets the routes due at that minute by clicking a start signal
            // and then a destination, and the wait after it moves the clock on to the next block.
            // A trains command sits after the 8:10 block and another at the end.
            var output = Play.Run(
                "button Continue", "load level1", "button Continue", "key Space", "key Space", "wait 3",
                // 8:01 Os1811 W2-C4, Os2512 E1-C3, Os5211 IF2-AB
                "point Node:Semaphore:5:10", "click", "point Node:Track:30:7-35:7", "click",
                "point Node:Semaphore:60:10", "click", "point Node:Track:30:8-35:8", "click",
                "point Node:Semaphore:67:1", "click", "point Node:AutoBlock:32:2", "click", "wait 2.4",
                // 8:02 Os5109 M1-GD2
                "point Node:Semaphore:15:2", "click", "point Node:Track:22:1-27:1", "click", "wait 7.2",
                // 8:05 Os5211 AB-GD1-M1, IC178 W2-C2, Ex81 E1-C5
                "point Node:Semaphore:32:2", "click", "point Node:Track:22:2-27:2", "click",
                "point Node:Track:10:2-15:2", "click", "point Node:Semaphore:5:10", "click",
                "point Node:Track:30:9-35:9", "click", "point Node:Semaphore:60:10", "click",
                "point Node:Track:30:6-35:6", "click", "wait 7.2",
                // 8:08 Os5109 GD2-AB-IF2, IC178 C2-E2, Ex81 C5-Y1
                "point Node:Semaphore:27:1", "click", "point Node:AutoBlock:32:2", "click",
                "point Node:Track:67:1-72:1", "click", "point Node:Semaphore:35:9", "click",
                "point Node:Track:60:9-65:9", "click", "point Node:Semaphore:30:6", "click",
                "point Node:Track:0:9-5:9", "click", "wait 4.8",
                // 8:10 IC175 E1-C1
                "point Node:Semaphore:60:10", "click", "point Node:Track:30:10-35:10", "click", "trains", "wait 4.8",
                // 8:12 Co2281 I1-GD2-AB
                "point Node:Semaphore:15:0", "click", "point Node:Track:22:1-27:1", "click",
                "point Node:AutoBlock:32:2", "click", "wait 4.8",
                // 8:14 Co2281 AB-IF1, IC175 C1-W1
                "point Node:Semaphore:36:2", "click", "point Node:Track:67:2-72:2", "click",
                "point Node:Semaphore:30:10", "click", "point Node:Track:0:11-5:11", "click", "wait 7.2",
                // 8:17 Ex21 W2-C6
                "point Node:Semaphore:5:10", "click", "point Node:Track:30:5-35:5", "click", "wait 4.8",
                // 8:19 Ex21 C6-IF1
                "point Node:Semaphore:35:5", "click", "point Node:Track:67:2-72:2", "click", "wait 2.4",
                // 8:20 Os1771 C3-W1
                "point Node:Semaphore:30:8", "click", "point Node:Track:0:11-5:11", "click", "wait 2.4",
                // 8:21 Os2621 C4-E2
                "point Node:Semaphore:35:7", "click", "point Node:Track:60:9-65:9", "click", "wait 2.4",
                // 8:22 Ex115 Y1-C4
                "point Node:Semaphore:5:9", "click", "point Node:Track:30:7-35:7", "click", "wait 4.8",
                // 8:24 Co2282 I1-GD2-AB
                "point Node:Semaphore:15:0", "click", "point Node:Track:22:1-27:1", "click",
                "point Node:AutoBlock:32:2", "click", "wait 2.4",
                // 8:25 Ex115 C4-IF1
                "point Node:Semaphore:35:7", "click", "point Node:Track:67:2-72:2", "click", "wait 9.6",
                // 8:29 Co2282 AB-IF1
                "point Node:Semaphore:36:2", "click", "point Node:Track:67:2-72:2", "click", "wait 7.2",
                "trains", "show", "button Continue", "show");

            // trains[1] is the output of the trains command after the 8:10 routes; trains[2] is
            // the one at the end.
            var trains = output.Split("> trains\n");
            // at 8:10 the two locals have turned into their follow-up services
            Assert.Contains("Os2621: Node:Track:30:7-35:7", trains[1]);
            Assert.Contains("Os1771: Node:Track:30:8-35:8", trains[1]);
            // Cutting trains[2] at the following "> show" isolates the last trains listing, and
            // its being empty means no train is left once the timetable has been played.
            Assert.Equal("", trains[2].Substring(0, trains[2].IndexOf("> show")));
            var shows = output.Split("> show\n");
            // shows[1] is the result screen at the end of the run: nothing left to dispatch, the
            // success dialog, and delay lines but no missed station.
            Assert.Contains("Trains to dispatch: 0", shows[1]);
            Assert.Contains("dialog: Good job!", shows[1]);
            Assert.Contains("for delay in", shows[1]);
            Assert.DoesNotContain("missing", shows[1]);
            Assert.Contains("Time: -2", shows[1]);
            // Continue replays level1 from the start, which shows[2] confirms with the starting
            // score of 30 and all 13 trains to dispatch.
            Assert.Contains("level: level1", shows[2]);
            Assert.Contains("score: Score: 30", shows[2]);
            Assert.Contains("Trains to dispatch: 13", shows[2]);
        }

        [Fact]
        public void Level1DeductsForDelayBadPlatformAndAMissedStationUntilTheGameIsOverEachAttemptAfresh()
        {
            // Only two routes are set by hand, and the long waits let Ex81 arrive late, so every
            // kind of deduction and the failure dialog can be checked before the level is
            // replayed.
            var output = Play.Run("button Continue", "load level1", "button Continue", "key Space", "key Space", "wait 3",
                "point Node:Semaphore:5:10", "click", "point Node:Track:30:7-35:7", "click", "wait 24",
                // Ex81, late, to Central #6 instead of #5, then to West End instead of Coach Yard
                "point Node:Semaphore:60:9", "click", "point Node:Track:30:5-35:5", "click",
                "point Node:Semaphore:30:5", "click", "point Node:Track:0:11-5:11", "click",
                "wait 14", "show", "button Continue", "show",
                // on the replay Os1811 turns back and misses Central; the time penalty starts from 0
                "button Continue", "key Space", "key Space", "wait 3", "point train Os1811", "click right", "wait 5", "show");

            // shows[1] is the failure screen, shows[2] the level right after Continue restarted
            // it, and shows[3] the screen after the replay's turned-back train.
            var shows = output.Split("> show\n");
            Assert.Contains("dialog: Sorry, you have failed.", shows[1]);
            // Each deduction is listed per train with its amount and reason: 4 for the delay, 1
            // for the wrong platform and 30 for the station never reached.
            Assert.Contains("Ex81: -4 for delay in Central", shows[1]);
            Assert.Contains("Ex81: -1 for bad platform in Central", shows[1]);
            Assert.Contains("Ex81: -30 for missing Coach Yard", shows[1]);
            Assert.Contains("Time: -1", shows[1]);
            // The failed attempt ends on -7, while the restart in shows[2] is back at 30 with the
            // clock at 07.59:59, so nothing of the attempt carries over.
            Assert.Contains("score: Score: -7", shows[1]);
            Assert.Contains("level: level1", shows[2]);
            Assert.Contains("score: Score: 30", shows[2]);
            Assert.Contains("clock: 07.59:59", shows[2]);
            // The exact text, with its newline and eight-space indent, pins "Time: -0" right under
            // the replay's only deduction, so a time penalty carried over from the first attempt
            // would show as another number.
            Assert.Contains("Os1811: -30 for missing Central\n        Time: -0\n", shows[3]);
        }

        [Fact]
        public void Level2ConvertedTrainIsReversedAndReturnsWest()
        {
            // Os1811 is routed into Central #4, turns into Os1771 there, and is routed west after
            // a right-click on the stopped train. The three trains listings catch it before the
            // turn, after it and after it has gone.
            var output = Play.Run("button Continue", "load level2", "key Space", "key Space", "wait 3",
                "point Node:Semaphore:5:10", "click", "point Node:Track:30:7-35:7", "click", "wait 14", "trains",
                // Os1811 became Os1771 on Central #4 still facing east; it is turned and sent to West End
                "point train Os1771", "click right", "trains",
                "point Node:Semaphore:30:7", "click", "point Node:Track:0:11-5:11", "click", "wait 56", "trains");

            var trains = output.Split("> trains\n");
            // Turning the train keeps it on the same track at 0 km/h but changes its direction to
            // West and its reported position from 302.0 to 298.0.
            Assert.Contains("Os1771: Node:Track:30:7-35:7 at 302.0, 0 km/h, East, stop reasons: Station", trains[1]);
            Assert.Contains("Os1771: Node:Track:30:7-35:7 at 298.0, 0 km/h, West, stop reasons: Station", trains[2]);
            // The delay line for West End shows that the converted service was scored on arrival
            // there.
            Assert.Contains("Difference in minutes for train Os1771 [West End]", output);
            // By the third listing the train is no longer on the map.
            Assert.DoesNotContain("Os1771", trains[3]);
            Assert.DoesNotContain("missing", output);
        }

        [Fact]
        public void TrainsFollowEachOtherThroughTheAutoblockBlockByBlock()
        {
            // Os5109 is sent first and given 26 seconds, and Co2281 then follows on the same
            // route. A later route from semaphore 36:2 lets the leader go on, so the follower's
            // advance can be checked.
            var output = Play.Run("button Continue", "load level1", "button Continue", "key Space", "key Space", "wait 4",
                // Os5109 from Minestown through Great Dam #2 into the autoblock toward Iron Falls
                "point Node:Semaphore:15:2", "click", "point Node:Track:22:1-27:1", "click",
                "point Node:AutoBlock:32:2", "click", "wait 26",
                // Co2281 after it, while it still holds the last block
                "point Node:Semaphore:15:0", "click", "point Node:Track:22:1-27:1", "click",
                "point Node:AutoBlock:32:2", "click", "wait 6", "trains",
                "point Node:Semaphore:36:2", "click", "point Node:Track:67:2-72:2", "click", "wait 6", "trains");

            var trains = output.Split("> trains\n");
            // In the first listing the leader waits at the semaphore at 2963.4, while the follower
            // stands at 1968.9, 994.5 behind, held by an autoblock signal rather than the
            // semaphore.
            Assert.Contains("Os5109: Node:AutoBlock:32:2 at 2963.4, 0 km/h, East, stop reasons: Semaphore", trains[1]);
            Assert.Contains("Co2281: Node:AutoBlock:32:2 at 1968.9, 0 km/h, East, stop reasons: AutoBlock", trains[1]);
            // Once the leader has moved on to Track:67:2-72:2, the follower has advanced to 2971.7
            // in the same autoblock and now stops for the semaphore.
            Assert.Contains("Os5109: Node:Track:67:2-72:2", trains[2]);
            Assert.Contains("Co2281: Node:AutoBlock:32:2 at 2971.7, 0 km/h, East, stop reasons: Semaphore", trains[2]);
        }

        /// <summary>
        /// The detached locomotive runs on to the platform's east end; Os2512, shunted in from the
        /// east, stops against it with its tail still outside and is not coupled.
        /// </summary>
        [Fact]
        public void ATrainShuntedInFromTheEastIsNotCoupledWhileItsTailIsOutside()
        {
            // The locomotive is detached from Os1811 on Central #4 and moved with a right-click at
            // map point 3000 1400. Os2512 is then routed from semaphore 60:10 by clicking map
            // point 2960 672 while LeftControl is held.
            var output = Play.Run("load level1", "button Continue", "key Space", "key Space", "wait 1.4",
                "point Node:Semaphore:5:10", "click", "point Node:Track:30:7-35:7", "click", "wait 9.9",
                "point train Os1811", "click right", "click", "button Detach", "point 3000 1400", "click right", "wait 2",
                "point Node:Semaphore:60:10", "click", "hold LeftControl", "wait 0.1", "point 2960 672", "click",
                "release LeftControl", "wait 8", "trains");

            // Os2512 stands at 3.2, facing west and stopped by a train, while the locomotive is at
            // 440.9 facing east; both stay listed as separate trains on Track:30:7-35:7.
            Assert.Contains("Os2512: Node:Track:30:7-35:7 at 3.2, 0 km/h, West, stop reasons: Train", output.After("trains"));
            Assert.Contains("Lo000: Node:Track:30:7-35:7 at 440.9, 0 km/h, East", output.After("trains"));
            Assert.DoesNotContain("Error", output);
        }
    }
}
