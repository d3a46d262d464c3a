/*
 * Contracts for storing jobs on the device. IPersistencyLocal reads and saves whole jobs or single
 * elements, with or without a history copy. It deletes elements or jobs outright or only flags
 * them, marks jobs and elements as synced with the server, and lists job and template summaries.
 * IPersistencyJobEntityFactory supplies the empty instances that reading fills.
 */
using System;
using System.Collections.Generic;

namespace Ralsanex.TestFlow.JobManager.Definitions
{
    public interface ILocalPersistencyOptions
    {
        string Name { get; }

        bool IsHistoryRequire { get; }
    }

    /// <summary>
    /// Stores jobs on the device.
    /// </summary>
    public interface IPersistencyLocal : IDisposable
    {
        string Name { get; }

        SynchroState SynchroState { get; }

        IJob Job { get; }

        IJob Read(Guid jobId);

        bool Save(IJob job);

        bool SaveBegin(IJob job);

        void DeleteInTransitJob(IJob job);

        bool SaveEnd();

        /// <summary>
        /// Saves one element and passes any history copy back through the out parameter. The
        /// overload below saves many elements without returning history.
        /// </summary>
        bool SaveEntity<T>(T jobEntity, bool keepHistory, out T history) where T : ISynchroObject;

        bool SaveEntity<T>(IEnumerable<T> jobEntities, bool keepHistory) where T : ISynchroObject;

        /// <summary>
        /// In the test configuration handler, setting keepWithFlag marks the row deleted and sets
        /// its State, where clearing it removes the row.
        /// </summary>
        bool DeleteJobEntity<T>(T jobEntity, bool keepWithFlag) where T : ISynchroObject;

        bool DeleteJobEntity<T>(IEnumerable<T> jobEntities, bool keepWithFlag) where T : ISynchroObject;

        bool JobSyncedToServer();

        void EntitySyncedToServer<T>(IEnumerable<T> jobEntities) where T : ISynchroObject;

        IEnumerable<IJobSummary> GetJobSummaryList();

        IEnumerable<IJobSummary> GetTemplateSummaryList();

        /// <summary>
        /// This overload leaves out the listed job ids and filters on lastUpdated, which is passed
        /// as a long.
        /// </summary>
        IEnumerable<IJobSummary> GetJobSummaryList(IList<Guid> skipJobs, long lastUpdated);

        bool DeleteJob(Guid jobId, bool keepWithFlag);

        void ServerJobDownloadCompleted();
    }

    public interface IJobBinder
    {
        void BindJob(IJob job);
    }

    /// <summary>
    /// Creates the empty elements the persistency fills from the database.
    /// </summary>
    public interface IPersistencyJobEntityFactory
    {
        /// <summary>
        /// JobEntityFactory implements this contract by returning new instances with no fields set.
        /// </summary>
        IJob CreateJob();

        IAssignee CreateAssignee();

        IJobSummary CreateJobSummary();

        IGeneralProperty CreateGeneralProperty();

        IPredefinedValue CreatePredefinedValue();

        IPredefinedComment CreatePredefinedComment();

        IConfigurationFile CreateConfigurationFile();

        ITestConfigurationFile CreateTestConfigurationFile();

        IAttachmentFile CreateAttachment();

        ITestAttachmentFile CreateTestAttachmentFile();

        ITestCategory CreateTestCategory();

        ITestIdentifier CreateTestIdentifier();

        ICustomIdentifier CreateCustomIdentifier();

        ITest CreateTest();

        IResultFile CreateResultFile();

        IUserComment CreateUserComment();

        ITestUserComment CreateTestUserComment();
    }
}
