using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlow.Persistency
{
    /// <summary>
    /// Keeps one job open at a time in Job and m_jobPersistencyHandler, alongside a summary handler
    /// for the job list. Opening another job replaces both, and Dispose releases the process-wide
    /// job semaphore taken by Read.
    /// </summary>
    public class PersistencyLocal : IPersistencyLocal
    {
        private readonly ILocalPersistencyOptions m_localPersistencyOptions;
        private readonly IPersistencyJobEntityFactory m_persistencyJobEntityFactory;
        private readonly ISQLiteFactory m_sqLiteDataFactory;
        private readonly string m_localPersistencyFolder;

        private JobSummaryPersistencyHandler m_jobSummaryPersistencyHandler;
        private IJobPersistencyHandler       m_jobPersistencyHandler;
        /// <summary>
        /// Timeout in milliseconds that Read waits for the named job semaphore before throwing
        /// JobAlreadyInUseException.
        /// </summary>
        private readonly uint                m_jobMutexTimeout = 1000;

        //-----------------------------------------------------
        // Constructor
        //-----------------------------------------------------
        public PersistencyLocal(ILocalPersistencyOptions localPersistencyOptions,IPersistencyJobEntityFactory persistencyJobEntityFactory, ISQLiteFactory dataFactory, string localPersistencyFolder)
        {
            m_localPersistencyOptions     = localPersistencyOptions;
            m_persistencyJobEntityFactory = persistencyJobEntityFactory;
            Name                          = m_localPersistencyOptions.Name;
            m_sqLiteDataFactory           = dataFactory;
            m_localPersistencyFolder      = localPersistencyFolder;
            // The summary handler is created up front so that DeleteJob and the entity calls can
            // use it before any job is read or saved.
            m_jobSummaryPersistencyHandler = GetNewJobSummaryPersistencyHandler();
        }
        //-----------------------------------------------------
        // GetNewJobSummaryPersistencyHandler
        //-----------------------------------------------------
        private JobSummaryPersistencyHandler GetNewJobSummaryPersistencyHandler()
        {
          return new JobSummaryPersistencyHandler(m_persistencyJobEntityFactory,m_sqLiteDataFactory,m_localPersistencyFolder);
        }
        //-----------------------------------------------------
        // GetNewJobPersistencyHandler
        //-----------------------------------------------------
        private JobPersistencyHandler GetNewJobPersistencyHandler(Guid jobId)
        {
          return new JobPersistencyHandler(jobId,m_localPersistencyOptions,m_persistencyJobEntityFactory,m_sqLiteDataFactory,m_localPersistencyFolder);
        }
        private IJobPersistencyHandler GetNewJobPersistencyHandler(IJob job)
        {       
          return new JobPersistencyHandler(job,m_localPersistencyOptions,m_persistencyJobEntityFactory,m_sqLiteDataFactory,m_localPersistencyFolder);
        }


        //-----------------------------------------------------------------------------------------------------
        #region IPersistencyLocal

        /// <summary>
        /// Persistency Name    
        /// </summary>
        public string Name {get; private set;}

        /// <summary>
        /// Persistency Synchronzastion State
        /// </summary>
        public SynchroState SynchroState { get; private set; }

        /// <summary>
        /// This job is used for saving atomic operation so that if anything fails 
        /// server and client have same set of jobs to be synchronized. 
        /// </summary>
        public IJob Job { get; private set; }

        /// <summary>
        /// Persistancy Read job with entire entity, if listing then no entity needs to be 
        /// </summary>
        /// <param name="jobId"></param>
        /// <returns></returns>
        public IJob Read(Guid jobId)
        {
            // The lock is taken before anything else, so a job whose lock is held elsewhere throws
            // here and the current handler and state stay as they were.
            CreateJobMutex(jobId.ToString());
            m_jobPersistencyHandler = GetNewJobPersistencyHandler(jobId);
            // SynchroState is a flag set. It is set with |= and cleared with ^=, so the clear only
            // works if the flag was not already set on entry.
            SynchroState |= SynchroState.SynchroReadInProgress;

            try
            {
                string jobFolder = Path.Combine(m_localPersistencyFolder, jobId.ToString());
                string jobDb     = Path.Combine(jobFolder, @"Job.db");
                // If the job folder or its Job.db is missing, Job is cleared and null is returned.
                if (Directory.Exists(jobFolder) && File.Exists(jobDb))
                {
                    Job = m_jobPersistencyHandler.ReadJob();
                    m_jobSummaryPersistencyHandler.BindJob(Job);
                }
                else
                {
                    Job = null;
                }
            }

            finally
            {
                SynchroState ^= SynchroState.SynchroReadInProgress;
            }

            return Job;
        }


        /// <summary>
        /// Persists job into persistency layer 
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public bool Save(IJob job)
        {
            // Unlike Read, Save takes no job semaphore.
            Job = job;
            m_jobPersistencyHandler = GetNewJobPersistencyHandler(Job);

            SynchroState |= SynchroState.SynchroWriteInProgress;

            try
            {
                m_jobPersistencyHandler.SaveJob();

                // The summary database is created on every save, so the first save also works when
                // JobSummary.db does not exist yet.
                if (m_jobSummaryPersistencyHandler == null)
                    m_jobSummaryPersistencyHandler = GetNewJobSummaryPersistencyHandler();
                m_jobSummaryPersistencyHandler.CreateJobSummaryDatabase();
                m_jobSummaryPersistencyHandler.BindJob(Job);
                m_jobSummaryPersistencyHandler.SaveJobSummary();
            }
            finally
            {
                SynchroState ^= SynchroState.SynchroWriteInProgress;
            }

            // Returns true whenever no exception is thrown. A failure inside the try reaches the
            // caller as an exception, with the write flag already cleared.
            return true;
        }

        public bool SaveBegin(IJob job)
        {
            SynchroState |= SynchroState.SynchroWriteInProgress;
            try
            {
                Job = job;
                // The cast assumes every IJob handed in also implements IJobInternal. Any other
                // type throws InvalidCastException.
                IJobInternal jobInternal = (IJobInternal)Job;
                // InTransit marks a job whose save is not finished. SaveEnd moves it to New.
                jobInternal.JobType      = JobType.InTransit;

                // General properties are kept out of the basic save and merged back afterwards
                List<IGeneralProperty> generalProperty = jobInternal.GeneralProperties.Items.ToList();
                // The list is copied before Delete, so the same items can still be merged back
                // after SaveBasicJob.
                jobInternal.GeneralProperties.Delete(generalProperty);
                
                // Create Persistency
                m_jobPersistencyHandler  = GetNewJobPersistencyHandler(Job);
               
                // Setting job summary handler null. This is done so that intermediate job files 
                // are not visible to end user. This means that if call to save begin is successful
                // Only call could have been made are to 
                // 1. DeleteInTransitJob
                // 2. completeInTransitJob
                m_jobSummaryPersistencyHandler = null; 
              
                // Save 
                m_jobPersistencyHandler.SaveBasicJob();
              
                // This is to avoid JobSidePanel to show errors for missing Details page.
                jobInternal.GeneralProperties.Merge(generalProperty);
            }

            finally
            {
                SynchroState ^= SynchroState.SynchroWriteInProgress;
            }

            return true;
        }
        
        /// <summary>
        /// This method would be called if there is any error during job initialization. 
        /// Initilization consists of two parts, a save procedure which is inside SaveBegin 
        /// another thing used for initializing the job with various jobentities such as test result, 
        /// comments or any other related jobentities. 
        /// </summary>
        /// <param name="job">Job which needs to be cleaned up</param>
        public void DeleteInTransitJob(IJob job)
        {
            // Cleans up through the handler created by the last SaveBegin or Save. The job
            // argument is not used. Before any save, nothing happens.
            if (m_jobPersistencyHandler != null)
                m_jobPersistencyHandler.DeleteInTransitJob();
        }

        
        /// <summary>
        /// This method is needed to indicate that Job Save Is completed. since we save in atomic form
        /// every job would be kept with state as InTransit until this method is called. 
        /// </summary>
        /// <returns></returns>
        public bool SaveEnd() 
        {
            // Only an InTransit job is promoted, so any other JobType set during initialization is
            // kept.
            if (Job.JobType == JobType.InTransit)
                ((IJobInternal)Job).JobType = JobType.New;
                    
            // A fresh summary handler replaces the null one that SaveBegin left, which makes the
            // job visible in the summary list from here on.
            m_jobSummaryPersistencyHandler = GetNewJobSummaryPersistencyHandler();
            m_jobSummaryPersistencyHandler.CreateJobSummaryDatabase();
            m_jobSummaryPersistencyHandler.BindJob(Job);
            m_jobSummaryPersistencyHandler.SaveJobSummary();
            // Rewrites the job entity so the stored JobType matches the promoted one. No history
            // is kept, and the history copy is ignored.
            m_jobPersistencyHandler.UpdateJobEntity(Job,false,out IJob history);
            return true;
        }

        /// <summary>
        /// Saves individual job entities into persistency layer
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="jobEntity"></param>
        /// <param name="historyEntity"></param>
        /// <returns></returns>
        public bool SaveEntity<T>(T jobEntity, bool keepHistory, out T historyEntity) 
                                                                                where T:ISynchroObject
        {
            // History is kept only when the caller asks for it and the options allow it.
            bool asHistory = keepHistory && m_localPersistencyOptions.IsHistoryRequire;
                
            // Requires a job handler from Read, Save or SaveBegin. Without one this throws
            // NullReferenceException.
            m_jobPersistencyHandler.UpdateJobEntity<T>(jobEntity,asHistory, out historyEntity);
            // The summary is null between SaveBegin and SaveEnd. Entities saved then reach the
            // summary only through SaveEnd.
            if (m_jobSummaryPersistencyHandler != null)
                 m_jobSummaryPersistencyHandler.UpdateJobEntity(jobEntity);


            return true;
        }


        /// <summary>
        /// Same as above but multiple entities
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="jobEntities"></param>
        /// <returns></returns>
        public bool SaveEntity<T>(IEnumerable<T> jobEntities, bool keepHistory) where T : ISynchroObject
        {
            // The input is read once here, so a lazy sequence is not run again by the handler
            // calls below.
            var jobEntityList = jobEntities.ToList();
            // An empty input writes nothing and returns false.
            if (jobEntityList.Any())
            {
                try
                {
                    SynchroState |= SynchroState.SynchroWriteInProgress;
                    bool asHistory = keepHistory && m_localPersistencyOptions.IsHistoryRequire;
                    // string.Empty is passed as the dependent-entity argument, so these entities
                    // are saved without a parent entity.
                    m_jobPersistencyHandler.UpdateJobEntity<T>(jobEntityList, string.Empty, asHistory);

                    if (m_jobSummaryPersistencyHandler != null)
                        m_jobSummaryPersistencyHandler.UpdateJobEntity<T>(jobEntityList);

                }
                finally 
                {
                    SynchroState ^= SynchroState.SynchroWriteInProgress;
                }

                return true;
            }
            
            return false; 
        }


        
        /// <summary>
        /// Deletes a job entity from the job and the job summary persistency, 
        /// optionally keeping it marked as deleted
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="jobEntity"></param>
        public bool DeleteJobEntity<T>(T jobEntity, bool keepWithFlag) where T : ISynchroObject
        {
            // Returns false when no job has been read or saved. The summary is null between
            // SaveBegin and SaveEnd and is then skipped.
            if (m_jobPersistencyHandler != null)
            {
                m_jobPersistencyHandler.DeleteJobEntity(jobEntity, keepWithFlag);
                if (m_jobSummaryPersistencyHandler != null)
                    m_jobSummaryPersistencyHandler.DeleteJobEntity(jobEntity, keepWithFlag);
                return true;
            }
            
            return false;
        }

        /// <summary>
        ///  overloaded version of above function 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="jobEntities"></param>
        public bool DeleteJobEntity<T>(IEnumerable<T> jobEntities, bool keepWithFlag) where T : ISynchroObject
        {
            List<T> jobEntityList = jobEntities.ToList();
            // Unlike the single-entity overload, this one does not check for a null handler.
            m_jobPersistencyHandler.DeleteJobEntity(jobEntityList, keepWithFlag);
            if (m_jobSummaryPersistencyHandler != null)
                m_jobSummaryPersistencyHandler.DeleteJobEntity(jobEntityList, keepWithFlag);

            return true;
        }

        /// <summary>
        /// This is used by sync client to make clear that time stamp maintained in local persistency is up to date
        /// with remote persistency. This is also means that all potential changes in the job is handled by pushing 
        /// it to server. 
        /// </summary>
        /// <returns></returns>
        public bool JobSyncedToServer()
        {
            // Does nothing and returns false when no job is open.
            if (m_jobPersistencyHandler != null)
            {
                m_jobPersistencyHandler.JobSyncedToServer();
                // Job here is the job last read or saved, so the summary row follows that job's
                // sync state and type.
                m_jobSummaryPersistencyHandler.UpdateJobSummarySyncStatus(Job);
                m_jobSummaryPersistencyHandler.UpdateJobSummaryJobType(Job);
                return true;
            }
            
            return false;
        }
        

        /// <summary>
        /// Generic entity bind when synchronizing a job to server
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="changeEntity"></param>
        public void EntitySyncedToServer<T>(IEnumerable<T> changeEntity) where T : ISynchroObject
        {

            if (m_jobPersistencyHandler != null)
            {
                m_jobPersistencyHandler.EntitySyncedToServer<T>(changeEntity);
                m_jobSummaryPersistencyHandler.UpdateJobSummarySyncStatus(Job);
            }
        }


        /// <summary>
        ///  gets listing from folder where all jobs are maintained listing method would only
        /// provide summary about jobs.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IJobSummary> GetJobSummaryList()
        {
            var jobSummaryDbFile = Path.Combine(m_localPersistencyFolder, "JobSummary.db");
            // The summary handler is only created when JobSummary.db exists, so listing never
            // creates the database. Without the file the result is an empty list.
            return File.Exists(jobSummaryDbFile)? GetNewJobSummaryPersistencyHandler().ReadJobSummary():
                       new List<IJobSummary>(); 
        }


        /// <summary>
        /// Get template summaries
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IJobSummary> GetTemplateSummaryList()
        {
            string jobSummaryDbFile = Path.Combine(m_localPersistencyFolder, "JobSummary.db");
            return File.Exists(jobSummaryDbFile) ? GetNewJobSummaryPersistencyHandler().ReadTemplateSummary() :
                                                   new List<IJobSummary>();
        }



        /// <summary>
        /// Gets job summaries, skipping the given jobs
        /// </summary>
        /// <param name="skipThisJobList"></param>
        /// <returns></returns>
        public IEnumerable<IJobSummary> GetJobSummaryList(IList<Guid> skipThisJobList, long lastUpdate)
        {
            // Unlike the overload above, this one does not check that JobSummary.db exists first.
            return GetNewJobSummaryPersistencyHandler().ReadJobSummary(skipThisJobList, lastUpdate);
        }

        /// <summary>
        /// Deletes a job withthe given guid 
        /// </summary>
        /// <param name="jobId"></param>
        public bool DeleteJob(Guid jobId, bool keepWithFlag)
        {
            // The folder is named by the job Guid, the same path Read checks.
            string jobFolder = Path.Combine(m_localPersistencyFolder, jobId.ToString());
            if (Directory.Exists(jobFolder))      
                Directory.Delete(jobFolder, true);

            var jobSummaryDbFile = Path.Combine(m_localPersistencyFolder, "JobSummary.db");
            if (File.Exists(jobSummaryDbFile))
            {
                // Skipped when JobSummary.db is missing. This uses the shared summary handler,
                // or a new one while it is null between SaveBegin and SaveEnd.
                (m_jobSummaryPersistencyHandler ?? GetNewJobSummaryPersistencyHandler()).DeleteJobSummary(jobId, keepWithFlag);
            }

            return true;
        }

        /// <summary>
        /// Just a dummy function for offline case, this is a specific call for SOAP based architecture
        /// </summary>
        public void ServerJobDownloadCompleted()
        {
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Handlers are set to null only after Dispose, so a second call to Dispose does
            // nothing to them.
            if (m_jobPersistencyHandler is IDisposable jobPersistencyHandler)
            {
               jobPersistencyHandler.Dispose();
               m_jobPersistencyHandler = null;
            }

            if (m_jobSummaryPersistencyHandler is IDisposable jobSummaryPersistencyHandler)
            {
                jobSummaryPersistencyHandler.Dispose();
                m_jobSummaryPersistencyHandler = null;
            }

            Job = null;
            // This releases whatever job semaphore the process holds, even one taken by another
            // PersistencyLocal instance, because SemaphoreOperations keeps a single static
            // semaphore.
            SemaphoreOperations.ReleaseJobSemaphore();
        }

        private void CreateJobMutex(string key)
        {
            // The Guid string is used as the semaphore key, so two readers of the same job
            // compete for the same lock.
            if (!SemaphoreOperations.AcquireJobSemaphore(key, m_jobMutexTimeout))
            {
                throw new JobAlreadyInUseException("Job is already in use by another application");
            }
        }

        #endregion
    }
}
