/*
 * Runs the app's job workflows end to end through a ViewModelsHost built on the shared
 * JobManagerFixture. The workflows are creating jobs from a template, adding tests by identifier
 * range, toggling a task's verdict, test and job comments, job properties and predefined values,
 * attachments, and duplicating, deleting and completing jobs. Each test signs in through the
 * constructor and releases the host in Dispose. Commands finish asynchronously, so each step is
 * followed by ViewModelsHost.WaitUntil with a condition and a label. The conditions check sync
 * status, the selected page or popup, the job's model, the host's recorded device requests and
 * dialogs, or the host's server-side copy of the job.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels;
using Ralsanex.TestFlowNG.ViewModels.Attachments;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Comments;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNG.ViewModels.Tests;
using Ralsanex.TestFlowNGMobile.App.Converters;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using TestFlowMobile.Tests.JobManager;
using Xunit;

namespace TestFlowMobile.Tests.ViewModels
{
    /// <summary>The job list and the job operations, driven through 019's view models and commands.</summary>
    [Collection("JobManager")]
    public class JobTests : IDisposable
    {
        /// <summary>
        /// One host for each test instance, created from the collection's shared fixture and
        /// released in Dispose.
        /// </summary>
        private readonly ViewModelsHost host;

        /// <summary>
        /// xUnit passes in the JobManagerFixture shared by the "JobManager" collection; tests in
        /// one collection do not run in parallel.
        /// </summary>
        public JobTests(JobManagerFixture fixture)
        {
            host = ViewModelsHost.For(fixture);
            host.SignIn();
        }

        public void Dispose() => host.Release();

        [Fact]
        public void JobIsCreatedFromTemplateAndListedAfterSync()
        {
            // Creating from the template leaves no modal page open; the job appears in the list
            // once its upload reports Synced.
            var job = host.CreateJobFromTemplate("Feeder 12");
            Assert.Equal("Northfield Networks", job.Model.Company);
            Assert.Equal(ApplicationStates.ModalPage.None, host.States.SelectedModalPage);
            ViewModelsHost.WaitUntil(() => job.SyncStatus == SyncStatus.Synced, "job uploaded");
            Assert.Contains(host.Get<JobsViewModel>().Jobs, j => j.JobName == "Feeder 12");
        }

        [Fact]
        public void TestsAreAddedWithIdentifiersAndShownInTheGrid()
        {
            var job = host.CreateJobFromTemplate("Feeder 13");
            var list = host.OpenJob(job);
            Assert.Equal("Feeder 13", list.Title);
            Assert.Empty(list.Headers.Items);

            // The range F01 to F03 gives three identifiers, F01, F02 and F03; with two test kinds
            // in the template that is 3 × 2 = 6 tests.
            host.AddTests(list, "Fiber", "F01", "F03");
            ViewModelsHost.WaitUntil(() => job.Job.TestIdentifiers.Count == 3, "identifiers added");
            Assert.Equal(6, job.Job.Tests.Count());
            // The grid shows one header per test kind, so two, and it is waited on separately from
            // the identifiers.
            ViewModelsHost.WaitUntil(() => list.Headers.Items.Count == 2, "grid refreshed");
            Assert.Equal(new[] { "Clean connectors", "Power level" }, list.Headers.Items.Select(h => h.TestName).OrderBy(n => n));
            // The rows are read by index through Line and come in identifier order.
            Assert.Equal(new[] { "F01", "F02", "F03" }, Enumerable.Range(0, 3).Select(i => Line(list, i).AggregatedIdentifier));
            host.CloseJob(list);
        }

        [Fact]
        public void JobFromTemplateKeepsTheIdentifiersTyped()
        {
            // Identifiers typed at creation are kept in RowNr order; the server copy, read after
            // the upload, holds the same 2 identifiers and 2 × 2 = 4 tests.
            var job = host.CreateJobFromTemplate("Feeder 22", "D01", "D02");
            var list = host.OpenJob(job);
            Assert.Equal(new[] { "D01", "D02" }, job.Job.TestIdentifiers.OrderBy(i => i.RowNr).Select(i => i.AggregatedIdentifier));
            // One test per identifier in each of the template's two categories.
            Assert.Equal(4, job.Job.Tests.Count());
            ViewModelsHost.WaitUntil(() => job.SyncStatus == SyncStatus.Synced, "job uploaded");
            var stored = host.ServerJob(job.JobGuid);
            Assert.Equal(2, ((JArray)stored["testIdentifiers"]).Count);
            Assert.Equal(4, ((JArray)stored["tests"]).Count);
            host.CloseJob(list);
        }

        [Fact]
        public void TwoStateTaskVerdictTogglesOnTapAndCommentIsKept()
        {
            // The host's position is set before the job is created; later the map request is
            // expected at these coordinates, as "map 45.5 -73.6".
            var here = host.Get<Geolocation>();
            here.Lat = "45.5";
            here.Long = "-73.6";
            var job = host.CreateJobFromTemplate("Feeder 14");
            var list = host.OpenJob(job);
            // A range of F01 to F01 gives one identifier and so one line with two tests.
            host.AddTests(list, "Fiber", "F01", "F01");
            ViewModelsHost.WaitUntil(() => list.Headers.Items.Count == 2, "grid refreshed");
            var task = Line(list, 0).Tests.Single(t => t.TestName == "Clean connectors");

            // On this two-state task, running the extension command moves the verdict from None to
            // Success, and running it again moves it back, without leaving the identifier summary
            // page.
            task.OpenTestExtensionCommand.Execute(task);
            ViewModelsHost.WaitUntil(() => task.Verdict == TestVerdict.Success, "task done");
            // The cell's icon, as 003's test cell binds it.
            Assert.Equal("ic_tfm_done.png", new VerdictToImageConverter().Convert(task, typeof(Xamarin.Forms.ImageSource), null, CultureInfo.InvariantCulture));
            task.OpenTestExtensionCommand.Execute(task);
            ViewModelsHost.WaitUntil(() => task.Verdict == TestVerdict.None, "task undone");
            Assert.Equal(ApplicationStates.Page.IdentifierSummary, host.States.SelectedPage);
            // The map is opened only after the verdict change has been uploaded.
            ViewModelsHost.WaitUntil(() => job.SyncStatus == SyncStatus.Synced, "verdict uploaded");
            host.Get<OpenMapCommand>().Execute(task);
            ViewModelsHost.WaitUntil(() => host.Device.Requests.Contains("map 45.5 -73.6"), "map opened at the test's place");

            // The comment command opens the test comments modal page; closing it saves the free
            // text to the test.
            task.EditTestCommentCommand.Execute(task);
            ViewModelsHost.WaitUntil(() => host.States.SelectedModalPage == ApplicationStates.ModalPage.TestComments, "comment page");
            var comments = host.Get<TestCommentsViewModel>();
            comments.FreeTextComment = "Dust cap missing";
            comments.CloseCommand.Execute(null);
            ViewModelsHost.WaitUntil(() => task.HasComments, "test comment saved");
            // The test is looked up by the task's id in the job model, so this checks what was
            // stored and not only the cell's HasComments flag.
            Assert.Equal("Dust cap missing", job.Job.Tests.Single(t => t.ObjectUniqueIdentifier == task.TestObjectUniqueIdentifier).Comment.Comment);
            host.CloseJob(list);
        }

        [Fact]
        public void JobCommentIsSavedFromTheJobList()
        {
            var job = host.CreateJobFromTemplate("Feeder 15");
            // Check selects the job, and the job list commands below act on the checked job.
            host.Check(job);
            host.Get<JobsViewModel>().EditJobComment.Execute(null);
            ViewModelsHost.WaitUntil(() => host.States.SelectedModalPage == ApplicationStates.ModalPage.JobComments, "comment page");
            var comments = host.Get<JobCommentsViewModel>();
            // Only the template's predefined comments of the "job" category are offered, after a blank one.
            Assert.Equal(new[] { string.Empty, "Cabinet locked" }, comments.PredefinedCommentList.Select(c => c.Comment));
            // Last is the one non-blank entry; the free text and the chosen predefined comment end
            // up in separate fields of the single job comment.
            comments.JobPredefinedComment = comments.PredefinedCommentList.Last();
            comments.FreeTextComment = "Manhole 4 flooded";
            comments.CloseCommand.Execute(null);
            // The list row's comment text is refreshed after the save, so it is waited on before
            // the job model is checked.
            ViewModelsHost.WaitUntil(() => job.Comment != null && job.Comment.Contains("Manhole 4 flooded"), "job comment shown");
            Assert.Equal("Manhole 4 flooded", job.Job.Comments.Single().Comment);
            Assert.Equal("Cabinet locked", job.Job.Comments.Single().PredefinedComment);
        }

        [Fact]
        public void JobPropertiesAreEdited()
        {
            var job = host.CreateJobFromTemplate("Feeder 16");
            host.Check(job);
            // The properties page opens with the template's values, which are checked before
            // editing.
            host.Get<JobsViewModel>().EditJobProperties.Execute(null);
            ViewModelsHost.WaitUntil(() => host.States.SelectedModalPage == ApplicationStates.ModalPage.JobProperties, "properties page");
            var properties = host.Get<JobPropertiesViewModel>();
            Assert.Equal("Northfield Networks", properties.Company);
            properties.Company = "Eastfield Telecom";
            properties.LocationA = "Exchange 2";
            properties.CloseCommand.Execute(null);
            // Values are stored in the job's general properties by display name when the page
            // closes; the list row's model changes later, after sync.
            ViewModelsHost.WaitUntil(() => job.Job.GeneralProperties.Single(p => p.DisplayName == "Company").Value == "Eastfield Telecom", "property stored");
            Assert.Equal("Exchange 2", job.Job.GeneralProperties.Single(p => p.DisplayName == "Location A").Value);
            ViewModelsHost.WaitUntil(() => job.Model.Company == "Eastfield Telecom", "list refreshed after sync");
        }

        [Fact]
        public void PredefinedCustomerAndCustomPropertyAreChosenForTheJob()
        {
            var job = host.CreateJobFromTemplate("Feeder 21");
            host.Check(job);
            host.Get<JobsViewModel>().EditJobProperties.Execute(null);
            ViewModelsHost.WaitUntil(() => host.States.SelectedModalPage == ApplicationStates.ModalPage.JobProperties, "properties page");
            var properties = host.Get<JobPropertiesViewModel>();
            // As the properties page does when the Customer row, which has predefined values, is tapped.
            properties.SelectedGeneralProperty = job.Job.GeneralProperties.Single(p => p.DisplayName == "Customer");
            // The Customer row and its current value are set, then the predefined page is pushed.
            properties.CurrentPredefinedProperty = properties.CustomerName;
            host.States.PushModalPage(ApplicationStates.ModalPage.PredefinedValue);
            var predefined = host.Get<JobPropertiesPredefinedViewModel>();
            // The first list entry is left out of the name check; it starts selected, and the two
            // predefined values follow it.
            Assert.Equal(new[] { "Metro Fibre", "Rural Net" }, predefined.PredefinedList.Skip(1).Select(p => p.DisplayName));
            Assert.True(predefined.PredefinedList[0].IsSelected);
            predefined.PredefinedValue = "Rural Net";
            // Closing the predefined page returns to the properties page and copies the chosen
            // value into CustomerName.
            predefined.CloseCommand.Execute(null);
            ViewModelsHost.WaitUntil(() => host.States.SelectedModalPage == ApplicationStates.ModalPage.JobProperties, "back on the properties page");
            Assert.Equal("Rural Net", properties.CustomerName);

            // The template's custom property, a row of its own with its predefined values.
            Assert.Equal("Fibre type", properties.CustomProperties.Single().Key);
            // The custom property follows the same steps as the Customer row: select the row, set
            // its current value, push the predefined page.
            properties.SelectedGeneralProperty = job.Job.GeneralProperties.Single(p => p.DisplayName == "Fibre type");
            properties.CurrentPredefinedProperty = properties.CustomProperties.Single().Value;
            host.States.PushModalPage(ApplicationStates.ModalPage.PredefinedValue);
            predefined = host.Get<JobPropertiesPredefinedViewModel>();
            Assert.Equal(new[] { "G.652.D", "G.657.A2" }, predefined.PredefinedList.Skip(1).Select(p => p.DisplayName));
            predefined.PredefinedValue = "G.657.A2";
            predefined.CloseCommand.Execute(null);
            ViewModelsHost.WaitUntil(() => host.States.SelectedModalPage == ApplicationStates.ModalPage.JobProperties, "back on the properties page");
            // Nothing is checked in the job until the properties page itself is closed.
            properties.CloseCommand.Execute(null);
            ViewModelsHost.WaitUntil(() => job.Job.GeneralProperties.Single(p => p.DisplayName == "Customer").Value == "Rural Net", "customer stored");
            Assert.Equal("G.657.A2", job.Job.GeneralProperties.Single(p => p.DisplayName == "Fibre type").Value);
        }

        [Fact]
        public void JobAttachmentIsUploadedOpenedAndDeleted()
        {
            var job = host.CreateJobFromTemplate("Feeder 17");
            host.Check(job);
            host.Get<JobsViewModel>().ViewJobAttachment.Execute(null);
            ViewModelsHost.WaitUntil(() => host.States.SelectedModalPage == ApplicationStates.ModalPage.JobAttachments, "attachments page");
            var attachments = host.Get<JobAttachmentsViewModel>();
            // Six characters of a new Guid keep file names apart between runs, e.g.
            // splice-plan-3f9a1c.txt.
            var file = Path.Combine(Path.GetTempPath(), "splice-plan-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".txt");
            File.WriteAllText(file, "tray 1: fibres 1-12");
            var uploaded = false;
            // The callback only sets the flag, and the wait below depends on it.
            attachments.UploadAttachment(file, e => uploaded = true);
            ViewModelsHost.WaitUntil(() => uploaded, "attachment uploaded");
            // The attachment list is reloaded before the single row is read.
            attachments.RefreshJobAttachment();
            var row = attachments.AttachmentCollection.Single();
            Assert.Equal(Path.GetFileName(file), row.FileName);
            Assert.True(job.HasAttachment);

            row.DownloadAttachment.Execute(null);
            // Opening the attachment is seen as a device request that starts with "file " and ends
            // with the file name.
            ViewModelsHost.WaitUntil(() => host.Device.Requests.Any(r => r.StartsWith("file ") && r.EndsWith(Path.GetFileName(file))), "attachment opened");

            // The upload must report Synced before the delete, which then removes the attachment
            // from the job model.
            ViewModelsHost.WaitUntil(() => job.SyncStatus == SyncStatus.Synced, "attachment uploaded");
            row.DeleteAttachmentCommand.Execute(row);
            ViewModelsHost.WaitUntil(() => !job.Job.Attachments.Any(), "attachment deleted");
        }

        [Fact]
        public void DuplicatedJobIsListedAndChecked()
        {
            var job = host.CreateJobFromTemplate("Feeder 18");
            host.Check(job);
            // The duplicate command acts on the checked job and opens the duplicate popup, which
            // starts with the original name.
            host.Get<DuplicateJobCommandFromJobList>().Execute(null);
            ViewModelsHost.WaitUntil(() => host.States.CurrentPopupPage == ApplicationStates.PopupPage.DuplicateJob, "duplicate popup");
            var duplicate = host.Get<DuplicateJobViewModel>();
            Assert.Equal("Feeder 18", duplicate.DuplicateJobName);
            duplicate.DuplicateJobName = "Feeder 18 bis";
            duplicate.OnDuplicate.Execute(null);
            JobViewModel copy = null;
            // The assignment inside the condition keeps the found copy, so the next wait can check
            // that it is checked.
            ViewModelsHost.WaitUntil(() => (copy = host.Get<JobsViewModel>().Jobs.FirstOrDefault(j => j.JobName == "Feeder 18 bis")) != null, "copy listed");
            ViewModelsHost.WaitUntil(() => copy.IsChecked, "copy checked");
            Assert.Equal(ApplicationStates.PopupPage.None, host.States.CurrentPopupPage);
        }

        [Fact]
        public void DeletedJobLeavesTheListAndTheServer()
        {
            var job = host.CreateJobFromTemplate("Feeder 19");
            // The job is uploaded first, so the server has a copy for the delete to remove.
            ViewModelsHost.WaitUntil(() => job.SyncStatus == SyncStatus.Synced, "job uploaded");
            var id = job.JobGuid;
            host.Check(job);
            host.Get<DeleteJobCommandFromJobList>().Execute(null);
            ViewModelsHost.WaitUntil(() => host.Get<JobsViewModel>().Jobs.All(j => j.JobGuid != id), "job removed");
            // The delete shows the DeleteJob dialog, and the server list is then waited on until
            // no entry has the job's id.
            Assert.Contains(DialogMessage.DeleteJob, host.Dialogs.Shown);
            ViewModelsHost.WaitUntil(() => host.ServerJobs().All(s => s.jobId != id.ToString()), "deleted on server");
        }

        [Fact]
        public void SelfAssignedJobIsCompletedAndLeavesTheList()
        {
            var job = host.CreateJobFromTemplate("Feeder 20");
            host.Check(job);
            // Completing an unassigned job is refused with the CannotCompleteJob dialog, and the
            // job stays listed.
            host.Get<CompleteJobFromJobListCommand>().Execute(null);
            ViewModelsHost.WaitUntil(() => host.Dialogs.Shown.Contains(DialogMessage.CannotCompleteJob), "refused while unassigned");

            // Self-assigning as operator A sets the job's OperatorA to the host's user, which
            // allows the second completion attempt.
            job.AssignJobCommand.Execute(job);
            ViewModelsHost.WaitUntil(() => host.States.CurrentPopupPage == ApplicationStates.PopupPage.SelfAssignJob, "assign popup");
            var assign = host.Get<SelfAssignJobViewModel>();
            assign.IsAssignedOperatorA = true;
            assign.AssignedCommand.Execute(null);
            ViewModelsHost.WaitUntil(() => job.Model.OperatorA == ViewModelsHost.User, "operator A assigned");

            // The job is checked again before the second completion.
            host.Check(job);
            host.Get<CompleteJobFromJobListCommand>().Execute(null);
            ViewModelsHost.WaitUntil(() => host.Get<JobsViewModel>().Jobs.All(j => j.JobName != "Feeder 20"), "completed job removed");
            // The completed job leaves the list, and the server stores it under
            // JobPeriodicallyCompleted.
            Assert.Contains(host.ServerJobs(), s => s.job == "Feeder 20" && s.category == JobCategory.JobPeriodicallyCompleted.ToString());
        }

        /// <summary>
        /// Reads the grid row at this index through Lines.AddItem and casts it to the line view
        /// model that the assertions use.
        /// </summary>
        private static TestLineViewModel Line(TestListViewModel list, int index) => (TestLineViewModel)list.Lines.AddItem(index);
    }
}
