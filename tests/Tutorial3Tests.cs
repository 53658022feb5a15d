/*
 * Drives the game through a scripted command list with Play.Run and checks the returned text
 * output for the third tutorial. The script routes trains by clicking semaphores and target tracks
 * and detaches and recouples a locomotive, using "show" and "trains" snapshots at each step. The
 * assertions tie each snapshot to the expected tutorial prompt or train position, then check the
 * switch to level2.
 */
using Xunit;

namespace Tests
{
    public class Tutorial3Tests
    {
        [Fact]
        public void PlayedToItsEndShowsTheGoodJobDialogAndLevel2Follows()
        {
            // Each argument is one command, run in order; the waits give trains time to reach
            // their targets before the next snapshot, so shortening them could move later prompts
            // into the wrong segment.
            var output = Play.Run("button Continue", "load tutorial3", "show", "key Space", "key Space", "wait 3",
                // Os1000 from East End #1 to Central #4, reversed there, slowly on to Iron Falls #1
                "point Node:Semaphore:60:10", "click", "point Node:Track:30:7-35:7", "click", "wait 8", "show",
                "point train Os1000", "click right", "show",
                "point Node:Semaphore:35:7", "click", "point Node:Track:67:2-72:2", "click",
                "key Space", "key Space", "wait 25", "show",
                // Os1001 to Central #4, where its locomotive is detached
                "key Space", "key Space", "wait 3", "show",
                "point Node:Semaphore:60:10", "click", "point Node:Track:30:7-35:7", "click",
                "key Space", "key Space", "wait 12", "show",
                "point train Os1001", "click", "button Detach", "show",
                // the locomotive west into the first shunting segment, reversed, then east through
                // Central #3 into the opposite one
                "point Node:Semaphore:30:7", "click", "point Node:Track:11:9-16:9", "click",
                "key Space", "key Space", "wait 8", "trains", "show",
                "point train Lo000", "click right",
                "point Node:Semaphore:16:9", "click", "point Node:Track:30:8-35:8", "click",
                "point Node:Track:50:11-55:11", "click",
                "key Space", "key Space", "wait 8", "trains", "show",
                // a shunting route back onto the occupied platform, the locomotive reversed, coupling
                "point Node:Semaphore:50:11", "click", "hold LeftControl", "wait 0.1",
                "point 3300 672", "click", "release LeftControl", "nodes Track:30:7",
                "point train Lo000", "click right", "show",
                "key Space", "key Space", "wait 6", "trains", "show",
                // the final run
                "point Node:Semaphore:35:7", "click", "point Node:Track:67:2-72:2", "click",
                "key Space", "key Space", "wait 8", "show", "wait 5", "show",
                "button Continue", "wait 1", "show");

            // Index k holds the text after the k-th "show" up to the next one, so shows[1] through
            // shows[14] match the fourteen snapshots and shows[0] is the text before the first.
            var shows = output.Split("> show\n");
            Assert.Contains("Create path for this train to its next station.", shows[1]);
            Assert.Contains("Good. The next station is in the opposite direction.", shows[2]);
            Assert.Contains("Nice. Train will depature according schedule.", shows[3]);
            Assert.Contains("Train arrived but late.", shows[4]);
            Assert.Contains("Send this train to next station according schedule.", shows[5]);
            Assert.Contains("Ok, now detach the locomotive", shows[6]);
            Assert.Contains("Send locomotive to the shunting segment.", shows[7]);
            Assert.Contains("Now send the locomotive to opposite shunting segemnt.", shows[8]);
            Assert.Contains("Now we needs to send this locomotive back to its train.", shows[9]);
            Assert.Contains("Once close enough, locomotive will automatically attach", shows[10]);
            Assert.Contains("Great, now send train to its final destination", shows[11]);
            Assert.Contains("Good! Now you can use shunting", shows[12]);
            // The completion dialog must not appear right after the final run; it only shows five
            // seconds later, in shows[13].
            Assert.DoesNotContain("Good job!", shows[12]);
            Assert.Contains("dialog: Good job!", shows[13]);
            Assert.Contains("level: level2", shows[14]);
            // After Continue the next level is loaded and no dialog is shown yet.
            Assert.DoesNotContain("dialog:", shows[14]);

            // These segments also run to the end of the output, so trains[3] covers the snapshot
            // taken after coupling.
            var trains = output.Split("> trains\n");
            Assert.Contains("Lo000: Node:Track:11:9-16:9", trains[1]);
            Assert.Contains("Lo000: Node:Track:50:11-55:11", trains[2]);
            // The Ctrl-click at 3300, 672 should leave the occupied platform segment in the
            // Shunting state.
            Assert.Contains("Node:Track:30:7-35:7: Shunting", output.After("nodes Track:30:7"));
            // Once coupled, the locomotive is no longer listed as its own train, and Os1001 stays
            // on the platform.
            Assert.DoesNotContain("Lo000", trains[3]);
            Assert.Contains("Os1001: Node:Track:30:7-35:7", trains[3]);
            Assert.DoesNotContain("Error", output);
        }
    }
}
