/*
 * Keeps the attachment files of a job in a SQLite table named AttachmentFile, one row per
 * attachment keyed by its unique identifier and linked to a parent entity through
 * DependentEntityGuid, and removes the matching file from the job's local attachments folder.
 * Updates first remove the file on disk and then write the row through PersistData, which saves
 * use too. Deletes either flag the row as deleted and dirty, or drop it. After a sync, stored
 * states are refreshed in one transaction and copied into the job's in-memory attachments, and
 * rows flagged deleted that are now synced are removed. AddTable creates the table every other
 * query relies on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlow.Persistency
{
    internal class AttachmentFilePersistencyHandler : IDependentJobEntityPersistencyHandler<IAttachmentFile>, IPersistencyHandler
    {
        private readonly ISQLiteConnectionAdapter m_sqliteConnectionAdapter;
        private readonly IPersistencyJobEntityFactory m_persistencyJobEntityFactory;
        /// <summary>
        /// The job whose identifier names the folder holding attachment files, and whose
        /// Attachments list receives refreshed sync states.
        /// </summary>
        private readonly IJob m_job;
        /// <summary>
        /// Root folder: each job has a subfolder named by its identifier, holding an attachments
        /// folder.
        /// </summary>
        private readonly string localPersistencyFolder;
        public AttachmentFilePersistencyHandler(ISQLiteConnectionAdapter sqliteConnectionAdapter, IPersistencyJobEntityFactory persistencyJobEntityFactory, IJob job, string localPersistencyFolder)
        {
            m_sqliteConnectionAdapter = sqliteConnectionAdapter;
            m_persistencyJobEntityFactory = persistencyJobEntityFactory;
            m_job = job;
            this.localPersistencyFolder = localPersistencyFolder;
        }

        #region table
        public bool AddTable()
        {
            using (var sqLiteCommandAdapter = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                // IsDeleted defaults to 0, and PersistData does not list that column, so every row
                // it inserts or replaces starts as not deleted.
                sqLiteCommandAdapter.CommandText = "CREATE TABLE AttachmentFile(DependentEntityGuid guid,ObjectUniqueIdentifier guid PRIMARY KEY,FileLogicalName TEXT,FileName TEXT,FileSize long,TimeStamp TEXT,State Byte,Json TEXT,IsDeleted BOOLEAN NOT NULL DEFAULT 0)";
                sqLiteCommandAdapter.ExecuteNonQuery();
            }

            // The result is always true; a failed statement does not show up here as false.
            return true;
        }
        #endregion

        #region IDependentJobEntityPersistencyHandler<IAttachmentFile> Members

        public bool UpdateJobEntity(ISynchroObject jobEntity, Guid dependentEntityUniqueId, bool keepHistory, out ISynchroObject historyEntity)
        {
            // No history copy is made; keepHistory is passed on, but PersistData does not read it.
            historyEntity = null;

            // The cast throws InvalidCastException when the entity does not implement
            // IAttachmentFile.
            return UpdateJobEntity((IAttachmentFile)jobEntity, dependentEntityUniqueId, keepHistory);
        }

        public bool UpdateJobEntity(IEnumerable<ISynchroObject> jobEntities, Guid dependentEntityUniqueId,
            bool keepHistory)
        {
            // Each element is cast to IAttachmentFile as the loop reaches it, so a wrong type
            // stops the loop with earlier items already written, as no transaction wraps them.
            foreach (IAttachmentFile attachmentFile in jobEntities)
            {
                // The file path uses this handler's job identifier, not dependentEntityUniqueId,
                // which only goes into the row.
                DeleteAttachmentFileFromPhysicalLocation(m_job.ObjectUniqueIdentifier.ToString(), attachmentFile.FileName);
                PersistData(attachmentFile, dependentEntityUniqueId, keepHistory);
            }

            return true;
        }

        public bool DeleteJobEntity(ISynchroObject jobEntity, bool keepWithFlag)
        {
            var attachmentFile = ((IAttachmentFile) jobEntity);
            using (var sqLiteCommandAdapter = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                // A flagged delete keeps the row so the deletion can still be synced; State gets
                // true so the row reads as changed.
                if (keepWithFlag)
                {
                    sqLiteCommandAdapter.CommandText =
                        "Update AttachmentFile set IsDeleted = @isDeleted, State = @isDirty where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                    sqLiteCommandAdapter.Parameters.AddWithValue<bool>("isDeleted", true);
                    sqLiteCommandAdapter.Parameters.AddWithValue<bool>("isDirty", true);
                }
                else
                {
                    sqLiteCommandAdapter.CommandText =
                        "delete from AttachmentFile where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                }

                // Both statements use this identifier, so it is bound once after the branch.
                sqLiteCommandAdapter.Parameters.AddWithValue<Guid>("objectUniqueIdentifier",
                                                                   attachmentFile.ObjectUniqueIdentifier);
                sqLiteCommandAdapter.ExecuteNonQuery();
                // The file on disk is removed in both branches, even when the row is only flagged.
                DeleteAttachmentFileFromPhysicalLocation(m_job.ObjectUniqueIdentifier.ToString(), attachmentFile.FileName);
            }

            return true;
        }

        public bool DeleteJobEntities(IEnumerable<ISynchroObject> jobEntities, bool keepWithFlag)
        {
            // Each entity is deleted with its own statement; a failure part way leaves earlier
            // deletes done.
            foreach (ISynchroObject attachmentFile in jobEntities)
            {
                DeleteJobEntity(attachmentFile, keepWithFlag);
            }

            return true;
        }

        public bool JobSyncedToServer(IJob job)
        {
            // A null or empty Attachments list is skipped and the call still returns true.
            if (job.Attachments != null && job.Attachments.Any())
            {
                EntitySyncedToServer(job.Attachments);
            }
            return true;
        }

        public void EntitySyncedToServer<T>(IEnumerable<T> changeEntities) where T : ISynchroObject
        {
            // Sync states are refreshed before the filter below runs, so it sees the updated
            // states.
            UpdateAllSyncStatus(changeEntities);
            // Where is deferred, so the filter is evaluated while DeleteJobEntities enumerates;
            // each entity must implement ISynchroObjectInternal or the cast throws.
            var synchroObjects = changeEntities.Where(entity => ((ISynchroObjectInternal)entity).IsDeleted && SyncObjectState.IsSynced(entity));
            // keepWithFlag is false here, so rows that were flagged deleted and are now synced are
            // dropped for good, with their files.
            DeleteJobEntities(synchroObjects.Cast<ISynchroObject>(), false);
        }

        /// <summary>
        /// Need to update sync status of all the modified entities after the sync is successfully done
        /// 
        /// </summary>
        /// <param name="synchroEntities"></param>
        private void UpdateAllSyncStatus<T>(IEnumerable<T> synchroEntities) where T : ISynchroObject
        {
            // Every entity's stored state is written inside this one transaction, and Commit runs
            // only once the whole loop has finished.
            using (var transaction = m_sqliteConnectionAdapter.BeginTransaction())
            {
                foreach (T synchroEntity in synchroEntities)
                {
                    // Reading and writing of the stored state are handed to the entity as
                    // ReadAttachmentFile and UpdateSyncStatus.
                    synchroEntity.UpdatePersistencySyncStatus(ReadAttachmentFile, UpdateSyncStatus);
                    // The lookup always searches m_job, even when JobSyncedToServer was given
                    // another job; null entries are skipped and an entity with no match is left
                    // alone.
                    var attachmentFile = m_job.Attachments.FirstOrDefault(x => x != null && x.ObjectUniqueIdentifier == synchroEntity.ObjectUniqueIdentifier);
                    if (attachmentFile != null)
                    {
                        attachmentFile.UpdateSyncStateFromSyncCopy(synchroEntity);
                    }
                }

                transaction.Commit();
            }
        }

        private IAttachmentFile ReadAttachmentFile(Guid id)
        {
            // The query already filters by id, so Find returns that row, or null when none exists.
            return ReadAttachments(id).Find(x => x.ObjectUniqueIdentifier == id);
        }

        /// <summary>
        /// Writes only the State column of one row; other columns and IsDeleted are left unchanged.
        /// </summary>
        private void UpdateSyncStatus(Guid objectUniqueIdentifier, byte syncState)
        {
            using (var sqLiteCommandAdapter = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                sqLiteCommandAdapter.CommandText =
                    "UPDATE AttachmentFile SET State=@syncState where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                sqLiteCommandAdapter.Parameters.AddWithValue<byte>("@syncState", syncState);
                sqLiteCommandAdapter.Parameters.AddWithValue<Guid>("@objectUniqueIdentifier", objectUniqueIdentifier);
                sqLiteCommandAdapter.ExecuteNonQuery();
            }
        }

        public List<IAttachmentFile> Read(Guid dependentEntityUniqueId)
        {
            List<IAttachmentFile> jobAttachment = new List<IAttachmentFile>();

            // Rows are not filtered on IsDeleted, so attachments flagged deleted are returned too.
            using (var sqLiteCommandAdapter = m_sqliteConnectionAdapter.CreateSQLiteCommand("SELECT* FROM AttachmentFile where DependentEntityGuid = :dependentEntityGuid"))
            {

                sqLiteCommandAdapter.Parameters.AddWithValue<Guid>("dependentEntityGuid", dependentEntityUniqueId);
                using (ISQLiteDataReaderAdapter reader = sqLiteCommandAdapter.ExecuteReader())
                {
                    while (reader.Read())
                    {

                        var attachmentFile = (IAttachmentFileInternal)m_persistencyJobEntityFactory.CreateAttachment();
                        attachmentFile.ObjectUniqueIdentifier = (Guid)(reader["ObjectUniqueIdentifier"]);
                        // Only FileLogicalName falls back on NULL; the other columns are cast
                        // directly, so a DBNull in FileName or Json throws InvalidCastException.
                        attachmentFile.FileLogicalName = reader.GetValueOrDefault("FileLogicalName", string.Empty);
                        attachmentFile.FileSize = (long)(reader["FileSize"]);
                        attachmentFile.FileName = (string)(reader["FileName"]);
                        // TimeStamp is stored as text written by Utility.GetSqLiteDateString and
                        // parsed back here.
                        attachmentFile.TimeStamp = (Utility.GetDateFromSqLiteString(reader["TimeStamp"].ToString()));
                        // State is read as text and parsed, so a stored value outside 0 to 255
                        // throws OverflowException.
                        attachmentFile.State = byte.Parse(reader["State"].ToString());
                        attachmentFile.IsDeleted = (bool)(reader["IsDeleted"]);
                        attachmentFile.VersionInCompatibleFields = (string) reader["Json"];
                        jobAttachment.Add(attachmentFile);
                    }
                }
            }

            return jobAttachment;
        }

        /// <summary>
        /// Builds test attachment files instead of plain attachments, carrying the parent
        /// identifier as TestId.
        /// </summary>
        private List<ITestAttachmentFile> ReadAttachments(Guid jobAttachmentID)
        {
            List<ITestAttachmentFile> testAttachmentFiles = new List<ITestAttachmentFile>();

            using (var sqLiteCommandAdapter = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                sqLiteCommandAdapter.CommandText =
                    "SELECT * FROM AttachmentFile where ObjectUniqueIdentifier = :objectUniqueIdentifier";
                sqLiteCommandAdapter.Parameters.AddWithValue<Guid>("objectUniqueIdentifier", jobAttachmentID);
                using (ISQLiteDataReaderAdapter reader = sqLiteCommandAdapter.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ITestAttachmentFileInternal testAttachmentFile =
                            (ITestAttachmentFileInternal)m_persistencyJobEntityFactory.CreateTestAttachmentFile();
                        testAttachmentFile.ObjectUniqueIdentifier = (Guid)(reader["ObjectUniqueIdentifier"]);
                        // A NULL logical name becomes an empty string, the same fallback Read gets
                        // from GetValueOrDefault.
                        testAttachmentFile.FileLogicalName = (string)(reader["FileLogicalName"] is DBNull ? string.Empty : reader["FileLogicalName"]);
                        testAttachmentFile.FileSize = (long)(reader["FileSize"]);
                        testAttachmentFile.FileName = (string)(reader["FileName"]);
                        testAttachmentFile.TimeStamp = (Utility.GetDateFromSqLiteString(reader["TimeStamp"].ToString()));
                        testAttachmentFile.State = byte.Parse(reader["State"].ToString());
                        testAttachmentFile.IsDeleted = (bool)(reader["IsDeleted"]);
                        // The parent identifier column becomes the TestId of the test attachment.
                        testAttachmentFile.TestId = (Guid)(reader["DependentEntityGuid"]);
                        testAttachmentFile.VersionInCompatibleFields = (string) reader["Json"];
                        testAttachmentFiles.Add(testAttachmentFile);
                    }
                }
            }

            return testAttachmentFiles;
        }

        /// <summary>
        /// Reads every row of the table, flagged or not, and pairs each attachment with its parent
        /// identifier from DependentEntityGuid.
        /// </summary>
        public List<DependentSyncEntity<IAttachmentFile>> ReadAll()
        {
            List<DependentSyncEntity<IAttachmentFile>> jobAttachment = new List<DependentSyncEntity<IAttachmentFile>>();

            using (var sqLiteCommandAdapter = m_sqliteConnectionAdapter.CreateSQLiteCommand("SELECT* FROM AttachmentFile"))
            {
                using (ISQLiteDataReaderAdapter reader = sqLiteCommandAdapter.ExecuteReader())
                {
                    while (reader.Read())
                    {

                        var attachmentFile = (IAttachmentFileInternal)m_persistencyJobEntityFactory.CreateAttachment();
                        attachmentFile.ObjectUniqueIdentifier = (Guid)(reader["ObjectUniqueIdentifier"]);
                        attachmentFile.FileLogicalName = reader.GetValueOrDefault("FileLogicalName", string.Empty);
                        attachmentFile.FileSize = (long)(reader["FileSize"]);
                        attachmentFile.FileName = (string)(reader["FileName"]);
                        attachmentFile.TimeStamp = (Utility.GetDateFromSqLiteString(reader["TimeStamp"].ToString()));
                        attachmentFile.State = byte.Parse(reader["State"].ToString());
                        attachmentFile.IsDeleted = (bool)(reader["IsDeleted"]);
                        var parentUniqueId = (Guid) (reader["DependentEntityGuid"]);
                        attachmentFile.VersionInCompatibleFields = (string) reader["Json"];
                        jobAttachment.Add(new DependentSyncEntity<IAttachmentFile>(parentUniqueId, attachmentFile));
                    }
                }
            }

            return jobAttachment;
        }

        #endregion

        public bool UpdateJobEntity(IAttachmentFile jobEntity, Guid dependentEntityUniqueId, bool keepHistory)
        {
            // Same order as the collection overload: the file on disk goes first, then the row is
            // written.
            DeleteAttachmentFileFromPhysicalLocation(m_job.ObjectUniqueIdentifier.ToString(), jobEntity.FileName);
            return PersistData(jobEntity, dependentEntityUniqueId, keepHistory);
        }

        /// <summary>
        /// Unlike UpdateJobEntity, saving leaves files on disk alone and only writes rows.
        /// </summary>
        public bool SaveJobEntity(IEnumerable<IAttachmentFile> jobEntity, Guid dependentEntityUniqueId, bool keepHistory)
        {
            foreach (var attachmentFile in jobEntity)
            {
                SaveJobEntity(attachmentFile, dependentEntityUniqueId, keepHistory);
            }

            return true;
        }

        public bool DeleteJobEntity(Guid dependentEntityUniqueId)
        {
            // Drops every row of that parent for good, with no flag; files on disk are not
            // touched.
            using (var sqLiteCommandAdapter = m_sqliteConnectionAdapter.CreateSQLiteCommand("delete from AttachmentFile where DependentEntityGuid = :dependentEntityGuid"))
            {
                sqLiteCommandAdapter.Parameters.AddWithValue<Guid>("dependentEntityGuid", dependentEntityUniqueId);
                sqLiteCommandAdapter.ExecuteNonQuery();
            }

            return true;
        }

        /// <summary>
        /// Kept apart from UpdateJobEntity so a save never removes the file on disk.
        /// </summary>
        private bool SaveJobEntity(IAttachmentFile jobEntity, Guid dependentEntityUniqueId, bool keepHistory)
        {
            return PersistData(jobEntity, dependentEntityUniqueId, keepHistory);
        }

        private bool PersistData(IAttachmentFile jobEntity, Guid dependentEntityUniqueId, bool keepHistory)
        {
            // Locking the entity serializes concurrent writes of the same object while its fields
            // are read into parameters; other entities are not blocked.
            lock (jobEntity)
            {
                using (var sqLiteCommandAdapter = m_sqliteConnectionAdapter.CreateSQLiteCommand())
                {
                    // A row with the same ObjectUniqueIdentifier is replaced whole, so a row
                    // flagged deleted turns back to IsDeleted 0 when saved again.
                    sqLiteCommandAdapter.CommandText = "INSERT OR REPLACE INTO AttachmentFile(DependentEntityGuid,ObjectUniqueIdentifier,FileLogicalName,FileName,FileSize,TimeStamp,State,Json) VALUES(:dependentEntityGuid,:objectUniqueIdentifier,:fileLogicalName,:fileName,:fileSize,:timeStamp,:state,:json)";
                    sqLiteCommandAdapter.Parameters.AddWithValue<Guid>("dependentEntityGuid",
                                                                       dependentEntityUniqueId);
                    sqLiteCommandAdapter.Parameters.AddWithValue<Guid>("objectUniqueIdentifier",
                                                                          jobEntity.ObjectUniqueIdentifier);
                    sqLiteCommandAdapter.Parameters.AddWithValue<string>("fileLogicalName",
                        jobEntity.FileLogicalName);
                    sqLiteCommandAdapter.Parameters.AddWithValue<string>("fileName",
                                                                          jobEntity.FileName);
                    sqLiteCommandAdapter.Parameters.AddWithValue<long>("fileSize",
                                                                          jobEntity.FileSize);
                    // Written as text through Utility.GetSqLiteDateString, the same format Read
                    // parses back.
                    sqLiteCommandAdapter.Parameters.AddWithValue<string>("timeStamp",
                                                                          Utility.GetSqLiteDateString(jobEntity.TimeStamp));
                    sqLiteCommandAdapter.Parameters.AddWithValue<byte>("state",
                                                                          jobEntity.State);
                    sqLiteCommandAdapter.Parameters.AddWithValue<string>("json",
                        jobEntity.VersionInCompatibleFields);
                    sqLiteCommandAdapter.ExecuteNonQuery();
                }
            }

            return true;
        }

        /// <summary>
        /// Path is localPersistencyFolder, then the job identifier, then
        /// CommonUtils.AttachmentsFolder, then the file name.
        /// </summary>
        private void DeleteAttachmentFileFromPhysicalLocation(string jobId, string attachmentFileName)
        {
            // A null or empty file name skips the whole removal.
            if (!string.IsNullOrEmpty(attachmentFileName))
            {
                // Any exception from path building or deletion is swallowed, so the database step
                // that follows still runs.
                try
                {
                    var jobFolderPath = Path.Combine(localPersistencyFolder, jobId);
                    var jobAttachmentFolderPath = Path.Combine(jobFolderPath, CommonUtils.AttachmentsFolder);
                    // A missing folder or file is not an error; nothing happens.
                    if (Directory.Exists(jobAttachmentFolderPath))
                    {
                        var filePath = Path.Combine(jobAttachmentFolderPath, attachmentFileName);
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }
                }
                catch
                {
                }
            }
        }
    }
}
