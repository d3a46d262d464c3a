/*
 * Applies user edits to one test of the manager's current job, looking the test up by id on each
 * call so it works on whatever job the manager holds at that moment. Each edit runs under the
 * manager's SyncRoot lock, marks new or edited elements dirty where needed, and most end in Save,
 * which stores the test and reports the change. Changes that carry a file (results, attachments)
 * catch any failure and hand it to the caller's callback instead of throwing.
 */
using System;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlow.JobManager.Client
{
    /// <summary>
    /// The changes made to one test of a job; each is stored with the test at once.
    /// </summary>
    internal class TestOperations : ITestOperations
    {
        private readonly JobManagerInstance manager;
        private readonly Guid testId;

        public TestOperations(JobManagerInstance manager, Guid testId)
        {
            this.manager = manager;
            this.testId = testId;
        }

        internal JobManagerInstance Manager => manager;

        /// <summary>
        /// Null when the manager holds no job or the job has no test with this id; GetTest turns
        /// that into NoEntityFoundException.
        /// </summary>
        public ITest Test => manager.Job?.Tests.FirstOrDefault(t => t.ObjectUniqueIdentifier == testId);

        private ITestInternal GetTest()
        {
            var test = (ITestInternal)Test;
            if (test == null)
                throw new NoEntityFoundException($"No test {testId}");
            return test;
        }

        public void UpdateGeolocation(Geolocation geolocation)
        {
            lock (manager.SyncRoot)
            {
                var test = GetTest();
                test.Geolocation = geolocation;
                Save(test, false);
            }
        }

        /// <summary>
        /// Overwrites the verdict in place with no history entry and leaves the acquisition time
        /// untouched, unlike the overload below. It returns true whenever it returns, since a
        /// missing test throws.
        /// </summary>
        public bool UpdateTestVerdict(TestVerdict verdict)
        {
            lock (manager.SyncRoot)
            {
                var test = GetTest();
                test.Verdict = verdict;
                // When no user is signed in, the previous executor is kept.
                test.ExecutedBy = JobManager.Authentication.CurrentLoginUser?.UserId ?? test.ExecutedBy;
                Save(test, false);
                return true;
            }
        }

        /// <summary>
        /// A new measurement: the previous one is kept in the test history.
        /// </summary>
        public void UpdateTestVerdict(TestVerdict verdict, DateTime? acquisitionTime)
        {
            lock (manager.SyncRoot)
            {
                var test = GetTest();
                test.Verdict = verdict;
                // A missing time is taken as the current UTC time.
                test.AcquisitionTime = acquisitionTime ?? DateTime.UtcNow;
                test.ExecutedBy = JobManager.Authentication.CurrentLoginUser?.UserId ?? test.ExecutedBy;
                Save(test, true);
            }
        }

        public void AddResult(IResultFile resultFile, Action<ResultFileUploadEventArgs> callBack)
        {
            Exception error = null;
            try
            {
                lock (manager.SyncRoot)
                {
                    var test = GetTest();
                    // The file is taken into the result folder before the test references it, so a
                    // failure there leaves the test's result list unchanged. The lock is released
                    // before the callback runs.
                    JobManagerInstance.TakeFile(resultFile, manager.ResultPath(resultFile));
                    test.Results.Add(resultFile);
                    JobManagerInstance.MarkDirty(resultFile);
                    Save(test, false);
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            // Called exactly once, whether the add succeeded or not; error is null on success.
            callBack?.Invoke(new ResultFileUploadEventArgs(resultFile, error));
        }

        public void UpdateUserComments(Guid commentId, string comment, string predefinedComment)
        {
            lock (manager.SyncRoot)
            {
                var test = GetTest();
                var userComment = (ITestUserCommentInternal)test.Comment;
                // Only the comment currently attached to the test can be edited; the id of any
                // other comment is refused.
                if (userComment == null || userComment.ObjectUniqueIdentifier != commentId)
                    throw new NoEntityFoundException($"No comment {commentId}");
                userComment.Comment = comment;
                userComment.PredefinedComment = predefinedComment;
                JobManagerInstance.MarkDirty(userComment);
                Save(test, false);
            }
        }

        public void AddUserComments(ITestUserComment userComment)
        {
            lock (manager.SyncRoot)
            {
                var test = GetTest();
                var comment = (ITestUserCommentInternal)userComment;
                // The comment is bound to this test and to the signed-in user, which may be null,
                // before it replaces the test's current comment.
                comment.TestId = testId;
                comment.AddedBy = JobManager.Authentication.CurrentLoginUser;
                JobManagerInstance.MarkDirty(comment);
                test.Comment = comment;
                Save(test, false);
            }
        }

        public void AddTestAttachment(ITestAttachmentFile attachmentFile, Action<TestAttachmentFileUploadEventArgs> callBack)
        {
            Exception error = null;
            try
            {
                lock (manager.SyncRoot)
                {
                    var test = GetTest();
                    // An attachment of the same file name is replaced (the user chose to overwrite it).
                    var replaced = test.AttachmentFiles.FirstOrDefault(a => a.FileName == attachmentFile.FileName && !a.IsDeleted);
                    // Attachments already marked deleted are skipped by the match. The live one is
                    // deleted through the manager before the new one is taken in.
                    if (replaced != null)
                        manager.Delete(replaced);
                    ((ITestAttachmentFileInternal)attachmentFile).TestId = testId;
                    JobManagerInstance.TakeFile(attachmentFile, manager.AttachmentPath(attachmentFile));
                    JobManagerInstance.MarkDirty(attachmentFile);
                    test.AttachmentFiles.Add(attachmentFile);
                    Save(test, false);
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            callBack?.Invoke(new TestAttachmentFileUploadEventArgs(new FileUploadEventArgs(attachmentFile, error)));
        }

        public bool DeleteTestAttachment(Guid attachmentId)
        {
            lock (manager.SyncRoot)
            {
                // Already deleted attachments count as absent, so deleting the same id twice
                // throws NoEntityFoundException.
                var attachment = GetTest().AttachmentFiles.FirstOrDefault(a => a.ObjectUniqueIdentifier == attachmentId && !a.IsDeleted);
                if (attachment == null)
                    throw new NoEntityFoundException($"No attachment {attachmentId}");
                manager.Delete(attachment);
                // Unlike the other edits, this does not store the test. It reports the whole job
                // as changed and then raises the deletion event.
                manager.JobChanged(manager.Job);
                manager.RaiseEntityDeleted(attachment);
                return true;
            }
        }

        public void DownloadTestAttachment(ITestAttachmentFile attachmentFile, Action<FileDownloadEventArgs> callBack)
        {
            // Runs outside the lock; the callback is passed on to the manager's download.
            manager.DownloadFile(attachmentFile, manager.AttachmentPath(attachmentFile), callBack);
        }

        private void Save(ITestInternal test, bool keepHistory)
        {
            // The test is stored before the change is reported. keepHistory is true only for the
            // overload of UpdateTestVerdict that takes an acquisition time.
            manager.StoreTest(test, keepHistory);
            manager.JobChanged(test);
        }
    }
}
