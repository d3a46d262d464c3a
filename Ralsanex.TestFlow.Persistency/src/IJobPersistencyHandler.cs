/*
 * Job-level persistence contract: saving a full or basic job, reading it back, and updating or
 * deleting single entities or batches. It also covers deleting or renaming the database and
 * recording that a job or its entities were synced to the server. The single-entity update has an
 * out parameter for a history entity.
 */
namespace Ralsanex.TestFlow.Persistency
{
    using JobManager.Definitions;
    using System.Collections.Generic;

    internal interface IJobPersistencyHandler
    {
        bool SaveJob();

        bool SaveBasicJob();

        void DeleteInTransitJob();

        IJob ReadJob();

        bool UpdateJobEntity<T>(T jobEntity, bool keepHistory, out T historyEntity) where T : ISynchroObject;

        bool UpdateJobEntity<T>(IEnumerable<T> jobEntities, string entityJson, bool keepHistory) where T : ISynchroObject;

        bool DeleteJobEntity<T>(T jobEntity, bool keepWithFlag) where T : ISynchroObject;

        bool DeleteJobEntity<T>(IEnumerable<T> jobEntities, bool keepWithFlag) where T : ISynchroObject;

        bool DeleteJob();

        bool RenameDatabase();

        bool JobSyncedToServer();

        void EntitySyncedToServer<T>(IEnumerable<T> changeEntity) where T : ISynchroObject;
    }
}
