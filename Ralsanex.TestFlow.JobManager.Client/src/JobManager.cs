/*
 * Keeps one reference-counted manager per job id in a static registry: For creates or reuses an
 * instance and adds a reference, Release takes one away and disposes the instance when none are
 * left. A single lock, SyncRoot, guards both the registry and a cache holding one local store per
 * user jobs folder, which serves the job and template lists. Configure is expected before any
 * setting is read; until then the local options fall back to defaults and the server address is
 * null. DeleteJob first flags the job as deleted in the local store, then asks the server, and
 * drops the local line only once the server call returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.LocalDB;
using Ralsanex.TestFlow.Persistency;

namespace Ralsanex.TestFlow.JobManager.Client
{
    /// <summary>
    /// Entry point of the job manager: one manager per open job (counted: every For is matched by a
    /// Release), the local job lists of the signed-in user and the deletion of jobs on the device and
    /// on the TestFlow server.
    /// </summary>
    public static class JobManager
    {
        /// <summary>
        /// Guards Instances and ListPersistencies together, so a registry change and the store work
        /// tied to it happen as one step.
        /// </summary>
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Each instance's References counts the For calls for its id that no Release(Guid) has
        /// matched yet.
        /// </summary>
        private static readonly Dictionary<Guid, JobManagerInstance> Instances = new Dictionary<Guid, JobManagerInstance>();
        /// <summary>
        /// Keyed by the user jobs folder path, so every user and account pair gets its own store,
        /// made on first use.
        /// </summary>
        private static readonly Dictionary<string, PersistencyLocal> ListPersistencies = new Dictionary<string, PersistencyLocal>();
        /// <summary>
        /// The same factory backs the public Factory wrapper, PersistencyFactory and every store
        /// made by CreatePersistency.
        /// </summary>
        private static readonly JobEntityFactory EntityFactory = new JobEntityFactory();
        private static IJobManagerConfiguration configuration;
        /// <summary>
        /// The lambda reads the static configuration field each time it is invoked, so options set
        /// by a later Configure call are seen.
        /// </summary>
        private static readonly UserAuthentication authentication = new UserAuthentication(() => configuration?.UserAuthenticationOptions);

        /// <summary>
        /// Creates the job elements; file elements remember the file they were made from.
        /// </summary>
        public static IJobEntityFactory Factory { get; } = new ClientEntityFactory(EntityFactory);

        public static IdentifierGenerator IdentifierGenerator { get; } = new IdentifierGenerator();

        public static void Configure(IJobManagerConfiguration jobManagerConfiguration)
        {
            // The object is kept by reference; later changes to it are seen because every setting
            // is read through it.
            configuration = jobManagerConfiguration;
        }

        public static void ConfigureLogs()
        {
            // All three types log under the one category name "JobManager".
            Log.BindCategory(typeof(JobManager), "JobManager");
            Log.BindCategory(typeof(JobManagerInstance), "JobManager");
            Log.BindCategory(typeof(UserAuthentication), "JobManager");
        }

        public static IUserAuthentication GetAuthentication()
        {
            return Authentication;
        }

        internal static UserAuthentication Authentication => authentication;

        /// <summary>
        /// Without a configuration or local options, each read builds a new options object with
        /// history required and no Path.
        /// </summary>
        internal static ILocalPersistencyOptions LocalPersistencyOptions => configuration?.LocalPersistencyOptions ?? new LocalPersistencyOptions { IsHistoryRequire = true };

        /// <summary>
        /// The stream persistency address takes precedence; otherwise the TFSServer entry of the
        /// TFS options is used, and null if neither is set.
        /// </summary>
        internal static string ServerAddress => configuration?.StreamPersistencyOptions?.ServerAddress ?? configuration?.TFSCommunicationOptions?.TFSServerAddress;

        internal static IPersistencyJobEntityFactory PersistencyFactory => EntityFactory;

        /// <summary>
        /// Null for any element that Factory's file methods did not create.
        /// </summary>
        internal static string SourcePath(object fileElement) => ClientEntityFactory.SourcePath(fileElement);

        internal static PersistencyLocal CreatePersistency(string userJobsFolder)
        {
            // Makes sure the folder exists before the store is opened in it; an existing folder is
            // left as it is.
            Directory.CreateDirectory(userJobsFolder);
            return new PersistencyLocal(LocalPersistencyOptions, EntityFactory, new SQLiteFactory(), userJobsFolder);
        }

        #region Managers

        /// <summary>
        /// The manager of a job: the stored job, or, for a job the device does not hold yet, a manager
        /// whose job comes with the first download.
        /// </summary>
        public static IJobManager For(Guid jobId)
        {
            // Lookup, creation and the increment happen under one lock, so two callers asking for
            // the same id share one instance.
            lock (SyncRoot)
            {
                if (!Instances.TryGetValue(jobId, out var instance))
                {
                    // The manager is bound to the user signed in when it is first created; later
                    // callers for the same id get this instance even if another user is now signed
                    // in.
                    instance = new JobManagerInstance(jobId, Authentication.CurrentLoginUser, null);
                    Instances[jobId] = instance;
                }
                instance.References++;
                return instance;
            }
        }

        /// <summary>
        /// The manager of a job made on the device; the job is stored first.
        /// </summary>
        public static IJobManager For(IJob job)
        {
            lock (SyncRoot)
            {
                // When a manager for this id already exists, it is returned as it is and the job
                // passed in is not given to it.
                if (!Instances.TryGetValue(job.ObjectUniqueIdentifier, out var instance))
                {
                    instance = new JobManagerInstance(job.ObjectUniqueIdentifier, Authentication.CurrentLoginUser, job);
                    Instances[job.ObjectUniqueIdentifier] = instance;
                }
                instance.References++;
                return instance;
            }
        }

        /// <summary>
        /// True only while a manager for the id is registered, not whether the job is stored on the
        /// device.
        /// </summary>
        public static bool Exists(Guid jobId)
        {
            lock (SyncRoot)
                return Instances.ContainsKey(jobId);
        }

        public static void Release(Guid jobId)
        {
            JobManagerInstance released = null;
            lock (SyncRoot)
            {
                // Two For calls followed by one Release leave References at 1 and the manager
                // registered; a Release for an unknown id does nothing.
                if (Instances.TryGetValue(jobId, out var instance) && --instance.References <= 0)
                {
                    Instances.Remove(jobId);
                    released = instance;
                }
            }
            // Dispose runs after the lock is left, so other For and Release calls do not wait on
            // it.
            released?.Dispose();
        }

        /// <summary>
        /// Releases every manager, whoever holds it.
        /// </summary>
        public static void Release()
        {
            List<JobManagerInstance> released;
            lock (SyncRoot)
            {
                // Takes a snapshot of the managers and clears the registry whatever their counts;
                // a later Release(Guid) for one of them finds nothing.
                released = Instances.Values.ToList();
                Instances.Clear();
            }
            released.ForEach(instance => instance.Dispose());
        }

        public static object GetJobSyncState(Guid jobId)
        {
            // Null when no manager for the job is open.
            lock (SyncRoot)
                return Instances.TryGetValue(jobId, out var instance) ? instance.SyncState : null;
        }

        public static SynchroState GetSynchroState(Guid jobId)
        {
            // NotActive when no manager for the job is open.
            lock (SyncRoot)
                return Instances.TryGetValue(jobId, out var instance) ? instance.SynchroState : SynchroState.NotActive;
        }

        #endregion

        #region Local jobs

        public static IEnumerable<IJobSummary> GetLocalJobList()
        {
            return GetLocalJobList(Authentication.CurrentLoginUser);
        }

        public static IEnumerable<IJobSummary> GetLocalJobList(IUser user)
        {
            return ListPersistency(user).GetJobSummaryList();
        }

        public static IEnumerable<IJobSummary> GetLocalJobList(List<Guid> skipThisJobList, long lastUpdate)
        {
            // The skip list and lastUpdate go straight to the store of the signed-in user.
            return ListPersistency(Authentication.CurrentLoginUser).GetJobSummaryList(skipThisJobList, lastUpdate);
        }

        public static IEnumerable<IJobSummary> GetLocalTemplateList()
        {
            return ListPersistency(Authentication.CurrentLoginUser).GetTemplateSummaryList();
        }

        public static void DeleteLocalJob(Guid jobId, bool keepWithFlag)
        {
            DeleteLocalJob(jobId, keepWithFlag, Authentication.CurrentLoginUser);
        }

        /// <summary>
        /// Removes the job from the device only; with keepWithFlag its line stays, marked deleted.
        /// </summary>
        public static void DeleteLocalJob(Guid jobId, bool keepWithFlag, IUser user)
        {
            // No manager of the job can be made while its folder goes.
            lock (SyncRoot)
            {
                // The manager is removed and disposed here whatever its References count, before
                // the store deletes the job.
                if (Instances.TryGetValue(jobId, out var instance))
                {
                    Instances.Remove(jobId);
                    instance.Dispose();
                }
                // ListPersistency takes SyncRoot again; C# locks are re-entrant, so the thread
                // already holding it is not blocked.
                ListPersistency(user).DeleteJob(jobId, keepWithFlag);
            }
        }

        /// <summary>
        /// Deletes the job on the device and on the TestFlow server. While the server cannot be
        /// reached the job stays listed as deleted, and the synchronisation deletes it on the server later.
        /// </summary>
        public static bool DeleteJob(Guid jobId)
        {
            // The user is read once, so both deletions below reach the same store even if the
            // sign-in changes in between.
            var user = Authentication.CurrentLoginUser;
            // Keeps the line flagged as deleted until the server call has returned.
            DeleteLocalJob(jobId, true, user);
            try
            {
                // The boolean result is not checked: a job the server did not have still has its
                // local line removed below.
                new TestFlowServer(ServerAddress, Authentication).DeleteJob(jobId);
            }
            catch (Exception ex) when (ex is WebException || ex is ServerPersistencyException)
            {
                Log.LogDebug(typeof(JobManager), ex);
                // Reports success even though only the local flag was set.
                return true;
            }
            lock (SyncRoot)
                ListPersistency(user).DeleteJob(jobId, false);
            return true;
        }

        private static PersistencyLocal ListPersistency(IUser user)
        {
            // The folder is worked out from the user's id and account name, so every account of a
            // user has its own store.
            var folder = Constants.GetUserJobsFolder(user);
            lock (SyncRoot)
            {
                // Creates the store only once per folder; later calls return the cached one.
                if (!ListPersistencies.TryGetValue(folder, out var persistency))
                    ListPersistencies[folder] = persistency = CreatePersistency(folder);
                return persistency;
            }
        }

        #endregion

        /// <summary>
        /// The entity factory of the definitions; the attachment, test attachment and result files it
        /// makes keep the path of their file, so the manager can take the file into the job.
        /// </summary>
        private class ClientEntityFactory : IJobEntityFactory
        {
            /// <summary>
            /// Entries are keyed by object identity and go when the element itself is collected, so
            /// the table does not keep elements alive.
            /// </summary>
            private static readonly ConditionalWeakTable<object, string> SourcePaths = new ConditionalWeakTable<object, string>();
            private readonly IJobEntityFactory factory;

            public ClientEntityFactory(IJobEntityFactory factory)
            {
                this.factory = factory;
            }

            public static string SourcePath(object fileElement)
            {
                return fileElement != null && SourcePaths.TryGetValue(fileElement, out var path) ? path : null;
            }

            private static T Remember<T>(T fileElement, string path) where T : class
            {
                // A second call for the same element replaces its path.
                SourcePaths.AddOrUpdate(fileElement, path);
                return fileElement;
            }

            public IJob CreateNewJob(string name, List<IGeneralProperty> generalProperties) => factory.CreateNewJob(name, generalProperties);

            public ITest CreateNewTest(Guid categoryId, Guid identifierId) => factory.CreateNewTest(categoryId, identifierId);

            /// <summary>
            /// Only result, attachment and test attachment files have their paths remembered; every
            /// other create call is passed straight through.
            /// </summary>
            public IResultFile CreateResultFile(string path) => Remember(factory.CreateResultFile(path), path);

            public ITestCategory CreateTestCategory(string displayName, string type, string subType) => factory.CreateTestCategory(displayName, type, subType);

            public IAttachmentFile CreateAttachmentFile(string path) => Remember(factory.CreateAttachmentFile(path), path);

            public ITestAttachmentFile CreateTestAttachmentFile(string path) => Remember(factory.CreateTestAttachmentFile(path), path);

            public IGeneralProperty CreateGeneralProperty(string name, string value, bool visible, GeneralPropertyCategory category) => factory.CreateGeneralProperty(name, value, visible, category);

            public IPredefinedComment CreatePredefinedComment(string comment, string category) => factory.CreatePredefinedComment(comment, category);

            public ITestUserComment CreateTestUserComment(string comment, string predefinedComment) => factory.CreateTestUserComment(comment, predefinedComment);

            public IUserComment CreateUserComment(string comment, string predefinedComment) => factory.CreateUserComment(comment, predefinedComment);

            public IUser CreateUser(string userId, string firstName, string lastName, string accountName) => factory.CreateUser(userId, firstName, lastName, accountName);
        }
    }
}
