using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using System;
using System.Collections.Generic;

namespace Ralsanex.TestFlow.Persistency
{
    /// <summary>
    /// Storage contract for jobs and their elements on the device, each handled as an
    /// ISynchroObject. Every member except EntitySyncedToServer reports its outcome as a bool
    /// rather than throwing. Besides plain saving it keeps optional history copies, lets a delete
    /// leave a flagged entry behind, and moves entries to synchronised once the server has them.
    /// When an entity with history copies is marked synchronised, those copies are removed, so
    /// history only lasts until the next upload.
    /// </summary>
    interface IPersistencyHandler
    {
        /// <summary>
        /// Add table if it does not exist
        /// </summary>
        bool AddTable();

        /// <summary>
        /// Update the entity. If history is true, update the entry if exist on the same dependant object ID, else it is added..
        /// </summary>
        /// <param name="jobEntity">the entity to update</param>
        /// <param name="dependentEntityUniqueId">the id of the unique dependant object</param>
        /// <param name="keepHistory">true : if update new item and already exists for the same "dependant object", then a copy of the old item is kept
        /// false : the entry is updated without keeping history.</param>
        /// <param name="historyEntity">set tot the copy of the job entity if an entry exists already and keepHistory is true</param>
        bool UpdateJobEntity(ISynchroObject jobEntity, Guid dependentEntityUniqueId, bool keepHistory, out ISynchroObject historyEntity);

        /// <summary>
        /// Update the entity. If history is true, update the entry if exist on the same dependant object ID, else it is added..
        /// </summary>
        /// <param name="jobEntity">the entity to update</param>
        /// <param name="dependentEntityUniqueId">the id of the unique dependant object</param>
        /// <param name="keepHistory">true : if update new item and already exists for the same "dependant object", then a copy of the old item is kept
        /// false : the entry is updated without keeping history.</param>
        bool UpdateJobEntity(IEnumerable<ISynchroObject> jobEntity, Guid dependentEntityUniqueId, bool keepHistory);

        /// <summary>
        /// Delete the jobentity
        /// </summary>
        bool DeleteJobEntity(ISynchroObject jobEntity, bool keepWithFlag);

        /// <summary>
        /// set status to synchronized for this job and every job elements. Also change status if job is on server for non copied entity id's
        /// </summary>
        bool JobSyncedToServer(IJob job);

        /// <summary>
        /// Every entity provided is synched. History copy are removed, status is set to synchronized
        /// </summary>
        void EntitySyncedToServer<T>(IEnumerable<T> changeEntities) where T : ISynchroObject;
    }
}
