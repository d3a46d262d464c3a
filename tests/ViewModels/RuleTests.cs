/*
 * Checks rules of the view models through the shared ViewModelsHost: stepping between the tests of
 * an open job, the page and modal back stacks, the download error banner texts, the upload banner
 * and one checked job at a time. xUnit builds a new instance for each test, so the constructor
 * signs the host's own user in before every test. Dispose hands the job manager back to the
 * fixture's user afterwards. The tests run the commands the pages use and wait with WaitUntil
 * wherever background work completes the change.
 */
using System;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels;
using Ralsanex.TestFlowNG.ViewModels.Common;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNG.ViewModels.Tests;
using Ralsanex.TestFlow.JobManager.Definitions.EventArguments;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Services;
using Ralsanex.TestFlowNGMobile.MobileResources;
using TestFlowMobile.Tests.JobManager;
using Xunit;

namespace TestFlowMobile.Tests.ViewModels
{
    /// <summary>Rules the jobs rest on: moving between tests, sync error texts, the upload banner, one checked job.</summary>
    [Collection("JobManager")]
    public class RuleTests : IDisposable
    {
        private readonly ViewModelsHost host;

        /// <summary>
        /// For creates the host only once and after that just resets its scripted dialogs, so jobs
        /// listed by one test are still there in the next.
        /// </summary>
        public RuleTests(JobManagerFixture fixture)
        {
            host = ViewModelsHost.For(fixture);
            host.SignIn();
        }

        public void Dispose() => host.Release();

        [Fact]
        public void PreviousAndNextTestStopAtTheEndsOfTheCategory()
        {
            // CreateJobFromTemplate returns the first listed job with the given name, so each test
            // uses a name of its own.
            var job = host.CreateJobFromTemplate("Feeder 40");
            var list = host.OpenJob(job);
            host.AddTests(list, "Fiber", "F01", "F03");
            ViewModelsHost.WaitUntil(() => list.Headers.Items.Count == 2, "grid refreshed");
            var first = ((TestLineViewModel)list.Lines.AddItem(0)).Tests.Single(t => t.TestName == "Power level");
            // Items 1 and 2 are added as well, so the three identifiers F01..F03 each have a line,
            // and item 2 is read back below for the last test.
            for (var i = 1; i < 3; i++)
                list.Lines.AddItem(i);

            // As the test extension page does when it starts a test (JobViewModel.InitializeTest).
            job.JobViewModelsContainer.SetCurrentTest(first.TestIdentifierGuid, first.TestCategoryGuid);
            var previous = job.GetPreviousTestCommand();
            var next = job.GetNextTestCommand();
            // With F01 current there is nothing before it in the category, while F02 follows it.
            Assert.False(previous.CanExecute(null));
            Assert.True(next.CanExecute(null));

            next.Execute(null);
            ViewModelsHost.WaitUntil(() => host.States.CurrentTest != null, "next test chosen");
            Assert.Equal("F02", job.Job.TestIdentifiers.Single(i => i.ObjectUniqueIdentifier == host.States.CurrentTest.TestIdentifierGuid).AggregatedIdentifier);
            Assert.Equal(ApplicationStates.Page.InJobExtension, host.States.SelectedPage);

            var last = ((TestLineViewModel)list.Lines.AddItem(2)).Tests.Single(t => t.TestName == "Power level");
            job.JobViewModelsContainer.SetCurrentTest(last.TestIdentifierGuid, last.TestCategoryGuid);
            Assert.True(previous.CanExecute(null));
            Assert.False(next.CanExecute(null));
            // The override forces CanExecute to false even where the position allows the step, as
            // the next assert shows for previous, which was true just above.
            next.SetCanExecuteOverride(false);
            previous.SetCanExecuteOverride(false);
            Assert.False(previous.CanExecute(null));
            previous.SetCanExecuteOverride(true);
            next.SetCanExecuteOverride(true);
        }

        [Fact]
        public void BackLeavesTheTopPageWhenItIsAlsoLowerInTheStack()
        {
            // Settings, Support, then Settings again from the side menu.
            var states = new ApplicationStates();
            states.PushPage(ApplicationStates.Page.Settings);
            states.PushPage(ApplicationStates.Page.Support);
            states.PushPage(ApplicationStates.Page.Settings);
            // Pushing Settings again adds a second entry rather than moving the first one, and the
            // pop removes only the top entry, so the earlier Settings stays below Support above
            // the JobList root.
            Assert.Equal(ApplicationStates.Page.Settings, states.PopPage());
            Assert.Equal(new[] { ApplicationStates.Page.JobList, ApplicationStates.Page.Settings, ApplicationStates.Page.Support }, states.GetPages());

            states.PushModalPage(ApplicationStates.ModalPage.JobComments);
            states.PushModalPage(ApplicationStates.ModalPage.JobProperties);
            states.PushModalPage(ApplicationStates.ModalPage.JobComments);
            // Modal pages keep the same rule: after the pop, JobProperties is shown, not the
            // earlier JobComments.
            states.PopModalPage();
            Assert.Equal(ApplicationStates.ModalPage.JobProperties, states.SelectedModalPage);
        }

        [Theory]
        [InlineData(ErrorResponseCodes.DiskFull, "Feeder 9", "MSG_LOCAL_FULLDISK_WITH_JOB_NAME")]
        [InlineData(ErrorResponseCodes.DiskFull, "", "MSG_LOCAL_FULLDISK_NO_JOB_NAME")]
        [InlineData(ErrorResponseCodes.DownloadProtocolError, "", "MSG_FAILED_TODOWNLOAD_JOB_UNSUPPORTEDPROTOCOL_DATAFORMAT_CONTACTEXFO")]
        [InlineData(ErrorResponseCodes.DownloadFailed, "Feeder 9", "MSG_FAILED_TODOWNLOAD_ERROR_CONTACTEXFO_WITHJOBNAME")]
        public void DownloadErrorsGetTheirBannerText(ErrorResponseCodes code, string jobName, string resourceKey)
        {
            var banner = host.Get<SynchronizationStatusViewModel>();
            var error = new TestFlowDownloadException("failed", code) { JobName = jobName };
            banner.ServiceDownloadException(new ExceptionEventArgs<TestFlowDownloadException>(error));
            var text = ResourceTestFlowMobile.ResourceManager.GetString(resourceKey);
            // Only the full-disk-with-name text takes the job name alone as its single argument.
            // Every other key is formatted with the numeric code first and then the name. For
            // example, DownloadFailed with "Feeder 9" gives string.Format(text,
            // (int)DownloadFailed, "Feeder 9"), and the full disk with no name still passes the
            // code and "".
            Assert.Equal(resourceKey == "MSG_LOCAL_FULLDISK_WITH_JOB_NAME" ? string.Format(text, jobName) : string.Format(text, (int)code, jobName), banner.LastSyncMessage);
            Assert.True(banner.IsExceptionOccured);
        }

        [Fact]
        public void UploadOfTheLastResultIsNotHeldWhileTheBannerShowsItDone()
        {
            var banner = host.Jobs().ResultFileUploadProgress;
            var progress = ResultFileUploadProgressService.Instance;

            // As 020's JobDownloadUploadService hands on the job manager's report, from the upload.
            progress.UploadProgressData = new JobResultFileUploadProgressEventArgs("Feeder 43", 1, 1);

            // The flag is set as soon as the data arrives with 1, 1, which the banner shows as
            // 1.0. Only later work clears it, and the wait checks for that.
            Assert.True(progress.IsUploadInprogress);
            Assert.Equal(1.0F, banner.PercentCompleted);
            ViewModelsHost.WaitUntil(() => !progress.IsUploadInprogress, "banner cleared");
        }

        [Fact]
        public void CheckingAJobUnchecksTheOther()
        {
            var first = host.CreateJobFromTemplate("Feeder 41");
            var second = host.CreateJobFromTemplate("Feeder 42");
            host.Check(first);
            host.Check(second);
            // Checking the second job clears the first, so GetCheckedJobs holds just the second.
            Assert.False(first.IsChecked);
            Assert.Equal(new[] { second }, host.Get<JobsViewModel>().GetCheckedJobs());
            // Executing SelectCommand on the job that is already checked unchecks it, which leaves
            // no job checked.
            second.SelectCommand.Execute(null);
            ViewModelsHost.WaitUntil(() => host.Get<JobsViewModel>().CheckedCount == 0, "none checked");
        }
    }
}
