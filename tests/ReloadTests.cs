/*
 * Checks that a reload command, which prints "After Assembly Reload", leaves a running level as it
 * was. The show, trains and nodes output must match exactly before and after the reload, and play
 * afterwards must go on as if it had not happened. Further runs cover a signal released before a
 * reload, a detached locomotive and a reload during the first tutorial.
 */
using Xunit;

namespace Tests
{
    public class ReloadTests
    {
        [Fact]
        public void AScriptReloadKeepsTheLevelClockTrainsRoutesActiveNodesAndTimetable()
        {
            // The show, trains and nodes commands come right before and right after reload with no
            // wait between them, so the Equal checks compare the same moment of the game.
            var output = Play.Run("button Skip", "button Continue", "key Space", "key Space", "wait 20",
                "point Node:Semaphore:5:10", "click", "point Node:Track:30:10-35:10", "click", "point 3000 1400", "click right",
                "key Space", "wait 3",
                "show", "trains", "nodes", "reload", "show", "trains", "nodes", "wait 3", "trains",
                "key Space", "key Space", "wait 25", "show", "trains");

            Assert.Contains("After Assembly Reload", output);
            Assert.Equal(output.After("show", 1), output.After("show", 2));
            Assert.Equal(output.After("trains", 1), output.After("trains", 2));
            Assert.Equal(output.After("nodes", 1), output.After("nodes", 2));
            Assert.Contains("level: level1", output.After("show", 2));
            Assert.Contains("Node:Track:30:10-35:10: Allocated, active", output.After("nodes", 2));
            Assert.Contains("Os1811: Node:Track:0:10-5:10 at 451.2, 15 km/h, East", output.After("trains", 2));
            // After wait 3, Os1811 has moved from 451.2 to 468.5 and gone from 15 to 26 km/h, so
            // the game keeps running after the reload.
            Assert.Contains("Os1811: Node:Track:0:10-5:10 at 468.5, 26 km/h, East", output.After("trains", 3));
            // as without the reload: Os1811 has turned into Os2621 and Co2281, due later, has come
            Assert.Contains("Trains to dispatch: 12", output.After("show", 3));
            Assert.Contains("Os2621: Node:Track:30:10-35:10", output.After("trains", 4));
            Assert.Contains("Co2281: ", output.After("trains", 4));

            // a signal released by a second route is free after the reload, so a third route sets
            var released = Play.Run("load level1", "button Continue", "key Space", "key Space", "wait 3",
                "point Node:Semaphore:5:10", "click", "point Node:Track:30:7-35:7", "click", "wait 9",
                "point Node:Semaphore:5:10", "click", "point Node:Track:30:10-35:10", "click", "wait 5", "reload",
                "point Node:Semaphore:5:10", "click", "point Node:Track:30:9-35:9", "click", "nodes 30:9-35:9");
            // The filter "30:9-35:9" picks out only the third route's destination, which must be
            // Allocated.
            Assert.Contains("Node:Track:30:9-35:9: Allocated", released.After("nodes 30:9-35:9"));

            // a detached locomotive is reloaded where it stood and still couples back
            var detached = Play.Run("load level1", "button Continue", "key Space", "key Space", "wait 1.4",
                "point Node:Semaphore:5:10", "click", "point Node:Track:30:7-35:7", "click", "wait 9.9",
                "point train Os1811", "click right", "click", "button Detach", "reload", "trains", "wait 2", "show",
                "point train Lo000", "click right", "wait 0.5", "point Node:Semaphore:30:7", "click",
                "point Node:Track:30:7-35:7", "click", "wait 5", "trains");
            Assert.DoesNotContain("Error", detached);
            // The listing right after the reload finds the locomotive at 302.2 on Track:30:7-35:7.
            // In the last listing it is gone and Os2621 is on that track instead.
            Assert.Contains("Lo000: Node:Track:30:7-35:7 at 302.2", detached.After("trains", 1));
            Assert.Contains("Trains to dispatch: 13", detached.After("show"));
            Assert.DoesNotContain("Lo000", detached.After("trains", 2));
            Assert.Contains("Os2621: Node:Track:30:7-35:7", detached.After("trains", 2));
        }

        [Fact]
        public void AScriptReloadMidTutorialDropsTheTutorialsListeners()
        {
            // The reload comes five seconds into the first tutorial, and the later click on
            // semaphore 18:3 must neither throw nor lose routing, since the next track is still
            // offered as a destination.
            var output = Play.Run("button Continue", "key Space", "key Space", "wait 5", "reload",
                "point Node:Semaphore:18:3", "click", "nodes Track:28:3");

            Assert.DoesNotContain("Exception", output.After("click"));
            Assert.Contains("Node:Track:28:3-33:3: Free, active, PossibleRouteDestination", output.After("nodes Track:28:3"));
        }
    }
}
