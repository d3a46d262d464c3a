/*
 * Reads and writes test configuration files as rows of the ConfigurationFile table over a single
 * SQLite connection. Saving uses INSERT OR REPLACE with the test id as the parent column. Deleting
 * either removes the row or keeps it, flagged deleted and with State set. After a server sync,
 * each file's state is written to its row inside one transaction and copied onto the matching live
 * object in the job's tests. Rows that are flagged deleted and now count as synced are then
 * removed. Reading turns each row into a fresh factory instance, paired with its parent id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlow.Persistency
{
    /// <summary>
    /// Persists the configuration files of tests. They share the ConfigurationFile table with the
    /// job's configuration files (created by ConfigurationFilePersistencyHandler), with the test id
    /// as DependentEntityGuid.
    /// </summary>
    class TestConfigurationFilePersistencyHandler : IPersistencyHandler
    {
        private readonly ISQLiteConnectionAdapter sqliteConnectionAdapter;
        private readonly IPersistencyJobEntityFactory persistencyJobEntityFactory;
        /// <summary>
        /// The live job whose test objects receive the sync state after a server sync.
        /// </summary>
        private readonly IJob job;

        public TestConfigurationFilePersistencyHandler(ISQLiteConnectionAdapter sqliteConnectionAdapter, IPersistencyJobEntityFactory persistencyJobEntityFactory, IJob job)
        {
            this.sqliteConnectionAdapter = sqliteConnectionAdapter;
            this.persistencyJobEntityFactory = persistencyJobEntityFactory;
            this.job = job;
        }

        /// <summary>
        /// Creates nothing and only reports success, since the table is made by the job-level
        /// configuration file handler.
        /// </summary>
        public bool AddTable()
        {
            return true;
        }

        public bool UpdateJobEntity(ISynchroObject jobEntity, Guid dependentEntityUniqueId, bool keepHistory, out ISynchroObject historyEntity)
        {
            // No history copy is produced, so keepHistory has no effect here and historyEntity is
            // always null.
            historyEntity = null;
            return UpdateJobEntity((ITestConfigurationFile)jobEntity, dependentEntityUniqueId, keepHistory);
        }

        public bool UpdateJobEntity(IEnumerable<ISynchroObject> jobEntities, Guid dependentEntityUniqueId, bool keepHistory)
        {
            // The foreach casts each element to ITestConfigurationFile, so an element of another
            // type throws InvalidCastException. Rows are written one by one without a shared
            // transaction, and the method returns true.
            foreach (ITestConfigurationFile entity in jobEntities)
            {
                PersistData(entity, dependentEntityUniqueId);
            }
            return true;
        }

        public bool UpdateJobEntity(ITestConfigurationFile jobEntity, Guid dependentEntityUniqueId, bool keepHistory)
        {
            return PersistData(jobEntity, dependentEntityUniqueId);
        }

        public bool DeleteJobEntity(ISynchroObject jobEntity, bool keepWithFlag)
        {
            using (ISQLiteCommandAdapter sqlCmd = sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                // With keepWithFlag the row stays, with IsDeleted and State both bound to true.
                // Without it, the row is removed at once.
                if (keepWithFlag)
                {
                    sqlCmd.CommandText = "Update ConfigurationFile set IsDeleted = @isDeleted, State = @isDirty where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                    sqlCmd.Parameters.AddWithValue("isDeleted", true);
                    sqlCmd.Parameters.AddWithValue("isDirty", true);
                }
                else
                {
                    sqlCmd.CommandText = "delete from ConfigurationFile where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                }
                sqlCmd.Parameters.AddWithValue("objectUniqueIdentifier", jobEntity.ObjectUniqueIdentifier);
                sqlCmd.ExecuteNonQuery();
            }
            return true;
        }

        /// <summary>
        /// Removes the configuration files of one test.
        /// </summary>
        public bool DeleteJobEntity(Guid dependentEntityUniqueId)
        {
            // Matches on the parent column, so every configuration file of that test is removed,
            // whether flagged or not.
            using (ISQLiteCommandAdapter sqlCmd = sqliteConnectionAdapter.CreateSQLiteCommand("delete from ConfigurationFile where DependentEntityGuid = :dependentEntityGuid"))
            {
                sqlCmd.Parameters.AddWithValue("dependentEntityGuid", dependentEntityUniqueId);
                sqlCmd.ExecuteNonQuery();
            }
            return true;
        }

        public bool JobSyncedToServer(IJob syncJob)
        {
            // Files are taken from the job passed in, while UpdateAllSyncStatus searches the job
            // given at construction. Null entries are dropped, and nothing runs when no test has
            // files.
            var configurationFiles = syncJob.Tests.SelectMany(test => test.ConfigurationFiles).Where(file => file != null).ToList();
            if (configurationFiles.Any())
                EntitySyncedToServer(configurationFiles);
            return true;
        }

        public void EntitySyncedToServer<T>(IEnumerable<T> changeEntities) where T : ISynchroObject
        {
            UpdateAllSyncStatus(changeEntities);
            // The Where is lazy and is evaluated only at ToList, after UpdateAllSyncStatus has
            // run. It selects entities that are flagged deleted and whose state counts as synced,
            // and those rows are removed outright.
            var deletedEntities = changeEntities.Where(entity => ((ISynchroObjectInternal)entity).IsDeleted && SyncObjectState.IsSynced(entity));
            // ToList takes a snapshot of the selection before any row is deleted.
            foreach (var entity in deletedEntities.Cast<ISynchroObject>().ToList())
            {
                DeleteJobEntity(entity, false);
            }
        }

        private void UpdateAllSyncStatus<T>(IEnumerable<T> synchroEntities) where T : ISynchroObject
        {
            // All state writes in the batch share one transaction, committed after the loop. If a
            // call throws, the transaction is disposed without Commit.
            using (ISQLiteTransactionAdapter transaction = sqliteConnectionAdapter.BeginTransaction())
            {
                foreach (T synchroEntity in synchroEntities)
                {
                    // The entity receives this handler's row reader and state writer as callbacks.
                    synchroEntity.UpdatePersistencySyncStatus(ReadConfigurationFile, UpdateSyncStatus);

                    // The live object of the owning test gets the same state as the row.
                    var configurationFile = job.Tests.SelectMany(test => test.ConfigurationFiles).FirstOrDefault(c => c != null && c.ObjectUniqueIdentifier == synchroEntity.ObjectUniqueIdentifier);
                    // Entities no longer in the live job are skipped. Each lookup scans the files
                    // of every test.
                    if (configurationFile != null)
                        configurationFile.UpdateSyncStateFromSyncCopy(synchroEntity);
                }
                transaction.Commit();
            }
        }

        private ITestConfigurationFile ReadConfigurationFile(Guid id)
        {
            // Returns null when no row has the id.
            return ReadWhere("ObjectUniqueIdentifier = :id", id).Select(c => c.Entity).FirstOrDefault();
        }

        private void UpdateSyncStatus(Guid objectUniqueIdentifier, byte syncState)
        {
            using (ISQLiteCommandAdapter sqlCmd = sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                // Only the State column changes. Every other column keeps its stored value.
                sqlCmd.CommandText = "UPDATE ConfigurationFile SET State=@syncState where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                sqlCmd.Parameters.AddWithValue("syncState", syncState);
                sqlCmd.Parameters.AddWithValue("objectUniqueIdentifier", objectUniqueIdentifier);
                sqlCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The configuration files of one test.
        /// </summary>
        public List<ITestConfigurationFile> Read(Guid testId)
        {
            // Returns an empty list when the test has no rows.
            return ReadWhere("DependentEntityGuid = :id", testId).Select(c => c.Entity).ToList();
        }

        /// <summary>
        /// Every row of the table, each with its parent id.
        /// </summary>
        public List<DependentSyncEntity<ITestConfigurationFile>> ReadAll()
        {
            // Guid.Empty is never bound, because a null condition skips the parameter. The job's
            // own configuration rows share the table, so they come back too, each with TestId set
            // to its DependentEntityGuid.
            return ReadWhere(null, Guid.Empty);
        }

        private List<DependentSyncEntity<ITestConfigurationFile>> ReadWhere(string condition, Guid id)
        {
            var jobEntities = new List<DependentSyncEntity<ITestConfigurationFile>>();
            // The condition is concatenated into the SQL and must use :id as its only parameter.
            // The id value itself is bound, not concatenated.
            using (var sqlCmd = sqliteConnectionAdapter.CreateSQLiteCommand(condition == null ? "SELECT * FROM ConfigurationFile" : "SELECT * FROM ConfigurationFile where " + condition))
            {
                if (condition != null)
                    sqlCmd.Parameters.AddWithValue("id", id);
                using (var dr = sqlCmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        ITestConfigurationFileInternal jobEntity = (ITestConfigurationFileInternal)persistencyJobEntityFactory.CreateTestConfigurationFile();
                        jobEntity.ObjectUniqueIdentifier = (Guid)dr["ObjectUniqueIdentifier"];
                        // Only FileLogicalName has a fallback (empty). The other columns are cast
                        // directly with no default.
                        jobEntity.FileLogicalName = dr.GetValueOrDefault("FileLogicalName", string.Empty);
                        jobEntity.FileName = (string)dr["FileName"];
                        jobEntity.FileSize = (long)dr["FileSize"];
                        // TimeStamp is parsed from its text form by Utility. State goes through
                        // byte.Parse, which throws for text outside 0 to 255.
                        jobEntity.TimeStamp = Utility.GetDateFromSqLiteString(dr["TimeStamp"].ToString());
                        jobEntity.State = byte.Parse(dr["State"].ToString());
                        jobEntity.IsDeleted = (bool)dr["IsDeleted"];
                        // The Json column is kept unparsed in VersionInCompatibleFields. The
                        // parent id fills both TestId and the pair returned to the caller.
                        jobEntity.VersionInCompatibleFields = (string)dr["Json"];
                        Guid dependentEntityGuid = (Guid)dr["DependentEntityGuid"];
                        jobEntity.TestId = dependentEntityGuid;
                        jobEntities.Add(new DependentSyncEntity<ITestConfigurationFile>(dependentEntityGuid, jobEntity));
                    }
                }
            }
            return jobEntities;
        }

        private bool PersistData(ITestConfigurationFile jobEntity, Guid dependentEntityUniqueId)
        {
            // Locks on the entity so that code holding the same lock cannot change its fields
            // while the parameters are read.
            lock (jobEntity)
            {
                using (ISQLiteCommandAdapter sqlCmd = sqliteConnectionAdapter.CreateSQLiteCommand())
                {
                    // INSERT OR REPLACE turns a repeated save into an overwrite. IsDeleted is not
                    // in the column list, so a replaced row takes that column's default rather
                    // than its old value.
                    sqlCmd.CommandText = "INSERT OR REPLACE INTO ConfigurationFile(DependentEntityGuid,ObjectUniqueIdentifier,FileLogicalName,FileName,FileSize,TimeStamp,State,Json) VALUES(:dependentEntityGuid,:objectUniqueIdentifier,:fileLogicalName,:fileName,:fileSize,:timeStamp,:state,:json)";
                    sqlCmd.Parameters.AddWithValue("dependentEntityGuid", dependentEntityUniqueId);
                    sqlCmd.Parameters.AddWithValue("objectUniqueIdentifier", jobEntity.ObjectUniqueIdentifier);
                    sqlCmd.Parameters.AddWithValue("fileLogicalName", jobEntity.FileLogicalName);
                    sqlCmd.Parameters.AddWithValue("fileName", jobEntity.FileName);
                    sqlCmd.Parameters.AddWithValue("fileSize", jobEntity.FileSize);
                    sqlCmd.Parameters.AddWithValue("timeStamp", Utility.GetSqLiteDateString(jobEntity.TimeStamp));
                    sqlCmd.Parameters.AddWithValue("state", jobEntity.State);
                    sqlCmd.Parameters.AddWithValue("json", jobEntity.VersionInCompatibleFields);
                    sqlCmd.ExecuteNonQuery();
                }
            }
            return true;
        }
    }
}
