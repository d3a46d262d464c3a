/*
 * Stores test categories in a SQLite table named TestCategory: it creates the table, reads every
 * row back into entities made by the factory, upserts entities, and either hard-deletes rows or
 * flags them as deleted. After a server sync, EntitySyncedToServer writes each entity's sync state
 * inside one transaction and mirrors it onto the matching in-memory category of the held job. It
 * then hard-deletes the entities that are flagged deleted and now count as synced. AddTable has to
 * have run on the database before any read or write can find the table.
 */
using System;
using System.Collections.Generic;
using Ralsanex.TestFlow.JobManager.Definitions;
using System.Linq;

namespace Ralsanex.TestFlow.Persistency
{   
    class TestCategoryPersistencyHandler :  IJobEntitiesPersistencyHandler<ITestCategory>
    {
        readonly ISQLiteConnectionAdapter m_sqliteConnectionAdapter;
        readonly IPersistencyJobEntityFactory m_persistencyJobEntityFactory;
        /// <summary>
        /// In-memory job whose TestCategories get their sync state refreshed after each database
        /// status write; it can differ from the job passed to JobSyncedToServer.
        /// </summary>
        readonly IJob m_job;

        public TestCategoryPersistencyHandler(ISQLiteConnectionAdapter sqliteConnectionAdapter, IPersistencyJobEntityFactory persistencyJobEntityFactory, IJob job)
        {
            m_sqliteConnectionAdapter = sqliteConnectionAdapter;
            m_persistencyJobEntityFactory = persistencyJobEntityFactory;
            m_job = job;
        }

        #region IPersistencyHandler Members

        /// <summary>
        /// Uses a plain CREATE TABLE with no existence check, so running it against a database that
        /// already has the table makes SQLite raise an error; true is returned only when the
        /// statement ran.
        /// </summary>
        public bool AddTable()
        {
            using (ISQLiteCommandAdapter command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText = "CREATE TABLE TestCategory(" +
                    "ObjectUniqueIdentifier guid PRIMARY KEY," +
                    "DisplayName TEXT," +
                    "Type TEXT," +
                    "SubType TEXT," +
                    "PreviousObjectUniqueIdentifier guid,"+
                    "NextObjectUniqueIdentifier guid,"+
                    "TimeStamp TEXT,"+
                    "State Byte,"+
                    "Json TEXT,"+
                    "IsDeleted BOOLEAN NOT NULL DEFAULT 0"+
                    ")";
                command.ExecuteNonQuery();
            }
            return true;
        }
        #endregion

        #region IJobEntitiesPersistencyHandler Members
        /// <summary>
        /// historyEntity is always null and no history row is produced; keepHistory is only
        /// forwarded to PersistData.
        /// </summary>
        public bool UpdateJobEntity(ISynchroObject jobentity, Guid dependentEntityUniqueId, bool keepHistory, out ISynchroObject historyEntity)
        {
            historyEntity = null;
           return UpdateJobEntity((ITestCategory)jobentity, keepHistory);
        }

        public bool UpdateJobEntity(IEnumerable<ISynchroObject> jobEntities, Guid dependentEntityUniqueId, bool keepHistory)
        {
            foreach (var jobentuty in jobEntities)
            {
                PersistData((ITestCategory)jobentuty, keepHistory);
            }
            return true;
        }

        public bool DeleteJobEntity(ISynchroObject jobentity, bool keepWithFlag)
        {
            return DeleteJobEntity((ITestCategory)jobentity, keepWithFlag);
        }

        /// <summary>
        /// Each item goes through the ISynchroObject overload, which casts it to ITestCategory, so
        /// an item of another type throws InvalidCastException partway through and leaves earlier
        /// deletions in place.
        /// </summary>
        public bool DeleteJobEntities(IEnumerable<ISynchroObject> jobEntities, bool keepWithFlag)
        {
            foreach (var jobentuty in jobEntities)
            {
                DeleteJobEntity(jobentuty, keepWithFlag);

            }
            return true;

        }

        public bool JobSyncedToServer(IJob job)
        {
           // A null or empty TestCategories collection skips all work and still returns true.
           if(job.TestCategories != null && job.TestCategories.Any())
            {
                 EntitySyncedToServer(job.TestCategories);
            }
            return true;
        }

        public void EntitySyncedToServer<T>(IEnumerable<T> changeEntities) where T : ISynchroObject
        {
            UpdateAllSyncStatus(changeEntities);
            
            // The query is deferred, so IsSynced is evaluated while DeleteJobEntities enumerates
            // it, after UpdateAllSyncStatus has written the new states; moving this query's
            // materialisation before that call would test stale states.
            var deleted = changeEntities.
                Where(entity => ((ISynchroObjectInternal)entity).IsDeleted &&  SyncObjectState.IsSynced(entity));

            // false means real row removal rather than setting the IsDeleted flag.
            DeleteJobEntities(deleted.Cast<ISynchroObject>(), false);
        }

        void UpdateAllSyncStatus<T>(IEnumerable<T> synchroEntities) where T : ISynchroObject
        {
            // All status writes for the batch share one transaction, and Commit is reached only
            // after every entity has been handled, so an exception midway leaves the batch
            // uncommitted.
            using (var transaction = m_sqliteConnectionAdapter.BeginTransaction())
            {
                foreach (var synchroEntity in synchroEntities)
                {
                    // The entity is handed a reader for its stored row and a writer for the State
                    // column.
                    synchroEntity.UpdatePersistencySyncStatus(ReadTestCategory, UpdateSyncStatus);

                    // Update memory entity state, so that future chang info will try to write to Json later.
                    ITestCategory findJobEntity =  m_job.TestCategories .FirstOrDefault(x => x != null && x.ObjectUniqueIdentifier == synchroEntity.ObjectUniqueIdentifier);
                    if (findJobEntity != null)
                    {
                        findJobEntity.UpdateSyncStateFromSyncCopy(synchroEntity);
                    }
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Loads the whole table and then filters it, so each call costs a full scan; List.Find
        /// returns null when no row has the id.
        /// </summary>
        ITestCategory ReadTestCategory(Guid id)
        {
            return Read().Find(x => x.ObjectUniqueIdentifier == id);
        }

        void UpdateSyncStatus(Guid objectUniqueIdentifier, byte syncState)
        {
            using (ISQLiteCommandAdapter command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText = "UPDATE TestCategory SET State=@syncState where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                command.Parameters.AddWithValue("@syncState", syncState);
                command.Parameters.AddWithValue("@objectUniqueIdentifier", objectUniqueIdentifier);

                command.ExecuteNonQuery();
            }
        }

        #endregion

        #region IJobEntitiesPersistencyHandler<ITestCategory> Members

        public List<ITestCategory> Read()
        {
            List<ITestCategory> list = new List<ITestCategory>();
            // Every column is read by name, so column names here must match the schema in
            // AddTable.
            using (ISQLiteCommandAdapter command = m_sqliteConnectionAdapter.CreateSQLiteCommand("SELECT* FROM TestCategory"))
            using (ISQLiteDataReaderAdapter reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var testCategory = (ITestCategoryInternal)m_persistencyJobEntityFactory.CreateTestCategory();
                     testCategory.ObjectUniqueIdentifier = (Guid)reader["ObjectUniqueIdentifier"];
                     // Only DisplayName gets a fallback (empty string) when the stored value is
                     // missing; the other columns are cast directly.
                     testCategory.DisplayName = reader.GetValueOrDefault("DisplayName", string.Empty);
                     testCategory.Type = (string)reader["Type"];
                     testCategory.SubType = (string)reader["SubType"];
                     testCategory.PreviousObjectUniqueIdentifier = (Guid)reader["PreviousObjectUniqueIdentifier"];
                     testCategory.NextObjectUniqueIdentifier = (Guid)reader["NextObjectUniqueIdentifier"];
                     // TimeStamp is stored as text and parsed back with the Utility counterpart of
                     // the formatter used in PersistData, so both must agree on format.
                     testCategory.TimeStamp = Utility.GetDateFromSqLiteString(reader["TimeStamp"].ToString());
                     // State is read through its string form, so a stored value of 3 becomes "3"
                     // and then byte 3.
                     testCategory.State = byte.Parse(reader["State"].ToString());
                     testCategory.IsDeleted = (bool)reader["IsDeleted"];
                     testCategory.VersionInCompatibleFields = (string)reader["Json"];
                     list.Add(testCategory);
                }
            }
            return list;
        }

        public bool UpdateJobEntity(ITestCategory jobentity, bool keepHistory)
        {
            return PersistData(jobentity, keepHistory);
        }

        public bool SaveJobEntity(IEnumerable<ITestCategory> jobentity, bool keepHistory)
        {
            foreach (var testCategory in jobentity)
            {
                SaveJobEntity(testCategory, keepHistory);
            }
            return true;
        }

        bool SaveJobEntity(ITestCategory jobentity, bool keepHistory)
        {
            return PersistData(jobentity, keepHistory);
        }

        /// <summary>
        /// With keepWithFlag the row stays but gets IsDeleted = 1 and State set from true, so it
        /// can still be found by Read; otherwise the row is removed outright.
        /// </summary>
        public bool DeleteJobEntity(ITestCategory jobEntity, bool keepWithFlag)
        {
            using(ISQLiteCommandAdapter command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                if (keepWithFlag)
                {
                    command.CommandText = "Update TestCategory set IsDeleted = @isDeleted, State = @isDirty where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                    command.Parameters.AddWithValue("isDeleted", true);
                    command.Parameters.AddWithValue("isDirty", true);
                }
                else
                {
                    command.CommandText = "delete from TestCategory where ObjectUniqueIdentifier = @objectUniqueIdentifier";

                }
                // The identifier parameter is shared by both statements, so it is added after the
                // branch.
                command.Parameters.AddWithValue("objectUniqueIdentifier", jobEntity.ObjectUniqueIdentifier);
                command.ExecuteNonQuery();
            }
            return true;
        }

        bool PersistData(ITestCategory jobentity, bool keepHistory)
        {
            // Locking on the entity keeps concurrent persists of the same instance from reading
            // its fields while another thread writes them mid-statement.
            lock (jobentity)
            {
                using (ISQLiteCommandAdapter command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
                {
                    // INSERT OR REPLACE makes this both insert and update keyed on
                    // ObjectUniqueIdentifier; because SQLite replaces the whole row and IsDeleted
                    // is not in the column list, saving an entity resets IsDeleted to its default
                    // 0.
                    command.CommandText = "INSERT OR REPLACE INTO TestCategory(ObjectUniqueIdentifier,DisplayName,Type,SubType,PreviousObjectUniqueIdentifier,NextObjectUniqueIdentifier,TimeStamp,State,Json) VALUES(:objectUniqueIdentifier,:displayName,:type,:subType,:previousObjectUniqueIdentifier,:nextObjectUniqueIdentifier,:timeStamp,:state,:json)";

                    command.Parameters.AddWithValue("objectUniqueIdentifier", jobentity.ObjectUniqueIdentifier);
                    command.Parameters.AddWithValue("displayName", jobentity.DisplayName);
                    command.Parameters.AddWithValue("type", jobentity.Type);
                    command.Parameters.AddWithValue("subType", jobentity.SubType);
                    command.Parameters.AddWithValue("previousObjectUniqueIdentifier", jobentity.PreviousObjectUniqueIdentifier);
                    command.Parameters.AddWithValue("nextObjectUniqueIdentifier", jobentity.NextObjectUniqueIdentifier);
                    // The date is converted to the text form that Read parses back.
                    command.Parameters.AddWithValue("timeStamp", Utility.GetSqLiteDateString(jobentity.TimeStamp));
                    command.Parameters.AddWithValue("state", jobentity.State);
                    command.Parameters.AddWithValue("json", jobentity.VersionInCompatibleFields);

                    command.ExecuteNonQuery();
                }
            }
            return true;

        }
        #endregion


    }
}
