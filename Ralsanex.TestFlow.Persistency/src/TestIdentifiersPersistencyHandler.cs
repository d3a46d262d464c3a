/*
 * Stores test identifiers in a SQLite TestIdentifier table, one row each, and hands each
 * identifier's custom identifiers to a CustomIdentifierPersistencyHandler keyed by the owning
 * Guid. PersistData picks INSERT or UPDATE by looking the Guid up in idsDict, a cache of stored
 * ids that Read rebuilds, ReadIds fills lazily and a physical delete trims. New rows take the next
 * value of _maxRowNr, so Read can return rows in insertion order through RowNr.
 * EnsureDatabaseUpToDate runs once per instance before reads and writes, adding columns missing
 * from older tables and numbering rows when RowNr is absent or entirely null. After a server sync,
 * EntitySyncedToServer writes sync states in one transaction and then removes rows that are
 * flagged deleted and count as synced.
 */
using System;
using Ralsanex.TestFlow.JobManager.Definitions;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.Mvvm;

namespace Ralsanex.TestFlow.Persistency
{
    /// <summary>
    /// Persistency handler for test identifiers
    /// </summary>
    class TestIdentifiersPersistencyHandler : IJobEntitiesPersistencyHandler<ITestIdentifier>
    {
        private readonly ISQLiteConnectionAdapter m_sqliteConnectionAdapter;
        private readonly IPersistencyJobEntityFactory m_persistencyJobEntityFactory;
        /// <summary>
        /// Kept as IJobInternal so UpdateAllSyncStatus can reach MasterTestIdentifiers; the
        /// constructor cast throws InvalidCastException if the job does not implement that
        /// interface.
        /// </summary>
        private readonly IJobInternal m_job;
        private readonly CustomIdentifierPersistencyHandler m_customIdentifierPersistencyHandler;

        /// <summary>
        /// Set once EnsureDatabaseUpToDate has run its checks, so schema inspection and row
        /// renumbering happen at most once per handler instance.
        /// </summary>
        private bool m_databaseUpToDate;
        /// <summary>
        /// Maps each Guid held to be stored in TestIdentifier to its AggregatedIdentifier; only the
        /// keys are consulted, to choose UPDATE over INSERT in PersistData. Null until the first
        /// Read or PersistData.
        /// </summary>
        private Dictionary<Guid, string> idsDict;

        /// <summary>
        /// ctor.
        /// </summary>
        public TestIdentifiersPersistencyHandler(ISQLiteConnectionAdapter sqliteConnectionAdapter, IPersistencyJobEntityFactory persistencyJobEntityFactory, IJob job)
        {
            m_sqliteConnectionAdapter = sqliteConnectionAdapter;
            m_persistencyJobEntityFactory = persistencyJobEntityFactory;
            m_job = (IJobInternal)job;
            
            m_customIdentifierPersistencyHandler = new CustomIdentifierPersistencyHandler (m_sqliteConnectionAdapter, m_persistencyJobEntityFactory);
        }

        /// <summary>
        /// First creation of the database tables
        /// </summary>
        public bool AddTable()
        {
            using (var sqliteCmd = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                // IsDeleted defaults to 0, so rows inserted by PersistData, which never sets it,
                // start as not deleted.
                sqliteCmd.CommandText = "CREATE TABLE TestIdentifier(ObjectUniqueIdentifier guid PRIMARY KEY, AggregatedIdentifier TEXT,PreviousObjectIdentifier guid,NextObjectIdentifier guid,GroupId TEXT,TimeStamp TEXT,State byte,Json TEXT,IsDeleted BOOLEAN NOT NULL DEFAULT 0, RowNr INTEGER)";
                sqliteCmd.ExecuteNonQuery();
            }

            m_customIdentifierPersistencyHandler.AddTable();
            
            return true;
        }
        
        /// <summary>
        /// Update one test identifier
        /// </summary>
        public bool UpdateJobEntity(ISynchroObject jobentity, Guid dependentEntityUniqueId, bool keepHistory, out ISynchroObject historyEntity)
        {
            // No history copy is produced for test identifiers, and dependentEntityUniqueId is not
            // used.
            historyEntity = null;
            
            // keepHistory is only passed on to the custom identifier handler inside PersistData.
            return UpdateJobEntity((ITestIdentifier) jobentity, keepHistory);
        }
        
        /// <summary>
        /// Update test identifiers
        /// </summary>
        public bool UpdateJobEntity(IEnumerable<ISynchroObject> jobEntities, Guid dependentEntityUniqueId, bool keepHistory )
        {
            // Each element is cast to ITestIdentifier; a non-matching element throws
            // InvalidCastException, leaving the elements before it already written.
            foreach (var jobEntity in jobEntities)
                PersistData((ITestIdentifier) jobEntity, keepHistory);

            return true;
        }
        
        /// <summary>
        /// Delete one identifier
        /// </summary>
        public bool DeleteJobEntity(ISynchroObject jobentity, bool keepWithFlag)
        {
            return DeleteJobEntity((ITestIdentifier) jobentity, keepWithFlag);
        }
        
        /// <summary>
        /// Delete several identifiers
        /// </summary> 
        public bool DeleteJobEntities(IEnumerable<ISynchroObject> jobEntities, bool keepWithFlag)
        {
            foreach (var jobEntity in jobEntities)
            {
                // Goes through the ISynchroObject overload, which casts and forwards to the typed
                // delete; individual results are ignored and true is returned.
                DeleteJobEntity(jobEntity, keepWithFlag);
            }
            
            return true;
            
            
        }
        
        /// <summary>
        /// Job has been synced with server
        /// </summary>
        public bool JobSyncedToServer(IJob job)
        {
            // Uses the job passed in, not the one given to the constructor; a null or empty master
            // list skips the sync step.
            var masterTestIdentifiers = ((IJobInternal) job).MasterTestIdentifiers.MasterItems;
            if ( (masterTestIdentifiers != null) && (masterTestIdentifiers.Any()) )
            {
                EntitySyncedToServer( masterTestIdentifiers);
            }
            
            return true;
            
        }
        
        /// <summary>
        /// When sync is done with the server, call this to clean up the persistency
        /// by deleting objects that were flagged for delete.
        /// </summary>
        /// <param name="changeEntities"></param>
        public void EntitySyncedToServer<T>(IEnumerable<T> changeEntities) where T: ISynchroObject
        {
            // States are written before filtering, so the IsSynced test below sees each entity as
            // it stands after this update.
            UpdateAllSyncStatus(changeEntities);

            // Only entities both flagged IsDeleted and in a synced state qualify; deleted but
            // unsynced ones keep their flagged row. The query is deferred until DeleteJobEntities
            // enumerates it.
            IEnumerable<T> deletedEntities = changeEntities.Where(entity => ((ISynchroObjectInternal)entity).IsDeleted && SyncObjectState.IsSynced(entity));
            
            // false requests a physical DELETE, which also drops each Guid from idsDict.
            DeleteJobEntities(deletedEntities.Cast<ISynchroObject>(), false);
        }
        
        private void UpdateAllSyncStatus<T>(IEnumerable<T> synchroEntities) where T : ISynchroObject
        {
            // All status writes for the batch share one transaction, and Commit is reached only
            // after every entity has been processed.
            using (ISQLiteTransactionAdapter transaction = m_sqliteConnectionAdapter.BeginTransaction())
            {
                foreach (T synchroEntity in synchroEntities)
                {
                    // The entity is given a lookup that reads the stored copy by Guid and a writer
                    // that updates only the State column.
                    synchroEntity.UpdatePersistencySyncStatus( id => Read(id),  UpdateSyncStatus);

                    // The in-memory master item with the same Guid, if there is one, copies its
                    // sync state from the synced entity.
                    ITestIdentifier local = m_job.MasterTestIdentifiers.MasterItems.FirstOrDefault(x => x != null && x.ObjectUniqueIdentifier == synchroEntity.ObjectUniqueIdentifier);
                    local?.UpdateSyncStateFromSyncCopy(synchroEntity);
                }

                transaction.Commit();
            }
        }

        private ITestIdentifier Read(Guid id)
        {
            // Builds every row and then searches the list, also rebuilding idsDict on each call;
            // an unknown Guid yields null after a full table read.
            return Read().Find(x => x.ObjectUniqueIdentifier == id);
        }

        
        /// <summary>
        /// Only State is written; other columns stay as they are, and an unknown Guid updates
        /// nothing.
        /// </summary>
        private void UpdateSyncStatus(Guid objectUniqueIdentifier, byte syncState)
        {
            using (var sqliteCmd = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                sqliteCmd.CommandText = "UPDATE TestIdentifier SET State=@syncState where ObjectUniqueIdentifier = @objectUniqueIdentifier";

                sqliteCmd.Parameters.AddWithValue("@syncState", syncState);
                sqliteCmd.Parameters.AddWithValue("@objectUniqueIdentifier", objectUniqueIdentifier);
                sqliteCmd.ExecuteNonQuery();
            }
        }
        

        /// <summary>
        /// Read all test identifiers, ordered by row number, with their custom identifiers.
        /// </summary>
        public List<ITestIdentifier> Read()
        {
            List<ITestIdentifier> items = new List<ITestIdentifier>();
            // The schema has to be current before SELECT *, because RowNr and GroupId are read
            // below.
            EnsureDatabaseUpToDate();
            if (idsDict == null)
                idsDict = new Dictionary<Guid, string>();
            else
                idsDict.Clear();
            
            using (ISQLiteCommandAdapter sqliteCmd = m_sqliteConnectionAdapter.CreateSQLiteCommand("SELECT * FROM TestIdentifier ORDER BY RowNr"))
            {
                // All custom identifiers are read once and grouped by owner Guid; indexing the
                // lookup with a Guid that has none gives an empty sequence, so such items get an
                // empty list.
                var customIdentifierList = m_customIdentifierPersistencyHandler.ReadAll().ToLookup( c => c.DependentGuid, c => c);

                using (ISQLiteDataReaderAdapter sqliteReader = sqliteCmd.ExecuteReader())
                {
                    while (sqliteReader.Read())
                    {
                        ITestIdentifierInternal item = (ITestIdentifierInternal)m_persistencyJobEntityFactory.CreateTestIdentifier();
                        item.ObjectUniqueIdentifier = (Guid)sqliteReader["ObjectUniqueIdentifier"];
                        item.AggregatedIdentifier = (string)sqliteReader["AggregatedIdentifier"];
                        ITestIdentifier spec = item;
                        idsDict[spec.ObjectUniqueIdentifier] = spec.AggregatedIdentifier;
                        Log("Reading:", spec);

                        long rowNr = sqliteReader.GetValueOrDefault<long>("RowNr", -1);
                        // Raises _maxRowNr to the largest row number read when that exceeds its
                        // current value; rows without RowNr read as -1.
                        if (rowNr > _maxRowNr)
                            _maxRowNr = rowNr;

                        item.RowNr = rowNr;

                        //Read the dependent objects.
                        item.CustomIdentifiers = customIdentifierList[spec.ObjectUniqueIdentifier].Select( g=> g.Entity).ToList();

                        item.PreviousObjectUniqueIdentifier = (Guid)sqliteReader["PreviousObjectIdentifier"];
                        item.NextObjectUniqueIdentifier = (Guid)sqliteReader["NextObjectIdentifier"];
                        item.GroupId = sqliteReader.GetValueOrDefault<string>("GroupId", String.Empty);

                        item.TimeStamp = Utility.GetDateFromSqLiteString(sqliteReader["TimeStamp"].ToString());
                        item.State = byte.Parse(sqliteReader["State"].ToString());
                        item.IsDeleted = (bool)sqliteReader["IsDeleted"];
                        item.VersionInCompatibleFields = (string) sqliteReader["Json"];

                        items.Add(item);
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Holds the RowNr the next inserted row receives. Example: MAX(RowNr) of 4 makes
        /// EnsureDatabaseUpToDate set it to 5, and the next insert gets 5 and leaves 6.
        /// </summary>
        private long _maxRowNr;
        
        /// <summary>
        /// Update one test identifier to storage
        /// </summary>
        public bool UpdateJobEntity(ITestIdentifier jobentity, bool keepHistory)
        {
            return PersistData(jobentity, keepHistory);
        }
    
        /// <summary>
        /// Save list of test identifiers to the database. Keep track of history if needed..
        /// </summary>
        public bool SaveJobEntity(IEnumerable<ITestIdentifier> jobEntity, bool keepHistory)
        {
            foreach (var item in jobEntity)
            {
                SaveJobEntity(item, keepHistory);
            }
            
            return true;
        }
        
        
        /// <summary>
        /// Update or insert a test identifier to persisted storage, with or without history.
        /// </summary>
        private void SaveJobEntity(ITestIdentifier jobentity, bool keepHistory)
        {
            PersistData(jobentity, keepHistory);
        }

        /// <summary>
        /// Delete or mark an identifier deleted if the argument acordingly says so.
        /// </summary>
        public bool DeleteJobEntity(ITestIdentifier jobEntity, bool keepWithFlag)
        {

            using (var sqliteCmd = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                // A soft delete keeps the row and its Guid in idsDict, so a later PersistData
                // issues an UPDATE, which does not touch IsDeleted.
                if (keepWithFlag)
                {
                    
                    Log("Marking for deletion:", jobEntity);
                    
                    sqliteCmd.CommandText =
                        "Update TestIdentifier set IsDeleted = @isDeleted, State=@isDirty where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                    sqliteCmd.Parameters.AddWithValue("isDeleted", true);
                    sqliteCmd.Parameters.AddWithValue("isDirty", true);
                }
                else
                {
                    Log("Deleting:", jobEntity);

                    // After a physical delete the Guid leaves the cache, so saving the same
                    // identifier again inserts a new row with a fresh RowNr.
                    sqliteCmd.CommandText = "delete from TestIdentifier where ObjectUniqueIdentifier = @objectUniqueIdentifier";

                    if (idsDict != null && idsDict.ContainsKey(jobEntity.ObjectUniqueIdentifier))
                            idsDict.Remove(jobEntity.ObjectUniqueIdentifier);
                }
                sqliteCmd.Parameters.AddWithValue("objectUniqueIdentifier", jobEntity.ObjectUniqueIdentifier);
                sqliteCmd.ExecuteNonQuery();
            }

            return true;
        }
        
        
        /// <summary>
        /// Persist a test identifier
        /// </summary>
        private bool PersistData(ITestIdentifier jobentity, bool keepHistory)
        {
            // The cache is filled from the table only on first use and is not refreshed on later
            // calls.
            if (idsDict == null)
                ReadIds();
            
            // Renumbering inside EnsureDatabaseUpToDate can rebuild idsDict and reset _maxRowNr,
            // so it must run before the cache lookup and RowNr assignment below.
            EnsureDatabaseUpToDate();
            
            using (var sqliteCmd = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                // A cached Guid means the row exists and its columns are overwritten; RowNr and
                // IsDeleted are not in the UPDATE and keep their stored values.
                if (idsDict.ContainsKey(jobentity.ObjectUniqueIdentifier))
                {
                    Log("udpating:", jobentity);
                    
                    sqliteCmd.CommandText =
                        "UPDATE TestIdentifier set AggregatedIdentifier=:AggregatedIdentifier,PreviousObjectIdentifier=:PreviousObjectIdentifier,NextObjectIdentifier=:NextObjectIdentifier,GroupId=:GroupId,TimeStamp=:TimeStamp,State=:State,Json=:Json where ObjectUniqueIdentifier=:ObjectUniqueIdentifier";
                }
                else
                {
                    Log("inserting:", jobentity);

                    sqliteCmd.CommandText =
                        "INSERT INTO TestIdentifier(ObjectUniqueIdentifier,AggregatedIdentifier,PreviousObjectIdentifier,NextObjectIdentifier,GroupId,TimeStamp,State,Json,Rownr) VALUES(:objectUniqueIdentifier,:aggregatedIdentifier,:previousObjectIdentifier,:nextObjectIdentifier,:groupid,:timeStamp,:state,:json,:rowNr)";
                    // The Guid is cached before the INSERT runs, and the identifier takes the
                    // current _maxRowNr as its RowNr, advancing the counter by one.
                    idsDict[jobentity.ObjectUniqueIdentifier] = jobentity.AggregatedIdentifier;

                    ((ITestIdentifierInternal) jobentity).RowNr = _maxRowNr++;
                    sqliteCmd.Parameters.AddWithValue("rowNr", jobentity.RowNr);
                }

                // These values serve both the INSERT and the UPDATE; TimeStamp is stored as the
                // string from Utility.GetSqLiteDateString, which Read turns back with
                // GetDateFromSqLiteString.
                sqliteCmd.Parameters.AddWithValue("objectUniqueIdentifier", jobentity.ObjectUniqueIdentifier);
                sqliteCmd.Parameters.AddWithValue("previousObjectIdentifier", jobentity.PreviousObjectUniqueIdentifier);
                sqliteCmd.Parameters.AddWithValue("nextObjectIdentifier", jobentity.NextObjectUniqueIdentifier);
                sqliteCmd.Parameters.AddWithValue("groupid", jobentity.GroupId);
                sqliteCmd.Parameters.AddWithValue("aggregatedIdentifier", jobentity.AggregatedIdentifier);
                sqliteCmd.Parameters.AddWithValue("timeStamp", Utility.GetSqLiteDateString(jobentity.TimeStamp));
                sqliteCmd.Parameters.AddWithValue("state", jobentity.State);
                sqliteCmd.Parameters.AddWithValue("json", jobentity.VersionInCompatibleFields);
                sqliteCmd.ExecuteNonQuery();
           }

           
            // Every custom identifier is saved with this identifier's Guid as owner, whichever
            // branch ran above.
            foreach (var customIdentifier in jobentity.CustomIdentifiers)
            {
                m_customIdentifierPersistencyHandler.UpdateJobEntity(customIdentifier, jobentity.ObjectUniqueIdentifier, keepHistory);
            }
            
            
            

            return true;
        }

        
        /// <summary>
        /// Read the ids of the test identifiers stored in the database.
        /// </summary>
        private void ReadIds()
        {
            // Replaces any existing cache with the Guid and AggregatedIdentifier of every stored
            // row.
            idsDict = new Dictionary<Guid, string>();
            
            using (var cmd = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                cmd.CommandText = "select ObjectUniqueIdentifier, AggregatedIdentifier from TestIdentifier";

                using (ISQLiteDataReaderAdapter reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var objectUniqueIdentifier = (Guid) reader["ObjectUniqueIdentifier"];
                        var aggregatedIdentifier = (string) reader["AggregatedIdentifier"];
                        idsDict[objectUniqueIdentifier] = aggregatedIdentifier;
                    }
                }
            }

        }

        /// <summary>
        /// Database might already exist without a recent extension of the database. Possibly it is not yet created.
        /// </summary>
        public void EnsureDatabaseUpToDate()
        {
            if (m_databaseUpToDate)
                return;
            
            //Database might already exist.
            var tableColumns = new List<string>();
            using (var cmd = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                cmd.CommandText = "PRAGMA table_info(TestIdentifier)";
                using (ISQLiteDataReaderAdapter dr = cmd.ExecuteReader())
                {
                    int nameIdx = dr.GetOrdinal("Name");
                    while (dr.Read())
                    {
                        tableColumns.Add(dr.GetString(nameIdx));
                    }

                    dr.Close();
                }

                // Older tables gain GroupId here; existing rows hold NULL there, which Read maps
                // to an empty string.
                if (!tableColumns.Contains("GroupId"))
                {
                    cmd.CommandText = "ALTER TABLE TestIdentifier ADD COLUMN GroupId TEXT";
                    cmd.ExecuteNonQuery();
                }

                bool requiresConversion = false;
                // A freshly added RowNr column is NULL in every row, so all rows need numbering.
                if (!tableColumns.Contains("RowNr"))
                {
                    cmd.CommandText = "ALTER TABLE TestIdentifier ADD COLUMN RowNr INTEGER";
                    cmd.ExecuteNonQuery();
                    requiresConversion = true;
                }
                else
                {
                    // MAX(RowNr) is NULL when the table is empty or no row has a number, which
                    // also triggers numbering; otherwise the counter starts one past the highest
                    // stored value.
                    cmd.CommandText = "SELECT MAX(RowNr) FROM TestIdentifier";
                    object value = cmd.ExecuteScalar();
                    if (DBNull.Value.Equals(value))
                    {
                        requiresConversion = true;
                    }
                    else
                    {
                        _maxRowNr = Convert.ToInt64(value);
                        _maxRowNr++;
                    }
                }
                
                
                //We need to convert all rownr's.
                if (requiresConversion)
                {
                    // Reloads the cache so every stored Guid gets a number.
                    ReadIds();

                    cmd.CommandText =
                        "update TestIdentifier set RowNr=:rowNr where ObjectUniqueIdentifier=:objectUniqueIdentifier";
                    // Rows are numbered from 0 in dictionary enumeration order; three stored rows
                    // get 0, 1 and 2, leaving the counter at 3, and an empty table leaves it at 0.
                    _maxRowNr = 0;
                    foreach (var objectUniqueIdentifier in idsDict.Keys)
                    {
                        cmd.Parameters.AddWithValue("rowNr", _maxRowNr++);
                        cmd.Parameters.AddWithValue("objectUniqueIdentifier", objectUniqueIdentifier);
                        cmd.ExecuteNonQuery();
                    }
                }

                m_databaseUpToDate = true;
            }
            
        }

        private void Log(string message, ITestIdentifier testIdentifier)
        {
            // Only identifiers whose AggregatedIdentifier is exactly one character long are
            // logged; all others return at once.
            if (testIdentifier.AggregatedIdentifier.Length != 1)
                return;
            
            Ralsanex.Mvvm.Log.LogDebug( this, message, testIdentifier.AggregatedIdentifier);
        }

    }
}
