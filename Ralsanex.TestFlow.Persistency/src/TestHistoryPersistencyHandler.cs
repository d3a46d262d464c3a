/*
 * Stores snapshots of tests as rows of a SQLite TestHistory table. Each insert gets a fresh
 * HistoryId, and that id links the row to result rows saved through the result-history handler.
 * Writes go through PersistData, and reads go through Read and ReadTestHistory, which attach
 * results by HistoryId through a lookup built from every stored result. Before the first read or
 * write, two probes inspect the table's columns. HasExecutedByColumn decides whether inserts carry
 * the ExecutedBy and geolocation columns, and EnsureDatabaseUpToDate adds missing geolocation
 * columns with ALTER TABLE; each probe caches its outcome in an instance flag. After a sync,
 * EntitySyncedToServer either deletes synced rows that have no results or rewrites their stored
 * state inside a transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlow.Persistency
{
    internal class TestHistoryPersistencyHandler : IJobEntitiesPersistencyHandler<ITest>
    {
        readonly ISQLiteConnectionAdapter m_sqliteConnectionAdapter;
        readonly IPersistencyJobEntityFactory m_persistencyJobEntityFactory;
        readonly TestResultHistoryPersistencyHandler m_testResultHistoryPersistencyHandler;
        /// <summary>
        /// Set only by HasExecutedByColumn. When true, inserts use the 16-column statement and
        /// reads fill ExecutedBy; it stays false when the table lacks that column.
        /// </summary>
        bool m_testHistoryExecutedByColumnsExists;
        bool m_readColumnDetails;
        /// <summary>
        /// Job whose Tests list UpdateAllSyncStatus searches to copy a new sync state into the
        /// matching live test.
        /// </summary>
        IJob m_job;
        /// <summary>
        /// Set only at the end of EnsureDatabaseUpToDate, so an exception during the column check
        /// leaves it false and the check runs again on the next call.
        /// </summary>
        bool databaseUpToDate;

        public TestHistoryPersistencyHandler(ISQLiteConnectionAdapter sqliteConnectionAdapter,
            IPersistencyJobEntityFactory persistencyJobEntityFactory,
            TestResultHistoryPersistencyHandler testResultHistoryPersistencyHandler, IJob job)
        {
            m_sqliteConnectionAdapter = sqliteConnectionAdapter;
            m_persistencyJobEntityFactory = persistencyJobEntityFactory;
            m_testResultHistoryPersistencyHandler = testResultHistoryPersistencyHandler;
            m_readColumnDetails = false;
            m_job = job;
        }

        /// <summary>
        /// Creates TestHistory with every column, including ExecutedBy and the geolocation columns,
        /// then lets the result-history handler create its own table. Returns true whenever no
        /// command throws.
        /// </summary>
        public bool AddTable()
        {
            using (ISQLiteCommandAdapter insertCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                insertCommand.CommandText = "CREATE TABLE TestHistory(ObjectUniqueIdentifier guid,HistoryId guid,TestCategory guid,TestIdentifier guid,TestVerdict byte,AcquisitionTime TEXT,TimeStamp TEXT,State Byte,Json TEXT,ExecutedBy TEXT,Latitude TEXT,Longitude TEXT,GeoTimeStamp TEXT,Altitude TEXT,HorizontalAccuracy TEXT,GeoError TEXT)";
                insertCommand.ExecuteNonQuery();
            }
            m_testResultHistoryPersistencyHandler.AddTable();
            return true;
        }

        /// <summary>
        /// The cast means any entity that is not an ITest throws InvalidCastException. The out
        /// value is always null, and the stored row is a new history row produced by PersistData.
        /// </summary>
        public bool UpdateJobEntity(ISynchroObject jobEntity, Guid dependentEntityUniqueId, bool keepHistory, out ISynchroObject historyEntity)
        {
            historyEntity = null;
            return PersistData((ITest)jobEntity,keepHistory);
        }

        /// <summary>
        /// Each item becomes its own new history row, and false is passed on as keepHistory
        /// whatever the caller supplied.
        /// </summary>
        public bool UpdateJobEntity(IEnumerable<ISynchroObject> jobEntity, Guid dependentEntityUniqueId, bool keepHistory)
        {
            foreach (ISynchroObject test in jobEntity)
                PersistData((ITest)test, false);
            return true;
        }

        /// <summary>
        /// Forwards to the typed overload, which deletes by HistoryId rather than by
        /// ObjectUniqueIdentifier.
        /// </summary>
        public bool DeleteJobEntity(ISynchroObject jobEntity, bool keepWithFlag)
        {
            return DeleteJobEntity((ITest)jobEntity, keepWithFlag);
        }

        /// <summary>
        /// Returns true without touching the database.
        /// </summary>
        public bool JobSyncedToServer(IJob job)
        {
            return true;
        }

        /// <summary>
        /// Loads every TestHistory row into a new test object. Dirty rows are returned, and all
        /// other rows are deleted afterwards by HistoryId, so a read also prunes the table. Any
        /// exception is caught, and the tests gathered before the failure are returned without
        /// running the pending deletions.
        /// </summary>
        public List<ITest> Read()
        {
            if(!m_readColumnDetails)
            {
                HasExecutedByColumn();
            }
            List<ITest> tests = new List<ITest>();
            List<ITest> removes = new List<ITest>();
            try
            {
                EnsureDatabaseUpToDate();

                // Results are read once for all rows and grouped by their owning HistoryId. The
                // lookup indexer yields an empty sequence for an unknown key, so a test without
                // results gets an empty list rather than null.
                ILookup<Guid, IResultFile> lookup = m_testResultHistoryPersistencyHandler.ReadAll().ToLookup(c => c.DependentGuid, c => c.Entity);

                using (ISQLiteCommandAdapter selectCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand("SELECT * FROM TestHistory"))
                using (ISQLiteDataReaderAdapter testReader = selectCommand.ExecuteReader())
                {
                    while (testReader.Read())
                    {
                        // The factory's test is cast to ITestInternal so its identity, history and
                        // state fields can be set here.
                        ITestInternal test = (ITestInternal)m_persistencyJobEntityFactory.CreateTest();
                        test.ObjectUniqueIdentifier = (Guid)testReader["ObjectUniqueIdentifier"];
                        test.TestCategory = (Guid)testReader["TestCategory"];
                        test.TestIdentifier = (Guid)testReader["TestIdentifier"];
                        test.AcquisitionTime = Utility.GetDateFromSqLiteString(testReader["AcquisitionTime"].ToString());
                        test.TimeStamp = Utility.GetDateFromSqLiteString(testReader["TimeStamp"].ToString());
                        test.State = byte.Parse(testReader["State"].ToString());
                        // Results are matched by HistoryId instead of ObjectUniqueIdentifier.
                        // PersistData inserts a new row each time, so one test can own several
                        // rows that share an ObjectUniqueIdentifier but each have their own
                        // HistoryId.
                        Guid testGuid = (Guid)testReader["HistoryId"];
                        test.HistoryId = testGuid;
                        test.Results = lookup[testGuid].ToList();
                        // Enum.Parse with ignoreCase accepts either the member name or its numeric
                        // text, so the verdict parses whichever form the stored value takes.
                        test.Verdict = (TestVerdict)Enum.Parse(typeof(TestVerdict), testReader["TestVerdict"].ToString(), true);
                        if(m_testHistoryExecutedByColumnsExists)
                        {
                            // Read only when the probe found the column, since asking the reader
                            // for a column the table lacks would throw.
                            test.ExecutedBy = testReader.GetValueOrDefault<string>("ExecutedBy", string.Empty);
                        }
                        test.Geolocation.Lat = testReader.GetValueOrDefault<string>("Latitude", string.Empty);
                        test.Geolocation.Long = testReader.GetValueOrDefault<string>("Longitude", string.Empty);
                        // GeoTimeStamp is read with ToString, and a DBNull value becomes an empty
                        // string before it is parsed.
                        test.Geolocation.TimeStamp = Utility.GetDateTimeOffsetFromSqLiteString(testReader["GeoTimeStamp"].ToString());
                        test.Geolocation.Alt = testReader.GetValueOrDefault<string>("Altitude", string.Empty);
                        test.Geolocation.HorzAccuracy = testReader.GetValueOrDefault<string>("HorizontalAccuracy", string.Empty);
                        // GeoError is NULL for rows inserted without a geolocation object and for
                        // rows written before the column was added. In those cases Error keeps
                        // whatever value the new test started with.
                        if(!(testReader["GeoError"] is DBNull))
                        {
                            test.Geolocation.Error = (GeoLocationError)Enum.Parse(typeof(GeoLocationError), testReader["GeoError"].ToString(), true);
                        }                        
                        test.IsHistory = true;
                        // Deleting the non-dirty rows waits until the reader is disposed, so the
                        // table is not changed while its rows are still being read.
                        if (SyncObjectState.IsDirty(test))
                        {
                            tests.Add(test);
                        }
                        else
                        {
                            removes.Add(test);
                        }
                    }
                }
                foreach(ITest remove in removes)
                    DeleteJobEntity(remove, false);
            }
            catch (Exception )
            {
            }
            return tests;
        }

        /// <summary>
        /// Maps rows the same way as Read, but only those whose ObjectUniqueIdentifier matches.
        /// When several history rows match, the last one read is returned. Null is returned when
        /// nothing matches or any exception occurs, and no dirty filtering or deletion takes place.
        /// </summary>
        public ITest ReadTestHistory(Guid testGuid)
        {
            if (!m_readColumnDetails)
            {
                HasExecutedByColumn();
            }
            ITest test = null;
            try
            {
                EnsureDatabaseUpToDate();

                // All stored results are loaded and grouped, even though only the matching rows
                // use them.
                ILookup<Guid, IResultFile> lookup = m_testResultHistoryPersistencyHandler.ReadAll().ToLookup(c => c.DependentGuid, c => c.Entity);

                using (ISQLiteCommandAdapter selectCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand(@"SELECT * FROM TestHistory where ObjectUniqueIdentifier = @objectUniqueIdentifier"))
                {
                    selectCommand.Parameters.AddWithValue<Guid>("@objectUniqueIdentifier", testGuid);
                    using (ISQLiteDataReaderAdapter testReader = selectCommand.ExecuteReader())
                    {
                        while (testReader.Read())
                        {
                            ITestInternal testInternal = (ITestInternal)m_persistencyJobEntityFactory.CreateTest();
                            testInternal.ObjectUniqueIdentifier = (Guid)testReader["ObjectUniqueIdentifier"];
                            testInternal.TestCategory = (Guid)testReader["TestCategory"];
                            testInternal.TestIdentifier = (Guid)testReader["TestIdentifier"];
                            testInternal.AcquisitionTime = Utility.GetDateFromSqLiteString(testReader["AcquisitionTime"].ToString());
                            testInternal.TimeStamp = Utility.GetDateFromSqLiteString(testReader["TimeStamp"].ToString());
                            testInternal.State = byte.Parse(testReader["State"].ToString());
                            Guid testHistoryGuid = (Guid)testReader["HistoryId"];
                            testInternal.HistoryId = testHistoryGuid;
                            testInternal.Results = lookup[testHistoryGuid].ToList();
                            testInternal.Verdict = (TestVerdict)Enum.Parse(typeof(TestVerdict), testReader["TestVerdict"].ToString(), true);
                            if (m_testHistoryExecutedByColumnsExists)
                            {
                                testInternal.ExecutedBy = testReader.GetValueOrDefault<string>("ExecutedBy", string.Empty);
                            }
                            testInternal.Geolocation.Lat = testReader.GetValueOrDefault<string>("Latitude", string.Empty);
                            testInternal.Geolocation.Long = testReader.GetValueOrDefault<string>("Longitude", string.Empty);
                            testInternal.Geolocation.TimeStamp = Utility.GetDateTimeOffsetFromSqLiteString(testReader["GeoTimeStamp"].ToString());
                            testInternal.Geolocation.Alt = testReader.GetValueOrDefault<string>("Altitude", string.Empty);
                            testInternal.Geolocation.HorzAccuracy = testReader.GetValueOrDefault<string>("HorizontalAccuracy", string.Empty);
                            if (!(testReader["GeoError"] is DBNull))
                            {
                                testInternal.Geolocation.Error = (GeoLocationError)Enum.Parse(typeof(GeoLocationError), testReader["GeoError"].ToString(), true);
                            }
                            testInternal.IsHistory = true;
                            // Each matching row overwrites the previous one, so the final value is
                            // whatever row the reader returned last.
                            test = testInternal;
                        }
                    }
                }
            }
            catch (Exception )
            {
            }
            return test;
        }

        public bool UpdateJobEntity(ITest jobentity, bool keepHistory)
        {
            return PersistData(jobentity, keepHistory);
        }

        public bool SaveJobEntity(IEnumerable<ITest> jobentity, bool keepHistory)
        {
            foreach(ITest test in jobentity)
            {
                PersistData(test, false);
            }
            return true;
        }

      
        /// <summary>
        /// Removes every row carrying this test's HistoryId; the linked result rows are not touched
        /// here. The cast throws for tests that do not implement ITestInternal.
        /// </summary>
        public bool DeleteJobEntity(ITest jobEntity, bool keepWithFlag)
        {
            using (ISQLiteCommandAdapter deleteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                deleteCommand.CommandText = "delete from TestHistory where HistoryId = @historyId";
                deleteCommand.Parameters.AddWithValue<Guid>("@historyId", ((ITestInternal)jobEntity).HistoryId);
                deleteCommand.ExecuteNonQuery();
            }
            return true; 
        }

        /// <summary>
        /// Always inserts and never updates, and each call creates a new HistoryId. Persisting the
        /// same test twice therefore leaves two rows with the same ObjectUniqueIdentifier and
        /// different HistoryIds.
        /// </summary>
        private bool PersistData(ITest jobentity, bool keepHistory)
        {
            // The ExecutedBy probe runs before EnsureDatabaseUpToDate, which never adds
            // ExecutedBy, so a table without that column keeps using the short statement.
            if (!m_readColumnDetails)
            {
                HasExecutedByColumn();
            }
            EnsureDatabaseUpToDate();
            // With ExecutedBy present, the statement names 16 columns. Without it, only the first
            // 9 are named, so no geolocation values are written even when those columns exist.
            string cmdText = m_testHistoryExecutedByColumnsExists ? @"INSERT INTO TestHistory(ObjectUniqueIdentifier,HistoryId,TestCategory,TestIdentifier,TestVerdict,AcquisitionTime,TimeStamp,State,Json,ExecutedBy,Latitude,Longitude,GeoTimeStamp,Altitude,HorizontalAccuracy,GeoError) VALUES" : @"INSERT INTO TestHistory(ObjectUniqueIdentifier,HistoryId,TestCategory,TestIdentifier,TestVerdict,AcquisitionTime,TimeStamp,State,Json) VALUES";
            cmdText += m_testHistoryExecutedByColumnsExists ? @"(@objectUniqueIdentifier,@historyId,@testCategory,@testIdentifier,@testVerdict,@acquisitionTime,@timeStamp,@state,@json,@executedBy,@latitude,@longitude,@geoTimeStamp,@altitude,@horizontalAccuracy,@geoError)" : @"(@objectUniqueIdentifier,@historyId,@testCategory,@testIdentifier,@testVerdict,@acquisitionTime,@timeStamp,@state,@json)";
            Guid testHistoryGuid = Guid.NewGuid();
            using (ISQLiteCommandAdapter insertCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                insertCommand.CommandText =  cmdText;
                insertCommand.Parameters.AddWithValue<Guid>("objectUniqueIdentifier", jobentity.ObjectUniqueIdentifier);
                insertCommand.Parameters.AddWithValue<Guid>("historyId", testHistoryGuid);
                insertCommand.Parameters.AddWithValue<Guid>("testCategory", jobentity.TestCategory);
                insertCommand.Parameters.AddWithValue<Guid>("testIdentifier", jobentity.TestIdentifier);
                insertCommand.Parameters.AddWithValue<TestVerdict>("testVerdict", jobentity.Verdict);
                insertCommand.Parameters.AddWithValue<string>("acquisitionTime", Utility.GetSqLiteDateString(jobentity.AcquisitionTime));
                insertCommand.Parameters.AddWithValue<string>("timeStamp", Utility.GetSqLiteDateString(jobentity.TimeStamp));
                insertCommand.Parameters.AddWithValue<byte>("state", jobentity.State);
                insertCommand.Parameters.AddWithValue<string>("json", jobentity.VersionInCompatibleFields);
                if (m_testHistoryExecutedByColumnsExists)
                {
                    // A null ExecutedBy is stored as an empty string.
                    string executedBy = String.Empty;
                    if(jobentity.ExecutedBy != null)
                    {
                        executedBy = jobentity.ExecutedBy;
                    }
                    insertCommand.Parameters.AddWithValue<string>("executedBy", executedBy);
                }
                // With no geolocation object, all six geolocation parameters are bound to null.
                // This gives the NULL GeoError that the readers check for.
                if(jobentity.Geolocation != null)
                {
                    insertCommand.Parameters.AddWithValue<string>("latitude", jobentity.Geolocation.Lat);
                    insertCommand.Parameters.AddWithValue<string>("longitude", jobentity.Geolocation.Long);
                    insertCommand.Parameters.AddWithValue<string>("geoTimeStamp", Utility.GetSqLiteDateTimeOffsetString(jobentity.Geolocation.TimeStamp));
                    insertCommand.Parameters.AddWithValue<string>("altitude", jobentity.Geolocation.Alt);
                    insertCommand.Parameters.AddWithValue<string>("horizontalAccuracy", jobentity.Geolocation.HorzAccuracy);
                    insertCommand.Parameters.AddWithValue<GeoLocationError>("geoError", jobentity.Geolocation.Error);
                }
                else
                {
                    insertCommand.Parameters.AddWithValue<string>("latitude", null);
                    insertCommand.Parameters.AddWithValue<string>("longitude", null);
                    insertCommand.Parameters.AddWithValue<string>("geoTimeStamp", null);
                    insertCommand.Parameters.AddWithValue<string>("altitude", null);
                    insertCommand.Parameters.AddWithValue<string>("horizontalAccuracy", null);
                    insertCommand.Parameters.AddWithValue<string>("geoError", null);
                }
                // The new HistoryId and the history flag are written onto the caller's object
                // before the insert runs, so the object carries the new id even if ExecuteNonQuery
                // throws.
                var internalObject = jobentity as IEntityHistory;
                if (internalObject != null)
                {
                    internalObject.HistoryId = testHistoryGuid;
                    internalObject.IsHistory = true;
                }
              
                insertCommand.ExecuteNonQuery();

                // Results are saved after the row, keyed by the same new HistoryId that Read uses
                // for its lookup. keepHistory has an effect only here.
                m_testResultHistoryPersistencyHandler.SaveJobEntity(jobentity.Results, testHistoryGuid, keepHistory);
            }
            return true;
        }

        /// <summary>
        /// Handles each entity reported as synced. An entity without stored results under its
        /// HistoryId loses its history row, and one with results has its stored sync state
        /// rewritten. Entities that are not synced are skipped, and the cast throws for ones that
        /// do not implement ITestInternal.
        /// </summary>
        public void EntitySyncedToServer<T>(IEnumerable<T> changeEntities) where T : ISynchroObject
        {
            foreach (T synchroEntity in changeEntities)
            {
                //Only consider clean, persisted entities.
                if (SyncObjectState.IsSynced(synchroEntity))
                {
                    if (!m_testResultHistoryPersistencyHandler.Read(((ITestInternal)synchroEntity).HistoryId).Any())
                    {
                        DeleteJobEntity(synchroEntity, false);
                    }
                    else
                    {
                        UpdateAllSyncStatus<T>(synchroEntity);
                    }
                }
            }
        }

        /// <summary>
        /// Within one transaction, the entity gets ReadTestHistory as its reader and
        /// UpdateSyncStatus as its writer. The first non-null test in the job with the same
        /// ObjectUniqueIdentifier then copies the entity's sync state. Commit is reached only if
        /// nothing before it throws.
        /// </summary>
        private void UpdateAllSyncStatus<T>(T synchroEntity) where T : ISynchroObject
        {
            using (ISQLiteTransactionAdapter transaction = m_sqliteConnectionAdapter.BeginTransaction())
            {
                synchroEntity.UpdatePersistencySyncStatus(ReadTestHistory,
                    (objectUniqueIdentifier, syncState) => UpdateSyncStatus(objectUniqueIdentifier, syncState));
                
                
                ITest test = m_job.Tests.FirstOrDefault(x => x != null && x.ObjectUniqueIdentifier == synchroEntity.ObjectUniqueIdentifier);
                if(test != null)
                {
                    test.UpdateSyncStateFromSyncCopy(synchroEntity);
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Updates State on every row that shares the ObjectUniqueIdentifier, so all history rows
        /// of one test end up in the same sync state.
        /// </summary>
        private void UpdateSyncStatus(Guid objectUniqueIdentifier, byte syncState)
        {
            using (ISQLiteCommandAdapter updateCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                updateCommand.CommandText = "UPDATE TestHistory SET State=@syncState where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                updateCommand.Parameters.AddWithValue<byte>("@syncState", syncState);
                updateCommand.Parameters.AddWithValue<Guid>("@objectUniqueIdentifier", objectUniqueIdentifier);
                updateCommand.ExecuteNonQuery();
            }
        }

        private void HasExecutedByColumn()
        {
            using (ISQLiteCommandAdapter selectCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand("PRAGMA table_info(TestHistory)"))
            {
                using (ISQLiteDataReaderAdapter reader = selectCommand.ExecuteReader())
                {
                    int nameIndex = reader.GetOrdinal("Name");
                    while (reader.Read())
                    {
                        if(reader.GetString(nameIndex).Equals("ExecutedBy"))
                        {
                            m_testHistoryExecutedByColumnsExists = true;
                            break;
                        }
                    }
                    reader.Close();
                }
            }
            m_readColumnDetails = true;
        }

        public void EnsureDatabaseUpToDate()
        {
            if (databaseUpToDate)
            {
                return;
            }

            List<string> columns = new List<string>();

            using (ISQLiteCommandAdapter pragma = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                pragma.CommandText = "PRAGMA table_info(TestHistory)";
                using (ISQLiteDataReaderAdapter reader = pragma.ExecuteReader())
                {
                    int nameIndex = reader.GetOrdinal("Name");

                    while (reader.Read())
                    {
                        columns.Add(reader.GetString(nameIndex));
                    }
                    // The reader is closed before the same command object is given new ALTER TABLE
                    // text and executed.
                    reader.Close();
                }

                if (!columns.Contains("Latitude"))
                {
                    pragma.CommandText = "ALTER TABLE " + "TestHistory" + " ADD COLUMN " + "Latitude" + " TEXT";
                    pragma.ExecuteNonQuery();
                }

                if (!columns.Contains("Longitude"))
                {
                    pragma.CommandText = "ALTER TABLE " + "TestHistory" + " ADD COLUMN " + "Longitude" + " TEXT";
                    pragma.ExecuteNonQuery();
                }

                if (!columns.Contains("GeoTimeStamp"))
                {
                    pragma.CommandText = "ALTER TABLE " + "TestHistory" + " ADD COLUMN " + "GeoTimeStamp" + " TEXT";
                    pragma.ExecuteNonQuery();
                }

                if (!columns.Contains("Altitude"))
                {
                    pragma.CommandText = "ALTER TABLE " + "TestHistory" + " ADD COLUMN " + "Altitude" + " TEXT";
                    pragma.ExecuteNonQuery();
                }

                if (!columns.Contains("HorizontalAccuracy"))
                {
                    pragma.CommandText = "ALTER TABLE " + "TestHistory" + " ADD COLUMN " + "HorizontalAccuracy" + " TEXT";
                    pragma.ExecuteNonQuery();
                }

                if (!columns.Contains("GeoError"))
                {
                    pragma.CommandText = "ALTER TABLE " + "TestHistory" + " ADD COLUMN " + "GeoError" + " TEXT";
                    pragma.ExecuteNonQuery();
                }
                // Reached only after every needed column has been added, so a failure partway
                // through leads to a fresh check next time, and columns that now exist are
                // skipped.
                databaseUpToDate = true;
            }
        }
    }
}
