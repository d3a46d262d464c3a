/*
 * Builds a PersistencyLocal job store over a temporary folder of its own and a sample job to save
 * into it. Open makes a new store over the same Folder and Factory on each call, so a test can
 * save through one store, dispose it, open another and read the job back. CreateJob fills the
 * job's comments, predefined comments, attachments, one test category, one identifier with a
 * custom identifier, and one test with a result, a configuration file, an attachment and a
 * comment. The test is tied to the category and identifier through their ObjectUniqueIdentifier
 * values. Dispose removes the folder and everything under it.
 */
using System;
using System.IO;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.LocalDB;
using Ralsanex.TestFlow.Persistency;

namespace TestFlowMobile.Tests.Persistency
{
    /// <summary>
    /// A job store in a fresh temporary folder, built the way the job manager builds it, and a
    /// job with one element of every kind.
    /// </summary>
    public sealed class PersistencyFixture : IDisposable
    {
        /// <summary>
        /// Constant options, so every store opened over the folder is configured the same way.
        /// </summary>
        private class Options : ILocalPersistencyOptions
        {
            public string Name => "Local";
            public bool IsHistoryRequire => true;
        }

        /// <summary>
        /// A fresh Guid gives each fixture instance its own folder, e.g.
        /// &lt;temp&gt;/persistency-&lt;guid&gt;; nothing here creates it.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "persistency-" + Guid.NewGuid());
        /// <summary>
        /// The same factory builds the sample job and goes into every store the fixture opens.
        /// </summary>
        public readonly JobEntityFactory Factory = new JobEntityFactory();

        /// <summary>
        /// Each call returns a new store that the caller disposes; earlier saves are seen because
        /// every store uses the same Folder.
        /// </summary>
        public PersistencyLocal Open()
        {
            return new PersistencyLocal(new Options(), Factory, new SQLiteFactory(), Folder);
        }

        /// <summary>
        /// Active by default; the template tests pass JobCategory.Template.
        /// </summary>
        public Job CreateJob(JobCategory category = JobCategory.Active)
        {
            // Only one general property is passed in; the read-back test expects the job's name as
            // a second property, "Job", which orders before it.
            var job = (Job)Factory.CreateNewJob("Link 12", new System.Collections.Generic.List<IGeneralProperty>
            {
                Factory.CreateGeneralProperty("Company", "Acme", true, GeneralPropertyCategory.BasicInfo)
            });
            job.JobCategory = category;
            job.Author = Factory.CreateUser("tech1", "Tom", "Tech", "acme");
            job.Comments.Add(Factory.CreateUserComment("job note", "Dusty"));
            job.PredefinedComments.Add(Factory.CreatePredefinedComment("Dusty", "Cleaning"));
            job.Attachments.Add(Factory.CreateAttachmentFile("site.jpg"));

            var category1 = Factory.CreateTestCategory("OLX test", "OLX", string.Empty);
            job.TestCategories.Merge(new[] { category1 });
            // RowNr 1 makes this the first identifier row; the test created below refers to it by
            // ObjectUniqueIdentifier.
            var identifier = new TestIdentifier { ObjectUniqueIdentifier = Guid.NewGuid(), AggregatedIdentifier = "F-1", RowNr = 1, TimeStamp = DateTime.UtcNow, State = 1 };
            identifier.CustomIdentifiers.Add(new CustomIdentifier { ObjectUniqueIdentifier = Guid.NewGuid(), DisplayName = "Fiber", Value = "1" });
            job.MasterTestIdentifiers.Merge(new ITestIdentifier[] { identifier });

            var test = (Test)Factory.CreateNewTest(category1.ObjectUniqueIdentifier, identifier.ObjectUniqueIdentifier);
            test.Verdict = TestVerdict.Passed;
            test.ExecutedBy = "tech1";
            // A fixed UTC time lets the read-back compare timestamps exactly; another test swaps
            // it for one with an offset.
            test.Geolocation = new Geolocation { Lat = "48.1", Long = "11.5", Alt = "500", HorzAccuracy = "3", TimeStamp = new DateTimeOffset(2026, 1, 2, 3, 4, 5, TimeSpan.Zero) };
            test.Results.Add(Factory.CreateResultFile("/data/trace1.olx"));
            // This row's TestId points at the test, and the read-back test checks that the job's
            // own ConfigurationFiles list stays empty.
            test.ConfigurationFiles.Add(new TestConfigurationFile { ObjectUniqueIdentifier = Guid.NewGuid(), FileName = "setup.cfg", FileLogicalName = "Setup", FileSize = 12, TimeStamp = DateTime.UtcNow, TestId = test.ObjectUniqueIdentifier });
            var testAttachment = (TestAttachmentFile)Factory.CreateTestAttachmentFile("photo.png");
            // The factory does not take the test id, so it is set on the attachment after it is
            // created.
            testAttachment.TestId = test.ObjectUniqueIdentifier;
            test.AttachmentFiles.Add(testAttachment);
            var testComment = (TestUserComment)Factory.CreateTestUserComment("test note", string.Empty);
            testComment.TestId = test.ObjectUniqueIdentifier;
            test.Comment = testComment;
            job.Tests.Merge(new ITest[] { test });
            return job;
        }

        public void Dispose()
        {
            // A missing folder throws DirectoryNotFoundException, which derives from IOException,
            // so cleanup succeeds even when no store created the folder.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
