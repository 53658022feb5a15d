/*
 * Checks the ConvertTo button in a train's details: it is off for Os5211, and it opens Os2621 once
 * Os1811 has reached its last station and turned into it.
 */
using Xunit;

namespace Tests
{
    public class TrainInfoTests
    {
        [Fact]
        public void TheConversionButtonOpensTheFollowUpServiceOnceItRunsAndIsOffWithoutOne()
        {
            var output = Play.Run("button Skip", "button Continue", "key Space", "key Space", "wait 20",
                "point train Os5211", "click", "button ConvertTo",
                "point train Os1811", "click", "button ConvertTo", "show",
                "point Node:Semaphore:5:10", "click", "point Node:Track:30:10-35:10", "click", "point 3000 1400", "click right",
                "wait 25", "button ConvertTo", "show");

            // The overload with a count reads only the first press, the one made with Os5211
            // selected.
            Assert.Contains("Button ConvertTo is not enabled", output.After("button ConvertTo", 1));
            Assert.Contains("train details: Os1811", output.After("show", 1));
            Assert.Contains("Train will change to <b>Os2621</b> in the last station.", output.After("show", 1));
            Assert.Contains("train details: Os2621, 0 / 100 km/h, stopped at station", output.After("show", 2));
        }
    }
}
