/*
 * End-to-end tests of the FIP plug-in, each on a fresh FipHost, connecting the simulated probe
 * where needed. They drive the phone by visible text or by the item numbers it prints (such as
 * "toggle 11" or "pick 5 ..."), then check the screen, the test results and the recorded
 * transactions. The "Phone" collection, shared with FipRuleTests, keeps xUnit from running these
 * tests side by side, which matters because FipHost holds the running host in a static field.
 * Tests that change the auto-navigate preference reset it to Never at the end, since the
 * preference outlives the host.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Alnerix.Plugin.Mobile.TestFlow;
using FipMobile.Droid.Repositories;
using Ralsanex.Fip.Models.UserPreferences;
using Ralsanex.TestFlowMobile.SDK;
using Xunit;

namespace TestFlowMobile.Tests.Fip
{
    /// <summary>
    /// The jobs of the FIP plug-in, run from the extension the host creates, on the phone stand-in.
    /// </summary>
    [Collection("Phone")]
    public class FipJobTests
    {
        [Fact]
        public void ProbeIsListedConnectedControlledAndACaptureIsAnalysedSavedAndCommitted()
        {
            using (var host = new FipHost().Start())
            {
                host.Connect();
                // The live image comes from the simulated probe's endface picture.
                Assert.Contains("FipProbe/endface.png", host.WaitFor("[image /"));
                // The down-arrow button opens the probe controls, where item 11 is the auto-center
                // switch; its icon changes when it is switched on.
                host.Phone.Run("tap \"\u25BC\"");
                host.WaitFor("Auto center");
                host.Phone.Run("toggle 11");
                host.WaitFor("autoCenterOn.png");

                host.Phone.Run("tap \"Capture\"");
                host.WaitFor("Pass");

                var results = host.TestProperties.Results;
                Assert.Equal(Verdict.Pass, results.Verdict);
                Assert.Equal(CompletionStatus.Completed, results.CompletionStatus);
                // Single throws unless the capture produced exactly one file.
                var file = results.Files.Single().FilePath;
                Assert.StartsWith(host.Workspace, file);
                Assert.EndsWith(".alnerix2", file);
                Assert.True(File.Exists(file));
                // One capture gives exactly one begin followed by one commit.
                Assert.Equal(new[] { "begin", "commit" }, host.Transactions);
            }
        }

        [Theory]
        [InlineData(AutoNavigateType.Always, new[] { "begin", "commit", "next", "begin", "commit" })]
        [InlineData(AutoNavigateType.Never, new[] { "begin", "commit", "begin", "commit" })]
        public void AutoCaptureCapturesByItselfAndTheNextCaptureNavigatesAsThePreferenceSays(AutoNavigateType navigate, string[] transactions)
        {
            using (var host = new FipHost().Start())
            {
                // Set before Connect so that it already holds when the first automatic capture
                // validates.
                host.Container.Get<IUserPreferencesStorage>().ChangeAutoNavigateType((int)navigate);
                host.Connect();
                host.Phone.Run("tap \"\u25BC\"");
                host.WaitFor("Auto capture");
                // Item 17 is the auto-capture switch. Once it is on, captures happen without
                // tapping Capture.
                host.Phone.Run("toggle 17");
                host.WaitFor("autoCaptureOn.png");

                host.WaitFor("Pass");
                var until = DateTime.UtcNow.AddSeconds(30);
                // Waits up to 30 seconds for a second commit, that is, a second automatic capture.
                while (host.Transactions.ToArray().Count(t => t == "commit") < 2 && DateTime.UtcNow < until)
                    Thread.Sleep(200);

                // Only the first entries are compared, because auto capture can keep adding
                // transactions. With Always, "next" sits between the two captures; GoToNextTest
                // returns false, so the view stays and captures again.
                Assert.Equal(transactions, host.Transactions.ToArray().Take(transactions.Length));
                host.Container.Get<IUserPreferencesStorage>().ChangeAutoNavigateType((int)AutoNavigateType.Never);
            }
        }

        [Fact]
        public void TestAgainFromTheLiveVideoReplacesTheResultInTheSameFile()
        {
            using (var host = new FipHost().Start())
            {
                host.Connect();
                host.Phone.Run("tap \"Capture\"");
                host.WaitFor("Pass");
                var first = host.TestProperties.Results.Files.Single().FilePath;

                host.Phone.Run("wait 1");
                host.Phone.Run("tap \"Live video\"");
                host.WaitFor("[Capture]");
                host.Phone.Run("tap \"Capture\"");
                host.WaitFor("Pass");

                // Capturing again after Live video opens and commits a second transaction, but
                // writes to the same path, and Files still holds a single entry.
                Assert.Equal(first, host.TestProperties.Results.Files.Single().FilePath);
                Assert.Equal(new[] { "begin", "commit", "begin", "commit" }, host.Transactions);
            }
        }

        [Fact]
        public void ReenteringATestShowsItsSavedResult()
        {
            using (var host = new FipHost().Start())
            {
                host.Connect();
                host.Phone.Run("tap \"Capture\"");
                host.WaitFor("Pass");

                // The new view must connect again. Its Measurement tab then shows Pass with a png
                // image, which this view never captured.
                host.ReenterTest();
                host.Connect();
                host.Phone.Run("wait 1");
                host.Phone.Run("tap \"Measurement\"");

                Assert.Contains(".png]", host.WaitFor("Pass"));
            }
        }

        [Fact]
        public void IdentificationPageShowsTheJobAndTestIdentifiers()
        {
            using (var host = new FipHost().Start())
            {
                host.WaitFor("Probes available");
                host.Phone.Run("tap \"Identification\"");

                var screen = host.WaitFor("== Identification ==");
                // These are the identifiers FipHost's constructor gives the job (Site = North) and
                // the test (Fiber = 12).
                Assert.Contains("Site", screen);
                Assert.Contains("North", screen);
                Assert.Contains("12", screen);

                host.Phone.Run("tap \"Close\"");
                host.WaitFor("Probes available");
            }
        }

        [Fact]
        public void AnalysisConfigurationPageShowsItsSettingsAndKeepsThem()
        {
            using (var host = new FipHost().Start())
            {
                host.WaitFor("Probes available");
                host.Phone.Run("tap \"Test configurations\"");
                host.WaitFor("== Test configurations ==");
                host.Phone.Run("tap \"Single fiber\"");
                Assert.Contains("Polarity expected", host.WaitFor("Continuity analysis"));
                // Switches the fiber arrangement from single row to two rows, then turns on item
                // 29 of the analysis configuration.
                host.Phone.Run("tap \"Single row\"");
                host.WaitFor("== Fiber arrangement ==");
                host.Phone.Run("tap \"Two rows\"");
                host.Phone.Run("tap \"Close\"");
                host.WaitFor("== Analysis configuration ==");
                host.Phone.Run("toggle 29");
                host.Phone.Run("tap \"Close\"");
                host.WaitFor("== Test configurations ==");

                host.Phone.Run("tap \"Single fiber\"");
                var screen = host.WaitFor("Continuity analysis");
                Assert.Contains("Two rows", screen);
                // The expected text puts the switch, item 29, directly below item 28, the
                // Continuity analysis label, so this checks that this particular switch stayed on.
                Assert.Contains("28 Continuity analysis\n 29 [switch on]", screen);
            }
        }

        [Fact]
        public void PreferencesPageKeepsTheAutoNavigateChoice()
        {
            using (var host = new FipHost().Start())
            {
                host.WaitFor("Probes available");
                host.Phone.Run("tap \"User preferences\"");
                host.WaitFor("[picker Auto navigate]");
                // Item 5 is the Auto navigate picker.
                host.Phone.Run("pick 5 Navigate only on pass");
                host.Phone.Run("tap \"Close\"");
                host.WaitFor("Probes available");

                // A new storage over the Android preferences repository reads what was saved, not
                // the model held by the container.
                var stored = new UserPreferencesStorage(new PreferencesRepositoryAndroid());
                stored.Load(new UserPreferencesModel());
                Assert.Equal(AutoNavigateType.OnlyOnPass, stored.UserPreferencesModel.AutoNavigateType);
                host.Container.Get<IUserPreferencesStorage>().ChangeAutoNavigateType((int)AutoNavigateType.Never);
            }
        }
    }
}
