using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlow.Persistency
{
    /// <summary>
    /// Stores predefined comments in the PredefinedComment table, one row per comment. Each row is
    /// linked to its parent through DependentEntityGuid, and m_job is used to copy sync state back
    /// to the in-memory comments.
    /// </summary>
    internal class PredefinedCommentPersistencyHandler : IDependentJobEntityPersistencyHandler<IPredefinedComment>
    {
        private readonly ISQLiteConnectionAdapter         m_sqliteConnectionAdapter;
        private readonly IPersistencyJobEntityFactory     m_persistencyJobEntityFactory;
        private readonly IJob                             m_job;

        #region Constructor

        public PredefinedCommentPersistencyHandler(ISQLiteConnectionAdapter sqliteConnectionAdapter,                                              
                                           IPersistencyJobEntityFactory persistencyJobEntityFactory,
                                           IJob job)
        {
            m_job                         = job;
            m_sqliteConnectionAdapter     = sqliteConnectionAdapter;
            m_persistencyJobEntityFactory = persistencyJobEntityFactory;
        }

        #endregion

        #region IPersistencyHandler
        public bool AddTable()
        {
            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                // AddTable has no IF NOT EXISTS clause, so calling it on a database that already
                // has the table throws.
                command.CommandText = @"CREATE TABLE PredefinedComment(ObjectUniqueIdentifier guid PRIMARY KEY," +
                                                         @"DependentEntityGuid guid," +
                                                         @"Category TEXT," +
                                                         @"Comment TEXT," +
                                                         @"TimeStamp TEXT,"               +
                                                         @"State Byte,"                  +
                                                         @"Json TEXT,"                   +
                                                         @"IsDeleted BOOLEAN NOT NULL DEFAULT 0)";
                command.ExecuteNonQuery();
            }
            return true;
        }

        #endregion

        #region IDependentJobEntityPersistencyHandler

        /// <summary>
        /// Single entity
        /// </summary>
        /// <param name="jobEntity"></param>
        /// <param name="dependentEntityUniqueId"></param>
        /// <returns></returns>
        public bool UpdateJobEntity(ISynchroObject jobEntity, Guid dependentEntityUniqueId,bool keepHistory,out ISynchroObject historyEntity)
        {
            // No history is ever kept for predefined comments, whatever keepHistory says.
            historyEntity = null;
            PersistEntity((IPredefinedComment)jobEntity, dependentEntityUniqueId);
            return true;
        }


        /// <summary>
        /// Multiple entities
        /// </summary>
        /// <param name="jobEntities"></param>
        /// <param name="dependentEntityUniqueId"></param>
        /// <returns></returns>
        public bool UpdateJobEntity(IEnumerable<ISynchroObject> jobEntities, 
                                    Guid dependentEntityUniqueId, bool keepHistory)
        {
            foreach (var jobEntity in jobEntities)
                PersistEntity((IPredefinedComment)jobEntity, dependentEntityUniqueId);

            return true;
        }

        /// <summary>
        /// Read entities
        /// </summary>
        /// <param name="dependentEntityUniqueId"></param>
        /// <returns></returns>
        public List<IPredefinedComment> Read(Guid dependentEntityUniqueId)
        {
            List<IPredefinedComment> predefinedCommentList = new List<IPredefinedComment>();

            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                // Rows marked deleted are returned as well. Callers check IsDeleted themselves.
                command.CommandText = @"SELECT * FROM PredefinedComment where DependentEntityGuid = :dependentEntityGuid";
                command.Parameters.AddWithValue("dependentEntityGuid", dependentEntityUniqueId);
                
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var jobEntity = (IPredefinedCommentInternal)m_persistencyJobEntityFactory.CreatePredefinedComment();

                        jobEntity.ObjectUniqueIdentifier = (Guid)reader["ObjectUniqueIdentifier"];
                        // A NULL Category or Comment comes back as an empty string.
                        jobEntity.Category               = reader.GetValueOrDefault("Category", string.Empty);
                        jobEntity.Comment                = reader.GetValueOrDefault("Comment", string.Empty);

                        jobEntity.TimeStamp              = Utility.GetDateFromSqLiteString(reader["TimeStamp"].ToString());
                        // The state is parsed from its text form. A NULL State gives an empty
                        // string and byte.Parse throws FormatException.
                        jobEntity.State                  = byte.Parse(reader["State"].ToString());
                        jobEntity.IsDeleted              = (bool)reader["IsDeleted"];
                        jobEntity.VersionInCompatibleFields = reader.GetValueOrDefault("Json", string.Empty);
                        predefinedCommentList.Add(jobEntity);
                    }
                }
            }

            return predefinedCommentList;
        }

        /// <summary>
        /// Read all entities
        /// </summary>
        /// <returns>Returns all entities</returns>
        public List<DependentSyncEntity<IPredefinedComment>> ReadAll()
        {
            List<DependentSyncEntity<IPredefinedComment>> predefinedCommentList = new List<DependentSyncEntity<IPredefinedComment>>();

            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText = @"SELECT * FROM PredefinedComment";
                
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var jobEntity = (IPredefinedCommentInternal)m_persistencyJobEntityFactory.CreatePredefinedComment();

                        jobEntity.ObjectUniqueIdentifier = (Guid)reader["ObjectUniqueIdentifier"];
                        jobEntity.Category = reader.GetValueOrDefault("Category", string.Empty);
                        jobEntity.Comment = reader.GetValueOrDefault("Comment", string.Empty);

                        jobEntity.TimeStamp = Utility.GetDateFromSqLiteString(reader["TimeStamp"].ToString());
                        jobEntity.State = byte.Parse(reader["State"].ToString());
                        jobEntity.IsDeleted = (bool)reader["IsDeleted"];
                        // Unlike Read, each comment is paired with its parent Guid so the
                        // relationship survives a full dump.
                        Guid dependentEntityUniqueId = (Guid)reader["DependentEntityGuid"];
                        jobEntity.VersionInCompatibleFields = reader.GetValueOrDefault("Json", string.Empty);
                        predefinedCommentList.Add(new DependentSyncEntity<IPredefinedComment>(dependentEntityUniqueId, jobEntity));
                    }
                }
            }

            return predefinedCommentList;
        }

        /// <summary>
        /// Single entity is stored into db
        /// </summary>
        /// <param name="jobEntity"></param>
        /// <returns></returns>
        public bool UpdateJobEntity(IPredefinedComment jobEntity, Guid dependentEntityUniqueId, bool keepHistory)
        {
            // The lock stops two threads from saving the same comment object at the same moment.
            // It does not cover the other save paths, which take no lock.
            lock (jobEntity)
            {
                PersistEntity(jobEntity, dependentEntityUniqueId);
            }
            
            return true;
        }

        /// <summary>
        /// Multiple entities are stored into db
        /// </summary>
        /// <param name="jobEntity"></param>
        /// <returns></returns>
        public bool SaveJobEntity(IEnumerable<IPredefinedComment> jobEntity,Guid dependentEntityUniqueId, bool keepHistory)
        {
            foreach (var entity in jobEntity)
                PersistEntity(entity, dependentEntityUniqueId);

            return true;
        }

        /// <summary>
        /// DepedentEntity delete would delete all records 
        /// </summary>
        /// <param name="dependentEntityUniqueId"></param>
        /// <returns></returns>
        public bool DeleteJobEntity(Guid dependentEntityUniqueId)
        {
            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText = "delete from PredefinedComment where DependentEntityGuid = :dependentEntityGuid";
                command.Parameters.AddWithValue("dependentEntityGuid", dependentEntityUniqueId);
                command.ExecuteNonQuery();
            }
            
            return true;
        }

        /// <summary>
        /// Delete operation is generic, if keepWithDeleteFlag is true then it updates the entitiy to mark 
        /// IsDeleted to true and mark it dirty. This is useful when synchroing or when we need to keep track 
        /// of deleted entity. 
        /// Note that depending on entity type it is possible that while doing so it might mark entity as dirty
        /// so that next synchro operation pushes this entity with its deleted state to server
        /// </summary>
        /// <param name="jobEntity"></param>
        /// <param name="keepWithFlag"></param>
        /// <returns></returns>
        public bool DeleteJobEntity(ISynchroObject jobEntity, bool keepWithFlag)
        {
            // Converting ISynchroObject generic type to specific type
            var predefinedComment = (IPredefinedComment)jobEntity;
            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                if (keepWithFlag)
                {
                    // The soft delete writes true into State, which SQLite stores as 1, and flags
                    // the row for the next sync.
                    command.CommandText = "Update PredefinedComment set IsDeleted = @isDeleted, State = @isDirty where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                    command.Parameters.AddWithValue("isDeleted", true);
                    command.Parameters.AddWithValue("isDirty", true);
                    
                }
                else
                {
                    command.CommandText = "delete from PredefinedComment where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                }
                // A comment with no matching row changes nothing and does not throw.
                command.Parameters.AddWithValue("objectUniqueIdentifier", predefinedComment.ObjectUniqueIdentifier);
                command.ExecuteNonQuery();
            }
            
            return true;

        }

        /// <summary>
        /// Deletes the given entities from the database
        /// </summary>
        /// <param name="jobEntities"></param>
        /// <param name="keepWithFlag"></param>
        /// <returns></returns>
        public bool DeleteJobEntities(IEnumerable<ISynchroObject> jobEntities, bool keepWithFlag)
        {
            foreach(var jobEntity in jobEntities) 
                DeleteJobEntity(jobEntity, keepWithFlag);
            
            return true;
        }

        /// <summary>
        /// Upon sync operation was completed successfully client would call JobSyncedToServer which, enable all 
        /// persistency layer to update information, finally it would be job persistency's responsibility to
        /// update the job with those information.
        /// </summary>
        /// <returns></returns>
        public bool JobSyncedToServer(IJob job)
        {
            // A null or empty comment list skips the sync update and still returns true.
            if(job.PredefinedComments != null && job.PredefinedComments.Any())
            {
                EntitySyncedToServer(job.PredefinedComments);
            }

            return true;
        }
        
        /// <summary>
        /// Updates the sync state of the given entities and removes the deleted ones that are synced
        /// </summary>
        /// <param name="changeEntities"></param>
        public void EntitySyncedToServer<T>(IEnumerable<T> changeEntities) where T:ISynchroObject
        {
            // We need to check state of objects asyou will never know if the object was modified 
            // after sync client action. 
            UpdateAllSyncStatus(changeEntities);

            // Only comments that are both flagged deleted and fully synced are removed for good.
            // Unsynced deletions stay so they can still be sent to the server.
            var deletedEntites = changeEntities.Where((entity) =>{return (((ISynchroObjectInternal)entity).IsDeleted && SyncObjectState.IsSynced(entity));});
            DeleteJobEntities(deletedEntites.Cast<ISynchroObject>(), false);
        }

        #region Private
    

        /// <summary>
        /// UpdateAllSyncStatus
        /// </summary>
        /// <param name="synchroEntities"></param>
        /// <returns></returns>
        private void UpdateAllSyncStatus<T>(IEnumerable<T> synchroEntities) where T:ISynchroObject
        {

            // All sync-state updates are committed together. An exception inside the loop leaves
            // the transaction uncommitted.
            using (var transaction = m_sqliteConnectionAdapter.BeginTransaction())
            {
                foreach(var synchroEntity in synchroEntities)
                {                   
                    synchroEntity.UpdatePersistencySyncStatus(ReadPredefinedComment, UpdateSyncStatus);                   
                    // The matching in-memory comment in m_job gets the same sync state, so the
                    // open job agrees with the database. Null entries in the list are skipped.
                    var predefinedComment = m_job.PredefinedComments.FirstOrDefault(x => x != null && 
                                                                         x.ObjectUniqueIdentifier == synchroEntity.ObjectUniqueIdentifier);
                    if (predefinedComment != null)
                    {
                        predefinedComment.UpdateSyncStateFromSyncCopy(synchroEntity);
                    }
                }
                transaction.Commit();
            }
        }


        /// <summary>
        /// ReadPredefinedComment
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private IPredefinedComment ReadPredefinedComment(Guid id) 
        {
           // The parent Guid of the comment is looked up first, then Read returns the comments of
           // that parent and Find picks the one whose own Guid is id. The result is null when no
           // row has that Guid.
           Guid? dependentEntityGuid = Utility.ReadDependentEntityGuid(m_sqliteConnectionAdapter, "PredefinedComment", id);
           return dependentEntityGuid == null ? null : this.Read(dependentEntityGuid.Value).Find( x=> x.ObjectUniqueIdentifier == id);
        }


       /// <summary>
        /// UpdateSyncStatus
        /// </summary>
        /// <param name="objectUniqueIdentifier"></param>
        /// <param name="syncState"></param>
        /// <returns></returns>
        private void UpdateSyncStatus(Guid objectUniqueIdentifier,byte syncState) 
        {
                
                using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
                {
                    command.CommandText = "UPDATE PredefinedComment SET State=@syncState where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                    command.Parameters.AddWithValue("@syncState", syncState);
                    command.Parameters.AddWithValue("@objectUniqueIdentifier", objectUniqueIdentifier);
                    command.ExecuteNonQuery();
                }
                
                
        }
        #endregion
        
        /// <summary>
        /// Insert or Replace mechanism
        /// </summary>
        /// <param name="jobEntity"></param>
        /// <param name="dependentEntityUniqueId"></param>
        /// <returns></returns>
        private void PersistEntity(IPredefinedComment jobEntity, Guid dependentEntityUniqueId)
        {
           
                // INSERT OR REPLACE on the primary key replaces the whole row, so IsDeleted is
                // carried over from the existing row, or 0 for a new row.
                string commandText  = "INSERT OR REPLACE INTO PredefinedComment(DependentEntityGuid,ObjectUniqueIdentifier,Category,Comment," +
                                                                               "TimeStamp,State,Json,IsDeleted)";
                       commandText += "VALUES(@dependentEntityGuid, @objectUniqueIdentifier,@category,@comment," + 
                                             "@timeStamp,@state,@json," +
                                             "COALESCE((SELECT IsDeleted FROM PredefinedComment WHERE ObjectUniqueIdentifier = @objectUniqueIdentifier), 0))";
                      
                using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand(commandText))
                {
                    command.Parameters.AddWithValue("dependentEntityGuid", dependentEntityUniqueId);
                    command.Parameters.AddWithValue("objectUniqueIdentifier", jobEntity.ObjectUniqueIdentifier);
                    command.Parameters.AddWithValue("category", jobEntity.Category);
                    command.Parameters.AddWithValue("comment", jobEntity.Comment);
                    command.Parameters.AddWithValue("timeStamp", Utility.GetSqLiteDateString(jobEntity.TimeStamp));
                    command.Parameters.AddWithValue("state", jobEntity.State);
                    command.Parameters.AddWithValue("json", jobEntity.VersionInCompatibleFields);

                    command.ExecuteNonQuery();
                }

        }

        #endregion
    }
}
