/*
 * Round-trip tests for PersistencyLocal, using the fixture's sample job. Most tests save through
 * one store and read through a second store opened over the same folder, so the checks go through
 * what was written and not through objects still held by the first store. The tests cover the
 * whole-job Save, single-entity SaveEntity and DeleteJobEntity, the two-phase SaveBegin/SaveEnd
 * path with its abort, marking a job or an entity as synced, and the job, template and delta
 * summary lists. xUnit makes a new class instance for each test, so each test gets a new fixture,
 * and Dispose deletes that fixture's folder.
 */
using System;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;
using Xunit;

namespace TestFlowMobile.Tests.Persistency
{
    public class PersistencyLocalTests : IDisposable
    {
        /// <summary>
        /// A new instance per test means a separate temporary folder per test.
        /// </summary>
        private readonly PersistencyFixture fixture = new PersistencyFixture();

        public void Dispose() => fixture.Dispose();

        [Fact]
        public void SavedJobIsReadBackWithSameContent()
        {
            var job = fixture.CreateJob();
            // The writing store is disposed before the reading store is opened.
            using (var store = fixture.Open())
                Assert.True(store.Save(job));

            IJob read;
            using (var store = fixture.Open())
                read = store.Read(job.ObjectUniqueIdentifier);

            Assert.Equal(job.ObjectUniqueIdentifier, read.ObjectUniqueIdentifier);
            Assert.Equal("tech1", read.Author.UserId);
            Assert.Equal("acme", read.Author.Tenant.AccountName);
            // Ordering by Order puts the job-name property, stored as "Job", ahead of the property
            // passed to CreateNewJob.
            Assert.Equal(new[] { "Job=Link 12", "Company=Acme" }, read.GeneralProperties.OrderBy(p => p.Order).Select(p => p.DisplayName + "=" + p.Value));
            Assert.Equal("job note", read.Comments.Single().Comment);
            Assert.Equal("Cleaning", read.PredefinedComments.Single().Category);
            Assert.Equal("site.jpg", read.Attachments.Single().FileName);
            Assert.Equal("OLX", read.TestCategories.Single().Type);
            var identifier = read.TestIdentifiers.Single();
            Assert.Equal("F-1", identifier.AggregatedIdentifier);
            Assert.Equal("Fiber=1", identifier.CustomIdentifiers.Select(c => c.DisplayName + "=" + c.Value).Single());

            var original = job.Tests.Single();
            var test = read.Tests.Single();
            Assert.Equal(original.ObjectUniqueIdentifier, test.ObjectUniqueIdentifier);
            Assert.Equal(TestVerdict.Passed, test.Verdict);
            Assert.Equal("tech1", test.ExecutedBy);
            Assert.Equal("48.1", test.Geolocation.Lat);
            Assert.Equal(original.Geolocation.TimeStamp, test.Geolocation.TimeStamp);
            // The result was created from a full path, but only the last segment comes back as
            // FileName.
            Assert.Equal("trace1.olx", test.Results.Single().FileName);
            Assert.Equal("setup.cfg", test.ConfigurationFiles.Single().FileName);
            Assert.Equal("photo.png", test.AttachmentFiles.Single().FileName);
            Assert.Equal("test note", test.Comment.Comment);
            // job-level lists do not pick up the test's rows that share their tables
            Assert.Empty(read.ConfigurationFiles);
        }

        [Fact]
        public void ChangedCommentAndVerdictAreReadBack()
        {
            var job = fixture.CreateJob();
            using (var store = fixture.Open())
            {
                // The whole job is saved first; the single-entity saves below then update rows
                // that already exist.
                store.Save(job);
                var comment = (UserComment)job.Comments.Single();
                comment.Comment = "fibre cleaned";
                // The comment is saved with false and the test with true; the next store reads
                // both changes.
                store.SaveEntity<IUserComment>(comment, false, out _);
                var test = (Test)job.Tests.Single();
                test.Verdict = TestVerdict.Failed;
                store.SaveEntity<ITest>(test, true, out _);
            }

            using (var store = fixture.Open())
            {
                var read = store.Read(job.ObjectUniqueIdentifier);
                Assert.Equal("fibre cleaned", read.Comments.Single().Comment);
                Assert.Equal(TestVerdict.Failed, read.Tests.Single().Verdict);
                // Saving the test again leaves its comment row as it was.
                Assert.Equal("test note", read.Tests.Single().Comment.Comment);
            }
        }

        [Fact]
        public void JobSummaryListsTheJobWithItsCounts()
        {
            var job = fixture.CreateJob();
            using (var store = fixture.Open())
                store.Save(job);

            using (var store = fixture.Open())
            {
                // Single fails unless the list holds exactly the one saved job.
                var summary = store.GetJobSummaryList().Single();
                Assert.Equal(job.ObjectUniqueIdentifier, summary.JobId);
                Assert.Equal(1, summary.PassTests);
                // The sample's only test is Passed, so the other three counts add up to 0.
                Assert.Equal(0, summary.FailTests + summary.UndoneTests + summary.UnknownTests);
                Assert.True(summary.IsCommentsAvailable);
                Assert.True(summary.IsAttachmentAvailable);
                // The job has not been marked synced, so the summary reports it as not synced.
                Assert.False(summary.IsSynced);
                Assert.Equal("job note", summary.UserComment);
                Assert.Contains(summary.GeneralProperties, p => p.DisplayName == "Job" && p.Value == "Link 12");
                // only templates are template summaries (the category is stored by name)
                Assert.Empty(store.GetTemplateSummaryList());
            }
        }

        [Fact]
        public void SavedTemplateIsListedAsTemplate()
        {
            // The same sample job, saved with the Template category, is the one entry in the
            // template list.
            var job = fixture.CreateJob(JobCategory.Template);
            using (var store = fixture.Open())
            {
                store.Save(job);
                Assert.Equal(job.ObjectUniqueIdentifier, store.GetTemplateSummaryList().Single().JobId);
            }
        }

        [Fact]
        public void NewVerdictIsCountedInTheSummary()
        {
            var job = fixture.CreateJob();
            using (var store = fixture.Open())
            {
                store.Save(job);
                ((Test)job.Tests.Single()).Verdict = TestVerdict.Bad;
                // After the verdict becomes Bad and only the test is saved again, the summary in
                // the same store moves from PassTests 1, FailTests 0 to PassTests 0, FailTests 1.
                store.SaveEntity<ITest>(job.Tests.Single(), false, out _);
                var summary = store.GetJobSummaryList().Single();
                Assert.Equal(0, summary.PassTests);
                Assert.Equal(1, summary.FailTests);
            }
        }

        [Fact]
        public void JobSavedInTwoPhasesIsListedOnlyAfterTheSecond()
        {
            var job = fixture.CreateJob();
            using (var store = fixture.Open())
            {
                // SaveBegin sets the job to InTransit, and an in-transit job is left out of the
                // summary list.
                store.SaveBegin(job);
                Assert.Equal(JobType.InTransit, job.JobType);
                Assert.Empty(store.GetJobSummaryList());
                // the elements are saved between the two phases
                store.SaveEntity(job.GeneralProperties.Items, false);
                // SaveEnd returns true and the job is listed as New; the properties saved between
                // the phases are read back.
                Assert.True(store.SaveEnd());
                Assert.Equal(JobType.New, store.GetJobSummaryList().Single().JobType);
            }
            using (var store = fixture.Open())
            {
                var read = store.Read(job.ObjectUniqueIdentifier);
                Assert.Equal(JobType.New, read.JobType);
                // 2 is the job-name property plus the one passed to CreateNewJob.
                Assert.Equal(2, read.GeneralProperties.Count());
            }
        }

        [Fact]
        public void AbortedTwoPhaseSaveLeavesNoJob()
        {
            var job = fixture.CreateJob();
            using (var store = fixture.Open())
            {
                store.SaveBegin(job);
                // Deleting the in-transit job removes the job's folder, named by its Guid under
                // the store folder, which is checked after the store is disposed.
                store.DeleteInTransitJob(job);
            }
            Assert.False(System.IO.Directory.Exists(System.IO.Path.Combine(fixture.Folder, job.ObjectUniqueIdentifier.ToString())));
        }

        [Fact]
        public void JobSyncedToServerMarksTheSummarySynced()
        {
            var job = fixture.CreateJob();
            using (var store = fixture.Open())
            {
                store.Save(job);
                // The job and each of its elements, down to every child of the test, are set to
                // Synced in memory before JobSyncedToServer is called.
                job.State = SyncObjectState.Synced;
                foreach (var element in job.GeneralProperties.Cast<SynchroObject>().Concat(job.Comments.Cast<SynchroObject>()).Concat(job.Attachments.Cast<SynchroObject>())
                    .Concat(job.PredefinedComments.Cast<SynchroObject>()).Concat(job.TestCategories.Cast<SynchroObject>()).Concat(job.TestIdentifiers.Cast<SynchroObject>()))
                    element.State = SyncObjectState.Synced;
                var test = (Test)job.Tests.Single();
                foreach (var element in new SynchroObject[] { test, (SynchroObject)test.Comment, (SynchroObject)test.Results.Single(), (SynchroObject)test.AttachmentFiles.Single(), (SynchroObject)test.ConfigurationFiles.Single() })
                    element.State = SyncObjectState.Synced;
                Assert.True(store.JobSyncedToServer());
                Assert.True(store.GetJobSummaryList().Single().IsSynced);
            }
        }

        [Fact]
        public void DeltaListTellsAddedAndDeletedJobs()
        {
            var job = fixture.CreateJob();
            var gone = Guid.NewGuid();
            using (var store = fixture.Open())
            {
                store.Save(job);
                // The call gets a Guid the store never saw and a tick value one day ahead; the
                // saved job comes back as JobAdded and the unknown Guid as JobDeleted.
                var delta = store.GetJobSummaryList(new[] { gone }, DateTime.UtcNow.AddDays(1).Ticks).ToList();
                Assert.Equal(JobSummaryState.JobAdded, delta.Single(s => s.JobId == job.ObjectUniqueIdentifier).JobSummaryState);
                Assert.Equal(JobSummaryState.JobDeleted, delta.Single(s => s.JobId == gone).JobSummaryState);
            }
        }

        [Fact]
        public void RenamedTestIdentifierIsUpdatedInPlace()
        {
            var job = fixture.CreateJob();
            using (var store = fixture.Open())
            {
                store.Save(job);
                var identifier = (TestIdentifier)job.TestIdentifiers.Single();
                // Single on the read list would fail if renaming and saving the same object had
                // added a second identifier row.
                identifier.AggregatedIdentifier = "F-2";
                store.SaveEntity<ITestIdentifier>(identifier, false, out _);
            }
            using (var store = fixture.Open())
                Assert.Equal("F-2", store.Read(job.ObjectUniqueIdentifier).TestIdentifiers.Single().AggregatedIdentifier);
        }

        [Fact]
        public void SoftDeletedCommentStaysDeletedWhenSavedAgain()
        {
            var job = fixture.CreateJob();
            var comment = (UserComment)job.Comments.Single();
            using (var store = fixture.Open())
            {
                store.Save(job);
                // The deleted flag is set before the soft delete, and saving the edited text
                // afterwards still reads back as deleted.
                comment.IsDeleted = true;
                store.DeleteJobEntity<IUserComment>(comment, true);
                comment.Comment = "edited after delete";
                store.SaveEntity<IUserComment>(comment, false, out _);
            }
            using (var store = fixture.Open())
                Assert.True(store.Read(job.ObjectUniqueIdentifier).Comments.Single().IsDeleted);
        }

        [Fact]
        public void TestWithoutGeolocationIsSavedAndReadBack()
        {
            var job = fixture.CreateJob();
            var test = (Test)job.Tests.Single();
            // Both the whole-job save and the later single-test save are done with no geolocation
            // at all.
            test.Geolocation = null;
            using (var store = fixture.Open())
            {
                store.Save(job);
                test.Verdict = TestVerdict.Failed;
                store.SaveEntity<ITest>(test, true, out _);
            }
            using (var store = fixture.Open())
                Assert.Equal(TestVerdict.Failed, store.Read(job.ObjectUniqueIdentifier).Tests.Single().Verdict);
        }

        [Fact]
        public void GeolocationTimeWithAnOffsetIsReadBackAsTheSameInstant()
        {
            var job = fixture.CreateJob();
            var test = (Test)job.Tests.Single();
            // 14:04:05 at +02:00 is 12:04:05 UTC; DateTimeOffset equality compares instants, so
            // the value read back may carry any offset that gives the same instant.
            test.Geolocation.TimeStamp = new DateTimeOffset(2026, 1, 2, 14, 4, 5, TimeSpan.FromHours(2));
            using (var store = fixture.Open())
                store.Save(job);
            using (var store = fixture.Open())
                Assert.Equal(test.Geolocation.TimeStamp, store.Read(job.ObjectUniqueIdentifier).Tests.Single().Geolocation.TimeStamp);
        }

        [Fact]
        public void SoftDeletedCommentIsPurgedOnceTheServerHasIt()
        {
            var job = fixture.CreateJob();
            var comment = (UserComment)job.Comments.Single();
            using (var store = fixture.Open())
            {
                store.Save(job);
                // Here the soft delete runs before the in-memory flag is set; the next store still
                // reads the comment as deleted.
                store.DeleteJobEntity<IUserComment>(comment, true);
                comment.IsDeleted = true;
            }
            using (var store = fixture.Open())
            {
                var read = store.Read(job.ObjectUniqueIdentifier);
                Assert.True(read.Comments.Single().IsDeleted);
                var synced = (UserComment)read.Comments.Single();
                synced.State = SyncObjectState.Synced;
                // Once the comment read back from the store is marked Synced and passed here, the
                // next store no longer returns it.
                store.EntitySyncedToServer(new IUserComment[] { synced });
            }
            using (var store = fixture.Open())
                Assert.Empty(store.Read(job.ObjectUniqueIdentifier).Comments);
        }
    }
}
