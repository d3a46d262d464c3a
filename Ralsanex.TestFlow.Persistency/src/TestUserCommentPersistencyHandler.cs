/*
 * Stores test user comments in the UserComment table of an SQLite database and reads them back,
 * keyed by each comment's ObjectUniqueIdentifier and grouped by the DependentEntityGuid of the
 * test they belong to. Saves go through PersistData as INSERT OR REPLACE. Updates that keep
 * history first copy the stored row into UserCommentHistory. Deletes either remove the row or flag
 * it as deleted. Before the first read or write, HasUserInfoColumns checks once whether the table
 * has the UserId, FirstName and LastName columns, and each query that reads or writes comment
 * fields then includes or leaves out those columns to match. After a sync, sync states are written
 * back in one transaction and mirrored onto the matching comment of the job's tests, and rows that
 * are both deleted and synced are removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlow.Persistency
{
    /// <summary>
    /// Serves two handler interfaces. One set of methods takes the dependent entity id as an
    /// argument; the other takes it from the comment's TestId.
    /// </summary>
    internal class TestUserCommentPersistencyHandler : IJobEntitiesPersistencyHandler<ITestUserComment>, IDependentJobEntityPersistencyHandler<ITestUserComment>
    {
        private readonly ISQLiteConnectionAdapter m_sqliteConnectionAdapter;
        private readonly IPersistencyJobEntityFactory m_persistencyJobEntityFactory;
        /// <summary>
        /// True only when the UserComment table has all three of the UserId, FirstName and LastName
        /// columns; it is meaningful only once m_readColumnDetails is true.
        /// </summary>
        private bool m_userCommentUserInfoColumnsExists;
        /// <summary>
        /// Set once HasUserInfoColumns has run and never reset, so a column added to the table
        /// later is not seen by this instance.
        /// </summary>
        private bool m_readColumnDetails;
        /// <summary>
        /// Job whose tests get their comment's sync state refreshed in UpdateAllSyncStatus; it is
        /// the job given to the constructor, not the one passed to JobSyncedToServer.
        /// </summary>
        private readonly IJob m_job;

        public TestUserCommentPersistencyHandler(ISQLiteConnectionAdapter sqliteConnectionAdapter, IPersistencyJobEntityFactory persistencyJobEntityFactory, IJob job)
        {
            m_job = job;
            m_sqliteConnectionAdapter = sqliteConnectionAdapter;
            m_persistencyJobEntityFactory = persistencyJobEntityFactory;
            m_readColumnDetails = false;
        }

        #region IPersistencyHandler implementations
        public bool AddTable()
        {
            return true;
        }

        /// <summary>
        /// historyEntity is always null here. The cast throws InvalidCastException if jobEntity is
        /// not an ITestUserComment, and the dependent id and keepHistory go on to the typed
        /// overload.
        /// </summary>
        public bool UpdateJobEntity(JobManager.Definitions.ISynchroObject jobEntity, Guid dependentEntityUniqueId, bool keepHistory, out JobManager.Definitions.ISynchroObject historyEntity)
        {
            historyEntity = null;
            return UpdateJobEntity((ITestUserComment) jobEntity, dependentEntityUniqueId, keepHistory);
        }

        /// <summary>
        /// Each entity is written with PersistData under the given dependent id. keepHistory is not
        /// used, so no history row is made, and each item must be an IUserComment or the cast
        /// throws.
        /// </summary>
        public bool UpdateJobEntity(IEnumerable<ISynchroObject> jobEntities, Guid dependentEntityUniqueId, bool keepHistory)
        {
            foreach (var entity in jobEntities)
            {
                PersistData( (IUserComment) entity,dependentEntityUniqueId);
            }

            return true;
        }

        /// <summary>
        /// With keepWithFlag the row stays and is marked deleted; otherwise it is removed. Both
        /// commands match on ObjectUniqueIdentifier only, so the dependent id plays no part, and a
        /// missing row is not reported: the method still returns true.
        /// </summary>
        public bool DeleteJobEntity(ISynchroObject jobEntity, bool keepWithFlag)
        {
            var synchroObject = (IUserComment) jobEntity;

            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                if (keepWithFlag)
                {
                    command.CommandText = "Update UserComment set IsDeleted = @isDeleted, State = @isDirty where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                    command.Parameters.AddWithValue("isDeleted", true);
                    command.Parameters.AddWithValue("isDirty", true);

                }
                else
                {
                    command.CommandText = "delete from UserComment where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                }
                // Added after the branch because both statements use this parameter.
                command.Parameters.AddWithValue("objectUniqueIdentifier", synchroObject.ObjectUniqueIdentifier);

                command.ExecuteNonQuery();
            }

            return true;
        }

        /// <summary>
        /// Only the comments of the given job are passed on; a null or empty Comments list skips
        /// the work.
        /// </summary>
        public bool JobSyncedToServer(IJob job)
        {
            if (job.Comments != null && job.Comments.Any())
            {
                EntitySyncedToServer(job.Comments);
            }
            return true;
        }
        /// <summary>
        /// Sync states are written first. The Where below is lazy, so IsDeleted and IsSynced are
        /// tested only when DeleteJobEntities enumerates the entities, after UpdateAllSyncStatus
        /// has run.
        /// </summary>
        public void EntitySyncedToServer<T>(IEnumerable<T> changeEntities) where T : ISynchroObject
        {
            UpdateAllSyncStatus(changeEntities);

            var entitiesToRemove = changeEntities.Where(entity => entity.IsDeleted && SyncObjectState.IsSynced(entity));

            // keepWithFlag false removes these rows outright instead of flagging them again.
            DeleteJobEntities(entitiesToRemove.Cast<ISynchroObject>(), false);
        }
        #endregion

        #region IJobEntitiesPersistencyHandler implementation
        /// <summary>
        /// Returns every comment stored under the given dependent id, or an empty list when none
        /// match. TestId is set from the argument rather than read from the row.
        /// </summary>
        public List<ITestUserComment> Read(Guid dependentEntityUniqueId)
        {
            // Column detection has to run before the loop, since the row mapping reads the user
            // columns only when they exist.
            if (!m_readColumnDetails)
            {
                HasUserInfoColumns();
            }

            var testUserComments = new List<ITestUserComment>();

            using (var selectCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                selectCommand.CommandText = "SELECT * FROM UserComment where DependentEntityGuid = :dependentEntityGuid";
                selectCommand.Parameters.AddWithValue("dependentEntityGuid", dependentEntityUniqueId);

                using (var reader = selectCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var testUserComment = (ITestUserCommentInternal)m_persistencyJobEntityFactory.CreateTestUserComment();
                        testUserComment.ObjectUniqueIdentifier = (Guid)reader["ObjectUniqueIdentifier"];
                        testUserComment.PredefinedComment = reader.GetValueOrDefault("PredefinedComment", string.Empty);
                        testUserComment.Comment = reader.GetValueOrDefault("Comment", string.Empty);
                        // Dates are stored as text and turned back into values with the Utility
                        // helper that pairs with the one PersistData uses to write them.
                        testUserComment.TimeStamp = Utility.GetDateFromSqLiteString(reader["TimeStamp"].ToString());
                        // State comes back through its string form. byte.Parse throws
                        // FormatException or OverflowException for text that is not a number from
                        // 0 to 255; for example "3" gives 3.
                        testUserComment.State = byte.Parse(reader["State"].ToString());
                        // Unboxing with (bool) throws InvalidCastException unless the reader
                        // yields a boolean.
                        testUserComment.IsDeleted = (bool)reader["IsDeleted"];
                        testUserComment.VersionInCompatibleFields = reader.GetValueOrDefault( "Json", string.Empty);
                        testUserComment.TestId = dependentEntityUniqueId;
                        // Without the user columns, AddedBy is left as the factory created it.
                        if (m_userCommentUserInfoColumnsExists)
                        {
                            var userBasicInformation=new UserBasicInformation();
                            userBasicInformation.FirstName = reader.GetValueOrDefault("FirstName", string.Empty);
                            userBasicInformation.LastName = reader.GetValueOrDefault("LastName", string.Empty);
                            userBasicInformation.UserId = reader.GetValueOrDefault("UserId", string.Empty);
                            testUserComment.AddedBy = userBasicInformation;

                        }

                        testUserComments.Add(testUserComment);
                    }
                }

            }

            return testUserComments;

        }

        /// <summary>
        /// Returns false only for a null comment. With keepHistory, the row as it is stored now is
        /// copied into UserCommentHistory before PersistData overwrites it; swapping the two steps
        /// would record the new values instead of the old ones.
        /// </summary>
        public bool UpdateJobEntity(ITestUserComment jobEntity, Guid dependentEntityUniqueId, bool keepHistory)
        {
            if (jobEntity == null)
            {
                return false;
            }

            // Locking on the comment object keeps two threads that update the same instance from
            // interleaving the history copy and the overwrite.
            lock (jobEntity)
            {
                if (keepHistory)
                {
                    var existingTestProcedure = ReadUserComment(jobEntity.ObjectUniqueIdentifier);

                    if (existingTestProcedure != null)
                        UpdateHistoryTable(existingTestProcedure, dependentEntityUniqueId);
                }
                PersistData(jobEntity, dependentEntityUniqueId);
            }
            return true;

        }

        /// <summary>
        /// keepHistory is not used here. Each comment is written with INSERT OR REPLACE under the
        /// given dependent id, one command per comment, and no transaction is opened.
        /// </summary>
        public bool SaveJobEntity(IEnumerable<ITestUserComment> jobEntity, Guid dependentEntityUniqueId, bool keepHistory)
        {
            foreach (var testUserComment in jobEntity)
            {
                PersistData(testUserComment,dependentEntityUniqueId);
            }

            return true;
        }
        /// <summary>
        /// Removes every comment of one dependent entity in a single statement, with no soft-delete
        /// option and no history row.
        /// </summary>
        public bool DeleteJobEntity( Guid dependentEntityUniqueId)
        {
            using (var deleteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                deleteCommand.CommandText = "delete from UserComment where DependentEntityGuid = :dependentEntityGuid";
                deleteCommand.Parameters.AddWithValue("dependentEntityGuid", dependentEntityUniqueId);
                deleteCommand.ExecuteNonQuery();
            }

            return true;
        }
        #endregion

        #region IDependentJobEntityPersistencyHandler implementation

        public List<ITestUserComment> Read()
        {
            return null;
        }
        /// <summary>
        /// Takes the dependent id from the comment's TestId, then follows the same path as the
        /// three-argument overload.
        /// </summary>
        public bool UpdateJobEntity(ITestUserComment jobEntity, bool keepHistory)
        {
            return UpdateJobEntity(jobEntity, jobEntity.TestId, keepHistory);
        }
        /// <summary>
        /// Works like the other SaveJobEntity, but each comment is filed under its own TestId, so
        /// one call can write comments of several tests.
        /// </summary>
        public bool SaveJobEntity(IEnumerable<ITestUserComment> jobEntity, bool keepHistory)
        {
            foreach (var testUserComment in jobEntity)
            {
                PersistData(testUserComment, testUserComment.TestId);
            }

            return true;
        }
        /// <summary>
        /// The cast to ISynchroObject selects the overload that builds the SQL; its result is
        /// ignored and true is returned.
        /// </summary>
        public bool DeleteJobEntity(ITestUserComment jobEntity, bool keepWithFlag)
        {
            DeleteJobEntity((ISynchroObject)jobEntity, keepWithFlag);
            return true;
        }

        /// <summary>
        /// Reads every row in the table, whatever its dependent entity, and pairs each comment with
        /// its DependentEntityGuid. Unlike Read, this does not set TestId on the comment; the id
        /// travels in the DependentSyncEntity instead.
        /// </summary>
        public List<DependentSyncEntity<ITestUserComment>> ReadAll()
        {
            if (!m_readColumnDetails)
            {
               HasUserInfoColumns();
            }

            var result4Sync = new List<DependentSyncEntity<ITestUserComment>>();

            using (var selectCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                selectCommand.CommandText = "SELECT * FROM UserComment";

                using (var reader = selectCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var testUserComment = (ITestUserCommentInternal)m_persistencyJobEntityFactory.CreateTestUserComment();
                        testUserComment.ObjectUniqueIdentifier = (Guid)reader["ObjectUniqueIdentifier"];
                        testUserComment.PredefinedComment = reader.GetValueOrDefault("PredefinedComment", string.Empty);
                        testUserComment.Comment = reader.GetValueOrDefault("Comment", string.Empty);
                        testUserComment.TimeStamp = Utility.GetDateFromSqLiteString(reader["TimeStamp"].ToString());
                        testUserComment.State = byte.Parse(reader["State"].ToString());
                        testUserComment.IsDeleted = (bool)reader["IsDeleted"];
                        testUserComment.VersionInCompatibleFields = reader.GetValueOrDefault("Json", string.Empty);
                        if (m_userCommentUserInfoColumnsExists)
                        {
                            var userBasicInformation = new UserBasicInformation();
                            userBasicInformation.FirstName = reader.GetValueOrDefault("FirstName", string.Empty);
                            userBasicInformation.LastName = reader.GetValueOrDefault("LastName", string.Empty);
                            userBasicInformation.UserId = reader.GetValueOrDefault("UserId", string.Empty);
                            testUserComment.AddedBy = userBasicInformation;
                        }
                            var dependentEntityID = (Guid)reader["DependentEntityGuid"];

                        result4Sync.Add(new DependentSyncEntity<ITestUserComment>(dependentEntityID, testUserComment));
                    }
                }


            }

            return result4Sync;
        }

        /// <summary>
        /// Nothing here opens a transaction. Each entity gets its own command through
        /// DeleteJobEntity, and an empty sequence does nothing and still returns true.
        /// </summary>
        public bool DeleteJobEntities(IEnumerable<ISynchroObject> jobEntities, bool keepWithFlag)
        {
            foreach (var testUserComment in jobEntities)
            {
                // Every entity is deleted as keepWithFlag asks.
                DeleteJobEntity(testUserComment, keepWithFlag);
            }

            return true;
        }
        #endregion
        /// <summary>
        /// The state updates for all entities share one transaction and commit together; an
        /// exception before Commit leaves the using block without committing.
        /// </summary>
        private void UpdateAllSyncStatus<T>(IEnumerable<T> synchroEntities) where T : ISynchroObject
        {
            using (var transaction = m_sqliteConnectionAdapter.BeginTransaction())
            {
                foreach (var synchroEntity in synchroEntities)
                {
                    // ReadUserComment and UpdateSyncStatus are handed over as callbacks, so the
                    // entity can read its stored row and write a new State through this handler.
                    synchroEntity.UpdatePersistencySyncStatus(ReadUserComment ,UpdateSyncStatus);
                    
                    //Update Tests 
                    var attachedTest = m_job.Tests.FirstOrDefault(x => x.Comment != null && x.Comment.ObjectUniqueIdentifier == synchroEntity.ObjectUniqueIdentifier);
                    // Only the first test whose comment has the same ObjectUniqueIdentifier is
                    // refreshed; tests with no comment are passed over by the null check in the
                    // search.
                    if (attachedTest != null)
                    {
                        attachedTest.Comment.UpdateSyncStateFromSyncCopy(synchroEntity);
                    }

                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Loads all comments whose dependent id equals id and picks the one whose own id is the
        /// same; Find returns null when there is none.
        /// </summary>
        private ITestUserComment ReadTestUserComment(Guid id)
        {
            return Read(id).Find(x => x.ObjectUniqueIdentifier == id);
        }

        /// <summary>
        /// Writes only the State column of one row; the other fields and the deleted flag stay as
        /// they are.
        /// </summary>
        private void UpdateSyncStatus(Guid objectUniqueIdentifier, byte syncState)
        {
            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText =
                                    "UPDATE UserComment SET State=@syncState where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                command.Parameters.AddWithValue("@syncState", syncState);
                command.Parameters.AddWithValue("@objectUniqueIdentifier", objectUniqueIdentifier);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds a new history row on each call. HistoryId is a fresh Guid, so earlier history
        /// entries for the same comment are kept, not replaced.
        /// </summary>
        private void UpdateHistoryTable(ITestUserComment jobEntity, Guid dependentEntityUniqueId)
        {
            if (!m_readColumnDetails)
            {
                HasUserInfoColumns();
            }

            // The column list and the VALUES list are chosen by the same flag, so they match in
            // length and order.
            var querySql = m_userCommentUserInfoColumnsExists
                ? "INSERT INTO UserCommentHistory (DependentEntityGuid,HistoryId,ObjectUniqueIdentifier,PredefinedComment,Comment,TimeStamp,State,Json,UserId,FirstName,LastName) VALUES"
                : "INSERT INTO UserCommentHistory (DependentEntityGuid,HistoryId,ObjectUniqueIdentifier,PredefinedComment,Comment,TimeStamp,State,Json) VALUES";

            querySql += m_userCommentUserInfoColumnsExists
                ? "(@dependentEntityGuid, @historyId, @objectUniqueIdentifier,@predefinedComment,@comment,@timeStamp,@state,@json,@userId,@firstName,@lastName)"
                : "(@dependentEntityGuid, @historyId, @objectUniqueIdentifier,@predefinedComment,@comment,@timeStamp,@state,@json)";

            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText = querySql;

                command.Parameters.AddWithValue("DependentEntityGuid",dependentEntityUniqueId);
                command.Parameters.AddWithValue("historyId", Guid.NewGuid());
                command.Parameters.AddWithValue("objectUniqueIdentifier", jobEntity.ObjectUniqueIdentifier);
                command.Parameters.AddWithValue("predefinedComment", jobEntity.PredefinedComment);
                command.Parameters.AddWithValue("comment", jobEntity.Comment);
                command.Parameters.AddWithValue("timeStamp", Utility.GetSqLiteDateString(jobEntity.TimeStamp));
                command.Parameters.AddWithValue("state", jobEntity.State);
                command.Parameters.AddWithValue("json", jobEntity.VersionInCompatibleFields);

                // A comment with no AddedBy is stored with empty strings in the three user
                // columns.
                if (m_userCommentUserInfoColumnsExists)
                {
                    var userId = string.Empty;
                    var firstName = string.Empty;
                    var lastName = string.Empty;
                    if (jobEntity.AddedBy != null)
                    {
                        userId = jobEntity.AddedBy.UserId;
                        firstName = jobEntity.AddedBy.FirstName;
                        lastName = jobEntity.AddedBy.LastName;
                    }
                    command.Parameters.AddWithValue("userId", userId);
                    command.Parameters.AddWithValue("firstName", firstName);
                    command.Parameters.AddWithValue("lastName", lastName);
                }
               

                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Shared write path for saves and updates. The dependent id passed in decides which test
        /// the row belongs to, whatever the comment's own TestId is.
        /// </summary>
        private void PersistData(IUserComment jobEntity, Guid dependentEntityUniqueId)
        {
            // The column check runs only on the first call for this instance; later calls reuse
            // the cached result.
            if (!m_readColumnDetails)
            {
                HasUserInfoColumns();
            }

            // INSERT OR REPLACE replaces the whole row that clashes on a unique key, so a save is
            // both insert and update. IsDeleted is written from the comment, so a replaced row
            // keeps its deleted flag.
            var querySql = (m_userCommentUserInfoColumnsExists
                            ? "INSERT OR REPLACE INTO UserComment(DependentEntityGuid,ObjectUniqueIdentifier,PredefinedComment,Comment,TimeStamp,State,Json,IsDeleted,UserId,FirstName,LastName)"
                            : "INSERT OR REPLACE INTO UserComment(DependentEntityGuid,ObjectUniqueIdentifier,PredefinedComment,Comment,TimeStamp,State,Json,IsDeleted)");

            querySql += m_userCommentUserInfoColumnsExists ?
                            "VALUES(@dependentEntityGuid, @objectUniqueIdentifier,@predefinedComment,@comment,@timeStamp,@state,@json,@isDeleted,@userId,@firstName,@lastName)" :
                            "VALUES(@dependentEntityGuid, @objectUniqueIdentifier,@predefinedComment,@comment,@timeStamp,@state,@json,@isDeleted)";


            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {

                command.CommandText = querySql;
                command.Parameters.AddWithValue("dependentEntityGuid", dependentEntityUniqueId);
                command.Parameters.AddWithValue("isDeleted", jobEntity.IsDeleted);
                command.Parameters.AddWithValue("objectUniqueIdentifier", jobEntity.ObjectUniqueIdentifier);
                command.Parameters.AddWithValue("predefinedComment", jobEntity.PredefinedComment);
                command.Parameters.AddWithValue("comment", jobEntity.Comment);
                command.Parameters.AddWithValue("timeStamp", Utility.GetSqLiteDateString(jobEntity.TimeStamp));
                command.Parameters.AddWithValue("state", jobEntity.State);
                command.Parameters.AddWithValue("json", jobEntity.VersionInCompatibleFields);

                // Parameters for the user columns are bound only when the statement names them; a
                // null AddedBy stores empty strings in all three.
                if (m_userCommentUserInfoColumnsExists)
                {
                    if (jobEntity.AddedBy != null)
                    {
                        string userId = jobEntity.AddedBy.UserId;
                        string firstName = jobEntity.AddedBy.FirstName;
                        string lastName = jobEntity.AddedBy.LastName;
                        command.Parameters.AddWithValue("userId", userId);
                        command.Parameters.AddWithValue("firstName", firstName);
                        command.Parameters.AddWithValue("lastName", lastName);
                    }
                    else
                    {
                        command.Parameters.AddWithValue("userId", string.Empty);
                        command.Parameters.AddWithValue("firstName", string.Empty);
                        command.Parameters.AddWithValue("lastName", string.Empty);
                    }
                }

                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Fetches one comment by its own id, without needing the dependent id, and sets TestId
        /// from the DependentEntityGuid column. The loop keeps overwriting one object, so if
        /// several rows matched, the last one read would win.
        /// </summary>
        private ITestUserComment ReadUserComment(Guid userCommentID)
        { 
            if (!m_readColumnDetails)
            {
               HasUserInfoColumns();
            }

            ITestUserCommentInternal testUserComment = null;

            using (var selectCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                selectCommand.CommandText = "SELECT * FROM UserComment where ObjectUniqueIdentifier = :objectUniqueIdentifier";
                selectCommand.Parameters.AddWithValue("objectUniqueIdentifier", userCommentID);

                using (var reader = selectCommand.ExecuteReader())
                {
                    testUserComment = (ITestUserCommentInternal)m_persistencyJobEntityFactory.CreateTestUserComment();
                    
                    while (reader.Read())
                    {
                        testUserComment.ObjectUniqueIdentifier = (Guid)reader["ObjectUniqueIdentifier"];
                        testUserComment.PredefinedComment = reader.GetValueOrDefault("PredefinedComment", string.Empty);
                        testUserComment.Comment = reader.GetValueOrDefault("Comment", string.Empty);
                        testUserComment.TimeStamp = Utility.GetDateFromSqLiteString(reader["TimeStamp"].ToString());
                        testUserComment.State = byte.Parse(reader["State"].ToString());
                        testUserComment.IsDeleted = (bool)reader["IsDeleted"];
                        testUserComment.VersionInCompatibleFields = reader.GetValueOrDefault("Json", string.Empty);
                        testUserComment.TestId= (Guid)reader["DependentEntityGuid"];

                        if (m_userCommentUserInfoColumnsExists)
                        {
                        var userBasicInformation = new UserBasicInformation();
                            userBasicInformation.FirstName = reader.GetValueOrDefault("FirstName", string.Empty);
                            userBasicInformation.LastName = reader.GetValueOrDefault("LastName", string.Empty);
                            userBasicInformation.UserId = reader.GetValueOrDefault("UserId", string.Empty);
                            testUserComment.AddedBy = userBasicInformation;
                        }
                    }
                }

            }

            return testUserComment;
        }
        private void HasUserInfoColumns()
        {
            using (var tableInfo = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                tableInfo.CommandText = "PRAGMA table_info(UserComment)";

                using (var reader = tableInfo.ExecuteReader())
                {
                  
                    int column = reader.GetOrdinal("Name");
                    bool hasFirstName = false, hasLastName = false, hasUserId = false;
                    while (reader.Read())
                    {
                        if (reader.GetString(column).Equals("FirstName"))
                        {
                            hasFirstName = true;
                        }
                        if (reader.GetString(column).Equals("LastName"))
                        {
                            hasLastName = true;
                        }
                        if (reader.GetString(column).Equals("UserId"))
                        {
                            hasUserId = true;
                        }
                    }
                    reader.Close();
                    // All three must be found; the non-short-circuit & gives the same result here
                    // because the operands are plain bools.
                    m_userCommentUserInfoColumnsExists = hasFirstName & hasLastName & hasUserId;
                }
            }
            m_readColumnDetails = true;
        }

    }
}
