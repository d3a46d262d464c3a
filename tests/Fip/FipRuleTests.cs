/*
 * Checks the FIP rules more narrowly, mostly by calling the view, its services or the probe
 * controller directly rather than through the screen. They cover auto navigation after a capture,
 * rollback on close or probe loss, the answers given to user messages, and how zone results make a
 * verdict. This class shares the "Phone" collection with FipJobTests, so the two never run side by
 * side.
 */
using System;
using System.IO;
using System.Threading;
using Alnerix.Plugin.Mobile.TestFlow;
using Ralsanex.Fip.Models.Measures;
using Ralsanex.Fip.Models.Results;
using Ralsanex.Fip.Models.UserMessages;
using Ralsanex.Fip.Models.UserPreferences;
using Ralsanex.Fip.Simulation;
using Ralsanex.Fip.ViewModels.Controllers;
using Ralsanex.TestFlowMobile.SDK;
using Xunit;
using Verdict = Ralsanex.TestFlowMobile.SDK.Verdict;

namespace TestFlowMobile.Tests.Fip
{
    /// <summary>
    /// The rules the FIP jobs rest on: auto navigation, when a transaction commits or rolls back,
    /// the answers given for the host, and the verdict of an analysis.
    /// </summary>
    [Collection("Phone")]
    public class FipRuleTests
    {
        /// <summary>
        /// Never never moves on, Always moves on even after a fail, and OnlyOnPass moves on only
        /// after a pass.
        /// </summary>
        [Theory]
        [InlineData(AutoNavigateType.Never, Verdict.Pass, false)]
        [InlineData(AutoNavigateType.Always, Verdict.Fail, true)]
        [InlineData(AutoNavigateType.OnlyOnPass, Verdict.Fail, false)]
        [InlineData(AutoNavigateType.OnlyOnPass, Verdict.Pass, true)]
        public void CaptureOnAMeasuredTestGoesToTheNextTestAsThePreferenceSays(AutoNavigateType navigate, Verdict verdict, bool goesToNext)
        {
            using (var host = new FipHost().Start())
            {
                host.Connect();
                host.Phone.Run("tap \"Capture\"");
                host.WaitFor("Pass");
                host.Container.Get<IUserPreferencesStorage>().ChangeAutoNavigateType((int)navigate);
                // The preference and the verdict are overwritten after the real capture, so
                // ValidateCapture decides on these values rather than the measured ones.
                host.TestProperties.Results.Verdict = verdict;

                // The cast relies on the extension's view also implementing the FIP callback.
                var callback = (ITestFlowFipCallback)host.View;
                callback.ValidateCapture();

                Assert.Equal(goesToNext, host.Transactions.Contains("next"));
                host.Container.Get<IUserPreferencesStorage>().ChangeAutoNavigateType((int)AutoNavigateType.Never);
            }
        }

        [Fact]
        public void TestClosedWithoutASavedFileIsRolledBack()
        {
            using (var host = new FipHost().Start())
            {
                host.WaitFor("Probes available");
                var view = (FipTestFlowTestView)host.View;

                // A transaction with no saved file is in progress; closing the test then rolls it
                // back instead of committing, and the view leaves the transaction.
                view.StartTestTransaction();
                Assert.Equal(CompletionStatus.InProgress, host.TestProperties.Results.CompletionStatus);
                view.CloseTest();

                Assert.Equal(new[] { "begin", "rollback" }, host.Transactions);
                Assert.False(view.IsInTransaction());
            }
        }

        [Fact]
        public void ProbeLostDuringATestCancelsItAndRollsBack()
        {
            var folder = Path.Combine(Path.GetTempPath(), "fip-probe-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "FipProbe", "endface.png"), Path.Combine(folder, "endface.png"));
            // Points the simulated probe at a private copy of its image before Start, so deleting
            // that folder later takes the probe away. The variable is process-wide, so the finally
            // clears it for later tests.
            Environment.SetEnvironmentVariable(SimulatedProbe.DataFolderVariable, folder);
            try
            {
                using (var host = new FipHost().Start())
                {
                    host.Connect();
                    ((FipTestFlowTestView)host.View).StartTestTransaction();

                    Directory.Delete(folder, true);
                    // Losing the probe during a test aborts it and rolls the transaction back.
                    host.WaitFor("No probe detected");

                    Assert.Equal(CompletionStatus.Aborted, host.TestProperties.Results.CompletionStatus);
                    Assert.Equal(new[] { "begin", "rollback" }, host.Transactions);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable(SimulatedProbe.DataFolderVariable, null);
            }
        }

        [Theory]
        [InlineData(UserMessageType.Countdown, MessageType.No)]
        [InlineData(UserMessageType.SoftwareUpdateMinor, MessageType.Yes)]
        [InlineData(UserMessageType.Toast, MessageType.Ok)]
        public void MessagesAreAnsweredForTheHost(UserMessageType messageType, MessageType expected)
        {
            using (var host = new FipHost().Start())
            {
                host.WaitFor("Probes available");
                var answered = new ManualResetEventSlim();
                var answer = MessageType.None;

                // The handler answers by itself: No to a countdown, Yes to a minor update and Ok
                // to a toast. Only the toast reaches the host, as a toast. The answer may come on
                // another thread, so the test waits on an event for up to 5 seconds.
                host.Container.Get<IUserMessageHandler>().SetMessage(messageType, a => { answer = a; answered.Set(); });

                Assert.True(answered.Wait(5000));
                Assert.Equal(expected, answer);
                Assert.Equal(messageType == UserMessageType.Toast, host.Toasts.Count == 1);
            }
        }

        [Fact]
        public void VerdictPassesOnlyWhenEveryZonePasses()
        {
            // A category with 0 imperfections passes and one with 3 fails.
            ImperfectionResult Count(bool pass) => new ImperfectionResult { Count = pass ? 0 : 3, Pass = pass };
            ZoneResult Zone(bool scratchesPass, bool defectsPass) => new ZoneResult { Scratches = new[] { Count(scratchesPass) }, Defects = new[] { Count(defectsPass) } };

            Assert.Equal(Ralsanex.Fip.Models.Measures.Verdict.Pass, ProbeController.GetVerdict(new MeasureResult { Zones = new[] { Zone(true, true), Zone(true, true) } }));
            // One failing category in any zone makes the whole result fail.
            Assert.Equal(Ralsanex.Fip.Models.Measures.Verdict.Fail, ProbeController.GetVerdict(new MeasureResult { Zones = new[] { Zone(true, true), Zone(true, false) } }));
            // An analysis error with no zones gives Inconclusive rather than Pass or Fail.
            Assert.Equal(Ralsanex.Fip.Models.Measures.Verdict.Inconclusive, ProbeController.GetVerdict(new MeasureResult { AnalysisError = true, Zones = new ZoneResult[0] }));
        }
    }
}
