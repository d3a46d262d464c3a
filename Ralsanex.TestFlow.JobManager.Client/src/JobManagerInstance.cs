/*
 * Keeps one job's in-memory model and its local database in step, and sends local changes to the
 * TestFlow server from a background thread. Each public edit takes SyncRoot, changes the model,
 * and writes the changed element as dirty through Store or Delete. It then calls JobChanged, which
 * stores the job row, raises JobUpdated and wakes the worker unless a test transaction is open.
 * The worker is started on the first RequestSync and runs Synchronize when signalled or every
 * SyncPeriod milliseconds. Each pass either downloads the job, uploads the dirty job (files first,
 * then the document, then everything marked Synced and the deletions queue cleared), or downloads
 * newer data. Events from a pass are raised after SyncRoot is released, and Dispose stops the loop
 * and disposes the persistency only once no pass holds the lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.JobManager.Definitions.EventArguments;
using Ralsanex.TestFlow.Persistency;
using Ralsanex.TestFlow.Utility.Network;

namespace Ralsanex.TestFlow.JobManager.Client
{
    /// <summary>
    /// The manager of one job. Every change is stored in the job's local persistency at once and
    /// marks the element dirty; while synchronisation is active a worker sends the dirty job to the
    /// TestFlow server (files first, then the job document) and takes in the server's version when
    /// the server offsets are ahead of the local ones, or when the device does not hold the job yet.
    /// </summary>
    internal class JobManagerInstance : IJobManager, IJobOperations
    {
        /// <summary>
        /// Milliseconds the worker waits between passes when nothing signals it; a Set on
        /// syncRequest ends the wait early.
        /// </summary>
        private const int SyncPeriod = 2000;

        /// <summary>
        /// Guards the job model, the deletions list and the persistency. Every public edit,
        /// Synchronize and Dispose lock it, and a test transaction holds it through Monitor.Enter
        /// from BeginTestTransaction until the matching EndTestTransaction.
        /// </summary>
        internal readonly object SyncRoot = new object();
        private readonly Guid jobId;
        private readonly IUser user;
        private readonly string jobsFolder;
        private readonly PersistencyLocal persistency;
        /// <summary>
        /// Auto-reset, so one Set releases exactly one WaitOne; several Sets made before the worker
        /// waits collapse into a single early wake-up.
        /// </summary>
        private readonly AutoResetEvent syncRequest = new AutoResetEvent(false);
        /// <summary>
        /// Created at most once, inside RequestSync under the syncRequest lock, and never set back
        /// to null, so one manager never runs two workers.
        /// </summary>
        private Thread worker;
        /// <summary>
        /// Volatile because the worker loop and Synchronize read it while Dispose writes it from
        /// another thread.
        /// </summary>
        private volatile bool disposed;
        private volatile bool synchroActive;
        private volatile SynchroLevel synchroLevel;
        /// <summary>
        /// Depth of open test transactions; it only changes while SyncRoot is held. While it is
        /// above zero, JobChanged does not wake the worker and EndTestTransaction decides instead.
        /// </summary>
        private int transactions;

        /// <summary>
        /// Elements deleted on the device that the server does not know of yet; the job itself no
        /// longer shows them.
        /// </summary>
        private readonly List<ISynchroObject> deletions = new List<ISynchroObject>();

        /// <summary>
        /// Three cases: a given newJob is saved as the local copy; otherwise an existing Job.db in
        /// the job folder is read; otherwise Job stays null, so the first Synchronize pass
        /// downloads it with firstDownload set and raises OnJobComplete.
        /// </summary>
        public JobManagerInstance(Guid jobId, IUser user, IJob newJob)
        {
            this.jobId = jobId;
            this.user = user;
            jobsFolder = Constants.GetUserJobsFolder(user);
            persistency = JobManager.CreatePersistency(jobsFolder);
            SyncState = new JobSyncState(JobFolder, jobId);
            SynchroState = SynchroState.NotActive;
            if (newJob != null)
            {
                // A job made on the device is shared with the server once synchronised.
                var job = (IJobInternal)newJob;
                // New and InTransit jobs become Shared; any other type is kept as it is.
                if (job.JobType == JobType.New || job.JobType == JobType.InTransit)
                    job.JobType = JobType.Shared;
                if (job.Author == null)
                    job.Author = user;
                persistency.Save(newJob);
                Job = newJob;
            }
            else if (File.Exists(Path.Combine(JobFolder, "Job.db")))
            {
                // Elements still flagged deleted in the stored job are taken out of the model and
                // queued again in deletions, so the next upload can report them; kinds that
                // RemoveFromJob does not handle stay in the model.
                Job = persistency.Read(jobId);
                foreach (var element in JobDocument.SynchroObjects(Job).Where(e => e.IsDeleted))
                    RemoveFromJob(element);
            }
        }

        internal int References { get; set; }

        internal JobSyncState SyncState { get; }

        /// <summary>
        /// For example, a jobsFolder of C:\Jobs gives C:\Jobs\&lt;jobId&gt;; the Job.db check,
        /// JobPath and ConfigurationPath all build on this folder.
        /// </summary>
        private string JobFolder => Path.Combine(jobsFolder, jobId.ToString());

        #region IJobManager

        public event EventHandler<EventArgs<List<ISynchroObject>>> JobEntityDeleted;

        public event EventHandler<JobResultFileUploadProgressEventArgs> JobResultFileUploadProgressEvent;

        public event EventHandler<EventArgs<bool>> JobSyncedToServer;

        public event EventHandler<JobEntityChangeEventArg<ISynchroObject>> JobUpdated;

        public event EventHandler<ExceptionEventArgs<Exception>> OnException;

        public event EventHandler<JobDownloadCompletedEventArgs> OnJobComplete;

        public event Action TestListTransactionCompleted;

        public IJob Job { get; private set; }

        public IJobOperations JobOperations => this;

        public SynchroState SynchroState { get; private set; }

        public bool SynchroActive
        {
            get { return synchroActive; }
            // Setting true starts or wakes the worker at once; setting false only stops later
            // passes, and a pass already running completes.
            set
            {
                synchroActive = value;
                if (value)
                    RequestSync();
            }
        }

        public SynchroLevel SynchroLevel
        {
            get { return synchroLevel; }
            // Any level other than None requests a pass and may start the worker even while
            // SynchroActive is false; Work then skips Synchronize until both conditions hold.
            set
            {
                synchroLevel = value;
                if (value != SynchroLevel.None)
                    RequestSync();
            }
        }

        /// <summary>
        /// Builds a new wrapper on each call, bound to this manager and the test id; nothing is
        /// cached.
        /// </summary>
        public ITestOperations GetTestOperationsFor(Guid testId)
        {
            return new TestOperations(this, testId);
        }

        #endregion

        #region IJobOperations

        /// <summary>
        /// Technician replaces the job author; any other operator type is written to a general
        /// property slot plus an assignee whose Operator field holds that property's id, so the two
        /// stay linked.
        /// </summary>
        public void AssignOperator(IUser operatorUser, Operator operatorType)
        {
            lock (SyncRoot)
            {
                if (operatorType == Operator.Technician)
                {
                    ((IJobInternal)Job).Author = operatorUser;
                    JobChanged(Job);
                    return;
                }
                // Every operator type other than Technician and A falls to the "Operator B" slot.
                var slot = operatorType == Operator.A ? "Operator A" : "Operator B";
                // Deleted properties are skipped, so a slot whose property was deleted gets a
                // fresh BasicInfo property.
                var property = (IGeneralPropertyInternal)Job.GeneralProperties.FirstOrDefault(p => p.DisplayName == slot && !p.IsDeleted);
                if (property == null)
                {
                    property = (IGeneralPropertyInternal)JobManager.Factory.CreateGeneralProperty(slot, string.Empty, true, GeneralPropertyCategory.BasicInfo);
                    Job.GeneralProperties.Merge(new[] { property });
                }
                property.Value = operatorUser.GetOperatorName();
                Store(property);
                var assignees = ((IJobInternal)Job).Assignees;
                // The assignee is found through the property's id, not by user; reassigning a slot
                // overwrites the same assignee's user fields.
                var assignee = (IAssigneeInternal)assignees.FirstOrDefault(a => a.Operator == property.ObjectUniqueIdentifier && !a.IsDeleted);
                if (assignee == null)
                {
                    assignee = new Assignee { ObjectUniqueIdentifier = Guid.NewGuid(), Operator = property.ObjectUniqueIdentifier };
                    assignees.Add(assignee);
                }
                assignee.UserId = operatorUser.UserId;
                assignee.FirstName = operatorUser.FirstName;
                assignee.LastName = operatorUser.LastName;
                Store(assignee);
                // JobUpdated reports the property, although the assignee and the job row were
                // stored as well.
                JobChanged(property);
            }
        }

        /// <summary>
        /// Failures anywhere in the replace-and-store steps are caught and passed to the callback;
        /// the callback runs once, outside the lock, with a null error on success.
        /// </summary>
        public void AddJobAttachments(IAttachmentFile attachmentFile, Action<JobAttachmentFileUploadEventArgs> callBack)
        {
            Exception error = null;
            try
            {
                lock (SyncRoot)
                {
                    // An attachment of the same file name is replaced (the user chose to overwrite it).
                    var replaced = Job.Attachments.FirstOrDefault(a => a.FileName == attachmentFile.FileName && !a.IsDeleted);
                    if (replaced != null)
                        Delete(replaced);
                    ((IJobInternal)Job).Attachments.Add(attachmentFile);
                    Store(attachmentFile);
                    // After Store: storing an attachment deletes its file in the job (012).
                    TakeFile(attachmentFile, AttachmentPath(attachmentFile));
                    JobChanged(attachmentFile);
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            callBack?.Invoke(new JobAttachmentFileUploadEventArgs(new FileUploadEventArgs(attachmentFile, error)));
        }

        public void AddTestCategory(ITestCategory testCategory)
        {
            lock (SyncRoot)
            {
                // Stored dirty before JobChanged, so the category and the job row both wait for
                // the next upload.
                Job.TestCategories.Merge(new[] { testCategory });
                Store(testCategory);
                JobChanged(testCategory);
            }
        }

        public void AddTestIdentifier(List<ITestIdentifier> testIdentifiers, List<ITest> tests)
        {
            lock (SyncRoot)
            {
                var job = (IJobInternal)Job;
                // New identifiers are numbered after the highest existing RowNr; with existing
                // rows up to 7, three new ones get 8, 9 and 10, and an empty list starts at 0.
                // Only identifiers implementing ITestIdentifierInternal are renumbered.
                long rowNr = job.TestIdentifiers.Count == 0 ? 0 : job.TestIdentifiers.Max(i => i.RowNr) + 1;
                foreach (var identifier in testIdentifiers.OfType<ITestIdentifierInternal>())
                    identifier.RowNr = rowNr++;
                job.MasterTestIdentifiers.Merge(testIdentifiers);
                job.Tests.Merge(tests);
                // Both lists are saved as given with keepHistory false; their State is not touched
                // here, and only the job itself is marked dirty by JobChanged.
                persistency.SaveEntity(testIdentifiers, false);
                persistency.SaveEntity(tests, false);
                JobChanged(Job);
            }
        }

        public void AddUserComments(IUserComment userComment)
        {
            lock (SyncRoot)
            {
                ((IUserCommentInternal)userComment).AddedBy = user;
                ((IJobInternal)Job).Comments.Add(userComment);
                Store(userComment);
                JobChanged(userComment);
            }
        }

        /// <summary>
        /// Throws NoEntityFoundException for an unknown or already deleted id, so a false result is
        /// never returned.
        /// </summary>
        public bool DeleteAttachments(Guid attachmentId)
        {
            lock (SyncRoot)
            {
                var attachment = Job.Attachments.FirstOrDefault(a => a.ObjectUniqueIdentifier == attachmentId && !a.IsDeleted);
                if (attachment == null)
                    throw new NoEntityFoundException($"No attachment {attachmentId}");
                Delete(attachment);
                JobChanged(Job);
            }
            return true;
        }

        public void DeleteTestIdentifier(Guid testIdentifierId)
        {
            lock (SyncRoot)
            {
                var identifier = Job.TestIdentifiers.FirstOrDefault(i => i.ObjectUniqueIdentifier == testIdentifierId && !i.IsDeleted);
                if (identifier == null)
                    throw new NoEntityFoundException($"No test identifier {testIdentifierId}");
                // The identifier comes first in the list, followed by every live test that points
                // to it; all are deleted and the event receives that same list.
                var deleted = new List<ISynchroObject> { identifier };
                deleted.AddRange(Job.Tests.Where(t => t.TestIdentifier == testIdentifierId && !t.IsDeleted));
                foreach (var element in deleted)
                    Delete(element);
                JobChanged(Job);
                // Raised while SyncRoot is still held, so handlers run inside the job lock.
                JobEntityDeleted?.Invoke(this, new EventArgs<List<ISynchroObject>>(deleted));
            }
        }

        public void DownloadAttachments(IAttachmentFile attachmentFile, Action<FileDownloadEventArgs> callBack)
        {
            // DownloadFile returns the local copy when it exists and asks the server only
            // otherwise.
            DownloadFile(attachmentFile, AttachmentPath(attachmentFile), callBack);
        }

        public void DownloadConfiguration(IConfigurationFile configurationFile, Action<FileDownloadEventArgs> callBack)
        {
            DownloadFile(configurationFile, ConfigurationPath(configurationFile), callBack);
        }

        public string GetLocalPersistencyPath()
        {
            // This is the user's jobs folder shared by all jobs, not this job's own subfolder.
            return jobsFolder;
        }

        public bool UpdateGeneralPropertyValue(Guid generalPropertyId, string value)
        {
            lock (SyncRoot)
            {
                // Matched by id alone, so a property flagged deleted can still be updated; a
                // missing id returns false instead of throwing, and a null value is stored as an
                // empty string.
                var property = (IGeneralPropertyInternal)Job.GeneralProperties.FirstOrDefault(p => p.ObjectUniqueIdentifier == generalPropertyId);
                if (property == null)
                    return false;
                property.Value = value ?? string.Empty;
                Store(property);
                JobChanged(property);
                return true;
            }
        }

        public void UpdateJobCategory(JobCategory jobCategory)
        {
            lock (SyncRoot)
            {
                ((IJobInternal)Job).JobCategory = jobCategory;
                // Only the job row is marked and stored; JobChanged does both when the element is
                // the job.
                JobChanged(Job);
            }
        }

        public void UpdateUserComments(Guid commentId, string comment, string predefinedComment)
        {
            lock (SyncRoot)
            {
                // The lookup includes deleted comments; an unknown id throws
                // NoEntityFoundException.
                var userComment = (IUserCommentInternal)Job.Comments.FirstOrDefault(c => c.ObjectUniqueIdentifier == commentId);
                if (userComment == null)
                    throw new NoEntityFoundException($"No comment {commentId}");
                userComment.Comment = comment;
                userComment.PredefinedComment = predefinedComment;
                Store(userComment);
                JobChanged(userComment);
            }
        }

        public IJob CloneJob(string name)
        {
            // Clones with no category text and no extra properties.
            return CloneJob(name, null, new Dictionary<string, string>());
        }

        /// <summary>
        /// A new job with the properties, categories, identifiers and (not yet done) tests of this
        /// one; the category given by name, the given general properties set or added.
        /// </summary>
        public IJob CloneJob(string name, string comment, Dictionary<string, string> generalProperties)
        {
            lock (SyncRoot)
            {
                var factory = JobManager.Factory;
                var properties = new List<IGeneralProperty>();
                // The source's job-name property is left out; the name argument goes to
                // CreateNewJob instead.
                foreach (var source in Job.GeneralProperties.Where(p => !p.IsDeleted && p.DisplayName != Definitions.Job.JobNamePropertyKey))
                {
                    var property = (IGeneralPropertyInternal)factory.CreateGeneralProperty(source.DisplayName, source.Value, source.Visible, source.Category);
                    property.IsEditEnable = source.IsEditEnable;
                    // Predefined values are copied with fresh ids, so the clone shares no element
                    // ids with the source.
                    property.PredefinedValues = source.PredefinedValues
                        .Select(v => (IPredefinedValue)new PredefinedValue { ObjectUniqueIdentifier = Guid.NewGuid(), Value = v.Value, Constraint = v.Constraint })
                        .ToList();
                    properties.Add(property);
                }
                var clone = (Job)factory.CreateNewJob(name, properties);
                // A null dictionary counts as empty. A key matching an existing display name
                // exactly replaces its value, with null becoming an empty string; any other key is
                // added as a visible Custom property.
                foreach (var pair in generalProperties ?? new Dictionary<string, string>())
                {
                    var property = (IGeneralPropertyInternal)clone.GeneralProperties.FirstOrDefault(p => p.DisplayName == pair.Key);
                    if (property != null)
                        property.Value = pair.Value ?? string.Empty;
                    else
                        clone.GeneralProperties.Merge(new[] { factory.CreateGeneralProperty(pair.Key, pair.Value, true, GeneralPropertyCategory.Custom) });
                }
                // The comment text is parsed as a JobCategory name or number; null or unmatched
                // text leaves the category CreateNewJob gave.
                if (Enum.TryParse(comment, out JobCategory jobCategory))
                    clone.JobCategory = jobCategory;
                clone.JobType = JobType.Shared;
                clone.Author = user;
                clone.CreatorApp = Job.CreatorApp;
                clone.Description = Job.Description;
                clone.SourceJobObjectUniqueIdentifier = Job.ObjectUniqueIdentifier;
                clone.SourceJobName = Job.GeneralProperties.FirstOrDefault(p => p.DisplayName == Definitions.Job.JobNamePropertyKey)?.Value ?? string.Empty;
                clone.PredefinedComments = Job.PredefinedComments.Where(c => !c.IsDeleted)
                    .Select(c => factory.CreatePredefinedComment(c.Comment, c.Category)).ToList();

                // Maps each source category id to its new id so copied tests can be pointed at the
                // clone's own categories.
                var categories = new Dictionary<Guid, Guid>();
                foreach (var source in Job.TestCategories.Where(c => !c.IsDeleted))
                {
                    var category = factory.CreateTestCategory(source.DisplayName, source.Type, source.SubType);
                    categories[source.ObjectUniqueIdentifier] = category.ObjectUniqueIdentifier;
                    clone.TestCategories.Merge(new[] { category });
                }
                var identifiers = new Dictionary<Guid, Guid>();
                foreach (var source in Job.TestIdentifiers.Where(i => !i.IsDeleted))
                {
                    // Copied identifiers get new ids, a UTC timestamp and Dirty state, and keep
                    // RowNr, GroupId and the custom values.
                    var identifier = new TestIdentifier
                    {
                        ObjectUniqueIdentifier = Guid.NewGuid(),
                        TimeStamp = DateTime.UtcNow,
                        State = SyncObjectState.Dirty,
                        AggregatedIdentifier = source.AggregatedIdentifier,
                        RowNr = source.RowNr,
                        GroupId = source.GroupId,
                        CustomIdentifiers = source.CustomIdentifiers
                            .Select(c => (ICustomIdentifier)new CustomIdentifier { ObjectUniqueIdentifier = Guid.NewGuid(), DisplayName = c.DisplayName, Value = c.Value })
                            .ToList()
                    };
                    identifiers[source.ObjectUniqueIdentifier] = identifier.ObjectUniqueIdentifier;
                    clone.MasterTestIdentifiers.Merge(new[] { identifier });
                }
                // Tests are rebuilt through CreateNewTest from the two id maps, so results and
                // attachments are not carried over; tests whose category or identifier is deleted
                // are dropped.
                foreach (var source in Job.Tests.Where(t => !t.IsDeleted && categories.ContainsKey(t.TestCategory) && identifiers.ContainsKey(t.TestIdentifier)))
                    clone.Tests.Merge(new[] { factory.CreateNewTest(categories[source.TestCategory], identifiers[source.TestIdentifier]) });

                foreach (var source in Job.ConfigurationFiles.Where(f => !f.IsDeleted))
                {
                    var file = new ConfigurationFile
                    {
                        ObjectUniqueIdentifier = Guid.NewGuid(),
                        TimeStamp = DateTime.UtcNow,
                        State = SyncObjectState.Dirty,
                        FileName = source.FileName,
                        FileLogicalName = source.FileLogicalName,
                        FileSize = source.FileSize
                    };
                    var sourcePath = ConfigurationPath(source);
                    // The configuration entry is added even when its file is missing on the
                    // device; an existing file is copied into the clone's Configurations folder,
                    // overwriting any earlier copy.
                    if (File.Exists(sourcePath))
                    {
                        var target = Path.Combine(jobsFolder, clone.ObjectUniqueIdentifier.ToString(), "Configurations", file.FileName);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(sourcePath, target, true);
                    }
                    clone.ConfigurationFiles.Add(file);
                }
                // Returned without being saved or registered here.
                return clone;
            }
        }

        #endregion

        #region Changes

        /// <summary>
        /// Marks the element (and the job) changed on the device and stores the job row; a running
        /// synchronisation is told at once.
        /// </summary>
        internal void JobChanged(ISynchroObject element)
        {
            // The job is marked dirty whenever a child changes, and Store marks it again, so the
            // job row always carries Dirty and a fresh timestamp.
            if (!ReferenceEquals(element, Job))
                MarkDirty(Job);
            Store(Job);
            JobUpdated?.Invoke(this, new JobEntityChangeEventArg<ISynchroObject>(element));
            // Inside a test transaction the wake-up is skipped; EndTestTransaction issues it once
            // for the whole batch.
            if (transactions == 0 && synchroActive)
                RequestSync();
        }

        internal void Store<T>(T element) where T : ISynchroObject
        {
            MarkDirty(element);
            // keepHistory is false here; only StoreTest lets the caller ask for history.
            persistency.SaveEntity(element, false, out T history);
        }

        /// <summary>
        /// Same as Store but passes the caller's keepHistory flag to the persistency.
        /// </summary>
        internal void StoreTest(ITest test, bool keepHistory)
        {
            MarkDirty(test);
            persistency.SaveEntity(test, keepHistory, out ITest history);
        }

        /// <summary>
        /// Flags the element deleted; the deletion reaches the server with the next upload.
        /// </summary>
        internal void Delete<T>(T element) where T : ISynchroObject
        {
            // Marking dirty and setting IsDeleted come before DeleteJobEntity, so the row it
            // writes carries both; the element then leaves the model.
            MarkDirty(element);
            ((ISynchroObjectInternal)element).IsDeleted = true;
            persistency.DeleteJobEntity(element, true);
            RemoveFromJob(element);
        }

        /// <summary>
        /// Takes a deleted element out of the model and queues it for upload; ITestAttachmentFile
        /// is tested first, so an element matching both attachment cases is removed from the tests'
        /// lists rather than from the job's attachments.
        /// </summary>
        private void RemoveFromJob(ISynchroObject element)
        {
            var job = (IJobInternal)Job;
            switch (element)
            {
                case ITestAttachmentFile testAttachment:
                    job.Tests.Items.OfType<ITestInternal>().ToList().ForEach(t => t.AttachmentFiles.Remove(testAttachment));
                    break;
                case IAttachmentFile attachment:
                    job.Attachments.Remove(attachment);
                    break;
                case ITestIdentifier identifier:
                    job.MasterTestIdentifiers.Delete(new[] { identifier });
                    break;
                case ITest test:
                    job.Tests.Delete(new[] { test });
                    break;
                default:
                    // Other kinds, such as properties or comments, are not queued in deletions.
                    return;
            }
            deletions.Add(element);
        }

        /// <summary>
        /// Timestamps are UTC, matching the ones set in CloneJob.
        /// </summary>
        internal static void MarkDirty(ISynchroObject element)
        {
            var changed = (ISynchroObjectInternal)element;
            changed.State = SyncObjectState.Dirty;
            changed.TimeStamp = DateTime.UtcNow;
        }

        internal void RaiseEntityDeleted(ISynchroObject element)
        {
            JobEntityDeleted?.Invoke(this, new EventArgs<List<ISynchroObject>>(new List<ISynchroObject> { element }));
        }

        /// <summary>
        /// A test transaction holds back the synchronisation until it ends, so its changes go as one.
        /// </summary>
        internal void BeginTestTransaction()
        {
            // Monitor.Enter is re-entrant, so the thread holding a transaction can still call the
            // locking public methods; each Begin must be ended on the same thread, or Monitor.Exit
            // throws SynchronizationLockException.
            Monitor.Enter(SyncRoot);
            transactions++;
        }

        internal void EndTestTransaction(bool synchronizeNow)
        {
            // The count drops before the lock is released, so no other thread sees a stale depth.
            transactions--;
            Monitor.Exit(SyncRoot);
            // Raised after the lock is released, so handlers may use the job freely.
            TestListTransactionCompleted?.Invoke();
            if (synchroActive && synchroLevel != SynchroLevel.None)
            {
                // With synchronizeNow the pass runs on the calling thread before returning;
                // otherwise the worker is only signalled.
                if (synchronizeNow)
                    Synchronize();
                else
                    RequestSync();
            }
        }

        internal string JobPath(params string[] parts)
        {
            // For example, JobPath("Configurations", "a.cfg") gives
            // <jobsFolder>\<jobId>\Configurations\a.cfg.
            return Path.Combine(new[] { JobFolder }.Concat(parts).ToArray());
        }

        internal string AttachmentPath(IAttachmentFile file)
        {
            // Test attachments also use the test id in their path, so two tests can hold files of
            // the same name.
            return file is ITestAttachmentFile testFile
                ? CommonUtils.GetTestAttachmentFilePath(file.FileName, jobsFolder, jobId.ToString(), testFile.TestId.ToString())
                : CommonUtils.GetJobAttachmentFilePath(file.FileName, jobsFolder, jobId.ToString());
        }

        internal string ResultPath(IResultFile file)
        {
            return JobPath(CommonUtils.TestResultFolder, file.FileName);
        }

        private string ConfigurationPath(IConfigurationFile file)
        {
            return JobPath("Configurations", file.FileName);
        }

        /// <summary>
        /// Copies the file the element was made from into the job, unless it is there already.
        /// </summary>
        internal static void TakeFile(object fileElement, string target)
        {
            var source = JobManager.SourcePath(fileElement);
            // Full paths are compared, so a relative and an absolute form of the same file are not
            // copied onto themselves; an existing target is overwritten.
            if (string.IsNullOrEmpty(source) || !File.Exists(source) || Path.GetFullPath(source) == Path.GetFullPath(target))
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(source, target, true);
        }

        /// <summary>
        /// The local file when the device has it, else the server's copy.
        /// </summary>
        internal void DownloadFile(ISynchroObject fileElement, string path, Action<FileDownloadEventArgs> callBack)
        {
            bool downloaded;
            Exception error = null;
            try
            {
                // A local file short-circuits the server call; otherwise the result is GetFile's
                // answer. Any exception gives false with the error, and the callback always runs
                // once.
                downloaded = File.Exists(path) || new TestFlowServer(JobManager.ServerAddress, JobManager.Authentication).GetFile(jobId, fileElement.ObjectUniqueIdentifier, path);
            }
            catch (Exception ex)
            {
                downloaded = false;
                error = ex;
            }
            callBack?.Invoke(new FileDownloadEventArgs(downloaded, error));
        }

        #endregion

        #region Synchronisation

        private void RequestSync()
        {
            // The lock makes the disposed check and the thread start atomic with Dispose, so no
            // worker starts after disposal, and a request made after Dispose returns without
            // signalling.
            lock (syncRequest)
            {
                if (disposed)
                    return;
                if (worker == null)
                {
                    worker = new Thread(Work) { IsBackground = true, Name = "JobManager " + jobId };
                    worker.Start();
                }
            }
            syncRequest.Set();
        }

        private void Work()
        {
            // A pass runs as soon as the thread starts, then after each wait; disposed is checked
            // every loop, and Dispose's Set ends the current wait.
            while (!disposed)
            {
                if (synchroActive && synchroLevel != SynchroLevel.None)
                    Synchronize();
                syncRequest.WaitOne(SyncPeriod);
            }
        }

        /// <summary>
        /// One synchronisation pass: download a job the device does not hold, upload a dirty job, or
        /// take in the server's newer version.
        /// </summary>
        internal void Synchronize()
        {
            // When SynchronizationService reports offline, the pass does nothing and the state is
            // left as it was.
            if (!SynchronizationService.Instance.Online)
                return;
            var server = new TestFlowServer(JobManager.ServerAddress, JobManager.Authentication);
            try
            {
                // The events are raised once the job is free again, so their handlers may use it.
                Action raise = null;
                lock (SyncRoot)
                {
                    // Checked under the lock, so a pass that waited on Dispose stops before
                    // touching the disposed persistency.
                    if (disposed)
                        return;
                    // Only one action per pass, in this priority: no local job, then unsynced
                    // local changes, then server updates. Local changes therefore go up before
                    // newer server data is fetched.
                    if (Job == null)
                        raise = Download(server, true);
                    else if (!((IJobInternal)Job).IsJobSynced)
                        raise = Upload(server);
                    else if (SyncState.JobUpdatesAvailable || SyncState.TestUpdatesAvailable)
                        raise = Download(server, false);
                }
                raise?.Invoke();
            }
            catch (Exception ex)
            {
                Log.LogDebug(this, ex);
                // ServerPersistencyException with message INVALID_USER gives
                // UserAuthenticationFailed; any other ServerPersistencyException or non-web error
                // gives FatalError; a WebException gives NotActive. OnException runs outside the
                // lock, because the exception has already left the lock block.
                if (ex is ServerPersistencyException refused)
                    SynchroState = refused.Message == "INVALID_USER" ? SynchroState.UserAuthenticationFailed : SynchroState.FatalError;
                else if (!(ex is WebException))
                    SynchroState = SynchroState.FatalError;
                else
                    SynchroState = SynchroState.NotActive;
                OnException?.Invoke(this, new ExceptionEventArgs<Exception>(ex));
            }
        }

        private Action Download(TestFlowServer server, bool firstDownload)
        {
            SynchroState = SynchroState.SyncDown;
            // A null answer sets FatalError and raises no events; Job and the offsets stay as they
            // were.
            var stored = server.GetJob(jobId);
            if (stored == null)
            {
                SynchroState = SynchroState.FatalError;
                return null;
            }
            var summary = (JObject)stored["summary"];
            var job = JobDocument.FromJson((JObject)stored["job"]);
            if (Enum.TryParse((string)summary["category"], out JobCategory category))
                job.JobCategory = category;
            // Every element is marked Synced before the save, so the stored copy matches the
            // server's.
            foreach (var element in JobDocument.SynchroObjects(job))
                element.State = SyncObjectState.Synced;
            persistency.Save(job);

            // Every file is fetched again whether or not a local copy exists, and a false result
            // from GetFile is not checked.
            foreach (var attachment in job.Attachments)
                server.GetFile(jobId, attachment.ObjectUniqueIdentifier, AttachmentPath(attachment));
            foreach (var file in job.ConfigurationFiles)
                server.GetFile(jobId, file.ObjectUniqueIdentifier, ConfigurationPath(file));
            foreach (var test in job.Tests)
            {
                foreach (var attachment in test.AttachmentFiles)
                    server.GetFile(jobId, attachment.ObjectUniqueIdentifier, AttachmentPath(attachment));
                foreach (var result in test.Results)
                    server.GetFile(jobId, result.ObjectUniqueIdentifier, ResultPath(result));
                foreach (var file in test.ConfigurationFiles)
                    server.GetFile(jobId, file.ObjectUniqueIdentifier, ConfigurationPath(file));
            }
            // Offsets and Job change only after every file has been fetched; an exception before
            // this point leaves both as they were.
            SyncState.SetLocalOffsets((long)summary["jobOffset"], (long)summary["testOffset"]);
            Job = job;
            SynchroState = SynchroState.NotActive;
            // The events are deferred to Synchronize; OnJobComplete only fires for a first
            // download, and JobUpdated and TestListTransactionCompleted fire in every case.
            return () =>
            {
                if (firstDownload)
                    OnJobComplete?.Invoke(this, new JobDownloadCompletedEventArgs(job));
                JobUpdated?.Invoke(this, new JobEntityChangeEventArg<ISynchroObject>(job));
                TestListTransactionCompleted?.Invoke();
            };
        }

        private Action Upload(TestFlowServer server)
        {
            SynchroState = SynchroState.SyncUp;
            var job = (IJobInternal)Job;
            var jobName = Job.GeneralProperties.FirstOrDefault(p => p.DisplayName == Definitions.Job.JobNamePropertyKey)?.Value;
            // The test list is captured once, so the same tests are used for file upload and for
            // marking Synced.
            var tests = job.Tests.Items.ToList();

            // Files go up before the job document, in this order: job attachments, job
            // configuration files, test attachments, queued attachment deletions, then results.
            foreach (var attachment in job.Attachments.Where(SyncObjectState.IsDirty).ToList())
                SendFile(server, attachment, AttachmentPath(attachment));
            foreach (var file in job.ConfigurationFiles.Where(SyncObjectState.IsDirty).ToList())
                SendFile(server, file, ConfigurationPath(file));
            foreach (var attachment in tests.SelectMany(t => t.AttachmentFiles).Where(SyncObjectState.IsDirty).ToList())
                SendFile(server, attachment, AttachmentPath(attachment));
            // Only queued deletions that are attachments reach the server as file deletions;
            // SendFile sees their IsDeleted flag.
            foreach (var file in deletions.Where(d => d is IAttachmentFile))
                SendFile(server, file, null);
            var results = tests.SelectMany(t => t.Results).Where(SyncObjectState.IsDirty).ToList();
            for (int i = 0; i < results.Count; i++)
            {
                SendFile(server, results[i], ResultPath(results[i]));
                // Progress is counted per result; with three dirty results the event reports 1 of
                // 3, 2 of 3, then 3 of 3, while SyncRoot is still held.
                JobResultFileUploadProgressEvent?.Invoke(this, new JobResultFileUploadProgressEventArgs(jobName, i + 1, results.Count));
            }

            if (job.JobType == JobType.New || job.JobType == JobType.InTransit)
                job.JobType = JobType.Shared;
            // If PutJob throws, nothing is marked Synced and deletions stay queued, so the next
            // pass sends everything again.
            var offsets = server.PutJob(jobId, JobDocument.Summary(job), JobDocument.ToJson(job));

            foreach (var element in JobDocument.SynchroObjects(job))
                element.State = SyncObjectState.Synced;
            persistency.EntitySyncedToServer(job.GeneralProperties.Items.ToList());
            persistency.EntitySyncedToServer(job.Assignees);
            persistency.EntitySyncedToServer(job.Attachments);
            persistency.EntitySyncedToServer(job.ConfigurationFiles);
            persistency.EntitySyncedToServer(job.PredefinedComments);
            persistency.EntitySyncedToServer(job.Comments);
            persistency.EntitySyncedToServer(job.TestCategories.Items.ToList());
            persistency.EntitySyncedToServer(job.TestIdentifiers.ToList());
            persistency.EntitySyncedToServer(tests);
            persistency.EntitySyncedToServer(tests.SelectMany(t => t.Results).ToList());
            persistency.EntitySyncedToServer(tests.SelectMany(t => t.AttachmentFiles).ToList());
            persistency.EntitySyncedToServer(tests.SelectMany(t => t.ConfigurationFiles).ToList());
            persistency.EntitySyncedToServer(tests.Where(t => t.Comment != null).Select(t => t.Comment).ToList());
            // Queued deletions are grouped by runtime type and each group is marked Synced and
            // saved separately; the queue is then cleared.
            foreach (var kind in deletions.GroupBy(d => d.GetType()))
            {
                var deleted = kind.ToList();
                deleted.ForEach(d => ((ISynchroObjectInternal)d).State = SyncObjectState.Synced);
                persistency.EntitySyncedToServer(deleted);
            }
            deletions.Clear();
            persistency.JobSyncedToServer();

            // The offsets from PutJob become the local offsets, so the server's new version is not
            // fetched again as an update.
            SyncState.SetLocalOffsets((long)offsets["jobOffset"], (long)offsets["testOffset"]);
            SynchroState = SynchroState.NotActive;
            return () => JobSyncedToServer?.Invoke(this, new EventArgs<bool>(true));
        }

        private void SendFile(TestFlowServer server, ISynchroObject fileElement, string path)
        {
            // Deletion ignores path, so callers may pass null; a live element whose local file is
            // missing is skipped, yet it is still marked Synced after PutJob.
            if (fileElement.IsDeleted)
                server.DeleteFile(jobId, fileElement.ObjectUniqueIdentifier);
            else if (File.Exists(path))
                server.PutFile(jobId, fileElement.ObjectUniqueIdentifier, path);
        }

        #endregion

        /// <summary>
        /// Waits for a synchronisation pass under way; the worker stops before its next one.
        /// </summary>
        public void Dispose()
        {
            // Setting the flag under syncRequest stops RequestSync from starting a worker
            // afterwards; the Set wakes the worker so its loop ends. The thread is not joined.
            lock (syncRequest)
                disposed = true;
            syncRequest.Set();
            // Waits for any pass or open test transaction holding SyncRoot before the persistency
            // is disposed.
            lock (SyncRoot)
                persistency.Dispose();
        }
    }
}
