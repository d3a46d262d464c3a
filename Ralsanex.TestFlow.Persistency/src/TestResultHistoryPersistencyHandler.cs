/*
 * Keeps an append-only history of test result file records in a SQLite table and removes those
 * records, with their files on disk, once they have been synced. Every save and update call goes
 * through PersistData, which inserts a fresh row and marks the entity as history. Read and ReadAll
 * rebuild result files from those rows through the entity factory. Deletion works by object
 * identifier or by owner GUID, and in both paths the file on disk is removed before the rows.
 * AddTable must have run on the connection before any other member touches TestResultFileHistory.
 */
using Ralsanex.TestFlow.JobManager.Definitions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ralsanex.TestFlow.Persistency
{
    /// <summary>
    /// Each row belongs to a dependent entity (the owner GUID), so one owner can have many result
    /// file rows and one object can have several history rows.
    /// </summary>
    internal class TestResultHistoryPersistencyHandler : IDependentJobEntityPersistencyHandler<IResultFile>
    {
        /// <summary>
        /// Shared connection; every command below is created from it and disposed right after
        /// execution.
        /// </summary>
        private readonly ISQLiteConnectionAdapter m_sqliteConnectionAdapter;
        /// <summary>
        /// Produces the empty result file instances that Read, ReadAll and ReadFileName fill from
        /// database rows.
        /// </summary>
        private readonly IPersistencyJobEntityFactory m_persistencyJobEntityFactory;
        /// <summary>
        /// Combined with m_localPersistencyFolder to locate the result files on disk; the
        /// constructor stores both without checking them.
        /// </summary>
        private readonly string m_jobRootDirectory;
        private readonly string m_localPersistencyFolder;

        public TestResultHistoryPersistencyHandler(ISQLiteConnectionAdapter sqliteConnectionAdapter, IPersistencyJobEntityFactory persistencyJobEntityFactory, string jobRootDirectory, string localPersistencyFolder)
        {
            m_sqliteConnectionAdapter = sqliteConnectionAdapter;
            m_persistencyJobEntityFactory = persistencyJobEntityFactory;
            m_jobRootDirectory = jobRootDirectory;
            m_localPersistencyFolder = localPersistencyFolder;
        }

        /// <summary>
        /// Creates the table unconditionally, so it is meant to run once per database, because
        /// SQLite rejects creating a table that already exists. GUID columns are stored as guid and
        /// State as a byte, which matches how PersistData binds them and how Read casts them back.
        /// </summary>
        public bool AddTable()
        {
            using (ISQLiteCommandAdapter cmd = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                cmd.CommandText = "CREATE TABLE TestResultFileHistory(DependentEntityGuid guid, HistoryId guid, ObjectUniqueIdentifier guid, FileName TEXT, TimeStamp TEXT, State Byte, Json TEXT)";
                cmd.ExecuteNonQuery();
            }

            return true;
        }

        /// <summary>
        /// Writes the entity as a new history row and hands back no separate history entity; the
        /// result is true whenever no exception is thrown.
        /// </summary>
        public bool UpdateJobEntity(ISynchroObject jobEntity, Guid dependentEntityUniqueId, bool keepHistory, out ISynchroObject historyEntity)
        {
            historyEntity = null;
            PersistData((IResultFile)jobEntity, dependentEntityUniqueId);
            return true;
        }

        /// <summary>
        /// Each entity in the sequence becomes its own INSERT under the same owner GUID, and a cast
        /// failure stops the loop after the earlier rows are written.
        /// </summary>
        public bool UpdateJobEntity(System.Collections.Generic.IEnumerable<ISynchroObject> jobEntity, Guid dependentEntityUniqueId, bool keepHistory)
        {
            foreach (var entity in jobEntity)
            {
                PersistData((IResultFile)entity, dependentEntityUniqueId);
            }
     
            return true;
        }

        /// <summary>
        /// Removes the file on disk first, then every history row that shares this object
        /// identifier, not only the row the caller holds.
        /// </summary>
        public bool DeleteJobEntity(ISynchroObject jobEntity, bool keepWithFlag)
        {
            IResultFile resultFile = (IResultFile)jobEntity;
            DeleteResultFilesFromPhysicalLocation(resultFile.FileName);
            DeleteTestResult(resultFile.ObjectUniqueIdentifier);

            return true;
        }

        private void DeleteTestResult(Guid objectUniqueIdentifier)
        {
            using (ISQLiteCommandAdapter cmd = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                cmd.CommandText = "delete from TestResultFileHistory where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                cmd.Parameters.AddWithValue("@objectUniqueIdentifier", objectUniqueIdentifier);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The file is looked up at
        /// &lt;localFolder&gt;/&lt;jobRoot&gt;/&lt;TestResultFolder&gt;/&lt;name&gt;, so with local
        /// "C:\data" and root "job1" a name "r.xml" resolves inside C:\data\job1\ under the result
        /// folder. A null or empty name, a missing folder or a missing file all return without
        /// error.
        /// </summary>
        private void DeleteResultFilesFromPhysicalLocation(string testResultFileName)
        {
            if (string.IsNullOrEmpty(testResultFileName))
            {
                return;
            }

            string testResultDir = Path.Combine(Path.Combine(m_localPersistencyFolder, m_jobRootDirectory), CommonUtils.TestResultFolder);
            if (Directory.Exists(testResultDir))
            {
                var filePath = Path.Combine(testResultDir, testResultFileName);
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
        }

        /// <summary>
        /// Performs no work when a whole job is synced; rows are removed per entity in
        /// EntitySyncedToServer.
        /// </summary>
        public bool JobSyncedToServer(IJob job)
        {
            return true;
        }

        /// <summary>
        /// Rebuilds the owner's rows in reader order, filling only identifier, file name, time
        /// stamp and state. Unlike ReadAll, a row that fails to convert throws out of the method.
        /// </summary>
        public List<IResultFile> Read(Guid dependentEntityUniqueId)
        {
            List<IResultFile> readTestResults = new List<IResultFile>();
            using (ISQLiteCommandAdapter cmd = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                cmd.CommandText = "SELECT * FROM TestResultFileHistory where DependentEntityGuid = :dependentEntityGuid";
                cmd.Parameters.AddWithValue("dependentEntityGuid", dependentEntityUniqueId);
                using (ISQLiteDataReaderAdapter reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var testResult = (IResultFileInternal)m_persistencyJobEntityFactory.CreateResultFile();
                        testResult.ObjectUniqueIdentifier = (Guid)reader["ObjectUniqueIdentifier"];
                        testResult.FileName = (string)reader["FileName"];
                        testResult.TimeStamp = Utility.GetDateFromSqLiteString(reader["TimeStamp"].ToString());
                        // State is parsed from its text form, so a stored value outside 0 to 255
                        // would fail in byte.Parse.
                        testResult.State = byte.Parse(reader["State"].ToString());

                        readTestResults.Add(testResult);
                    }
                }
            }
            return readTestResults;
        }

        public bool UpdateJobEntity(IResultFile jobEntity, Guid dependentEntityUniqueId, bool keepHistory)
        {
            PersistData(jobEntity, dependentEntityUniqueId);
            return true;
        }

        /// <summary>
        /// Same per-entity insert as the single-entity overloads, so saving an existing object
        /// again adds a second row rather than replacing the first.
        /// </summary>
        public bool SaveJobEntity(IEnumerable<IResultFile> jobEntity, Guid dependentEntityUniqueId, bool keepHistory)
        {
            foreach (var entity in jobEntity)
            {
                PersistData(entity, dependentEntityUniqueId);
            }

            return true;
        }

        /// <summary>
        /// Deletes every history row of the owner after removing the file named in the owner's
        /// TestResultFile record.
        /// </summary>
        public bool DeleteJobEntity(Guid dependentEntityUniqueId)
        {
            //The result files db as well as the actual result files need to be deleted
            DeleteResultFilesFromPhysicalLocation(dependentEntityUniqueId);

            using (ISQLiteCommandAdapter cmd = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                cmd.CommandText = "delete from TestResultFileHistory where DependentEntityGuid = @dependentEntityGuid";
                cmd.Parameters.AddWithValue("@dependentEntityGuid", dependentEntityUniqueId);
                cmd.ExecuteNonQuery();
            }
            return true;
        }

        /// <summary>
        /// The name read from the database is stripped of its extension before it is looked up, so
        /// "r.xml" is searched for as "r".
        /// </summary>
        private void DeleteResultFilesFromPhysicalLocation(Guid dependentEntityUniqueId)
        {
            string testResultFileName = Path.GetFileNameWithoutExtension(ReadFileName(dependentEntityUniqueId));
            DeleteResultFilesFromPhysicalLocation(testResultFileName);
        }

        /// <summary>
        /// Only the first matching row is used; with no row, the empty string makes the caller's
        /// delete return early.
        /// </summary>
        private string ReadFileName(Guid dependentEntityUniqueId)
        {
            var testResult = (IResultFileInternal)m_persistencyJobEntityFactory.CreateResultFile();
            var fileName = string.Empty;
            using (ISQLiteCommandAdapter cmd = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                cmd.CommandText = "SELECT * FROM TestResultFile where DependentEntityGuid = :dependentEntityGuid";
                cmd.Parameters.AddWithValue("dependentEntityGuid", dependentEntityUniqueId);
                using (ISQLiteDataReaderAdapter reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        fileName = reader.GetValueOrDefault("FileName", string.Empty);
                    }
                }


            }
            return fileName;
        }

        /// <summary>
        /// Each call draws a new HistoryId, so two writes of the same object produce two rows that
        /// differ in HistoryId and possibly in state and time stamp.
        /// </summary>
        private void PersistData(IResultFile jobentity, Guid dependentEntityUniqueId)
        {
            var jobEntityInternal = jobentity as IResultFileInternal;
            Guid historyId = Guid.NewGuid();

            //IsHistory is used to determine whether the history should be synced or not
            if (jobEntityInternal != null)
            {
                jobEntityInternal.IsHistory = true;
            }

            var sqlCommand = "INSERT INTO TestResultFileHistory (DependentEntityGuid,HistoryId,ObjectUniqueIdentifier,FileName,TimeStamp,State,Json) VALUES";
            sqlCommand += "(@dependentEntityGuid, @historyId, @objectUniqueIdentifier,@fileName,@timeStamp,@state,@json)";

            using (ISQLiteCommandAdapter cmd = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                cmd.CommandText = sqlCommand;

                cmd.Parameters.AddWithValue("@dependentEntityGuid", dependentEntityUniqueId);
                cmd.Parameters.AddWithValue("@historyId", historyId);
                cmd.Parameters.AddWithValue("@objectUniqueIdentifier", jobentity.ObjectUniqueIdentifier);
                cmd.Parameters.AddWithValue("@fileName", jobentity.FileName);
                // Stored as SQLite date text and parsed back with the matching Utility call in
                // Read and ReadAll.
                cmd.Parameters.AddWithValue("@timeStamp", Utility.GetSqLiteDateString(jobentity.TimeStamp));
                cmd.Parameters.AddWithValue("@state", jobentity.State);
                // The Json column holds VersionInCompatibleFields as stored text; only ReadAll
                // restores it.
                cmd.Parameters.AddWithValue("@json", jobentity.VersionInCompatibleFields);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns every history row paired with its owner GUID, with IsHistory set so the sync
        /// layer treats them as history.
        /// </summary>
        public List<DependentSyncEntity<IResultFile>> ReadAll()
        {
            List<DependentSyncEntity<IResultFile>> syncEntities = new List<DependentSyncEntity<IResultFile>>();
            using (ISQLiteCommandAdapter cmd = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                cmd.CommandText = "SELECT * FROM TestResultFileHistory";
                using (ISQLiteDataReaderAdapter reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A row that fails any cast or parse is dropped and reading continues, so
                        // the result can hold fewer entries than the table.
                        try
                        {
                            var testResult = (IResultFileInternal)m_persistencyJobEntityFactory.CreateResultFile();
                            testResult.ObjectUniqueIdentifier = (Guid)reader["ObjectUniqueIdentifier"];
                            testResult.FileName = (string)reader["FileName"];
                            testResult.TimeStamp = Utility.GetDateFromSqLiteString(reader["TimeStamp"].ToString());
                            testResult.State = byte.Parse(reader["State"].ToString());
                            testResult.VersionInCompatibleFields = (string)reader["Json"];
                            Guid ownerId = (Guid)reader["DependentEntityGuid"];
                            testResult.IsHistory = true;
                            syncEntities.Add(new DependentSyncEntity<IResultFile>(ownerId, testResult));
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            return syncEntities;
        }

        /// <summary>
        /// Entities not yet reported as synced are kept. Each synced one is passed to
        /// DeleteJobEntity, which casts it to IResultFile and removes its file and all its rows by
        /// object identifier.
        /// </summary>
        public void EntitySyncedToServer<T>(IEnumerable<T> changeEntities) where T : ISynchroObject
        {
            foreach (var syncedEntity in changeEntities)
            {
                if (SyncObjectState.IsSynced(syncedEntity))
                {
                    DeleteJobEntity(syncedEntity, false);
                }
            }
        }
    }
}
