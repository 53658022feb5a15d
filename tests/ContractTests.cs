using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Contracts are drawn at random, so these tests read the contract numbers and stations from
    /// the screen.
    /// </summary>
    public class ContractTests
    {
        private const string OnDebug = "load debug\nbutton Continue\nwait 1";

        // The fastest speed, chosen for each stretch of waiting.
        private const string Faster = "button TimeFaster\nwait 20";

        private static string[] Prototypes(string trains)
        {
            return Regex.Matches(trains, @"Fr(\d{3})0: ").Select(match => match.Groups[1].Value).ToArray();
        }

        /// <summary>
        /// The first tutorial's welcome dialog is still open, so the clock stands; a new contract
        /// may still be drawn in the first frame (one chance in 160), besides the two given.
        /// </summary>
        [Fact]
        public void DebugStartsWithTwoContractsAndTheirPrototypesShowsThemAndOffersMoreLater()
        {
            var output = Play.Run("load debug", "wait 0.1", "trains", "show", "button OpenContract", "show",
                "button Continue", Faster, Faster, Faster, Faster, "trains");

            var atStart = Prototypes(output.After("trains", 1));
            Assert.InRange(atStart.Length, 2, 3);
            var shown = Regex.Match(output.After("show", 1), @"contract info: Contract #(\d{3})").Groups[1].Value;
            Assert.Equal(atStart[0], shown);
            var details = output.After("show", 2);
            Assert.Contains("contract details: #" + shown + ", Freight train, Max speed: 80 km/h", details);
            Assert.InRange(Regex.Matches(details, "passing|stops for 1 min").Count, 2, 3);
            Assert.True(Prototypes(output.After("trains", 2)).Length > atStart.Length);
        }

        [Fact]
        public void RejectingAContractTakesItsPrototypeOffTheBoard()
        {
            var output = Play.Run(OnDebug, "trains", "show", "button RejectContract", "show", "trains",
                "button OpenContract", "button Reject", "show", "trains");

            var first = Regex.Match(output.After("show", 1), @"Contract #(\d{3})").Groups[1].Value;
            var second = Regex.Match(output.After("show", 2), @"Contract #(\d{3})").Groups[1].Value;
            Assert.Contains("Fr" + first + "0:", output.After("trains", 1));
            Assert.Contains("Fr" + second + "0:", output.After("trains", 1));
            Assert.NotEqual(first, second);
            Assert.DoesNotContain("Fr" + first + "0:", output.After("trains", 2));
            Assert.Contains("Fr" + second + "0:", output.After("trains", 2));
            Assert.DoesNotContain("#" + second, output.After("show", 3));
            Assert.DoesNotContain("Fr" + second + "0:", output.After("trains", 3));
        }

        /// <summary>
        /// Eastbound trains take the upper line (platforms 2), westbound ones the lower line
        /// (platforms 1); every section is routed ahead of them. Once they have set off, the
        /// contracts still waiting at their first platform are rejected as they come, so that the
        /// copies find their platform free. A script reload on the way keeps the copies coming.
        /// </summary>
        [Fact]
        public void APrototypeThatLeavesTheBoardIsFollowedByItsCopiesEvenAcrossAReload()
        {
            var routes = new[]
            {
                "Semaphore:4:1", "Track:10:1-15:1", "Semaphore:15:1", "Track:21:1-26:1",
                "Semaphore:26:1", "Track:32:1-37:1", "Semaphore:37:1", "Track:43:1-48:1",
                "Semaphore:43:0", "Track:32:0-37:0", "Semaphore:32:0", "Track:21:0-26:0",
                "Semaphore:21:0", "Track:10:0-15:0", "Semaphore:10:0", "Track:0:0-4:0"
            }.Select(node => "point Node:" + node + "\nclick");
            var rejecting = Enumerable.Repeat("button TimeFaster\nwait 2\nbutton RejectContract\nbutton RejectContract", 12);

            var output = Play.Run(new[] { OnDebug, "trains" }.Concat(routes)
                .Concat(new[] { "reload", "button TimeFaster\nwait 8", "button TimeFaster\nwait 8" }).Concat(rejecting)
                .Concat(new[] { "trains" }).ToArray());

            var copy = Regex.Match(output.After("trains"), @"Fr(\d{3})[1-5]: ");
            Assert.True(copy.Success, "no copy of a prototype on the board");
            Assert.Contains(copy.Groups[1].Value, Prototypes(output.After("trains", 1)));
            Assert.DoesNotContain("Fr" + copy.Groups[1].Value + "0:", output.After("trains"));
        }

        [Fact]
        public void CampaignPrototypeSetsOffFromTheBoughtPlatformChosenInTheDetails()
        {
            var upperPlatforms = new Dictionary<string, string>
            {
                ["West Border"] = "Node:Track:0:1-4:1", ["Alder"] = "Node:Track:13:1-18:1", ["Birch"] = "Node:Track:27:1-32:1",
                ["Cedar"] = "Node:Track:41:1-46:1", ["East Border"] = "Node:Track:55:1-60:1"
            };
            var buyUpperPlatforms = upperPlatforms.Values.Select(track => "point " + track + "\nclick");

            var output = Play.Run(new[] { "load campaign", "button Continue", "wait 1", "button OpenContract", "show", "button Buy" }
                .Concat(buyUpperPlatforms)
                .Concat(new[] { "button Buy", "show", "button Track1", "button Track2", "wait 1", "trains" }).ToArray());

            var before = output.After("show", 1);
            Assert.Contains("spawn from: Track1(not bought) Track2(not bought)", before);
            Assert.Contains("Trains to dispatch: 0", before);
            Assert.Contains("spawn from: Track1(not bought) Track2\n", output.After("show"));
            Assert.Contains("Button Track1 is not interactable", output.After("button Track1"));
            var number = Regex.Match(before, @"contract details: #(\d{3})").Groups[1].Value;
            var origin = Regex.Match(before, @"\n  (.+?)  ").Groups[1].Value;
            Assert.Contains($"Fr{number}0: {upperPlatforms[origin]} at", output.After("trains"));
        }
    }
}
