/*
 * Stores test attachment records in the SQLite AttachmentFile table and removes the matching files
 * kept on disk under the job's folder. Writes go through PersistData, an INSERT OR REPLACE, so a
 * row that clashes with an existing key is overwritten rather than added twice. UpdateJobEntity
 * first deletes the disk file when the stored row is older than the incoming entity. After an
 * upload, EntitySyncedToServer writes each entity's sync state to the database and to the matching
 * attachment inside the job held by this handler, then removes rows that are flagged deleted and
 * have reached Synced. The three readers map the same columns and differ in their filter and in
 * where they put the owning test's GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;
using System.IO;

namespace Ralsanex.TestFlow.Persistency
{
    class TestAttachmentFilePersistencyHandler : IDependentJobEntityPersistencyHandler<ITestAttachmentFile>
    {
        private readonly ISQLiteConnectionAdapter sqliteConnectionAdapter;
        private readonly IPersistencyJobEntityFactory persistencyJobEntityFactory;
        /// <summary>
        /// Root folder for attachment files; a file lives at root/job id/TestAttachmentsFolder/test
        /// id/file name.
        /// </summary>
        private readonly string localPersistencyFolder;
        /// <summary>
        /// Live job whose ObjectUniqueIdentifier names the disk folder and whose Tests receive sync
        /// state copied back after an upload.
        /// </summary>
        private readonly IJob job;

        public TestAttachmentFilePersistencyHandler(ISQLiteConnectionAdapter sqliteConnectionAdapter, IPersistencyJobEntityFactory persistencyJobEntityFactory, IJob job, string localPersistencyFolder)
        {
            this.sqliteConnectionAdapter = sqliteConnectionAdapter;
            this.persistencyJobEntityFactory = persistencyJobEntityFactory;
            this.job = job;
            this.localPersistencyFolder = localPersistencyFolder;
        }

        public List<ITestAttachmentFile> Read()
        {
            return null;
        }

        public bool UpdateJobEntity(ITestAttachmentFile jobEntity, bool keepHistory)
        {
            // keepHistory is not forwarded: false is passed, and the owning test comes from the
            // entity's own TestId.
            return UpdateJobEntity(jobEntity, jobEntity.TestId, false);
        }

        public bool SaveJobEntity(IEnumerable<ITestAttachmentFile> jobEntity, bool keepHistory)
        {
            // Unlike UpdateJobEntity, saving checks no timestamp and deletes no file on disk; each
            // row is linked to the entity's own TestId.
            foreach (var e in jobEntity)
            {
                PersistData(e, e.TestId);
            }
            return true;
        }

        public bool DeleteJobEntity(ITestAttachmentFile jobEntity, bool keepWithFlag)
        {
            // The cast selects the ISynchroObject overload; without it this call would resolve to
            // this same method and recurse.
            DeleteJobEntity((ISynchroObject)jobEntity, keepWithFlag);
            return true;
        }

        public bool AddTable()
        {
            return true;
        }

        public bool UpdateJobEntity(ISynchroObject jobEntity, Guid dependentEntityUniqueId, bool keepHistory, out ISynchroObject historyEntity)
        {

            // No history copy is made, so historyEntity is always null.
            historyEntity = null;

            return UpdateJobEntity((ITestAttachmentFile)jobEntity, dependentEntityUniqueId, keepHistory);
        }

        public bool UpdateJobEntity(IEnumerable<ISynchroObject> jobEntities, Guid dependentEntityUniqueId, bool keepHistory)
        {
            // The foreach casts each item, so an item that is not an ITestAttachmentFile throws
            // InvalidCastException before anything is written for it.
            foreach (ITestAttachmentFile entity in jobEntities)
            {
                IAttachmentFile ae = ReadAttachmentFile(entity.ObjectUniqueIdentifier);               
                // When the stored row is older, the file already on disk is deleted before the
                // newer record is written. The path is built from the incoming entity's TestId and
                // FileName.
                if (ae != null && ae.TimeStamp < entity.TimeStamp)
                    DeleteAttachmentFileFromPhysicalLocation(entity.TestId.ToString(), entity.FileName);
                PersistData(entity, dependentEntityUniqueId);
            }

            return true;
        }

        public bool DeleteJobEntity(ISynchroObject jobEntity, bool keepWithFlag)
        {
            ITestAttachmentFile af = (ITestAttachmentFile)jobEntity;
            using (ISQLiteCommandAdapter sqlCmd = sqliteConnectionAdapter.CreateSQLiteCommand())
            {

                // With keepWithFlag the row stays, marked IsDeleted and with State changed, so it
                // can still be sent to the server. Without it the row is removed outright.
                if (keepWithFlag)
                {
                    sqlCmd.CommandText = "Update AttachmentFile set IsDeleted = @isDeleted, State = @isDirty where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                    sqlCmd.Parameters.AddWithValue("isDeleted", true);
                    sqlCmd.Parameters.AddWithValue("isDirty", true);
                }
                else
                {
                    sqlCmd.CommandText = "delete from AttachmentFile where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                }
                sqlCmd.Parameters.AddWithValue("objectUniqueIdentifier", af.ObjectUniqueIdentifier);
                sqlCmd.ExecuteNonQuery();

                // The file on disk is deleted in both branches, including a soft delete.
                DeleteAttachmentFileFromPhysicalLocation(af.TestId.ToString(), af.FileName);

            }
            return true;
        }

        public bool DeleteJobEntities(IEnumerable<ISynchroObject> jobEntities, bool keepWithFlag)
        {

            foreach (var entity in jobEntities)
            {
                // keepWithFlag is passed on, so each entity is either flagged or removed.
                DeleteJobEntity(entity, keepWithFlag);
            }

            return true;
        }

        public bool JobSyncedToServer(IJob syncJob)
        {

            // A null or empty attachment list skips the sync update entirely.
            if (syncJob.Attachments != null && syncJob.Attachments.Any())
                EntitySyncedToServer(syncJob.Attachments);

            return true;
        }

        public void EntitySyncedToServer<T>(IEnumerable<T> changeEntities) where T : ISynchroObject
        {
            UpdateAllSyncStatus(changeEntities);

            // The query is lazy and runs only when DeleteJobEntities enumerates it, after
            // UpdateAllSyncStatus. It tests State and IsDeleted on the passed objects, not on the
            // database rows.
            var deletedEntities = changeEntities.Where(entity => ((ISynchroObjectInternal)entity).IsDeleted && entity.State == SyncObjectState.Synced);

            // false means a hard delete: rows that are synced and flagged deleted leave the table,
            // and their files are removed.
            DeleteJobEntities(deletedEntities.Cast<ISynchroObject>(), false);
        }

        private void UpdateAllSyncStatus<T>(IEnumerable<T> synchroEntities) where T : ISynchroObject
        {

            // All state writes for the batch run inside one transaction and are committed together
            // after the loop.
            using (ISQLiteTransactionAdapter transaction = this.sqliteConnectionAdapter.BeginTransaction())
            {
                foreach (T synchroEntity in synchroEntities)
                {
                    // For a sync copy, the stored row is read and its State is written only if its
                    // TimeStamp still equals the copy's. For example, if the copy has T1 but the
                    // row was saved again at T2 during the upload, the row keeps its state. A
                    // non-copy writes its State directly.
                    synchroEntity.UpdatePersistencySyncStatus(ReadAttachmentFile, UpdateSyncStatus);

                    // Finds the test in the live job that holds an attachment with this ID; null
                    // entries in AttachmentFiles are skipped.
                    ITest entityHavingAttachement = job.Tests.FirstOrDefault(x => x.AttachmentFiles.Any(c => c != null && c.ObjectUniqueIdentifier == synchroEntity.ObjectUniqueIdentifier));
                    if (entityHavingAttachement != null)
                    {
                        ITestAttachmentFile attachmentFileEntity = entityHavingAttachement.AttachmentFiles.FirstOrDefault(a => a != null && a.ObjectUniqueIdentifier == synchroEntity.ObjectUniqueIdentifier);
                        if (attachmentFileEntity != null)
                        {
                            // Copies the state into the in-memory attachment only if the
                            // timestamps match and synchroEntity is a sync copy; otherwise the
                            // object is left as it is.
                            attachmentFileEntity.UpdateSyncStateFromSyncCopy(synchroEntity);
                        }
                    }

                }
                transaction.Commit();
            }
        }

        private ITestAttachmentFile ReadAttachmentFile(Guid id)
        {

            // List.Find returns null when no row has this ID, which callers treat as "not stored
            // yet".
            return ReadAttachments(id).Find(x => x.ObjectUniqueIdentifier == id);

        }

        /// <summary>
        /// Changes only the State column of the row with the given ID; other columns are left
        /// alone.
        /// </summary>
        private void UpdateSyncStatus(Guid objectUniqueIdentifier, byte syncState)
        {
            using (ISQLiteCommandAdapter sqlCmd = sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                sqlCmd.CommandText = "UPDATE AttachmentFile SET State=@IsSynced where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                sqlCmd.Parameters.AddWithValue("@IsSynced", syncState);
                sqlCmd.Parameters.AddWithValue("@objectUniqueIdentifier", objectUniqueIdentifier);
                sqlCmd.ExecuteNonQuery();
            }
        }

        public List<ITestAttachmentFile> Read(Guid dependentEntityUniqueId)
        {
            List<ITestAttachmentFile> jobEntities = new List<ITestAttachmentFile>();
            // Returns every attachment row that belongs to one test; the list is empty when there
            // are none.
            using (var sqlCmd = sqliteConnectionAdapter.CreateSQLiteCommand("SELECT * FROM AttachmentFile where DependentEntityGuid = :dependentEntityGuid"))
            {
                sqlCmd.Parameters.AddWithValue("dependentEntityGuid", dependentEntityUniqueId);
                using (var dr = sqlCmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        ITestAttachmentFileInternal jobEntity = (ITestAttachmentFileInternal)persistencyJobEntityFactory.CreateTestAttachmentFile();
                        jobEntity.ObjectUniqueIdentifier = (Guid)dr["ObjectUniqueIdentifier"];
                        // A NULL FileLogicalName is read as an empty string; the other columns are
                        // cast directly and must not be NULL.
                        jobEntity.FileLogicalName = (dr["FileLogicalName"] is DBNull ? string.Empty : (string)dr["FileLogicalName"]);
                        jobEntity.FileSize = (long)dr["FileSize"];
                        jobEntity.FileName = (string)dr["FileName"];
                        // TimeStamp is stored as text and parsed back with the helper that pairs
                        // with GetSqLiteDateString in PersistData.
                        jobEntity.TimeStamp = Utility.GetDateFromSqLiteString(dr["TimeStamp"].ToString());
                        jobEntity.State = byte.Parse(dr["State"].ToString());
                        jobEntity.IsDeleted = (bool)dr["IsDeleted"];
                        jobEntity.VersionInCompatibleFields = (string)dr["Json"];
                        // TestId is taken from the argument rather than the DependentEntityGuid
                        // column, since the query already filters on it.
                        jobEntity.TestId = dependentEntityUniqueId;
                        jobEntities.Add(jobEntity);
                    }
                }
            }

            return jobEntities;
        }

        /// <summary>
        /// Filters by the attachment's own ID and takes TestId from the DependentEntityGuid column.
        /// </summary>
        private List<ITestAttachmentFile> ReadAttachments(Guid testAttachmentID)
        {
            List<ITestAttachmentFile> jobEntities = new List<ITestAttachmentFile>();
            using (ISQLiteCommandAdapter sqlCmd = sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                sqlCmd.CommandText = "SELECT * FROM AttachmentFile where ObjectUniqueIdentifier = :objectUniqueIdentifier";
                sqlCmd.Parameters.AddWithValue("objectUniqueIdentifier", testAttachmentID);
                using (var dr = sqlCmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        ITestAttachmentFileInternal jobEntity = (ITestAttachmentFileInternal)persistencyJobEntityFactory.CreateTestAttachmentFile();
                        jobEntity.ObjectUniqueIdentifier = (Guid)dr["ObjectUniqueIdentifier"];
                        jobEntity.FileLogicalName = (dr["FileLogicalName"] is DBNull ? string.Empty : (string)dr["FileLogicalName"]);
                        jobEntity.FileSize = (long)dr["FileSize"];
                        jobEntity.FileName = (string)dr["FileName"];
                        jobEntity.TimeStamp = Utility.GetDateFromSqLiteString(dr["TimeStamp"].ToString());
                        jobEntity.State = byte.Parse(dr["State"].ToString());
                        jobEntity.IsDeleted = (bool)dr["IsDeleted"];
                        jobEntity.TestId = (Guid)dr["DependentEntityGuid"];
                        jobEntity.VersionInCompatibleFields = (string)dr["Json"];
                        jobEntities.Add(jobEntity);
                    }
                }
            }

            return jobEntities;
        }

        public List<DependentSyncEntity<ITestAttachmentFile>> ReadAll()
        {
            List<DependentSyncEntity<ITestAttachmentFile>> jobEntities = new List<DependentSyncEntity<ITestAttachmentFile>>();
            using (var sqlCmd = sqliteConnectionAdapter.CreateSQLiteCommand("SELECT * FROM AttachmentFile"))
            {
                using (var dr = sqlCmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        ITestAttachmentFileInternal jobEntity = (ITestAttachmentFileInternal)persistencyJobEntityFactory.CreateTestAttachmentFile();
                        jobEntity.ObjectUniqueIdentifier = (Guid)dr["ObjectUniqueIdentifier"];
                        jobEntity.FileLogicalName = (dr["FileLogicalName"] is DBNull ? string.Empty : (string)dr["FileLogicalName"]);
                        jobEntity.FileSize = (long)dr["FileSize"];
                        jobEntity.FileName = (string)dr["FileName"];
                        jobEntity.TimeStamp = Utility.GetDateFromSqLiteString(dr["TimeStamp"].ToString());
                        jobEntity.State = byte.Parse(dr["State"].ToString());
                        jobEntity.IsDeleted = (bool)dr["IsDeleted"];
                        // ReadAll leaves TestId unset on the entity; the owning test's GUID is
                        // carried by the DependentSyncEntity wrapper instead.
                        Guid dependentEntityGuid = (Guid)dr["DependentEntityGuid"];
                        jobEntity.VersionInCompatibleFields = (string)dr["Json"];
                        jobEntities.Add(new DependentSyncEntity<ITestAttachmentFile>(dependentEntityGuid, jobEntity));
                    }
                }
            }

            return jobEntities;
        }

        public bool UpdateJobEntity(ITestAttachmentFile jobEntity, Guid dependentEntityUniqueId, bool keepHistory)
        {
            IAttachmentFile ae = ReadAttachmentFile(jobEntity.ObjectUniqueIdentifier);            
            // Same rule as the batch overload: a stored row with an older TimeStamp causes the old
            // file to be deleted before the new record replaces it. Equal or newer stored
            // timestamps leave the file in place.
            if (ae != null && ae.TimeStamp < jobEntity.TimeStamp)
                DeleteAttachmentFileFromPhysicalLocation(jobEntity.TestId.ToString(), jobEntity.FileName);

            return PersistData(jobEntity, dependentEntityUniqueId);
        }

        private bool PersistData(ITestAttachmentFile jobEntity, Guid dependentEntityUniqueId)
        {
            // Locks on the entity object, so two threads persisting the same instance write it one
            // after the other.
            lock (jobEntity)
            {
                using (ISQLiteCommandAdapter sqlCmd = sqliteConnectionAdapter.CreateSQLiteCommand())
                {

                    // The written columns do not include IsDeleted.
                    sqlCmd.CommandText = "INSERT OR REPLACE INTO AttachmentFile(DependentEntityGuid,ObjectUniqueIdentifier,FileLogicalName,FileName," +
                                            "FileSize,TimeStamp,State,Json) VALUES(:dependentEntityGuid,:objectUniqueIdentifier,:fileLogicalName,:fileName,:fileSize" +
                                            ",:timeStamp,:state,:json)";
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

        /// <summary>
        /// Removes every attachment row of one test in a single statement; files on disk are not
        /// touched here.
        /// </summary>
        public bool DeleteJobEntity(Guid dependentEntityUniqueId)
        {
            using (ISQLiteCommandAdapter sqlCmd = sqliteConnectionAdapter.CreateSQLiteCommand("delete from AttachmentFile where DependentEntityGuid = :dependentEntityGuid"))
            {
                sqlCmd.Parameters.AddWithValue("dependentEntityGuid", dependentEntityUniqueId);
                sqlCmd.ExecuteNonQuery();
            }
            return true;
        }

        /// <summary>
        /// All entities are linked to the given dependentEntityUniqueId, whatever their own TestId.
        /// </summary>
        public bool SaveJobEntity(IEnumerable<ITestAttachmentFile> jobEntity, Guid dependentEntityUniqueId, bool keepHistory)
        {
            foreach (var e in jobEntity)
            {
                SaveJobEntity(e, dependentEntityUniqueId);
            }
            return true;
        }

        private bool SaveJobEntity(ITestAttachmentFile jobEntity, Guid dependentEntityUniqueId)
        {
            return PersistData(jobEntity, dependentEntityUniqueId);
        }

        private void DeleteAttachmentFileFromPhysicalLocation(string testId, string attachmentFileName)
        {
            // An empty or null file name means there is nothing on disk to remove.
            if (!string.IsNullOrEmpty(attachmentFileName))
            {
                // Any exception from path building, the existence checks or File.Delete is caught
                // and ignored, so the calling delete or update still goes on and returns true.
                try
                {
                    // For example, with root R, job J, test T and file f, the path becomes
                    // R/J/TestAttachmentsFolder/T/f. A missing folder or file means nothing is
                    // deleted.
                    string attachmentsFolderPath = Path.Combine(System.IO.Path.Combine(localPersistencyFolder, job.ObjectUniqueIdentifier.ToString()), CommonUtils.TestAttachmentsFolder);
                    if (Directory.Exists(attachmentsFolderPath))
                    {
                        string testAttachmentPath = Path.Combine(Path.Combine(attachmentsFolderPath, testId), attachmentFileName);
                        if (File.Exists(testAttachmentPath))
                            File.Delete(testAttachmentPath);
                    }
                }
                catch { }
            }
        }
    }
}
