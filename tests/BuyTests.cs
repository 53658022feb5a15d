/*
 * Buys the platforms 1 of West Border and Alder by script and checks the node states and the clock
 * shown before and after the purchase.
 */
using Xunit;

namespace Tests
{
    public class BuyTests
    {
        [Fact]
        public void BuyingTwoPlatformsWithTheClockStoppedLeavesThemActiveWithTheirSignals()
        {
            // The first Buy comes before any save is loaded and must be refused. The second opens
            // buying and the third ends it.
            var output = Play.Run("button Buy", "load campaign", "button Continue", "wait 1",
                "button Buy", "show", "nodes :0",
                "point Node:Track:0:0-4:0", "click", "point Node:Track:13:0-18:0", "click", "wait 1", "show",
                "button Buy", "wait 1", "show", "nodes :0");

            Assert.Contains("Button Buy is not interactable", output.After("button Buy", 1));
            var offered = output.After("nodes :0", 1);
            Assert.Contains("Node:Track:0:0-4:0: Free, active, PossibleToBuy", offered);
            Assert.Contains("Node:Track:55:0-60:0: Free, active, PossibleToBuy", offered);
            // The clock shows x0 while buying and does not change over the wait. Once buying ends,
            // it shows x1.
            Assert.Contains(" x0", output.After("show", 1));
            Assert.Equal(output.After("show", 1), output.After("show", 2));
            Assert.Contains(" x1", output.After("show", 3));
            var bought = output.After("nodes :0", 2);
            foreach (var node in new[] { "Sink:0:0", "Track:0:0-4:0", "Semaphore:4:0", "Semaphore:13:0", "Track:13:0-18:0", "Semaphore:18:0" })
            {
                Assert.Contains("Node:" + node + ": Free, active", bought);
            }

            // Birch's platform was not bought, so it stays inactive.
            Assert.Contains("Node:Track:27:0-32:0: Free, not active, Normal", bought);
            Assert.Contains("Node:Semaphore:27:0: Free, not active", bought);
        }
    }
}
