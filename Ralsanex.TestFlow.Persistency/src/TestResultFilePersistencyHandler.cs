/*
 * Stores test result file records in a SQLite table named TestResultFile, one row per result file
 * keyed by its own identifier and grouped under the identifier of the entity it depends on. Writes
 * go through PersistData, which inserts or replaces a whole row, and the read methods rebuild
 * entities through the factory. Deleting by dependent entity also removes matching files from the
 * local test result folder on disk. After a server sync, EntitySyncedToServer either hands the
 * batch to the history handler or drops rows marked deleted. It then rewrites the stored State of
 * each entity in one transaction and copies the sync state onto the matching result objects held
 * in the job's tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlow.Persistency
{
    class TestResultFilePersistencyHandler : IDependentJobEntityPersistencyHandler<IResultFile>, IPersistencyHandler
    {
        private readonly ISQLiteConnectionAdapter m_sqliteConnectionAdapter;
        private readonly IPersistencyJobEntityFactory m_persistencyJobEntityFactory;
        /// <summary>
        /// Receives the whole batch in EntitySyncedToServer when its first entity is flagged as
        /// history.
        /// </summary>
        private readonly TestResultHistoryPersistencyHandler m_testResultHistoryPersistencyHandler;
        /// <summary>
        /// Joined under m_localPersistencyFolder to locate the job's test result folder on disk.
        /// </summary>
        private readonly string m_jobRootDirectory;
        /// <summary>
        /// Its Tests are searched in UpdateAllSyncStatus to find the in-memory result objects whose
        /// sync state must follow the stored one.
        /// </summary>
        private readonly IJob m_job;
        private readonly string m_localPersistencyFolder;

        public TestResultFilePersistencyHandler(ISQLiteConnectionAdapter sqliteConnectionAdapter, IPersistencyJobEntityFactory persistencyJobEntityFactory, TestResultHistoryPersistencyHandler testResultHistoryPersistencyHandler, string jobRootDirectory, IJob job, string localPersistencyFolder)
        {
            m_sqliteConnectionAdapter = sqliteConnectionAdapter;
            m_persistencyJobEntityFactory = persistencyJobEntityFactory;
            m_testResultHistoryPersistencyHandler = testResultHistoryPersistencyHandler;
            m_jobRootDirectory = jobRootDirectory;
            m_job = job;
            m_localPersistencyFolder = localPersistencyFolder;
        }

        /// <summary>
        /// The statement has no IF NOT EXISTS, so the caller must only run it when the table is
        /// absent; otherwise SQLite reports an error and ExecuteNonQuery throws before true is
        /// returned.
        /// </summary>
        public bool AddTable()
        {
            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText = @"CREATE TABLE TestResultFile(DependentEntityGuid guid," +
                                              @"ObjectUniqueIdentifier guid PRIMARY KEY," +
                                              "FileName TEXT," +
                                              "TimeStamp TEXT," +
                                              "State Byte," +
                                              "Json TEXT)";
                command.ExecuteNonQuery();
            }
            return true;
        }

        /// <summary>
        /// Neither keepHistory nor history rows are used here: historyEntity is always null. The
        /// cast throws InvalidCastException when the entity is not an IResultFile.
        /// </summary>
        public bool UpdateJobEntity(ISynchroObject jobEntity, Guid dependentEntityUniqueId, bool keepHistory, out ISynchroObject historyEntity)
        {
            historyEntity = null;
            PersistData((IResultFile)jobEntity, dependentEntityUniqueId);
            return true;
        }

        /// <summary>
        /// Each entity is written by its own command, and no transaction is opened here.
        /// </summary>
        public bool UpdateJobEntity(IEnumerable<ISynchroObject> jobEntities, Guid dependentEntityUniqueId, bool keepHistory)
        {
            foreach (var jobEntity in jobEntities)
            {
                PersistData((IResultFile)jobEntity, dependentEntityUniqueId);
            }
            return true;
        }

        /// <summary>
        /// Collects every row stored under the given dependent entity, in the order SQLite returns
        /// them, and yields an empty list when none match.
        /// </summary>
        public List<IResultFile> Read(Guid dependentEntityUniqueId)
        {
            var testResults = new List<IResultFile>();

            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText = @"SELECT * FROM TestResultFile where DependentEntityGuid = :dependentEntityGuid";
                command.Parameters.AddWithValue("dependentEntityGuid", dependentEntityUniqueId);

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A fresh entity comes from the factory for each row, so no returned
                        // object is shared between rows.
                        var testResult = (IResultFileInternal)m_persistencyJobEntityFactory.CreateResultFile();
                        testResult.ObjectUniqueIdentifier = (Guid)reader["ObjectUniqueIdentifier"];
                        testResult.FileName = (string)reader["FileName"];
                        // The stored text is parsed back with the same Utility pair that
                        // PersistData used to format it.
                        testResult.TimeStamp = Utility.GetDateFromSqLiteString(reader["TimeStamp"].ToString());
                        // State is parsed from its text form, so a stored value outside 0 to 255
                        // throws OverflowException.
                        testResult.State = byte.Parse(reader["State"].ToString());
                        testResult.VersionInCompatibleFields = (string)reader["Json"];

                        testResults.Add(testResult);
                    }
                }
            }

            return testResults;
        }

        /// <summary>
        /// Returns every row in the table, each paired with its dependent entity identifier.
        /// </summary>
        public List<DependentSyncEntity<IResultFile>> ReadAll()
        {
            var testResults = new List<DependentSyncEntity<IResultFile>>();

            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText = @"SELECT * FROM TestResultFile";

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Any exception while mapping a row drops only that row, and the loop
                        // continues with the next one.
                        try
                        {
                            var testResult = (IResultFileInternal)m_persistencyJobEntityFactory.CreateResultFile();
                            testResult.ObjectUniqueIdentifier = (Guid)reader["ObjectUniqueIdentifier"];
                            testResult.FileName = (string)reader["FileName"];
                            testResult.TimeStamp = Utility.GetDateFromSqLiteString(reader["TimeStamp"].ToString());
                            testResult.State = byte.Parse(reader["State"].ToString());
                            testResult.VersionInCompatibleFields = (string)reader["Json"];
                            Guid dependentEntityId = (Guid)reader["DependentEntityGuid"];

                            testResults.Add(new DependentSyncEntity<IResultFile>(dependentEntityId, testResult));
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            return testResults;
        }

        /// <summary>
        /// Locking on the entity itself serializes this write with any other code that locks the
        /// same instance while its fields are read.
        /// </summary>
        public bool UpdateJobEntity(IResultFile jobentity, Guid dependentEntityUniqueId, bool keepHistory)
        {
            lock (jobentity)
            {
                PersistData(jobentity, dependentEntityUniqueId);
            }
            return true;
        }

        /// <summary>
        /// Produces the same result as UpdateJobEntity, because PersistData replaces any row with
        /// the same identifier.
        /// </summary>
        public bool SaveJobEntity(IEnumerable<IResultFile> jobentity, Guid dependentEntityUniqueId, bool keepHistory)
        {
            foreach (var resultFile in jobentity)
            {
                PersistData(resultFile, dependentEntityUniqueId);
            }
            return true;
        }

        public bool DeleteJobEntity(Guid dependentEntityUniqueId)
        {
            // Files go first because their name is looked up from the rows that the next statement
            // deletes. In the other order ReadFileName would find nothing and the files would stay
            // on disk.
            DeleteResultFilesFromPhysicalLocation(dependentEntityUniqueId);
            // Every row that belongs to the given dependent entity is removed.
            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText = @"delete from TestResultFile where DependentEntityGuid = @dependentEntityGuid";
                command.Parameters.AddWithValue("@dependentEntityGuid", dependentEntityUniqueId);

                command.ExecuteNonQuery();
            }
            return true;
        }

        /// <summary>
        /// keepWithFlag is not used. Only the database row is removed by its own identifier, and
        /// files on disk are kept.
        /// </summary>
        public bool DeleteJobEntity(ISynchroObject jobentity, bool keepWithFlag)
        {
            var testResultFile = (IResultFile)jobentity;
            DeleteTestResult(testResultFile.ObjectUniqueIdentifier);            
            return true;
        }

        public bool DeleteJobEntities(IEnumerable<ISynchroObject> jobEntities, bool keepWithFlag)
        {
            foreach (var jobEntity in jobEntities)
            {
                DeleteJobEntity(jobEntity, false);
            }            
            return true;
        }

        public bool JobSyncedToServer(IJob job)
        {
            // A job without tests is treated as fully handled and still returns true.
            if (job.Tests != null)
            {
                foreach (var test in job.Tests)
                {
                    EntitySyncedToServer(test.Results);
                }
            }

            return true;
        }

        /// <summary>
        /// Does nothing for an empty batch. Otherwise the whole batch is routed by its first entity
        /// alone, which must implement IResultFileInternal or the cast throws.
        /// </summary>
        public void EntitySyncedToServer<T>(IEnumerable<T> changeEntities) where T : ISynchroObject
        {
            if (changeEntities.Any())
            {
                var firstEntity = changeEntities.FirstOrDefault();
                if (firstEntity != null && ((IResultFileInternal) firstEntity).IsHistory)
                {
                    m_testResultHistoryPersistencyHandler.EntitySyncedToServer(changeEntities);
                }
                else
                {        
                    // The filter is deferred and runs while DeleteJobEntities enumerates it. It
                    // keeps only entities that are both marked deleted and reported as synced.
                    var deletedEntities = changeEntities.Where(
                        entity => ((ISynchroObjectInternal)entity).IsDeleted && SyncObjectState.IsSynced(entity));
                    DeleteJobEntities(deletedEntities.Cast<ISynchroObject>(), false);
                }   

                // Runs on both branches, so the State of every entity in the batch is rewritten
                // even after its row was just deleted.
                UpdateAllSyncStatus(changeEntities);
            }
        }

        /// <summary>
        /// All State updates for the batch happen inside one transaction, which is committed only
        /// after every entity has been processed.
        /// </summary>
        private void UpdateAllSyncStatus<T>(IEnumerable<T> synchroEntities) where T : ISynchroObject
        {
            using (var transaction = m_sqliteConnectionAdapter.BeginTransaction())
            {
                foreach (var synchroEntity in synchroEntities)
                {
                    // The entity receives a reader and a writer for its stored row, which bind it
                    // to this table's State column.
                    synchroEntity.UpdatePersistencySyncStatus(ReadTestResult, UpdateSyncStatus);
                    // Finds each test in the job that holds a result with the same identifier,
                    // skipping tests whose Results is null and null results.
                    var tests =
                        m_job.Tests.Where(
                            x =>
                            x.Results != null && x.Results.Any(
                                r => r != null && r.ObjectUniqueIdentifier == synchroEntity.ObjectUniqueIdentifier));
                    if (tests != null && tests.Any())
                    {
                        foreach (var test in tests)
                        {
                            // Within each matching test only the first result with that identifier
                            // receives the synced state.
                            var resultFile = test.Results.FirstOrDefault(
                                r => r != null && r.ObjectUniqueIdentifier == synchroEntity.ObjectUniqueIdentifier);
                            if (resultFile!=null)
                            {
                                resultFile.UpdateSyncStateFromSyncCopy(synchroEntity);
                            }
                        }
                    }                    
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Adapts ReadTestResultFile to the callback form that UpdatePersistencySyncStatus expects.
        /// </summary>
        private IResultFile ReadTestResult(Guid id)
        {
            return ReadTestResultFile(id);
        }

        /// <summary>
        /// Changes only the State column of the row with the given identifier. An identifier with
        /// no row changes nothing.
        /// </summary>
        private void UpdateSyncStatus(Guid objectUniqueIdentifier, byte syncState)
        {
            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText = "UPDATE TestResultFile SET State=@syncState where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                command.Parameters.AddWithValue("@syncState", syncState);
                command.Parameters.AddWithValue("@objectUniqueIdentifier", objectUniqueIdentifier);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes at most one row, since ObjectUniqueIdentifier is the primary key. Files on disk
        /// are not touched.
        /// </summary>
        private void DeleteTestResult(Guid objectUniqueIdentifier)
        {
            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText = @"delete from TestResultFile where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                command.Parameters.AddWithValue("@objectUniqueIdentifier", objectUniqueIdentifier);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the FileName of the first row found for the dependent entity, or string.Empty
        /// when no row matches. Other rows under the same entity are not read.
        /// </summary>
        private string ReadFileName(Guid dependentEntityUniqueId)
        {
            var testResult = (IResultFileInternal)m_persistencyJobEntityFactory.CreateResultFile();
            string fileName = string.Empty;
            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText = @"SELECT * FROM TestResultFile where DependentEntityGuid = :dependentEntityGuid";
                command.Parameters.AddWithValue("dependentEntityGuid", dependentEntityUniqueId);

                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        fileName = reader.GetValueOrDefault<string>("FileName", string.Empty);
                    }
                }
            }

            return fileName;
        }

        private void DeleteResultFilesFromPhysicalLocation(Guid testId)
        {
            // The extension is stripped before searching, for example "R1.pdf" becomes "R1", so
            // files with any extension under that base name are found.
            string testResultFileName = System.IO.Path.GetFileNameWithoutExtension(ReadFileName(testId));
            DeleteResultFilesFromPhysicalLocation(testResultFileName);
        }

        private void DeleteResultFilesFromPhysicalLocation(string testResultFileName)
        {
            // An empty name, such as when no row was found, deletes nothing.
            if (!string.IsNullOrEmpty(testResultFileName))
            {
                // The folder searched is m_localPersistencyFolder, then m_jobRootDirectory, then
                // CommonUtils.TestResultFolder. If it does not exist, nothing is deleted.
                var localPersistencyLocation = System.IO.Path.Combine(m_localPersistencyFolder, m_jobRootDirectory);
                var testResultFolder = System.IO.Path.Combine(localPersistencyLocation, CommonUtils.TestResultFolder);
                if (System.IO.Directory.Exists(testResultFolder))
                {
                    var testResultName = System.IO.Path.GetFileNameWithoutExtension(testResultFileName);
                    // The pattern is the bare name plus ".*", so it matches every file with that
                    // base name, whatever its extension. For example, "R1" matches "R1.pdf" but not
                    // "R10.pdf".
                    var list = System.IO.Directory.GetFiles(testResultFolder, testResultName + ".*").ToList();
                    list.ForEach(file =>
                    {
                        System.IO.File.Delete(file);
                    });
                }
            }
        }

        /// <summary>
        /// Walks all rows for the dependent entity and keeps only the last one mapped. Returns null
        /// when none match.
        /// </summary>
        private IResultFile ReadResultFile(Guid dependentEntityUniqueId)
        {
            IResultFileInternal resultFileTest = null;
            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText = @"SELECT * FROM TestResultFile where DependentEntityGuid = :dependentEntityGuid";
                command.Parameters.AddWithValue("dependentEntityGuid", dependentEntityUniqueId);

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        resultFileTest = (IResultFileInternal)m_persistencyJobEntityFactory.CreateResultFile();
                        resultFileTest.ObjectUniqueIdentifier = (Guid)reader["ObjectUniqueIdentifier"];
                        resultFileTest.FileName = (string)reader["FileName"];
                        resultFileTest.TimeStamp = Utility.GetDateFromSqLiteString(reader["TimeStamp"].ToString());
                        resultFileTest.State = byte.Parse(reader["State"].ToString());
                        resultFileTest.VersionInCompatibleFields = (string)reader["Json"];
                    }
                }
            }

            return resultFileTest;
        }

        /// <summary>
        /// The entity is created before the query runs, so the result is never null. When no row
        /// matches, its fields keep the values the factory gave it.
        /// </summary>
        private IResultFile ReadTestResultFile(Guid testResultId)
        {
            var resultFile = (IResultFileInternal)m_persistencyJobEntityFactory.CreateResultFile();
            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText = @"SELECT * FROM TestResultFile where ObjectUniqueIdentifier = :testResultId";
                command.Parameters.AddWithValue("testResultId", testResultId);

                using (var reader = command.ExecuteReader())
                {
                    // ObjectUniqueIdentifier is the primary key, so this loop body runs at most
                    // once.
                    while (reader.Read())
                    {
                        resultFile.ObjectUniqueIdentifier = (Guid)reader["ObjectUniqueIdentifier"];
                        resultFile.FileName = (string)reader["FileName"];
                        resultFile.TimeStamp = Utility.GetDateFromSqLiteString(reader["TimeStamp"].ToString());
                        resultFile.State = byte.Parse(reader["State"].ToString());
                        resultFile.VersionInCompatibleFields = (string)reader["Json"];
                    }
                }
            }

            return resultFile;
        }

        /// <summary>
        /// INSERT OR REPLACE is keyed on the primary key ObjectUniqueIdentifier. Saving an entity
        /// whose identifier already exists overwrites every column, DependentEntityGuid included,
        /// so saving it under another dependent entity moves the row there.
        /// </summary>
        private void PersistData(IResultFile jobEntity, Guid dependentEntityUniqueId)
        {
            string query = @"INSERT OR REPLACE INTO TestResultFile(" +
                                        "DependentEntityGuid," +
                                        "ObjectUniqueIdentifier," +
                                        "FileName," +
                                        "TimeStamp," +
                                        "State," +
                                        "Json) ";

            query += @"VALUES(" +
                     @"@dependentEntityGuid," +
                     @"@objectUniqueIdentifier," +
                     @"@fileName," +
                     @"@timeStamp," +
                     @"@state," +
                     @"@json)";

            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText = query;
                command.Parameters.AddWithValue("@dependentEntityGuid", dependentEntityUniqueId);
                command.Parameters.AddWithValue("@objectUniqueIdentifier", jobEntity.ObjectUniqueIdentifier);
                command.Parameters.AddWithValue("@fileName", jobEntity.FileName);
                // TimeStamp is stored as text produced by Utility, and the read methods parse it
                // back with Utility.GetDateFromSqLiteString.
                command.Parameters.AddWithValue("@timeStamp", Utility.GetSqLiteDateString(jobEntity.TimeStamp));
                command.Parameters.AddWithValue("@state", jobEntity.State);
                command.Parameters.AddWithValue("@json", jobEntity.VersionInCompatibleFields);

                command.ExecuteNonQuery();
            }
        }
    }
}
