namespace Ralsanex.TestFlow.Persistency
{
    using JobManager.Definitions;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Interface to handle all the persistency operation around job summary
    /// </summary>
    internal interface IJobSummaryPersistencyHandler : IJobBinder
    {
        /// <summary>
        /// creates the job summary database
        /// </summary>
        void CreateJobSummaryDatabase();

        /// <summary>
        /// Reads the summaries of all jobs held on the device.
        /// </summary>
        IEnumerable<IJobSummary> ReadJobSummary();

        /// <summary>
        /// Skips the jobs in skipJobs; lastUpdated limits the result by last update time.
        /// </summary>
        IEnumerable<IJobSummary> ReadJobSummary(IList<Guid> skipJobs, long lastUpdated);

        bool SaveJobSummary();

        bool UpdateJobEntity(ISynchroObject jobEntity);

        bool UpdateJobEntity<T>(IEnumerable<T> jobEntity) where T : ISynchroObject;

        /// <summary>
        /// keepWithFlag keeps the row and marks it deleted instead of removing it.
        /// </summary>
        bool DeleteJobEntity(ISynchroObject jobEntity, bool keepWithFlag);

        void DeleteJobEntity<T>(IEnumerable<T> jobEntities, bool keepWithFlag) where T : ISynchroObject;

        bool DeleteJobSummary(Guid jobId, bool keepWithFlag);
    }
}
