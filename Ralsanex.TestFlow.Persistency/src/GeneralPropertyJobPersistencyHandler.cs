using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlow.Persistency
{
    /// <summary>
    /// Persistent Object that handles Persistency for General Property.
    /// </summary>    
    internal class GeneralPropertyJobPersistencyHandler : IJobEntitiesPersistencyHandler<IGeneralProperty>, IPersistencyHandler, IDisposable
    {
        #region Private Properties
        /// <summary>
        /// m_sqliteConnectionAdapter variable that holds SQLiteConnectionAdapter object.
        /// </summary>
        private readonly ISQLiteConnectionAdapter m_sqliteConnectionAdapter;

        /// <summary>
        /// m_persistencyJobEntityFactory variable that holds PersistencyJobEntityFactory.
        /// </summary>
        private readonly IPersistencyJobEntityFactory m_persistencyJobEntityFactory;

        /// <summary>
        /// m_predefinedValuesPersistencyHandler variable that holds GeneralPropertyPredefinedValuesPersistencyHandler.
        /// </summary>
        private readonly GeneralPropertyPredefinedValuesPersistencyHandler m_predefinedValuesPersistencyHandler;

        /// <summary>
        /// m_job variable that holds Job.
        /// </summary>
        private readonly IJob m_job;

        /// <summary>
        /// displayOrderColumnExists variable that acts as a flag whether the column is present for a General Property.
        /// </summary>
        private bool displayOrderColumnExists;
        #endregion

        #region public methods
        /// <summary>
        /// Initializes a new instance of the GeneralPropertyJobPersistencyHandler class.
        /// </summary>
        /// <param name="sqliteConnectionAdapter">Connection to SQLite.</param>
        /// <param name="persistencyJobEntityFactory">Persistency Entity Factory to create objects.</param>
        /// <param name="job">Created Job</param>
        public GeneralPropertyJobPersistencyHandler(ISQLiteConnectionAdapter sqliteConnectionAdapter, IPersistencyJobEntityFactory persistencyJobEntityFactory, IJob job)
        {
            // The job supplies the runtime copies whose sync state is refreshed after a server
            // sync; it is not used for reading or writing rows.
            m_job = job;
            m_sqliteConnectionAdapter = sqliteConnectionAdapter;
            m_persistencyJobEntityFactory = persistencyJobEntityFactory;
            m_predefinedValuesPersistencyHandler = new GeneralPropertyPredefinedValuesPersistencyHandler(m_sqliteConnectionAdapter, persistencyJobEntityFactory);
            // Starts false so the first read or write checks the table schema; once the
            // DisplayOrder column is found it stays true and the check is not repeated.
            displayOrderColumnExists = false;
        }

        /// <summary>
        /// Add GeneralProperty Table.
        /// </summary>
        /// <returns>Returns true if Table Created</returns>
        public bool AddTable()
        {
            using (ISQLiteCommandAdapter sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                // This creates DisplayOrder and IsEditEnable, so new databases always have them;
                // tables made by an older schema may lack them, which is why reads and writes
                // check for the column first.
                sqliteCommand.CommandText = "CREATE TABLE GeneralProperty(" + "ObjectUniqueIdentifier guid PRIMARY KEY," + "DisplayName TEXT," + "Value TEXT," + "Category byte," + "Visible bool ," + "TimeStamp TEXT," + "State byte," + "DisplayOrder int," + "IsEditEnable bool," + "Json TEXT," + "IsDeleted BOOLEAN NOT NULL DEFAULT 0)";
                sqliteCommand.ExecuteNonQuery();
            }

            // The predefined values table is created only after the GeneralProperty table has been
            // created; if the first CREATE fails, it throws and this step is skipped.
            m_predefinedValuesPersistencyHandler.AddTable();
            return true;
        }

        /// <summary>
        /// Read GeneralProperty From SQLite.
        /// </summary>
        /// <returns>Returns list of generalProperty.</returns>
        public List<IGeneralProperty> Read()
        {
            // The check runs again on every call while the column is missing, so a column added
            // later is picked up without recreating the handler.
            if (!displayOrderColumnExists)
            {
                HasDisplayOrderColumn();
            }

            var generalProperties = new List<IGeneralProperty>();
            // All predefined values are loaded once and matched in memory, which avoids one query
            // per property row.
            var predefinedValues = m_predefinedValuesPersistencyHandler.ReadAll();

            using (ISQLiteCommandAdapter sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                sqliteCommand.CommandText = "SELECT * FROM GeneralProperty";

                using (ISQLiteDataReaderAdapter sqliteDataReader = sqliteCommand.ExecuteReader())
                {
                    while (sqliteDataReader.Read())
                    {
                        IGeneralPropertyInternal generalProperty = (IGeneralPropertyInternal)m_persistencyJobEntityFactory.CreateGeneralProperty();
                        generalProperty.ObjectUniqueIdentifier = (Guid)sqliteDataReader["ObjectUniqueIdentifier"];
                        generalProperty.DisplayName = (string)sqliteDataReader["DisplayName"];
                        // Value may be NULL in the row, so it is read with an empty-string
                        // default; the direct casts below throw if their column is NULL.
                        generalProperty.Value = sqliteDataReader.GetValueOrDefault("Value", string.Empty);
                        generalProperty.Visible = (bool)sqliteDataReader["Visible"];
                        // Category is stored through the enum parameter and parsed back from its
                        // text, ignoring case, so both a name and a number parse back to the enum.
                        generalProperty.Category = (GeneralPropertyCategory)Enum.Parse(typeof(GeneralPropertyCategory), sqliteDataReader["Category"].ToString(), true);
                        var gpId = (Guid)sqliteDataReader["ObjectUniqueIdentifier"];
                        // A property with no matching rows gets an empty list, never null.
                        generalProperty.PredefinedValues = predefinedValues.FindAll(p => p.DependentGuid.Equals(gpId)).Select(p => p.Entity).ToList();
                        generalProperty.TimeStamp = Utility.GetDateFromSqLiteString(sqliteDataReader["TimeStamp"].ToString());
                        // State is parsed as a byte, so a stored value outside 0 to 255 throws.
                        generalProperty.State = byte.Parse(sqliteDataReader["State"].ToString());
                        generalProperty.IsDeleted = (bool)sqliteDataReader["IsDeleted"];
                        generalProperty.VersionInCompatibleFields = (string)sqliteDataReader["Json"];
                        generalProperties.Add(generalProperty);
                        // Older tables lack DisplayOrder and IsEditEnable, so those fields keep
                        // the values set by the factory.
                        if (displayOrderColumnExists)
                        {
                            generalProperty.Order = (int)sqliteDataReader["DisplayOrder"];
                            generalProperty.IsEditEnable = (bool)sqliteDataReader["IsEditEnable"];
                        }
                    }
                }
            }

            return generalProperties;
        }

        /// <summary>
        /// Looks for the DisplayOrder column and sets only that flag.
        /// </summary>
        private void HasDisplayOrderColumn()
        {
            using (var sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                sqliteCommand.CommandText = "PRAGMA table_info(GeneralProperty)";

                using (var sqliteDataReader = sqliteCommand.ExecuteReader())
                {
                    int columnNameIndex = sqliteDataReader.GetOrdinal("Name");
                    while (sqliteDataReader.Read())
                    {
                        if (sqliteDataReader.GetString(columnNameIndex).Equals("DisplayOrder"))
                        {
                            displayOrderColumnExists = true;
                            break;
                        }
                    }

                    sqliteDataReader.Close();
                }
            }
        }

        /// <summary>
        /// Update  Job Entity In SQLite.
        /// </summary>
        /// <param name="jobEntity">JobEntity To be updated</param>
        /// <param name="dependentEntityUniqueId">Parent Object unique Id</param>
        /// <param name="keepHistory">Whether to keep the History</param>
        /// <param name="historyEntity">History Entity For example : MRT entity, SQLite Transaction adapter</param>
        /// <returns>True if Success</returns>
        public bool UpdateJobEntity(ISynchroObject jobEntity, Guid dependentEntityUniqueId, bool keepHistory, out ISynchroObject historyEntity)
        {
            // keepHistory is ignored till now
            // parent id is combination of job and ps/device related setting and ignored for generalproperty as parent type does not have history
            historyEntity = null;
            // A null entity is ignored and still reports success.
            if (jobEntity != null)
            {
                PersistGeneralProperty((IGeneralProperty)jobEntity);
            }

            return true;
        }

        /// <summary>
        /// Update  List of Job Entity In SQLite.
        /// </summary>
        /// <param name="jobEntities">List of JobEntity To be updated</param>
        /// <param name="dependentEntityUniqueId">Parent Object unique Id</param>
        /// <param name="keepHistory">Whether to keep the History</param>
        /// <returns>True if Success</returns>
        public bool UpdateJobEntity(IEnumerable<ISynchroObject> jobEntities, Guid dependentEntityUniqueId, bool keepHistory)
        {
            foreach (var jobEntity in jobEntities)
            {
                PersistGeneralProperty((IGeneralProperty)jobEntity);
            }

            return true;
        }

        /// <summary>
        /// Update Job Entity for GeneralProperty In SQLite.
        /// </summary>
        /// <param name="generalPropertyEntity">JobEntity To be updated</param>
        /// <param name="keepHistory">Whether to keep the History</param>
        /// <returns>True if Success</returns>
        public bool UpdateJobEntity(IGeneralProperty generalPropertyEntity, bool keepHistory)
        {
            // keepHistory is ignored till now
            lock (generalPropertyEntity)
            {
                PersistGeneralProperty(generalPropertyEntity);
            }

            return true;
        }

        /// <summary>
        /// Save Job Entity for GeneralProperty In SQLite.
        /// </summary>
        /// <param name="jobEntities">JobEntity To be Saved</param>
        /// <param name="keepHistory">Whether to keep the History</param>
        /// <returns>True if Success</returns>
        public bool SaveJobEntity(IEnumerable<IGeneralProperty> jobEntities, bool keepHistory)
        {
            foreach (var jobEntity in jobEntities)
            {
                PersistGeneralProperty(jobEntity);
            }

            return true;
        }

        /// <summary>
        /// Delete Job Entity from GeneralProperty Table In SQLite.
        /// </summary>
        /// <param name="jobEntity">JobEntity To be Deleted</param>
        /// <param name="keepWithFlag">Whether to Keep the entity with an isDeleted flag</param>
        /// <returns>True if Success</returns>
        public bool DeleteJobEntity(IGeneralProperty jobEntity, bool keepWithFlag)
        {
            using (ISQLiteCommandAdapter sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                if (keepWithFlag)
                {
                    // A soft delete marks the row as dirty, so the deletion is sent on the next
                    // sync and the row is removed only after the sync succeeds.
                    sqliteCommand.CommandText = "Update GeneralProperty set IsDeleted = @isDeleted, State = @isDirty where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                    sqliteCommand.Parameters.AddWithValue("isDeleted", true);
                    sqliteCommand.Parameters.AddWithValue("isDirty", true);
                }
                else
                {
                    sqliteCommand.CommandText = "delete from GeneralProperty where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                }

                // An identifier that matches no row is not an error; nothing changes and true is
                // still returned.
                sqliteCommand.Parameters.AddWithValue("objectUniqueIdentifier", jobEntity.ObjectUniqueIdentifier);
                sqliteCommand.ExecuteNonQuery();
            }

            return true;
        }

        /// <summary>
        /// Delete Job Entity from GeneralProperty Table In SQLite.
        /// </summary>
        /// <param name="jobEntity">JobEntity To be Deleted</param>
        /// <param name="keepWithFlag">Whether to Keep the entity with an isDeleted flag</param>
        /// <returns>True if Success</returns>
        public bool DeleteJobEntity(ISynchroObject jobEntity, bool keepWithFlag)
        {
            return DeleteJobEntity((IGeneralProperty)jobEntity, keepWithFlag);
        }

        /// <summary>
        /// Job is synced with server.
        /// </summary>
        /// <param name="job">Job Identifier</param>
        /// <returns>true, if success, false otherwise.</returns>
        public bool JobSyncedToServer(IJob job)
        {
            if (job.GeneralProperties != null && job.GeneralProperties.Any())
            {
                EntitySyncedToServer(job.GeneralProperties);
            }

            return true;
        }

        /// <summary>
        /// Update the sync status of persistence and runtime entity.
        /// </summary>
        /// <param name="changeEntities">Collection of entities that has been syncronized</param>
        public void EntitySyncedToServer<T>(IEnumerable<T> changeEntities) where T : ISynchroObject
        {
            // Sync states must be updated before the filter below, because
            // SyncObjectState.IsSynced reads the state this call sets.
            UpdateAllSyncStatus(changeEntities);

            // removing entities as they are marked as not dirty
            IEnumerable<T> entitiesDirtyForRemove = changeEntities.Where(entity => ((ISynchroObjectInternal)entity).IsDeleted
                && SyncObjectState.IsSynced(entity));
            // Only entities flagged as deleted and already synced are removed for good; deleted
            // entities that are still unsynced keep their row so the deletion can still be sent.
            DeleteJobEntities(entitiesDirtyForRemove.Cast<ISynchroObject>(), false);
        }

        /// <summary>
        /// Delete Job Entities from GeneralProperty Table In SQLite.
        /// </summary>
        /// <param name="jobEntities">JobEntities To be Deleted</param>
        /// <param name="keepWithFlag">Whether to Keep the entity with an isDeleted flag</param>
        /// <returns>True if Success</returns>
        private bool DeleteJobEntities(IEnumerable<ISynchroObject> jobEntities, bool keepWithFlag)
        {
            foreach (var jobEntity in jobEntities)
            {
                // keepWithFlag is passed on, so each row is either flagged or removed for good.
                DeleteJobEntity(jobEntity, keepWithFlag);
            }

            return true;
        }

        /// <summary>
        /// Update state of a synchroentity. Update State on both runtime entity and persistence entity.
        /// </summary>
        /// <param name="synchroEntities">synchroEntities that has been updated</param>
        private void UpdateAllSyncStatus<T>(IEnumerable<T> synchroEntities) where T : ISynchroObject
        {
            // All state updates for the batch are committed together at the end, and an exception
            // before Commit leaves the transaction uncommitted.
            using (ISQLiteTransactionAdapter sqliteTransaction = m_sqliteConnectionAdapter.BeginTransaction())
            {
                foreach (T synchroEntity in synchroEntities)
                {
                    // Read and UpdateSyncStatus are passed as callbacks so that the entity can
                    // load its stored copy and write its new state.
                    synchroEntity.UpdatePersistencySyncStatus(Read, UpdateSyncStatus);

                    var jobEntity = m_job.GeneralProperties.FirstOrDefault(x => x != null && x.ObjectUniqueIdentifier == synchroEntity.ObjectUniqueIdentifier);

                    if (jobEntity != null)
                    {
                        // The job's runtime copy takes the state from the synced copy, so memory
                        // and database stay in step.
                        jobEntity.UpdateSyncStateFromSyncCopy(synchroEntity);
                    }
                }

                sqliteTransaction.Commit();
            }
        }

        /// <summary>
        /// Read the generalProperty of a particular id.
        /// </summary>
        /// <param name="id">id</param>
        /// <returns>generalProperty entity</returns>
        private IGeneralProperty Read(Guid id)
        {
            // This reads the whole table and returns null when no row has the id.
            return Read().Find(x => x.ObjectUniqueIdentifier == id);
        }

        /// <summary>
        /// Update synchronization status of an generalproperty.
        /// </summary>
        /// <param name="objectUniqueIdentifier">synchroEntity that has been updated</param>
        /// <param name="syncState">sync status</param>
        private void UpdateSyncStatus(Guid objectUniqueIdentifier, byte syncState)
        {
            using (ISQLiteCommandAdapter sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                sqliteCommand.CommandText = "UPDATE GeneralProperty SET State=@syncState where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                sqliteCommand.Parameters.AddWithValue("@syncState", syncState);
                sqliteCommand.Parameters.AddWithValue("@objectUniqueIdentifier", objectUniqueIdentifier);
                sqliteCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            // Disposing closes the shared connection adapter, so the predefined values handler
            // built on it can no longer be used either.
            m_sqliteConnectionAdapter.Dispose();
        }

        /// <summary>
        /// Persist GeneralProperty Details To SQLite.
        /// </summary>
        /// <param name="generalPropertyEntity">GeneralProperty object to be persisted</param>
        private void PersistGeneralProperty(IGeneralProperty generalPropertyEntity)
        {
            string insertOrReplaceCommand = string.Empty;

            if (!displayOrderColumnExists)
            {
                HasDisplayOrderColumn();
            }

            if (displayOrderColumnExists)
            {
                // SQLite has no upsert on this path, so it is done in two statements: the insert
                // does nothing if the id already exists, and the update then always writes the
                // current values. An existing IsDeleted flag therefore stays as it is.
                insertOrReplaceCommand = "INSERT OR IGNORE INTO GeneralProperty(ObjectUniqueIdentifier, DisplayName, Value, Category,Visible,TimeStamp,State,DisplayOrder,IsEditEnable,Json)" +
                        "VALUES(@objectUniqueIdentifier, @displayName, @value, @category, @visible,@timeStamp,@state,@displayOrder,@isEditEnable,@json);";

                insertOrReplaceCommand += "UPDATE GeneralProperty SET DisplayName = @displayName," +
                        "Value = @value," +
                        "Category= @category, " +
                        "Visible=@visible," +
                        "TimeStamp =@timeStamp, " +
                        "State=@state, " +
                        "DisplayOrder=@displayOrder," +
                        "IsEditEnable=@isEditEnable," +
                        "Json=@json " +
                        "where ObjectUniqueIdentifier = @objectUniqueIdentifier";
            }
            else
            {
                insertOrReplaceCommand = "INSERT OR IGNORE INTO GeneralProperty(ObjectUniqueIdentifier, DisplayName, Value, Category,Visible,TimeStamp,State,Json)" +
                        "VALUES(@objectUniqueIdentifier, @displayName, @value, @category, @visible,@timeStamp,@state,@json);";

                insertOrReplaceCommand += "UPDATE GeneralProperty SET DisplayName = @displayName," +
                        "Value = @value," +
                        "Category= @category, " +
                        "Visible=@visible," +
                        "TimeStamp =@timeStamp, " +
                        "State=@state," +
                        "Json=@json " +
                        "where ObjectUniqueIdentifier = @objectUniqueIdentifier";
            }

            using (ISQLiteCommandAdapter sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand(insertOrReplaceCommand))
            {
                sqliteCommand.Parameters.AddWithValue("@objectUniqueIdentifier", generalPropertyEntity.ObjectUniqueIdentifier);
                sqliteCommand.Parameters.AddWithValue("@displayName", generalPropertyEntity.DisplayName);
                sqliteCommand.Parameters.AddWithValue("@value", generalPropertyEntity.Value);
                sqliteCommand.Parameters.AddWithValue("@category", generalPropertyEntity.Category);
                sqliteCommand.Parameters.AddWithValue("@visible", generalPropertyEntity.Visible);
                sqliteCommand.Parameters.AddWithValue("@timeStamp", Utility.GetSqLiteDateString(generalPropertyEntity.TimeStamp));
                sqliteCommand.Parameters.AddWithValue("@state", generalPropertyEntity.State);
                sqliteCommand.Parameters.AddWithValue("@json", generalPropertyEntity.VersionInCompatibleFields);
                // These parameters are added only when the SQL refers to them, keeping the
                // parameter list the same as the statement chosen above.
                if (displayOrderColumnExists)
                {
                    sqliteCommand.Parameters.AddWithValue("@displayOrder", generalPropertyEntity.Order);
                    sqliteCommand.Parameters.AddWithValue("@isEditEnable", generalPropertyEntity.IsEditEnable);
                }

                sqliteCommand.ExecuteNonQuery();
            }

            // Child rows are replaced as a whole, so values removed from the property are also
            // removed from the table. An empty list leaves no rows, and a null list throws after
            // the delete has already run.
            m_predefinedValuesPersistencyHandler.DeleteJobEntity(generalPropertyEntity.ObjectUniqueIdentifier);
            m_predefinedValuesPersistencyHandler.SaveJobEntity(generalPropertyEntity.PredefinedValues, generalPropertyEntity.ObjectUniqueIdentifier);
        }
        #endregion
    }
}
