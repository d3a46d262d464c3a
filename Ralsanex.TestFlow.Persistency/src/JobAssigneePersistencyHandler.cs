/*
 * Stores job assignees in a SQLite table named Assignee, keyed by ObjectUniqueIdentifier and
 * grouped by owner through DependentEntityGuid. Save paths go through PersistAssignee, which
 * upserts one row, and reads rebuild assignees through the injected factory. HasJsonColumn checks
 * once per handler whether the Json column exists. Both the upsert and the reader include that
 * field only when it does, so the handler works against tables with or without it. Deletes either
 * flag a row or remove it. After a server sync, stored states are refreshed, the job's in-memory
 * assignees take the synced state, and synced deleted rows are removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlow.Persistency
{
    internal class JobAssigneePersistencyHandler : IDependentJobEntityPersistencyHandler<IAssignee>
    {
        #region Fields

        private readonly ISQLiteConnectionAdapter m_sqLiteConnectionAdapter;
        private readonly IPersistencyJobEntityFactory m_persistencyJobEntityFactory;
        /// <summary>
        /// Holds the cached result of HasJsonColumn; it means something only once
        /// m_readColumnDetails is true.
        /// </summary>
        bool m_jobAssigneeJsonColumnExists;
        /// <summary>
        /// Set after HasJsonColumn has run, so later saves and reads reuse the cached answer
        /// instead of querying the schema again.
        /// </summary>
        private bool m_readColumnDetails;
        /// <summary>
        /// The job whose Assignees list receives the synced state in UpdateAllSyncStatus.
        /// </summary>
        private readonly IJob m_job;
        /// <summary>
        /// Only DeleteJobEntity(Guid) takes this lock; the per-entity delete, the reads and the
        /// upserts run without it.
        /// </summary>
        private readonly object m_locObj = new object();

        #endregion Fields

        #region Constructor

        public JobAssigneePersistencyHandler(ISQLiteConnectionAdapter sqLiteConnectionAdapter, IPersistencyJobEntityFactory persistencyJobEntityFactory, IJob job)
        {
            m_job = job;
            m_sqLiteConnectionAdapter = sqLiteConnectionAdapter;
            m_persistencyJobEntityFactory = persistencyJobEntityFactory;
            m_readColumnDetails = false;
        }
        #endregion Constructor

        #region IDependentJobEntityPersistencyHandler

        #region JobAssignee
        /// <summary>
        /// Creates the full layout, including Json, State and IsDeleted with a default of 0. There
        /// is no IF NOT EXISTS, so SQLite rejects a second call on the same database.
        /// </summary>
        public bool AddTable()
        {
            using (ISQLiteCommandAdapter command = m_sqLiteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText =
                    "CREATE TABLE Assignee(" +
                    "ObjectUniqueIdentifier guid PRIMARY KEY," +
                    "DependentEntityGuid guid," +
                    "UserId TEXT," +
                    "FirstName TEXT," +
                    "LastName TEXT," +
                    "Account TEXT," +
                    "OperaorGeneralPropertyId guid," +
                    "TimeStamp TEXT," +
                    "State Byte,IsDeleted BOOLEAN NOT NULL DEFAULT 0,Json TEXT" +
                    ")";
                command.ExecuteNonQuery();
            }
            return true;
        }
        /// <summary>
        /// keepHistory is not read, and historyEntity is always null.
        /// </summary>
        public bool UpdateJobEntity(ISynchroObject jobentity, Guid dependentEntityUniqueId, bool keepHistory, out ISynchroObject historyEntity)
        {
            historyEntity = null;
            PersistAssignee((IAssignee)jobentity, dependentEntityUniqueId);
            return true;
        }
        private void PersistAssignee(IAssignee assignee, Guid dependentEntityUniqueId)
        {            
            // The column check runs before the flag is read, so the first save on a new handler
            // already sees the real table layout.
            if (!m_readColumnDetails)
                HasJsonColumn();            
            // IsDeleted is not in the column list. When REPLACE hits an existing row, SQLite drops
            // the old row and the new row takes the default 0, which clears any deletion flag.
            string sqlCommand = m_jobAssigneeJsonColumnExists ? "INSERT OR REPLACE INTO " +
                "Assignee(" +
                "ObjectUniqueIdentifier," +
            "DependentEntityGuid," +
                        "UserId," +
                        "FirstName," +
                        "LastName," +
                        "Account," +
            "OperaorGeneralPropertyId," +
            "TimeStamp," +
            "State,Json)" : "INSERT OR REPLACE INTO " +
                "Assignee(" +
                "ObjectUniqueIdentifier," +
            "DependentEntityGuid," +
                        "UserId," +
                        "FirstName," +
                        "LastName," +
                        "Account," +
            "OperaorGeneralPropertyId," +
            "TimeStamp," +
            "State)";

            sqlCommand += m_jobAssigneeJsonColumnExists
                ?
                "VALUES(@objectUniqueIdentifier," +
            "@dependentEntityGuid," +
                         "@userId," +
                         "@firstName," +
                         "@lastName," +
                         "@account," +
             "@operaorGeneralPropertyId," +
             "@timeStamp," +
             "@state,@json)"
                :
                "VALUES(@objectUniqueIdentifier," +
            "@dependentEntityGuid," +
                         "@userId," +
                         "@firstName," +
                         "@lastName," +
                         "@account," +
             "@operaorGeneralPropertyId," +
             "@timeStamp," +
             "@state)"
                ;

            using (ISQLiteCommandAdapter command = m_sqLiteConnectionAdapter.CreateSQLiteCommand(sqlCommand))
            {
                command.Parameters.AddWithValue(
                    "@objectUniqueIdentifier",
                    assignee.ObjectUniqueIdentifier);
                command.Parameters.AddWithValue(
                    "@dependentEntityGuid",
                    dependentEntityUniqueId);
                command.Parameters.AddWithValue(
                    "@userId",
                    assignee.UserId);
                command.Parameters.AddWithValue(
                    "@firstName",
                    assignee.FirstName);
                command.Parameters.AddWithValue(
                    "@lastName",
                    assignee.LastName);
                // Reads Tenant.AccountName, so an assignee whose Tenant is null throws here before
                // anything is written.
                command.Parameters.AddWithValue(
                    "@account",
                    assignee.Tenant.AccountName);
                command.Parameters.AddWithValue(
                    "@operaorGeneralPropertyId",
                    assignee.Operator);
                // TimeStamp is written with Utility.GetSqLiteDateString and read back with
                // Utility.GetDateFromSqLiteString, so those two helpers must agree on the text
                // format.
                command.Parameters.AddWithValue(
                    "@timeStamp",
                    Utility.GetSqLiteDateString(assignee.TimeStamp));
                command.Parameters.AddWithValue(
                    "@state",
                    assignee.State);
                if (m_jobAssigneeJsonColumnExists)
                    command.Parameters.AddWithValue(
                        "@json",
                        assignee.VersionInCompatibleFields);
                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// With keepWithFlag, the row stays: IsDeleted is set and State is written from a true
        /// parameter. Otherwise the row is removed. The identifier parameter is added after either
        /// text is chosen, so both statements use it.
        /// </summary>
        public bool DeleteJobEntity(ISynchroObject jobEntity, bool keepWithFlag)
        {
            var entity = (IAssignee)jobEntity;
            using (ISQLiteCommandAdapter command = m_sqLiteConnectionAdapter.CreateSQLiteCommand())
            {
                if (keepWithFlag)
                {
                    command.CommandText =
                        "Update Assignee set IsDeleted = @isDeleted, State = @isDirty where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                    command.Parameters.AddWithValue("isDeleted", true);
                    command.Parameters.AddWithValue("isDirty", true);
                }
                else
                {
                    command.CommandText =
                        "delete from Assignee where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                }
                command.Parameters.AddWithValue(
                    "objectUniqueIdentifier",
                    entity.ObjectUniqueIdentifier);
                command.ExecuteNonQuery();
            }
            return true;
        }
        /// <summary>
        /// Calls HasJsonColumn first so that Json is read only when the column exists. Rows with
        /// IsDeleted set are returned too, carrying the flag. An owner with no rows yields an empty
        /// list.
        /// </summary>
        public List<IAssignee> Read(Guid dependentEntityUniqueId)
        {
            if (!m_readColumnDetails)
                HasJsonColumn();
            var jobAssigneeSummaryList = new List<IAssignee>();
            using (ISQLiteCommandAdapter command = m_sqLiteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText =
                    "SELECT * FROM Assignee where DependentEntityGuid = @dependentEntityGuid";
                command.Parameters.AddWithValue(
                    "@dependentEntityGuid",
                    dependentEntityUniqueId);
                using (ISQLiteDataReaderAdapter reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var jobAssignee = (IAssigneeInternal)m_persistencyJobEntityFactory.CreateAssignee();
                        jobAssignee.ObjectUniqueIdentifier = (Guid)reader["ObjectUniqueIdentifier"];
                        // The direct casts require OperaorGeneralPropertyId and IsDeleted to be
                        // non-null in every row. Convert.ToString turns a null text column into an
                        // empty string instead.
                        jobAssignee.Operator = (Guid)reader["OperaorGeneralPropertyId"];
                        jobAssignee.Tenant.AccountName = Convert.ToString(reader["Account"]);
                        jobAssignee.FirstName = Convert.ToString(reader["FirstName"]);
                        jobAssignee.LastName = Convert.ToString(reader["LastName"]);
                        jobAssignee.IsDeleted = (bool)reader["IsDeleted"];
                        // State is parsed from its text. A null column becomes an empty string,
                        // and a value outside 0 to 255 cannot be parsed; either case makes
                        // byte.Parse throw.
                        jobAssignee.State = byte.Parse(reader["State"].ToString());
                        jobAssignee.TimeStamp = Utility.GetDateFromSqLiteString(reader["TimeStamp"].ToString());
                        jobAssignee.UserId = Convert.ToString(reader["UserId"]);
                        if (m_jobAssigneeJsonColumnExists)
                            jobAssignee.VersionInCompatibleFields = reader.GetValueOrDefault<string>("Json", string.Empty);
                        jobAssigneeSummaryList.Add(jobAssignee);
                    }
                }
            }
            return jobAssigneeSummaryList;
        }
        /// <summary>
        /// keepHistory is ignored, and the call goes straight to the shared upsert.
        /// </summary>
        public bool UpdateJobEntity(IAssignee jobEntity, Guid dependentEntityUniqueId, bool keepHistory)
        {
            PersistAssignee(jobEntity, dependentEntityUniqueId);
            return true;
        }
        /// <summary>
        /// Each item is cast to IAssignee, so an item of any other type throws InvalidCastException
        /// partway through, after the earlier items have been written.
        /// </summary>
        public bool UpdateJobEntity(IEnumerable<ISynchroObject> jobEntities, Guid dependentEntityUniqueId, bool keepHistory)
        {
            foreach (ISynchroObject jobEntity in jobEntities)
                PersistAssignee((IAssignee)jobEntity, dependentEntityUniqueId);
            return true;
        }
        /// <summary>
        /// Each assignee is upserted under the same owner guid, one statement per item.
        /// </summary>
        public bool SaveJobEntity(IEnumerable<IAssignee> jobEntities, Guid dependentEntityUniqueId, bool keepHistory)
        {
            foreach (IAssignee assignee in jobEntities)
                PersistAssignee(assignee, dependentEntityUniqueId);
            return true;
        }
        /// <summary>
        /// Removes every assignee of one owner in one statement, whatever their IsDeleted flag.
        /// </summary>
        public bool DeleteJobEntity(Guid dependentEntityUniqueId)
        {
            lock (m_locObj)
            {
                string deleteCommandText =
                    "delete from Assignee where DependentEntityGuid = @dependentEntityGuid";
                using (ISQLiteCommandAdapter deleteCommand = m_sqLiteConnectionAdapter.CreateSQLiteCommand(deleteCommandText))
                {
                    deleteCommand.Parameters.AddWithValue(
                        "@dependentEntityGuid",
                        dependentEntityUniqueId);
                    deleteCommand.ExecuteNonQuery();
                }
            }
            return true;
        }
        /// <summary>
        /// Disposes the connection adapter, so any other holder of the same adapter instance is
        /// left with a disposed one.
        /// </summary>
        public void Dispose()
        {
            m_sqLiteConnectionAdapter.Dispose();
        }

        #endregion JobAssignee

        private void HasJsonColumn()
        {
            using (var command = m_sqLiteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText =
                    "PRAGMA table_info(Assignee)";
                using (var reader = command.ExecuteReader())
                {
                    var nameIndex = reader.GetOrdinal("Name");

                    while (reader.Read())
                    {
                        if (reader.GetString(nameIndex).Equals("Json"))
                        {
                            m_jobAssigneeJsonColumnExists = true;
                            break;
                        }
                    }
                    reader.Close();
                }
            }
            m_readColumnDetails = true;
        }
        #endregion IDependentJobEntityPersistencyHandler

        #region IDependentJobEntityPersistencyHandler
        /// <summary>
        /// keepWithFlag is passed on, so each entity is either flagged or physically deleted.
        /// </summary>
        public bool DeleteJobEntities(IEnumerable<ISynchroObject> jobEntities, bool keepWithFlag)
        {
            foreach (ISynchroObject jobEntity in jobEntities)
                DeleteJobEntity(jobEntity, keepWithFlag);
            return true;
        }
        /// <summary>
        /// A null or empty Assignees collection is skipped, and the method returns true either way.
        /// </summary>
        public bool JobSyncedToServer(IJob job)
        {
            if (job.Assignees != null && job.Assignees.Any())
                EntitySyncedToServer(job.Assignees);
            return true;
        }
        /// <summary>
        /// The cleanup passes false, so synced deleted assignees are removed from the table rather
        /// than flagged again. changeEntities is enumerated twice, once for the states and once,
        /// lazily, for the deletions.
        /// </summary>
        public void EntitySyncedToServer<T>(IEnumerable<T> changeEntities)
            where T : ISynchroObject
        {
            UpdateAllSyncStatus(changeEntities);

            // Example: an assignee flagged IsDeleted is removed here only once
            // SyncObjectState.IsSynced returns true for it; until then its flagged row remains.
            var deletedEntities = from entity in changeEntities
                                  where entity.IsDeleted && SyncObjectState.IsSynced(entity)
                                  select entity;
            DeleteJobEntities(deletedEntities.Cast<ISynchroObject>(), false);
        }

        /// <summary>
        /// Inside one transaction, each entity refreshes its stored state through the ReadAssignee
        /// and UpdateSyncStatus callbacks. It then passes its sync state to the assignee in m_job
        /// with the same ObjectUniqueIdentifier. Commit is reached only after every entity has been
        /// handled.
        /// </summary>
        private void UpdateAllSyncStatus<T>(IEnumerable<T> synchroEntities) where T : ISynchroObject
        {
            using (var transaction = m_sqLiteConnectionAdapter.BeginTransaction())
            {
                foreach (T synchroEntity in synchroEntities)
                {
                    synchroEntity.UpdatePersistencySyncStatus(ReadAssignee, UpdateSyncStatus);

                    // The predicate skips null entries in m_job.Assignees, and only the first
                    // assignee with a matching id is updated; an entity with no match in the job
                    // skips this step.
                    var updatedSyncEntity = m_job.Assignees.FirstOrDefault(x => x != null && x.ObjectUniqueIdentifier == synchroEntity.ObjectUniqueIdentifier);
                    if (updatedSyncEntity != null)
                        updatedSyncEntity.UpdateSyncStateFromSyncCopy(synchroEntity);
                }
                transaction.Commit();
            }
        }


        /// <summary>
        /// Looks up the owner id of the row with this ObjectUniqueIdentifier and reads the assignee
        /// from that owner's rows. Returns null when no such row exists.
        /// </summary>
        private IAssignee ReadAssignee(Guid id)
        {
            // Reads all of the owner's assignees and filters them in memory, so the cost grows
            // with how many assignees that owner has.
            Guid? ownerId = Utility.ReadDependentEntityGuid(m_sqLiteConnectionAdapter, "Assignee", id);
            return ownerId == null ? null : Read(ownerId.Value)
              .Find(x => x.ObjectUniqueIdentifier == id);
        }

        /// <summary>
        /// Writes the State byte for the row with this ObjectUniqueIdentifier; an id with no row
        /// updates nothing.
        /// </summary>
        private void UpdateSyncStatus(Guid objectUniqueIdentifier, byte syncState)
        {
            using (var command = m_sqLiteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText = "UPDATE Assignee SET State=@syncState where ObjectUniqueIdentifier = @objectUniqueIdentifier";

                command.Parameters.AddWithValue("@syncState", syncState);
                command.Parameters.AddWithValue("@objectUniqueIdentifier", objectUniqueIdentifier);

                command.ExecuteNonQuery();
            }
        }
        #endregion IDependentJobEntityPersistencyHandler
    }
}
