/*
 * Each test makes a job through the shared fixture, changes it through the client manager, sends
 * it with JobManagerFixture.SyncAndWait and then reads the server's copy back, either from
 * fixture.ServerJobs or by downloading the job again with JobManagerFixture.DownloadAgain. The job
 * is released from the manager by id with Manager.Release before it is downloaded again and once
 * more after the downloaded copy has been checked. The last two tests skip the manager's own sync
 * and push a job from the local job list with the uploader that Upload builds.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.TFSCommunication;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Xunit;
using Manager = Ralsanex.TestFlow.JobManager.Client.JobManager;

namespace TestFlowMobile.Tests.JobManager
{
    /// <summary>
    /// The jobs of the job manager against the running stand-in servers.
    /// </summary>
    [Collection("JobManager")]
    public class JobManagerJobTests
    {
        private readonly JobManagerFixture fixture;

        public JobManagerJobTests(JobManagerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void JobMadeOnDeviceIsUploadedListedAndDownloadedAgain()
        {
            var manager = fixture.CreateJob("Link 7");
            var jobId = manager.Job.ObjectUniqueIdentifier;
            JobManagerFixture.SyncAndWait(manager, false);
            Manager.Release(jobId);

            // The server list gives job ids as strings, so the Guid is compared through ToString.
            var listed = fixture.ServerJobs().Single(j => j.jobId == jobId.ToString());
            Assert.Equal("Link 7", listed.job);
            Assert.Equal("Active", listed.category);
            // After the sync, the local job list reports the job as synced.
            Assert.True(Manager.GetLocalJobList().Single(s => s.JobId == jobId).IsSynced);

            var again = JobManagerFixture.DownloadAgain(jobId);
            Assert.Equal("Northfield", again.Job.GeneralProperties.Single(p => p.DisplayName == "Company").Value);
            // Ordering by RowNr makes the comparison independent of the order the server stores
            // the identifiers in; the job from CreateJob carries F01 and F02, two tests and one
            // OLX category.
            Assert.Equal(new[] { "F01", "F02" }, again.Job.TestIdentifiers.OrderBy(i => i.RowNr).Select(i => i.AggregatedIdentifier));
            Assert.Equal(2, again.Job.Tests.Count());
            Assert.Equal("OLX", again.Job.TestCategories.Single().Type);
            Assert.Equal("tech1@northfield.example", again.Job.Author.UserId);
            Manager.Release(jobId);
        }

        [Fact]
        public void CommentVerdictAndAttachmentReachTheServerAndComeBack()
        {
            var manager = fixture.CreateJob("Link 8");
            var jobId = manager.Job.ObjectUniqueIdentifier;
            var factory = Manager.Factory;
            var picture = Path.Combine(fixture.DataFolder, "splice.jpg");
            File.WriteAllText(picture, "splice picture");
            var testId = manager.Job.Tests.First().ObjectUniqueIdentifier;

            manager.JobOperations.AddUserComments(factory.CreateUserComment("cabinet locked", "Access"));
            var tests = manager.GetTestOperationsFor(testId);
            // A fixed UTC time keeps the stored verdict time the same on every run.
            tests.UpdateTestVerdict(TestVerdict.Passed, new DateTime(2026, 5, 1, 8, 0, 0, DateTimeKind.Utc));
            // uploadError starts non-null, so the assertion below fails if the callback never
            // runs; the callback overwrites it with the event's exception, which is null on
            // success.
            Exception uploadError = new Exception("no callback");
            tests.AddTestAttachment(factory.CreateTestAttachmentFile(picture), e => uploadError = e.FileUploadEventArgs.Exception);
            // Asserted right away, so the callback must have run before AddTestAttachment
            // returned.
            Assert.Null(uploadError);
            JobManagerFixture.SyncAndWait(manager, false);
            Manager.Release(jobId);

            var again = JobManagerFixture.DownloadAgain(jobId);
            Assert.Equal("cabinet locked", again.Job.Comments.Single().Comment);
            var test = again.Job.Tests.Single(t => t.ObjectUniqueIdentifier == testId);
            Assert.Equal(TestVerdict.Passed, test.Verdict);
            var attachment = test.AttachmentFiles.Single();
            bool downloaded = false;
            // As with the upload, the assertion right after requires the download callback to have
            // run by the time DownloadTestAttachment returns.
            again.GetTestOperationsFor(testId).DownloadTestAttachment(attachment, e => downloaded = e.IsFileDownloaded);
            Assert.True(downloaded);
            // The local file path is built from the attachment's file name, the job's persistency
            // folder, the job id and the test id, and must hold the text written before the
            // upload.
            var path = CommonUtils.GetTestAttachmentFilePath(attachment.FileName, again.JobOperations.GetLocalPersistencyPath(), jobId.ToString(), testId.ToString());
            Assert.Equal("splice picture", File.ReadAllText(path));
            Manager.Release(jobId);
        }

        [Fact]
        public void DeletedAttachmentAndIdentifierLeaveTheJobAndTheServer()
        {
            var manager = fixture.CreateJob("Link 14");
            var jobId = manager.Job.ObjectUniqueIdentifier;
            var picture = Path.Combine(fixture.DataFolder, "cabinet.jpg");
            File.WriteAllText(picture, "cabinet picture");
            manager.JobOperations.AddJobAttachments(Manager.Factory.CreateAttachmentFile(picture), e => { });
            JobManagerFixture.SyncAndWait(manager, false);
            // The edits below are made with SynchroActive off, and the SyncAndWait call further
            // down sends them.
            manager.SynchroActive = false;

            // As 019's DeleteJobAttachmentCommand and DeleteIdentifierCommand do it.
            Assert.True(manager.JobOperations.DeleteAttachments(manager.Job.Attachments.Single().ObjectUniqueIdentifier));
            // Deleting identifier F01 also removes one of the job's two tests, which the
            // single-test assertion below checks.
            manager.JobOperations.DeleteTestIdentifier(manager.Job.TestIdentifiers.First(i => i.AggregatedIdentifier == "F01").ObjectUniqueIdentifier);
            Assert.Empty(manager.Job.Attachments);
            Assert.Single(manager.Job.Tests);
            // An attachment id the job does not hold throws NoEntityFoundException rather than
            // returning false.
            Assert.Throws<NoEntityFoundException>(() => manager.JobOperations.DeleteAttachments(Guid.NewGuid()));
            JobManagerFixture.SyncAndWait(manager, false);
            Manager.Release(jobId);

            var again = JobManagerFixture.DownloadAgain(jobId);
            Assert.Empty(again.Job.Attachments);
            // Only F02 is left on the server after the deletion.
            Assert.Equal("F02", again.Job.TestIdentifiers.Single().AggregatedIdentifier);
            Assert.Single(again.Job.Tests);
            Manager.Release(jobId);
        }

        [Fact]
        public void AttachmentAddedAgainUnderItsNameReplacesTheFirst()
        {
            var manager = fixture.CreateJob("Link 15");
            var jobId = manager.Job.ObjectUniqueIdentifier;
            var factory = Manager.Factory;
            var testId = manager.Job.Tests.First().ObjectUniqueIdentifier;
            var tests = manager.GetTestOperationsFor(testId);
            var notes = Path.Combine(fixture.DataFolder, "site-notes.txt");
            File.WriteAllText(notes, "first visit");
            manager.JobOperations.AddJobAttachments(factory.CreateAttachmentFile(notes), e => { });
            tests.AddTestAttachment(factory.CreateTestAttachmentFile(notes), e => { });
            JobManagerFixture.SyncAndWait(manager, false);
            manager.SynchroActive = false;

            // As the attachment pages do when the user answers "Overwrite".
            File.WriteAllText(notes, "second visit");
            // Adding a file under a name the job already holds replaces the entry, so the job
            // attachment count stays at one, and the test's own count stays at one as well.
            manager.JobOperations.AddJobAttachments(factory.CreateAttachmentFile(notes), e => { });
            tests.AddTestAttachment(factory.CreateTestAttachmentFile(notes), e => { });
            Assert.Single(manager.Job.Attachments);
            Assert.Single(manager.Job.Tests.Single(t => t.ObjectUniqueIdentifier == testId).AttachmentFiles);
            JobManagerFixture.SyncAndWait(manager, false);
            Manager.Release(jobId);

            var again = JobManagerFixture.DownloadAgain(jobId);
            var attachment = again.Job.Attachments.Single();
            Assert.Single(again.Job.Tests.Single(t => t.ObjectUniqueIdentifier == testId).AttachmentFiles);
            var path = CommonUtils.GetJobAttachmentFilePath(attachment.FileName, again.JobOperations.GetLocalPersistencyPath(), jobId.ToString());
            // The downloaded file holds the second content, so the replacement reached the server.
            Assert.Equal("second visit", File.ReadAllText(path));
            Manager.Release(jobId);
        }

        [Fact]
        public void UploaderSendsAJobWhoseSyncNobodyStarted()
        {
            var manager = fixture.CreateJob("Link 31");
            var jobId = manager.Job.ObjectUniqueIdentifier;
            // The job is released without any sync, so only the uploader below can put it on the
            // server.
            Manager.Release(jobId);

            Assert.True(Upload(Manager.GetLocalJobList().Single(s => s.JobId == jobId)), "upload never ended");
            Assert.Equal("Link 31", fixture.ServerJobs().Single(j => j.jobId == jobId.ToString()).job);
            Assert.True(Manager.GetLocalJobList().Single(s => s.JobId == jobId).IsSynced);
        }

        [Fact]
        public void UploaderEndsForAJobAnotherSyncSentFirst()
        {
            var manager = fixture.CreateJob("Link 32");
            var jobId = manager.Job.ObjectUniqueIdentifier;
            // The summary is taken before the sync, so the uploader gets a job whose entry was not
            // yet synced when it was read.
            var summary = Manager.GetLocalJobList().Single(s => s.JobId == jobId);
            // As 020's JobDownloadUploadService sends it while the uploader works through its list.
            JobManagerFixture.SyncAndWait(manager, false);

            // The uploader is expected to finish within the time limit even though the job is
            // already on the server.
            Assert.True(Upload(summary), "upload never ended");
            Manager.Release(jobId);
        }

        /// <summary>As 020's JobUploadService uploads a job of its local list: off the UI thread, with the server's job list.</summary>
        private bool Upload(IJobSummary summary)
        {
            var uploader = ServerJobUploader.CreateServerJobUploader();
            var filter = new JobListFilterOptions { ShowUnassignedOperatorA = true, ShowUnassignedOperatorB = true };
            var serverJobs = fixture.ServerJobs();
            var token = JobManagerFixture.Authentication.ServerSessionToken;
            // Wait returns false when 30 seconds pass before the upload ends, which the callers
            // report as "upload never ended"; the server job list and session token are read
            // before the upload starts.
            return Task.Run(() => uploader.UploadJobToServer(summary, serverJobs, filter, token, true)).Wait(TimeSpan.FromSeconds(30));
        }
    }
}
