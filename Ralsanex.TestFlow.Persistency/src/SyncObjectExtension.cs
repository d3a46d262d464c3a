using System;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlow.Persistency
{
    public static class SyncObjectExtension
    {
        /// <summary>
        /// Update syncState of target entity from sync copy entity (only if timestamp is same)
        /// </summary>
        /// <param name="targetSyncObject">Target Entity to be updated</param>
        /// <param name="sourceSyncEntity">Sync Copy Entity</param>
        public static ISynchroObject UpdateSyncStateFromSyncCopy(this ISynchroObject targetSyncObject, ISynchroObject sourceSyncEntity)
        {
            // State is copied only from a sync copy whose timestamp still matches. If the entity
            // has changed since the copy was taken, its pending state is kept. A null target is
            // returned unchanged.
            if ((targetSyncObject != null) && (targetSyncObject.TimeStamp == sourceSyncEntity.TimeStamp) && sourceSyncEntity.IsCopyForSync)
            {
                ((ISynchroObjectInternal)targetSyncObject).State = sourceSyncEntity.State;
            }

            return targetSyncObject;
        }

        /// <summary>
        /// Updates entity with latest state
        /// </summary>
        /// <param name="synchroObject">Entity/Target Entity To be Updated</param>
        /// <param name="read">SyncObject entity read function</param>
        /// <param name="update">SyncObject entity wrtie function</param>
        public static void UpdatePersistencySyncStatus(this ISynchroObject synchroObject, Func<Guid, ISynchroObject> read, Action<Guid, byte> update)
        {
            // A sync copy's state is written only if the stored entity still has the copy's
            // timestamp. If the entity has been edited or removed since the copy was taken,
            // nothing is written. Non-copies always write their state.
            if (synchroObject.IsCopyForSync)
            {
                ISynchroObject savedJob = read(synchroObject.ObjectUniqueIdentifier);
                if (savedJob != null)
                {
                    if (savedJob.TimeStamp == synchroObject.TimeStamp)
                    {
                        update(synchroObject.ObjectUniqueIdentifier, synchroObject.State);
                    }
                }

            }
            else
            {
                update(synchroObject.ObjectUniqueIdentifier, synchroObject.State);

            }
        }
    }
}
