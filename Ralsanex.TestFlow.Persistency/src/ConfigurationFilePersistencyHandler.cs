/*
 * Stores a job's configuration files in a SQLite table. Each row is keyed by the file's
 * ObjectUniqueIdentifier and tagged with the Guid of the parent entity it belongs to, and optional
 * snapshots go to a separate history table. Every save path ends in PersistData, which can first
 * copy the stored row into history and then upserts the new values. Deletion either sets a flag or
 * removes the row. After a server sync, sync states are written back in one transaction, and rows
 * that were flagged deleted and are now synced are removed for good. AddTable must have created
 * both tables before any other method runs.
 */
namespace Ralsanex.TestFlow.Persistency
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ralsanex.TestFlow.JobManager.Definitions;

    internal class ConfigurationFilePersistencyHandler : IDependentJobEntityPersistencyHandler<IConfigurationFile>
    {
        /// <summary>
        /// Every command is created from this one connection, so the transaction opened in
        /// UpdateAllSyncStatus covers the commands issued while it is open.
        /// </summary>
        private readonly ISQLiteConnectionAdapter m_sqliteConnectionAdapter;
        private readonly IPersistencyJobEntityFactory m_persistencyJobEntityFactory;
        /// <summary>
        /// Used only in UpdateAllSyncStatus, to refresh the in-memory copy of each synced file held
        /// by this job.
        /// </summary>
        private readonly IJob m_job;
        public ConfigurationFilePersistencyHandler(ISQLiteConnectionAdapter sqliteConnectionAdapter, IPersistencyJobEntityFactory persistencyJobEntityFactory, IJob job)
        {
            m_job = job;
            m_sqliteConnectionAdapter = sqliteConnectionAdapter;  
            m_persistencyJobEntityFactory = persistencyJobEntityFactory;          
        }
        /// <summary>
        /// Creates both tables in one command without IF NOT EXISTS, so it can run only once per
        /// database; SQLite raises an error if a table already exists. Any failure surfaces as an
        /// exception, and otherwise it returns true.
        /// </summary>
        public bool AddTable()
        {
            using (ISQLiteCommandAdapter sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                // The PRIMARY KEY on ObjectUniqueIdentifier is what lets INSERT OR REPLACE in
                // PersistData act as an upsert. The history table has no key, so it can hold many
                // snapshots of one file.
                sqliteCommand.CommandText = @"CREATE TABLE ConfigurationFile(DependentEntityGuid guid,ObjectUniqueIdentifier guid PRIMARY KEY,FileLogicalName TEXT,FileName TEXT,FileSize long,TimeStamp TEXT,State Byte,Json TEXT,IsDeleted BOOLEAN NOT NULL DEFAULT 0);
        CREATE TABLE ConfigurationFileHistory(DependentEntityGuid guid, HistoryId guid, ObjectUniqueIdentifier guid, FileLogicalName TEXT, FileName TEXT,FileSize long,TimeStamp TEXT, State Byte, Json TEXT)";
                sqliteCommand.ExecuteNonQuery();
            }
            return true;
        }  
        public bool UpdateJobEntity(ISynchroObject jobEntity, Guid dependentEntityUniqueId, bool keepHistory, out ISynchroObject historyEntity)
        {
            historyEntity = null; // history handling is done by persistency handler.
            return UpdateJobEntity((IConfigurationFile)jobEntity, dependentEntityUniqueId, keepHistory);
        }

        /// <summary>
        /// Each item is cast to IConfigurationFile, so an item of another type throws
        /// InvalidCastException. Items are saved one by one with no transaction, and items written
        /// before a failure stay written.
        /// </summary>
        public bool UpdateJobEntity(IEnumerable<ISynchroObject> jobEntities, Guid dependentEntityUniqueId, bool keepHistory)
        {
            foreach (var configurationFile in jobEntities)
            {
                PersistData((IConfigurationFile)configurationFile, dependentEntityUniqueId, keepHistory);
            }
            return true;
        }
        /// <summary>
        /// With keepWithFlag the row stays but is marked deleted and its State is changed; without
        /// it the row is removed. History rows are left alone in both cases.
        /// </summary>
        public bool DeleteJobEntity(ISynchroObject jobEntity, bool keepWithFlag)
        {
            IConfigurationFile configurationFile = (IConfigurationFile)jobEntity;
            using (var sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                if(keepWithFlag)
                {
                    sqliteCommand.CommandText = "Update ConfigurationFile set IsDeleted = @isDeleted, State = @isDirty where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                    sqliteCommand.Parameters.AddWithValue("isDeleted", true);
                    sqliteCommand.Parameters.AddWithValue("isDirty", true);
                }
                else
                {
                    sqliteCommand.CommandText = "delete from ConfigurationFile where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                }
                // Bound after the branch because both statements filter on this parameter.
                sqliteCommand.Parameters.AddWithValue("objectUniqueIdentifier", configurationFile.ObjectUniqueIdentifier);
                sqliteCommand.ExecuteNonQuery();
            }
            return true;
        }
        public bool DeleteJobEntities(IEnumerable<ISynchroObject> jobEntities, bool keepWithFlag)
        {
            foreach (var entity in jobEntities)
            {
                // Passes keepWithFlag on, so each entity is either flagged or removed outright.
                DeleteJobEntity(entity, keepWithFlag);
            }
            return true;
        }
        /// <summary>
        /// Does nothing when the job has no configuration files or the list is null, and returns
        /// true either way.
        /// </summary>
        public bool JobSyncedToServer(IJob job)
        {
            if (job.ConfigurationFiles != null && job.ConfigurationFiles.Any())
            {
                EntitySyncedToServer(job.ConfigurationFiles);
            }
            return true;
        }
        /// <summary>
        /// The order matters. The Where below is lazy and is only evaluated when DeleteJobEntities
        /// enumerates it, which happens after UpdateAllSyncStatus has finished. So the IsSynced
        /// test sees whatever state the status update left behind.
        /// </summary>
        public void EntitySyncedToServer<T>(IEnumerable<T> changeEntities) where T : ISynchroObject
        {
            UpdateAllSyncStatus(changeEntities);
            // For deleted entites server should mark them as Deleted.
            var deletedEntities = changeEntities.Where(entity => ((ISynchroObjectInternal)entity).IsDeleted && SyncObjectState.IsSynced(entity));
            // Passes false so these rows are removed instead of flagged again.
            DeleteJobEntities(deletedEntities.Cast<ISynchroObject>(), false); // Delete deleted entites.
        }
        /// <summary>
        /// Each entity gets ReadConfigurationFile and UpdateSyncStatus as callbacks to read and
        /// write its own row. All of those writes share one transaction, so they are committed
        /// together, and an exception before Commit leaves none of them committed.
        /// </summary>
        void UpdateAllSyncStatus<T>(IEnumerable<T> synchroEntities) where T : ISynchroObject
        {
            using (var transaction = m_sqliteConnectionAdapter.BeginTransaction())
            {
                foreach (var synchroEntity in synchroEntities)
                {
                    synchroEntity.UpdatePersistencySyncStatus(ReadConfigurationFile, UpdateSyncStatus);

                    // If server has created only sync id, Update local copy with sync id.
                    var configFile = m_job.ConfigurationFiles.FirstOrDefault(x => x != null && x.ObjectUniqueIdentifier == synchroEntity.ObjectUniqueIdentifier);
                    if (configFile != null)
                        configFile.UpdateSyncStateFromSyncCopy(synchroEntity);
                }
                transaction.Commit();
            }
        }
        IConfigurationFile ReadConfigurationFile(Guid id)
        {
            // Looks the row up by its ObjectUniqueIdentifier; returns null when there is none.
            Guid? dependentEntityGuid = Utility.ReadDependentEntityGuid(m_sqliteConnectionAdapter, "ConfigurationFile", id);
            // Reads every row of the same parent and picks the one with the requested id; Find
            // yields null if none matches.
            return dependentEntityGuid == null ? null : Read(dependentEntityGuid.Value).Find(x => x.ObjectUniqueIdentifier == id);
        }
        /// <summary>
        /// Changes only the State column; all other fields of the row stay as stored.
        /// </summary>
        void UpdateSyncStatus(Guid objectUniqueIdentifier, byte syncState)
        {
            using (var sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                sqliteCommand.CommandText = "UPDATE ConfigurationFile SET State=@syncState where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                sqliteCommand.Parameters.AddWithValue("@syncState", syncState);
                sqliteCommand.Parameters.AddWithValue("@objectUniqueIdentifier", objectUniqueIdentifier);
                sqliteCommand.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Returns every row of one parent, including rows flagged as deleted, because no IsDeleted
        /// filter is applied. It returns an empty list when the parent has no rows.
        /// </summary>
        public List<IConfigurationFile> Read(Guid dependentEntityUniqueId)
        {
            List<IConfigurationFile> configurationFiles = new List<IConfigurationFile>();
            using (var sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand("SELECT* FROM ConfigurationFile where DependentEntityGuid = :dependentEntityGuid"))
            {
                sqliteCommand.Parameters.AddWithValue("dependentEntityGuid", dependentEntityUniqueId);
                using (var reader = sqliteCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        IConfigurationFileInternal resultConfigFile = (IConfigurationFileInternal)m_persistencyJobEntityFactory.CreateConfigurationFile();
                        resultConfigFile.ObjectUniqueIdentifier = (Guid)reader["ObjectUniqueIdentifier"];
                        // A NULL FileLogicalName comes back as an empty string, while the other
                        // text columns are cast directly.
                        resultConfigFile.FileLogicalName = reader.GetValueOrDefault("FileLogicalName", string.Empty);
                        resultConfigFile.FileName = (string)reader["FileName"];
                        resultConfigFile.FileSize = (long)reader["FileSize"];
                        resultConfigFile.TimeStamp = Utility.GetDateFromSqLiteString(reader["TimeStamp"].ToString());
                        // Parsed from the text form of the value so that the column's stored
                        // numeric type does not matter for the conversion to byte.
                        resultConfigFile.State = byte.Parse(reader["State"].ToString());
                        resultConfigFile.IsDeleted = (bool)reader["IsDeleted"];
                        resultConfigFile.VersionInCompatibleFields = (string)reader["Json"];
                        configurationFiles.Add(resultConfigFile);
                    }
                }
            }
            return configurationFiles;
        }
        /// <summary>
        /// Like Read, but covers all parents at once and pairs each file with the
        /// DependentEntityGuid of its row. Deleted-flagged rows are included.
        /// </summary>
        public List<DependentSyncEntity<IConfigurationFile>> ReadAll()
        {
            List<DependentSyncEntity<IConfigurationFile>> configurationFiles = new List<DependentSyncEntity<IConfigurationFile>>();
            using (var sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand("SELECT* FROM ConfigurationFile"))
            {
                using (var reader = sqliteCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        IConfigurationFileInternal resultConfigFile = (IConfigurationFileInternal)m_persistencyJobEntityFactory.CreateConfigurationFile();
                        resultConfigFile.ObjectUniqueIdentifier = (Guid)reader["ObjectUniqueIdentifier"];
                        resultConfigFile.FileLogicalName = reader.GetValueOrDefault("FileLogicalName", string.Empty);
                        resultConfigFile.FileName = (string)reader["FileName"];
                        resultConfigFile.FileSize = (long)reader["FileSize"];
                        resultConfigFile.TimeStamp = Utility.GetDateFromSqLiteString(reader["TimeStamp"].ToString());
                        resultConfigFile.State = byte.Parse(reader["State"].ToString());
                        resultConfigFile.IsDeleted = (bool)reader["IsDeleted"];
                        Guid dependentEntityUniqueId = (Guid)reader["DependentEntityGuid"];
                        resultConfigFile.VersionInCompatibleFields = (string)reader["Json"];
                        configurationFiles.Add(new DependentSyncEntity<IConfigurationFile>(dependentEntityUniqueId, resultConfigFile));
                    }
                    return configurationFiles;
                }
            }
        }
        public bool UpdateJobEntity(IConfigurationFile jobEntity, Guid dependentEntityUniqueId, bool keepHistory)
        {
            return PersistData(jobEntity, dependentEntityUniqueId, keepHistory);
        }
        /// <summary>
        /// Each call inserts a new row under a fresh HistoryId, so repeated saves of one file build
        /// up a series of snapshots instead of overwriting one another. The IsDeleted flag is not
        /// recorded here.
        /// </summary>
        public void UpdateHistoryTable(IConfigurationFile jobEntity, Guid dependentEntityUniqueId)
        {
            string query = "INSERT INTO ConfigurationFileHistory (DependentEntityGuid,HistoryId,ObjectUniqueIdentifier,FileLogicalName,FileName,FileSize,TimeStamp,State,Json) VALUES";
            query += "(@dependentEntityGuid, @historyId, @objectUniqueIdentifier,@fileLogicalName,@fileName,@fileSize,@timeStamp,@state,@json)";
            using (var sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                sqliteCommand.CommandText = query;
                sqliteCommand.Parameters.AddWithValue("dependentEntityGuid", dependentEntityUniqueId);
                sqliteCommand.Parameters.AddWithValue("historyId", Guid.NewGuid());
                sqliteCommand.Parameters.AddWithValue("objectUniqueIdentifier", jobEntity.ObjectUniqueIdentifier);
                sqliteCommand.Parameters.AddWithValue("fileLogicalName", jobEntity.FileLogicalName);
                sqliteCommand.Parameters.AddWithValue("fileName", jobEntity.FileName);
                sqliteCommand.Parameters.AddWithValue("fileSize", jobEntity.FileSize);
                sqliteCommand.Parameters.AddWithValue("timeStamp", Utility.GetSqLiteDateString(jobEntity.TimeStamp));
                sqliteCommand.Parameters.AddWithValue("state", jobEntity.State);
                sqliteCommand.Parameters.AddWithValue("json", jobEntity.VersionInCompatibleFields);
                sqliteCommand.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Persists each file separately through PersistData with the same parent and history
        /// setting; an empty sequence writes nothing and still returns true.
        /// </summary>
        public bool SaveJobEntity(IEnumerable<IConfigurationFile> jobEntity, Guid dependentEntityUniqueId, bool keepHistory)
        {
            foreach(var configurationFile in jobEntity)
            {
                SaveJobEntity(configurationFile, dependentEntityUniqueId, keepHistory);
            }
            return true;
        }
        /// <summary>
        /// Removes every row belonging to the parent, flagged or not, while its history rows
        /// remain.
        /// </summary>
        public bool DeleteJobEntity(Guid dependentEntityUniqueId)
        {
            string query = "delete from ConfigurationFile where DependentEntityGuid = :dependentEntityGuid";
            using (var sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand(query))
            {
                sqliteCommand.Parameters.AddWithValue("dependentEntityGuid", dependentEntityUniqueId);
                sqliteCommand.ExecuteNonQuery();
            }
            return true;
        }
        /// <summary>
        /// A single instance is reused for all rows, so when several rows match, the last one read
        /// wins. When none match, the freshly created entity is returned with its default values.
        /// </summary>
        IConfigurationFile ReadConfigFile(Guid dependentEntityUniqueId)
        {
            IConfigurationFileInternal resultConfigFile = (IConfigurationFileInternal)m_persistencyJobEntityFactory.CreateConfigurationFile();
            using (var sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand("SELECT* FROM ConfigurationFile where DependentEntityGuid = :dependentEntityGuid"))
            {
                sqliteCommand.Parameters.AddWithValue("dependentEntityGuid", dependentEntityUniqueId);
                using (var reader = sqliteCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        resultConfigFile.ObjectUniqueIdentifier = (Guid)reader["ObjectUniqueIdentifier"];
                        resultConfigFile.FileLogicalName = reader.GetValueOrDefault("FileLogicalName", string.Empty);
                        resultConfigFile.FileName = (string)reader["FileName"];
                        resultConfigFile.FileSize = (long)reader["FileSize"];
                        resultConfigFile.TimeStamp = Utility.GetDateFromSqLiteString(reader["TimeStamp"].ToString());
                        resultConfigFile.IsDeleted = (bool)reader["IsDeleted"];
                        resultConfigFile.State = byte.Parse(reader["State"].ToString());
                        resultConfigFile.VersionInCompatibleFields = (string)reader["Json"];
                    }
                    return resultConfigFile;
                }
            }
        }
        bool SaveJobEntity(IConfigurationFile jobEntity, Guid dependentEntityUniqueId, bool keepHistory)
        {
            return PersistData(jobEntity, dependentEntityUniqueId, keepHistory);
        }
        /// <summary>
        /// Locking on the entity keeps two threads from saving the same object at once, so its
        /// history snapshot and upsert are not interleaved with another save of it.
        /// </summary>
        bool PersistData(IConfigurationFile jobEntity, Guid dependentEntityUniqueId, bool keepHistory)
        {
            lock (jobEntity)
            {
                if (keepHistory)
                {
                    // History is written before the upsert so it captures the previous stored
                    // state. For a file not yet stored, a newly created empty entity is recorded
                    // instead.
                    IConfigurationFile oldConfigFile = ReadConfigurationFile(jobEntity.ObjectUniqueIdentifier) ?? m_persistencyJobEntityFactory.CreateConfigurationFile();
                    UpdateHistoryTable(oldConfigFile, dependentEntityUniqueId);
                }
                using (var sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
                {
                    // IsDeleted is not in the column list. Because REPLACE removes the old row and
                    // inserts a new one, a replaced row goes back to the default IsDeleted of 0.
                    sqliteCommand.CommandText = "INSERT OR REPLACE INTO ConfigurationFile(DependentEntityGuid,ObjectUniqueIdentifier,FileLogicalName,FileName,FileSize,TimeStamp,State,Json) VALUES(:dependentEntityGuid,:objectUniqueIdentifier,:fileLogicalName,:fileName,:fileSize,:timeStamp,:state,:json)";
                    sqliteCommand.Parameters.AddWithValue("dependentEntityGuid", dependentEntityUniqueId);
                    sqliteCommand.Parameters.AddWithValue("objectUniqueIdentifier", jobEntity.ObjectUniqueIdentifier);
                    sqliteCommand.Parameters.AddWithValue("fileLogicalName", jobEntity.FileLogicalName);
                    sqliteCommand.Parameters.AddWithValue("fileName", jobEntity.FileName);
                    sqliteCommand.Parameters.AddWithValue("fileSize", jobEntity.FileSize);
                    sqliteCommand.Parameters.AddWithValue("timeStamp", Utility.GetSqLiteDateString(jobEntity.TimeStamp));
                    sqliteCommand.Parameters.AddWithValue("state", jobEntity.State);
                    sqliteCommand.Parameters.AddWithValue("json", jobEntity.VersionInCompatibleFields);
                    sqliteCommand.ExecuteNonQuery();
                }
            }
            return true;
        }
    }
}
