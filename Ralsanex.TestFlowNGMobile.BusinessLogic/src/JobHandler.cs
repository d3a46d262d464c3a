using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    /// <summary>
    /// This class is used by the mobile app only to handle the jobs. Using this class, the application can create
    /// a new job, load an existing job, open, silent open.
    /// </summary>
    public sealed class JobHandler: IJobHandler
    { 
        #region Members

        /// <summary>
        /// Instance of JobHandler
        /// </summary>
        private static JobHandler jobHandler;

        /// <summary>
        /// JobHandler lock object to ensure the thread-safety.
        /// </summary>
        private static readonly object JobHandlerLock = new object();

        #endregion

        #region Properties

        /// <summary>
        /// Public method to get the JobEntityFactory.
        /// </summary>
        public static IJobEntityFactory JobEntityFactory => JobManager.Factory;

        /// <summary>
        /// Public property to get the JobManager.
        /// </summary>
        public IJobManager CurrentJobManager { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        private JobHandler()
        {}

        #endregion

        #region Public method
        /// <summary>
        /// Factory(Singleton) method to get the Instance of JobHandler
        /// This is the common method for all other method to get the Instance.
        /// </summary>
        public static JobHandler Self()
        {
            lock(JobHandlerLock)
            {
                if(jobHandler == null)
                {
                    jobHandler = new JobHandler();
                }
            }

            return jobHandler;
        }

        /// <summary>
        /// Public method to get the all job summaries
        /// </summary>
        /// <returns>List of all job summaries</returns>
        public static List<IJobSummary> GetJobSummaryList()
        {
            return JobManager.GetLocalJobList().ToList();
        }

        public static List<IJobSummary> GetTemplateSummaryList()
        {
            return JobManager.GetLocalTemplateList().ToList();
        }

        public static List<IJobSummary> GetJobSummaryList(List<Guid> skipThisJobList, long lastUpdate)
        {
            return JobManager.GetLocalJobList(skipThisJobList, lastUpdate).ToList();
        }
       
        /// <summary>
        /// Public method to load a job for a given job Id.
        /// </summary>
        /// <param name="jobId">Job Id to be loaded.</param>
        /// <returns>Job</returns>
        public IJob LoadJob(Guid jobId)
        {
            // Guid.Empty is rejected as if it were a null id.
            if(jobId.Equals(Guid.Empty))
            {
                throw new ArgumentNullException(nameof(jobId));
            }

            // Before loading a new job we have to release the current JobManager as, in mobile.
            // we only have single job in our app, and while loading a new job we have to open a new JobManager.
            if(CurrentJobManager?.Job != null)
            {
                var openJobId = CurrentJobManager.Job.ObjectUniqueIdentifier;
                // Reloading the open job returns it as is, without releasing it or opening a new
                // manager.
                if (openJobId.Equals(jobId))
                {
                    return CurrentJobManager.Job;
                }
                JobManager.Release(openJobId);
            }

            CurrentJobManager = JobManager.For(jobId);
            // OnDemand synchronisation for the opened job; the upload and download classes skip it
            // via SetOpenedJob.
            CurrentJobManager.SynchroLevel = SynchroLevel.OnDemand;
            
            ServerJobDownLoader.SetOpenedJob(jobId);
            ServerJobUploader.SetOpenedJob(jobId);

            return CurrentJobManager.Job;
        }

        /// <summary>
        /// Public method to create a new job
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public IJobManager CreateJob(IJob job)
        {
            if(job == null)
            {
                throw new ArgumentNullException("job cannot be null.");
            }

            if (CurrentJobManager?.Job != null)
            {
                // This overload of Release takes no id, unlike the one used in LoadJob.
                JobManager.Release();
            }

            CurrentJobManager = JobManager.For(job);

            return CurrentJobManager;
        }

       
        public void Dispose()
        {
            if (this.CurrentJobManager != null && this.CurrentJobManager.Job != null)
            {
                Console.WriteLine("Job Handler Dispose : " + this.CurrentJobManager.Job.ObjectUniqueIdentifier.ToString());
                JobManager.Release(this.CurrentJobManager.Job.ObjectUniqueIdentifier);
            }

            // Clearing the singleton makes the next Self call build a fresh handler.
            jobHandler = null;
        }

        public static void Release()
        {
            jobHandler?.Dispose();
        }
        #endregion
    }
}
