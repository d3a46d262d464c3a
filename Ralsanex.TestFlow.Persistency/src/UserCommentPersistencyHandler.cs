namespace Ralsanex.TestFlow.Persistency
{
    using JobManager.Definitions;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    /// <summary>
    /// Class to persist all user comment entities
    /// </summary>
    internal class UserCommentPersistencyHandler : IDependentJobEntityPersistencyHandler<IUserComment>
    {
        /// <summary>
        /// Creates every SQL command here and the transaction used in UpdateAllSyncStatus.
        /// </summary>
        private readonly ISQLiteConnectionAdapter m_sqliteConnectionAdapter;

        /// <summary>
        /// Supplies the blank comment objects that the reads fill in; each is cast to
        /// IUserCommentInternal so its properties can be set.
        /// </summary>
        private readonly IPersistencyJobEntityFactory m_persistencyJobEntityFactory;

        /// <summary>
        /// The owning job: ReadUserComment(Guid) searches comments whose dependent id is this job's
        /// id, and UpdateAllSyncStatus copies sync state into its in-memory Comments.
        /// </summary>
        private readonly IJob m_job;
        /// <summary>
        /// To check whether we have user info columns in Usercomment table or not
        /// </summary>
        private bool m_userCommentUserInfoColumnsExists;

        /// <summary>
        /// To check whether we already checked the column details in database
        /// </summary>
        private bool m_readColumnDetails;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserCommentPersistencyHandler"/> class.
        /// </summary>
        /// <param name="sqliteConnectionAdapter"> Sqlite consrtection adapter to perform Sqlite operations</param>
        /// <param name="persistencyJobEntityFactory">Persistency Job entity factory</param>
        public UserCommentPersistencyHandler(ISQLiteConnectionAdapter sqliteConnectionAdapter,
                                       IPersistencyJobEntityFactory persistencyJobEntityFactory,
                                            IJob job)
        {
            m_sqliteConnectionAdapter = sqliteConnectionAdapter;
            m_persistencyJobEntityFactory = persistencyJobEntityFactory;
            m_job = job;
            // Starts false, so the first read or insert queries the table layout before choosing
            // its SQL.
            m_readColumnDetails = false;
        }

        /// <summary>
        /// Persist user comment database to job database
        /// </summary>
        /// <returns>Success or failure</returns>
        public bool AddTable()
        {
            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                // There is no IF NOT EXISTS, so SQLite raises an error when either table already
                // exists; this runs once for a fresh job database. The history table has no key,
                // so one comment can own many history rows, told apart by HistoryId.
                command.CommandText = "CREATE TABLE UserComment(ObjectUniqueIdentifier guid PRIMARY KEY,DependentEntityGuid guid,PredefinedComment TEXT,Comment TEXT,TimeStamp TEXT,State Byte,Json TEXT,UserId TEXT, FirstName TEXT,LastName TEXT,IsDeleted BOOLEAN NOT NULL DEFAULT 0);\r\n" +
                                      "        CREATE TABLE UserCommentHistory(DependentEntityGuid guid, HistoryId guid, ObjectUniqueIdentifier guid,PredefinedComment TEXT, Comment TEXT, TimeStamp TEXT, State Byte, Json TEXT,UserId TEXT, FirstName TEXT,LastName TEXT)";
                command.ExecuteNonQuery();
            }

            return true;
        }

        /// <inheritdoc/>
        public bool UpdateJobEntity(ISynchroObject jobentity, Guid dependentEntityUniqueId, bool keepHistory, out ISynchroObject historyEntity)
        {
            // This overload never yields a history entity, so callers always get null; keepHistory
            // is still passed to the typed overload.
            historyEntity = null;

            // The cast throws InvalidCastException for an entity that is not an IUserComment.
            return UpdateJobEntity((IUserComment)jobentity, dependentEntityUniqueId, keepHistory);
        }

        /// <summary>
        /// Method to update the user comment list in job
        /// </summary>
        /// <param name="jobEntities">The User Comments to save.</param>
        /// <param name="dependentEntityUniqueId">Guid of the entity on which the job entity is dependent upon</param>
        /// <param name="keepHistory">Whether to save the history of the data as well</param>
        /// <returns>Success or failure</returns>
        public bool UpdateJobEntity(IEnumerable<ISynchroObject> jobEntities, Guid dependentEntityUniqueId, bool keepHistory)
        {
            // Each entity is written straight through PersistData, and keepHistory is not read
            // here, so no history rows are added; an empty sequence writes nothing and still
            // returns true.
            foreach (var jobEntity in jobEntities)
            {
                PersistData((IUserComment)jobEntity, dependentEntityUniqueId);
            }

            return true;
        }

        /// <summary>
        /// Method to read a list of job entity from the database
        /// </summary>
        /// <param name="dependentEntityUniqueId">Unique id of the entity on which the job entities are dependent on.</param>
        /// <returns>The list of user comments</returns>
        public List<IUserComment> Read(Guid dependentEntityUniqueId)
        {
            // The column check runs at most once per handler; its result decides below whether
            // AddedBy is filled.
            if(!m_readColumnDetails)
            {
                HasUserInfoColumns();
            }

            List<IUserComment> comments = new List<IUserComment>();
            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                // Returns only comments attached to this dependent entity, including rows flagged
                // IsDeleted; an unknown id gives an empty list.
                command.CommandText = @"SELECT * FROM UserComment where DependentEntityGuid = :dependentEntityGuid";
                command.Parameters.AddWithValue("dependentEntityGuid", dependentEntityUniqueId);

                using (var jobentityReader = command.ExecuteReader())
                {
                    while (jobentityReader.Read())
                    {
                        var comment = (IUserCommentInternal)m_persistencyJobEntityFactory.CreateUserComment();
                        comment.ObjectUniqueIdentifier = (Guid)jobentityReader["ObjectUniqueIdentifier"];
                        comment.PredefinedComment = jobentityReader.GetValueOrDefault<string>("PredefinedComment", string.Empty);
                        comment.Comment = jobentityReader.GetValueOrDefault<string>("Comment", string.Empty);
                        // An unparsable TimeStamp becomes default(DateTime) through Utility
                        // instead of throwing.
                        comment.TimeStamp = Utility.GetDateFromSqLiteString(jobentityReader["TimeStamp"].ToString());
                        // A NULL State comes back as empty text, and byte.Parse then throws, which
                        // ends the whole read.
                        comment.State = byte.Parse(jobentityReader["State"].ToString());
                        comment.IsDeleted = (bool)jobentityReader["IsDeleted"];
                        comment.VersionInCompatibleFields = jobentityReader.GetValueOrDefault<string>("Json", string.Empty);
                        // Without all three user columns, AddedBy is left as the factory created
                        // it.
                        if (m_userCommentUserInfoColumnsExists)
                        {
                            var addedBy = new UserBasicInformation();
                            addedBy.FirstName = jobentityReader.GetValueOrDefault<string>("FirstName", string.Empty);
                            addedBy.LastName = jobentityReader.GetValueOrDefault<string>("LastName", string.Empty);
                            addedBy.UserId = jobentityReader.GetValueOrDefault<string>("UserId", string.Empty);
                            comment.AddedBy = addedBy;
                        }

                        comments.Add(comment);
                    }
                }
            }

            return comments;
        }

        /// <summary>
        /// Method to read a list of all job entity from the database
        /// </summary>
        /// <returns>The list of user comments</returns>
        public List<DependentSyncEntity<IUserComment>> ReadAll()
        {
            // Uses the same row mapping as Read, but covers every row in the table, whatever its
            // dependent entity.
            if(!m_readColumnDetails)
            {
                HasUserInfoColumns();
            }
            List<DependentSyncEntity<IUserComment>> comments = new List<DependentSyncEntity<IUserComment>>();
            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText = @"SELECT * FROM UserComment";

                using (var jobentityReader = command.ExecuteReader())
                {
                    while (jobentityReader.Read())
                    {
                        var comment = (IUserCommentInternal)m_persistencyJobEntityFactory.CreateUserComment();
                        comment.ObjectUniqueIdentifier = (Guid)jobentityReader["ObjectUniqueIdentifier"];
                        comment.PredefinedComment = jobentityReader.GetValueOrDefault<string>("PredefinedComment", string.Empty);
                        comment.Comment = jobentityReader.GetValueOrDefault<string>("Comment", string.Empty);
                        comment.TimeStamp = Utility.GetDateFromSqLiteString(jobentityReader["TimeStamp"].ToString());
                        comment.State = byte.Parse(jobentityReader["State"].ToString());
                        comment.IsDeleted = (bool)jobentityReader["IsDeleted"];
                        comment.VersionInCompatibleFields = jobentityReader.GetValueOrDefault<string>("Json", string.Empty);
                        if (m_userCommentUserInfoColumnsExists)
                        {
                            var addedBy = new UserBasicInformation();
                            addedBy.FirstName = jobentityReader.GetValueOrDefault<string>("FirstName", string.Empty);
                            addedBy.LastName = jobentityReader.GetValueOrDefault<string>("LastName", string.Empty);
                            addedBy.UserId = jobentityReader.GetValueOrDefault<string>("UserId", string.Empty);
                            comment.AddedBy = addedBy;
                        }

                        // Keeps the parent id beside each comment so callers can tell which entity
                        // the comment belongs to.
                        var dependentEntityUniqueId = (Guid)jobentityReader["DependentEntityGuid"];
                        comments.Add(new DependentSyncEntity<IUserComment>(dependentEntityUniqueId, comment));
                    }
                }
            }

            return comments;
        }

        /// <summary>
        /// Method to update the job entity in the database
        /// </summary>
        /// <param name="jobentity">Job Entity to be updated</param>
        /// <param name="dependentEntityUniqueId">Guid of the entity on which the job entity is dependent upon</param>
        /// <param name="keepHistory">Whether to save the history of the data as well</param>
        /// <returns>Success or failure</returns>
        public bool UpdateJobEntity(IUserComment jobentity, Guid dependentEntityUniqueId, bool keepHistory)
        {
            // Locking the comment instance keeps concurrent updates of that same object from
            // interleaving the history copy and the overwrite; a different object with the same id
            // takes a different lock.
            lock (jobentity)
            {
                if (keepHistory)
                {
                    // Reads the stored copy before PersistData overwrites it, so history records
                    // the previous state; if no row exists yet, the blank factory comment is
                    // written to history instead.
                    IUserComment comment = ReadUserComment(jobentity);
                    UpdateHistoryTable(comment, dependentEntityUniqueId);
                }

                PersistData(jobentity, dependentEntityUniqueId);
            }

            return true;
        }

        /// <summary>
        /// Method to update the User comment list in job
        /// </summary>
        /// <param name="jobentity">The User comments to go into DB.</param>
        /// <param name="dependentEntityUniqueId">Guid of the entity on which the job entity is dependent upon</param>
        /// <param name="keepHistory">Whether to save the history of the data as well</param>
        /// <returns>Success or failure</returns>
        public bool SaveJobEntity(IEnumerable<IUserComment> jobentity, Guid dependentEntityUniqueId, bool keepHistory)
        {
            // As in the batch update, keepHistory is not used; each comment is inserted or
            // replaced under the given dependent id, and true is returned even for an empty
            // sequence.
            foreach (var comment in jobentity)
            {
                PersistData(comment, dependentEntityUniqueId);
            }

            return true;
        }

        /// <summary>
        /// Delete the job entity from the database
        /// </summary>
        /// <param name="dependentEntityUniqueId">Guid of the entity on which the job entity is dependent upon</param>
        /// <returns>Success or failure</returns>
        public bool DeleteJobEntity(Guid dependentEntityUniqueId)
        {
            // Removes every comment of that dependent entity outright, with no IsDeleted flag; the
            // matching UserCommentHistory rows stay.
            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText = @"delete from UserComment where DependentEntityGuid = :dependentEntityGuid";
                command.Parameters.AddWithValue("dependentEntityGuid", dependentEntityUniqueId);
                command.ExecuteNonQuery();
            }

            return true;
        }

        /// <inheritdoc/>
        public bool DeleteJobEntity(ISynchroObject jobEntity, bool keepWithFlag)
        {
            // Throws InvalidCastException when the entity is not an IUserComment.
            var userComment = (IUserComment)jobEntity;
            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                // With keepWithFlag the row stays and is marked IsDeleted, so EntitySyncedToServer
                // can remove it later once it counts as synced; without it, the row is deleted at
                // once.
                if (keepWithFlag)
                {
                    command.CommandText = "Update UserComment set IsDeleted = @isDeleted, State = @isDirty where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                    command.Parameters.AddWithValue("isDeleted", true);
                    // State is written from the parameter named isDirty, which is bound to true.
                    command.Parameters.AddWithValue("isDirty", true);
                }
                else
                {
                    command.CommandText = "delete from UserComment where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                }

                // Bound once for both statements, since each filters on @objectUniqueIdentifier;
                // an id with no row changes nothing and still returns true.
                command.Parameters.AddWithValue("objectUniqueIdentifier", userComment.ObjectUniqueIdentifier);

                command.ExecuteNonQuery();
            }

            return true;
        }

        /// <summary>
        /// Delete the job entities from the database
        /// </summary>
        /// <param name="jobEntities"> User comment Entities to delete from the database </param>
        /// <param name="keepWithFlag">Keep the entities in db with deleted flag marked</param>
        /// <returns>Success or failure</returns>
        public bool DeleteJobEntities(IEnumerable<ISynchroObject> jobEntities, bool keepWithFlag)
        {
            // keepWithFlag is passed on to each single delete.
            foreach (var jobEntity in jobEntities)
            {
                // Deletes run one by one, so an exception stops the loop with the earlier deletes
                // already executed.
                DeleteJobEntity(jobEntity, keepWithFlag);
            }

            return true;
        }

        /// <inheritdoc/>
        public bool JobSyncedToServer(IJob job)
        {
            // A null or empty Comments list skips the sync update; true is returned either way.
            if ((job.Comments != null) && job.Comments.Any())
            {
                EntitySyncedToServer(job.Comments);
            }

            return true;
        }

        /// <inheritdoc />
        public void EntitySyncedToServer<T>(IEnumerable<T> changeEntities) where T : ISynchroObject
        {
            // update sync status for all synced entities
            UpdateAllSyncStatus(changeEntities);

            // delete deleted object which is already synced from persistency
            var deletedEntityToDelete = changeEntities.Where(entity => entity.IsDeleted && SyncObjectState.IsSynced(entity));
            // Where is deferred, so the IsDeleted and IsSynced test runs here, after
            // UpdateAllSyncStatus, and sees any state that call changed; matching rows are deleted
            // without a flag. Cast is needed because T is not constrained to a reference type, so
            // IEnumerable<T> cannot convert covariantly.
            DeleteJobEntities(deletedEntityToDelete.Cast<ISynchroObject>(), false);
        }

        /// <summary>
        /// Update sync status in db after successful sync from server
        /// </summary>
        /// <param name="synchroEntities"> Sync entities to update sync state</param>
        /// <typeparam name="T">Type of sync entity</typeparam>
        private void UpdateAllSyncStatus<T>(IEnumerable<T> synchroEntities) where T : ISynchroObject
        {
            // All state writes share one transaction, and Commit is reached only after every
            // entity has been processed.
            using (var transaction = m_sqliteConnectionAdapter.BeginTransaction())
            {
                foreach (var synchroEntity in synchroEntities)
                {
                    // The entity drives its own update: it is given ReadUserComment to fetch the
                    // stored copy and UpdateSyncStatus to write the new State.
                    synchroEntity.UpdatePersistencySyncStatus(ReadUserComment, UpdateSyncStatus);

                    // find the entity from the job and update the lastsyncedback from the sync copy.
                    var jobEntity = m_job.Comments.FirstOrDefault(x => x?.ObjectUniqueIdentifier == synchroEntity.ObjectUniqueIdentifier);
                    // Comments missing from the in-memory job, and null entries in its list, are
                    // skipped.
                    if (jobEntity != null)
                    {
                        jobEntity.UpdateSyncStateFromSyncCopy(synchroEntity);
                    }
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Looks the comment up among those whose DependentEntityGuid is the job's own id and
        /// returns null when none matches; a comment filed under another dependent id is not found.
        /// It throws when no job was given.
        /// </summary>
        private IUserComment ReadUserComment(Guid id)
        {
            if (m_job == null)
            {
                throw new ArgumentNullException(nameof(m_job));
            }

            return Read(m_job.ObjectUniqueIdentifier).Find(x => x.ObjectUniqueIdentifier == id);
        }

        /// <summary>
        /// Writes only the State column; an id with no row changes nothing.
        /// </summary>
        private void UpdateSyncStatus(Guid objectUniqueIdentifier, byte syncState)
        {
            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText = "UPDATE UserComment SET State=@syncState where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                command.Parameters.AddWithValue("@syncState", syncState);
                command.Parameters.AddWithValue("@objectUniqueIdentifier", objectUniqueIdentifier);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Appends one history row built from the given comment under a fresh HistoryId, so each
        /// call adds a row, even for the same comment.
        /// </summary>
        private void UpdateHistoryTable(IUserComment jobentity, Guid dependentEntityUniqueId)
        {
            if(!m_readColumnDetails)
            {
                HasUserInfoColumns();
            }

            // With the user columns the insert names 11 columns and values, otherwise 8; the
            // column string and the values string must stay in step.
            var commandCommentText = m_userCommentUserInfoColumnsExists ? "INSERT INTO UserCommentHistory (DependentEntityGuid,HistoryId,ObjectUniqueIdentifier,PredefinedComment,Comment,TimeStamp,State,Json,UserId,FirstName,LastName) VALUES" :
                                                                          "INSERT INTO UserCommentHistory (DependentEntityGuid,HistoryId,ObjectUniqueIdentifier,PredefinedComment,Comment,TimeStamp,State,Json) VALUES";

            commandCommentText += m_userCommentUserInfoColumnsExists ? "(@dependentEntityGuid, @historyId, @objectUniqueIdentifier,@predefinedComment,@comment,@timeStamp,@state,@json,@userId,@firstName,@lastName)" :
                                                                       "(@dependentEntityGuid, @historyId, @objectUniqueIdentifier,@predefinedComment,@comment,@timeStamp,@state,@json)";

            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText = commandCommentText;
                command.Parameters.AddWithValue("DependentEntityGuid", dependentEntityUniqueId);
                command.Parameters.AddWithValue("historyId", Guid.NewGuid());
                command.Parameters.AddWithValue("objectUniqueIdentifier", jobentity.ObjectUniqueIdentifier);
                command.Parameters.AddWithValue("predefinedComment", jobentity.PredefinedComment);
                command.Parameters.AddWithValue("comment", jobentity.Comment);
                command.Parameters.AddWithValue("timeStamp", Utility.GetSqLiteDateString(jobentity.TimeStamp));
                command.Parameters.AddWithValue("state", jobentity.State);
                command.Parameters.AddWithValue("json", jobentity.VersionInCompatibleFields);
                if (m_userCommentUserInfoColumnsExists)
                {
                    string userId = string.Empty;
                    string firstName = string.Empty;
                    string lastName = string.Empty;
                    // A null AddedBy is stored as three empty strings, not NULLs.
                    if (jobentity.AddedBy != null)
                    {
                        userId = jobentity.AddedBy.UserId;
                        firstName = jobentity.AddedBy.FirstName;
                        lastName = jobentity.AddedBy.LastName;
                    }

                    command.Parameters.AddWithValue("userId", userId);
                    command.Parameters.AddWithValue("firstName", firstName);
                    command.Parameters.AddWithValue("lastName", lastName);
                }

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// INSERT OR REPLACE on the primary key creates or overwrites the row; IsDeleted is written
        /// from the comment, so a replaced row keeps its deleted flag.
        /// </summary>
        private void PersistData(IUserComment jobentity, Guid dependentEntityUniqueId)
        {
            if(!m_readColumnDetails)
            {
                HasUserInfoColumns();
            }

            // When the user columns are absent, AddedBy is not written at all, and a later Read
            // leaves it unset.
            var commandCommentText = m_userCommentUserInfoColumnsExists ? "INSERT OR REPLACE INTO UserComment(DependentEntityGuid,ObjectUniqueIdentifier,PredefinedComment,Comment,TimeStamp,State,Json,IsDeleted,UserId,FirstName,LastName)" :
                                                                          "INSERT OR REPLACE INTO UserComment(DependentEntityGuid,ObjectUniqueIdentifier,PredefinedComment,Comment,TimeStamp,State,Json,IsDeleted)";

            commandCommentText += m_userCommentUserInfoColumnsExists ? "VALUES(@dependentEntityGuid, @objectUniqueIdentifier,@predefinedComment,@comment,@timeStamp,@state,@json,@isDeleted,@userId,@firstName,@lastName)" :
                                                                       "VALUES(@dependentEntityGuid, @objectUniqueIdentifier,@predefinedComment,@comment,@timeStamp,@state,@json,@isDeleted)";
            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText = commandCommentText;
                command.Parameters.AddWithValue("dependentEntityGuid", dependentEntityUniqueId);
                // IsDeleted comes from the comment itself; with REPLACE the old row is gone, so
                // writing a comment whose IsDeleted is false clears a soft delete stored earlier.
                command.Parameters.AddWithValue("isDeleted", jobentity.IsDeleted);
                command.Parameters.AddWithValue("objectUniqueIdentifier", jobentity.ObjectUniqueIdentifier);
                command.Parameters.AddWithValue("predefinedComment", jobentity.PredefinedComment);
                command.Parameters.AddWithValue("comment", jobentity.Comment);
                command.Parameters.AddWithValue("timeStamp", Utility.GetSqLiteDateString(jobentity.TimeStamp));
                command.Parameters.AddWithValue("state", jobentity.State);
                command.Parameters.AddWithValue("json", jobentity.VersionInCompatibleFields);
                if (m_userCommentUserInfoColumnsExists)
                {
                    // A null AddedBy is stored as three empty strings, as in the history insert.
                    if (jobentity.AddedBy != null)
                    {
                        string userId = jobentity.AddedBy.UserId;
                        string firstName = jobentity.AddedBy.FirstName;
                        string lastName = jobentity.AddedBy.LastName;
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
        /// Returns a fresh factory comment filled from the row with the same
        /// ObjectUniqueIdentifier. That column is the primary key, so the loop runs at most once;
        /// with no row, the comment comes back unfilled.
        /// </summary>
        private IUserComment ReadUserComment(IUserComment jobentity)
        {
            if(!m_readColumnDetails)
            {
                HasUserInfoColumns();
            }

            IUserCommentInternal comment = (IUserCommentInternal)m_persistencyJobEntityFactory.CreateUserComment();

            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText = @"SELECT * FROM UserComment where ObjectUniqueIdentifier = :objectUniqueIdentifier";

                command.Parameters.AddWithValue("objectUniqueIdentifier", jobentity.ObjectUniqueIdentifier);

                using (var jobentityReader = command.ExecuteReader())
                {
                    while (jobentityReader.Read())
                    {
                        comment.ObjectUniqueIdentifier = (Guid)jobentityReader["ObjectUniqueIdentifier"];
                        // As in Read, a NULL PredefinedComment gives an empty string.
                        comment.PredefinedComment = jobentityReader.GetValueOrDefault<string>("PredefinedComment", string.Empty);
                        comment.Comment = jobentityReader.GetValueOrDefault<string>("Comment", string.Empty);
                        comment.TimeStamp = Utility.GetDateFromSqLiteString(jobentityReader["TimeStamp"].ToString());
                        comment.State = byte.Parse(jobentityReader["State"].ToString());
                        comment.IsDeleted = (bool)jobentityReader["IsDeleted"];
                        comment.VersionInCompatibleFields = jobentityReader.GetValueOrDefault<string>("Json", string.Empty);
                        if (m_userCommentUserInfoColumnsExists)
                        {
                            var addedBy = new UserBasicInformation();
                            addedBy.FirstName = jobentityReader.GetValueOrDefault<string>("FirstName", string.Empty);
                            addedBy.LastName = jobentityReader.GetValueOrDefault<string>("LastName", string.Empty);
                            addedBy.UserId = jobentityReader.GetValueOrDefault<string>("UserId", string.Empty);
                            comment.AddedBy = addedBy;
                        }
                    }
                }
            }

            return comment;
        }

        /// <summary>
        /// To check whether we have user info in usercomment table or not
        /// </summary>
        private void HasUserInfoColumns()
        {
            using (var command = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText = "PRAGMA table_info(UserComment)";
                using (var jobentityReader = command.ExecuteReader())
                {
                    int nameIndex = jobentityReader.GetOrdinal("Name");
                    bool userHasFirstNameColumn = false;
                    bool userHasLastNameColumn = false;
                    bool userHasUserIdColumn = false;
                    while (jobentityReader.Read())
                    {
                        // string.Equals is ordinal and case-sensitive, so only these exact
                        // spellings count.
                        if (jobentityReader.GetString(nameIndex).Equals("FirstName"))
                        {
                            userHasFirstNameColumn = true;
                        }

                        if (jobentityReader.GetString(nameIndex).Equals("LastName"))
                        {
                            userHasLastNameColumn = true;
                        }

                        if (jobentityReader.GetString(nameIndex).Equals("UserId"))
                        {
                            userHasUserIdColumn = true;
                        }
                    }

                    jobentityReader.Close();
                    // All three columns are required: a table with only FirstName and LastName
                    // counts as having none, and the 8-column SQL is used.
                    m_userCommentUserInfoColumnsExists = userHasFirstNameColumn && userHasLastNameColumn && userHasUserIdColumn;
                }
            }

            // Set after the check, so later calls reuse the cached result; this instance does not
            // look at the table again if it is altered afterwards.
            m_readColumnDetails = true;
        }
    }
}
