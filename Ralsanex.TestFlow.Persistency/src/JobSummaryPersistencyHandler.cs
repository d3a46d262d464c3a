/*
 * Keeps a one-row-per-job summary table in a local SQLite file inside the persistency folder and
 * reads it back as IJobSummary objects. Each public operation takes the static lock, opens the
 * shared connection adapter, often works inside a transaction, and closes the adapter in a finally
 * block; the private Persist/Update helpers assume that the connection is already open. Writes
 * take their data from the job bound through BindJob, so that call has to come before any save,
 * update or delete that reads m_job. General properties are delegated to a
 * GeneralPropertySummaryPersistencyHandler that uses the same connection adapter. Reads can add
 * missing columns to older files first, through EnsureDatabaseUpToDate.
 */
using Ralsanex.TestFlow.JobManager.Definitions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ralsanex.TestFlow.Persistency
{
    /// <summary>
    /// Handles local database calls to provide the functionality for persisting the job summary related data.
    /// </summary>
    internal class JobSummaryPersistencyHandler : IDisposable, IJobSummaryPersistencyHandler, IJobBinder
    {
        #region Native Database Data definition

        // Setting the database
        private const String cJobId = "JobId";
        private const String cCreatorApp = "CreatorApp";
        private const String cPass = "Pass";
        private const String cFail = "Fail";
        private const String cUnknown = "Unknown";
        private const String cUndone = "Undone";
        private const String cIsCommentsAvailable = "IsCommentsAvailable";
        private const String cIsAttachmentsAvailable = "IsAttachmentsAvailable";
        private const String cIsSynced = "IsSynced";
        private const String cJobCategory = "JobCategory";
        private const String cJobType = "JobType";
        private const String cIsDeleted = "isDeleted";
        private const String cLastUpdated = "LastUpdated";
        private const String cCreationDate = "CreationDate";
        private const String cUserComment = "UserComment";
        private const String cPreComment = "PreComment";

        /// <summary>
        /// Column definitions used only by CREATE TABLE; SQLite accepts any type name here and
        /// derives a type affinity from it, so names such as bool, string, byte, long or guid are
        /// stored without error.
        /// </summary>
        private const String dJobId = cJobId + " " + "guid PRIMARY KEY";
        private const String dCreatorApp = cCreatorApp + " " + "TEXT";
        private const String dPass = cPass + " " + "int";
        private const String dFail = cFail + " " + "int";
        private const String dUnknown = cUnknown + " " + "int";
        private const String dUndone = cUndone + " " + "int";
        private const String dIsCommentsAvailable = cIsCommentsAvailable + " " + "bool";
        private const String dIsAttachmentsAvailable = cIsAttachmentsAvailable + " " + "bool";
        private const String dIsSynced = cIsSynced + " " + "bool";
        private const String dJobCategory = cJobCategory + " " + "string";
        private const String dJobType = cJobType + " " + "byte";
        private const String dIsDeleted = cIsDeleted + " " + "bool";
        private const String dLastUpdated = cLastUpdated + " " + "long";
        private const String dCreationDate = cCreationDate + " " + "TEXT";
        private const String dUserComment = cUserComment + " " + "TEXT";
        private const String dPreComment = cPreComment + " " + "TEXT";

        /// <summary>
        /// The order of this array is the column order of a freshly created JobSummary table;
        /// isDeleted is part of it, unlike the insert list below.
        /// </summary>
        private static readonly string[] createAllColumns =
        {
            dJobId,
            dCreatorApp,
            dPass,
            dFail,
            dUnknown,
            dUndone,
            dIsCommentsAvailable,
            dIsAttachmentsAvailable,
            dIsSynced,
            dJobCategory,
            dJobType,
            dIsDeleted,
            dLastUpdated,
            dCreationDate,
            dUserComment,
            dPreComment
        };

        /// <summary>
        /// Column list for the INSERT OR REPLACE statement. isDeleted is not in it, so a replace,
        /// which removes the conflicting row and inserts a new one, does not carry over an earlier
        /// isDeleted value.
        /// </summary>
        private static readonly string[] updateAllColumns =
        {
            cJobId,
            cCreatorApp,
            cPass,
            cFail,
            cUnknown,
            cUndone,
            cIsCommentsAvailable,
            cIsAttachmentsAvailable,
            cIsSynced,
            cJobCategory,
            cJobType,
            cLastUpdated,
            cCreationDate,
            cUserComment,
            cPreComment
        };

        /// <summary>
        /// Format templates: {0} takes a column=:parameter list built by buildParamEqual and {1}
        /// takes the WHERE part or the VALUES list.
        /// </summary>
        private const String sqlFmtSelectWhere0 = "SELECT * FROM JobSummary where {0}";
        private const String sqlFmtUpdate0Where1 = "update JobSummary set {0} where {1}";
        private const String sqlFmtDeleteWhere0 = "delete from JobSummary where {0}";
        private const String sqlFmtInsert0Values1 = "INSERT OR REPLACE INTO JobSummary({0}) VALUES({1})";

        /// <summary>
        /// Yields "CREATE TABLE JobSummary(JobId guid PRIMARY KEY,CreatorApp TEXT,...,PreComment
        /// TEXT)" with all sixteen definitions joined by commas.
        /// </summary>
        private static readonly String sqlCreateTable =
            String.Format("CREATE TABLE JobSummary({0})", String.Join(",", createAllColumns));

        /// <summary>
        /// Yields "SELECT * FROM JobSummary where JobId=:JobId"; because JobId is the primary key,
        /// at most one row matches.
        /// </summary>
        private static readonly String sqlReadJobSummaryWhereJobId = String.Format(sqlFmtSelectWhere0, buildParamEqual(cJobId));

        /// <summary>
        /// Sets LastUpdated and IsSynced for one job; sqlUpdateSyncStatus further down is built
        /// from the same pieces and gives the same text.
        /// </summary>
        private static readonly String sqlUpdateSyncWhereJobId = String.Format(sqlFmtUpdate0Where1, buildParamEqual(cLastUpdated, cIsSynced), buildParamEqual(cJobId));

        /// <summary>
        /// Rewrites both availability flags, the first comment texts, LastUpdated and IsSynced in
        /// one statement, so PersistJobSummaryUserCommentData must supply all seven parameters.
        /// </summary>
        private static readonly String sqlUpdateUserComment = String.Format(sqlFmtUpdate0Where1,
            buildParamEqual(cIsCommentsAvailable, cIsAttachmentsAvailable, cLastUpdated, cIsSynced, cUserComment, cPreComment), buildParamEqual(cJobId));

        /// <summary>
        /// Attachment-only update; the comment columns are left as they are.
        /// </summary>
        private static readonly String sqlUpdateAttachment = String.Format(sqlFmtUpdate0Where1,
            buildParamEqual(cIsAttachmentsAvailable, cLastUpdated, cIsSynced), buildParamEqual(cJobId));

        /// <summary>
        /// Hard delete that removes the row, used when DeleteJobSummary is called with keepWithFlag
        /// false.
        /// </summary>
        private static readonly String sqlDeleteWhereJobId = String.Format(sqlFmtDeleteWhere0, buildParamEqual(cJobId));
        /// <summary>
        /// Soft delete that only sets the isDeleted column and leaves the rest of the row in place.
        /// </summary>
        private static readonly String sqlMarkDeletedWhereJobId = String.Format(sqlFmtUpdate0Where1, buildParamEqual(cIsDeleted), buildParamEqual(cJobId));

        /// <summary>
        /// Yields "INSERT OR REPLACE INTO JobSummary(JobId,CreatorApp,...,PreComment)
        /// VALUES(:JobId,:CreatorApp,...,:PreComment)", one named parameter for each of the fifteen
        /// listed columns.
        /// </summary>
        private static readonly String sqlPersistAll = String.Format(sqlFmtInsert0Values1,
            String.Join(",", updateAllColumns), String.Join(",", updateAllColumns.Select(x => ":" + x).ToArray()));

        private static readonly String sqlUpdateSyncStatus = String.Format(sqlFmtUpdate0Where1, buildParamEqual(cLastUpdated, cIsSynced), buildParamEqual(cJobId));

        /// <summary>
        /// Changes JobType only; LastUpdated and IsSynced are not touched, so a type change by
        /// itself is not picked up by GetUpdatedJobSummaries.
        /// </summary>
        private static readonly String sqlUpdateJobType = String.Format(sqlFmtUpdate0Where1, buildParamEqual(cJobType), buildParamEqual(cJobId));

        /// <summary>
        /// Category update that also stamps LastUpdated and IsSynced, used when the entity passed
        /// to UpdateJobEntity is the job itself.
        /// </summary>
        private static readonly String sqlUpdateJobCategory = String.Format(sqlFmtUpdate0Where1, buildParamEqual(cJobCategory, cLastUpdated, cIsSynced), buildParamEqual(cJobId));

        #endregion

        #region Fields

        /// <summary>
        /// Creates the empty IJobSummary instances that CreateJobSummary and GetDeletedJobSummaries
        /// fill in.
        /// </summary>
        private readonly IPersistencyJobEntityFactory m_persistencyJobEntityFactory; // The factory

        /// <summary>
        /// Receives the same connection adapter, so its work runs on the connection and inside the
        /// transaction that this class opened.
        /// </summary>
        private readonly GeneralPropertySummaryPersistencyHandler m_generalPropertiesPersistencyHandler; // Persistency handler for the general properties

        /// <summary>
        /// A single adapter per handler, opened at the start and closed at the end of each public
        /// operation rather than held open.
        /// </summary>
        private readonly ISQLiteConnectionAdapter m_sqliteConnectionAdapter; // The sqLite connection 
        /// <summary>
        /// Set only by BindJob; the save and update paths read the summary, comments, attachments,
        /// general properties and id from this job.
        /// </summary>
        private IJob m_job;
        /// <summary>
        /// Folder that holds the database file and one subfolder per job whose name is the job's
        /// Guid.
        /// </summary>
        private readonly String m_localPersistencyFolder;

        /// <summary>
        /// Static, so every instance of this handler in the process serializes its database work on
        /// one monitor. C# locks are re-entrant, so nested calls such as SaveJobSummary into
        /// UpdateJobSummarySyncStatus do not deadlock.
        /// </summary>
        private static Object m_lockObj = new Object();

        #endregion

        /// <summary>
        /// Create SQL string for encoding jobs parameter
        /// 
        /// IMPORTANT: THE USER OF THIS FUNCTION MUST SYNCHRONIZE THE PARAM NAMES WITH THE PARAM SQL STATEMENT
        /// 
        /// This generates the 
        ///   Job_id = :job_id
        /// Expression which can be copied to an SQL statement like in the example below:
        ///  The sqlite statement:
        ///  "V=:V,LastUpdated=:LastUpdated,DisplayValue=:DisplayValue,ExpireDate=:ExpireDate,ExpireTime=:ExpireTime where "+GeneralPropertySummaryPersistencyHandler.buildParamEqual("Job_Id")"+"="+"$Job_Id".
        ///  Connection's create command call
        /// </summary>
        /// <param name="paramName"></param>
        /// <returns></returns>
        private static String buildParamEqual(String paramName)
        {
            // "JobId" gives "JobId=:JobId"; the text after the colon is the name of the parameter
            // that the command must bind.
            return paramName + "=:" + paramName;
        }

        /// <summary>
        /// Create a comman seperated expression of ParamName=:ParamName for each entry of paramName IEnumerable
        /// </summary>
        /// <param name="paramName"></param>
        /// <returns></returns>
        private static String buildParamEqual(params String[] paramName)
        {
            // ("LastUpdated", "IsSynced") gives "LastUpdated=:LastUpdated,IsSynced=:IsSynced". A
            // call with one string resolves to the single-argument overload above.
            return String.Join(",", (paramName.Select(x => buildParamEqual(x))).ToArray());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JobSummaryPersistencyHandler"/> class.
        /// </summary>
        /// <param name="persistencyJobEntityFactory">The persistency job entity factory.</param>
        /// <param name="sqLiteDataFactory">The SQ lite data factory.</param>
        /// <param name="localPersistencyFolder"></param>
        public JobSummaryPersistencyHandler(IPersistencyJobEntityFactory persistencyJobEntityFactory,
            ISQLiteFactory sqLiteDataFactory, String localPersistencyFolder)
        {
            // Must be assigned before GetDatabasePath runs on the next line, because the path is
            // built from this field.
            m_localPersistencyFolder = localPersistencyFolder;
            // Building the path also creates the folder when it is missing, so the folder exists
            // from construction on.
            m_sqliteConnectionAdapter = sqLiteDataFactory.CreateConnection(GetDatabasePath());

            m_persistencyJobEntityFactory = persistencyJobEntityFactory;

            // Shares the adapter, so general-property reads and writes happen while this class
            // holds the connection open.
            m_generalPropertiesPersistencyHandler = new GeneralPropertySummaryPersistencyHandler(m_sqliteConnectionAdapter, persistencyJobEntityFactory);
        }

        /// <summary>
        /// Evaluated anew on every access: null when no job is bound, otherwise whatever the job's
        /// internal GetJobSummary returns.
        /// </summary>
        private IJobSummary JobSummary => m_job != null ? ((IJobInternal)m_job).GetJobSummary() : null;

        /// <summary>
        /// Creates the job summary database.
        /// </summary>
        public void CreateJobSummaryDatabase()
        {
            // Same static lock as every other database operation, so table creation cannot overlap
            // reads or writes from any instance.
            lock (m_lockObj)
            {
                // Only the presence of the file is checked; when the file exists, nothing is
                // created, even if its tables are missing.
                if (!ChkDatabaseExist())
                {
                    try
                    {
                        
                        m_sqliteConnectionAdapter.Open();

                        using (var dbCmd = m_sqliteConnectionAdapter.CreateSQLiteCommand(sqlCreateTable))
                        {
                            dbCmd.ExecuteNonQuery();
                        }

                        // The general-property tables are added after JobSummary, which is why
                        // CheckAllTableOfJobSummaryCreated treats the GeneralProperty table as
                        // proof that creation finished.
                        m_generalPropertiesPersistencyHandler.AddTable();
                    }
                    finally
                    {
                        // Runs whether or not CREATE TABLE succeeded; an exception still
                        // propagates to the caller after the close.
                        m_sqliteConnectionAdapter.Close();
                    }
                }
            }
        }


        /// <summary>
        /// Reads the job summary.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IJobSummary> ReadJobSummary()
        {
            // Returns an empty list instead of querying when the file or the GeneralProperty table
            // is missing.
            if (!CheckAllTableOfJobSummaryCreated())
            {
                return new List<IJobSummary>();
            }

            try
            {
                // Uses the variant that loads all general properties once and matches them in
                // memory, instead of running one query per row.
                return ReadJobSummary("SELECT * FROM JobSummary");
            }
            catch (Exception)
            {
                // Any failure while reading gives an empty list, so callers cannot tell a failed
                // read from an empty table.
                return new List<IJobSummary>();
            }
        }

        /// <summary>
        /// Reads the template summary.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IJobSummary> ReadTemplateSummary()
        {
            if (!CheckAllTableOfJobSummaryCreated())
            {
                return new List<IJobSummary>();
            }

            try
            {
                // Matches rows whose stored JobCategory text equals 'Template', the same text that
                // CreateJobSummary parses back into JobCategory.
                return ReadJobSummary("SELECT * FROM JobSummary where JobCategory = 'Template'");
            }
            catch (Exception)
            {
                return new List<IJobSummary>();
            }
        }

        /// <summary>
        /// Reads the job summary.
        /// </summary>
        /// <param name="skipJobs">The skip jobs.</param>
        /// <param name="lastUpdated">Job updated after lastUpdated</param>
        /// <returns></returns>
        public IEnumerable<IJobSummary> ReadJobSummary(IList<Guid> skipJobs, long lastUpdated)
        {
            // Builds a change set against the caller's known job ids (skipJobs) and a LastUpdated
            // tick value that the caller already has.
            var jSummaryList = new List<IJobSummary>();

            if (!CheckAllTableOfJobSummaryCreated())
            {
                return jSummaryList;
            }

            try
            {
                // Added jobs have a folder on disk but are not in skipJobs. Example: skipJobs
                // {A,B} with folders {A,C} gives C as added.
                jSummaryList.AddRange(GetAddedJobSummaries(skipJobs));

                // Deleted jobs are in skipJobs but have no folder; with the example above this
                // gives B.
                jSummaryList.AddRange(GetDeletedJobSummaries(skipJobs));

                // Updated jobs are rows with LastUpdated later than the given value. The three
                // lists are appended in this order without merging, so one job can appear in more
                // than one of them.
                jSummaryList.AddRange(GetUpdatedJobSummaries(lastUpdated));

                return jSummaryList;
            }
            catch (Exception)
            {
                // A failure in any of the three steps drops the partial results and returns an
                // empty list.
                return new List<IJobSummary>();
            }
        }

        /// <summary>
        /// Gets the updated job summaries.
        /// </summary>
        /// <param name="lastUpdated">The last updated.</param>
        /// <returns></returns>
        private List<IJobSummary> GetUpdatedJobSummaries(long lastUpdated)
        {
            var jSummaryList = new List<IJobSummary>();

            // Zero stands for no earlier read, so nothing is reported as updated; the added list
            // covers the initial state.
            if (lastUpdated == 0)
            {
                return jSummaryList;
            }

            // The value is a long, formatted straight into the SQL text. It is compared with the
            // DateTime.UtcNow.Ticks values (100-nanosecond units) that the writers store in
            // LastUpdated.
            String sqlQuery = String.Format("SELECT * FROM JobSummary where {0} > {1}", cLastUpdated, lastUpdated);

            return ReadJobSummarySkipGeneralPropertiesReadAll(sqlQuery).Select(js =>
            {
                // The state is set on each summary as it is materialized by ToList; the general
                // properties are loaded per row in the reader.
                js.JobSummaryState = JobSummaryState.JobUpdated;
                return js;
            }).ToList();
        }

        /// <summary>
        /// Gets the deleted job summaries.
        /// </summary>
        /// <param name="skipJobs">The skip jobs.</param>
        /// <returns></returns>
        private List<IJobSummary> GetDeletedJobSummaries(IList<Guid> skipJobs)
        {
            var jSummaryList = new List<IJobSummary>();

            // Only folder names that parse as a Guid count, and other folders are skipped;
            // Path.GetFileNameWithoutExtension removes any text after the last dot.
            List<Guid> addedDirs =
                (Directory.GetDirectories(m_localPersistencyFolder)).Select(
                    p => Guid.TryParse(Path.GetFileNameWithoutExtension(p), out Guid dirGuid) ? (Guid?)dirGuid : null)
                    .Where(g => g.HasValue).Select(g => g.Value).ToList();

            // Ids the caller knows that no longer have a folder. Only JobId and the JobDeleted
            // state are filled in, with no database read.
            List<Guid> deletedJobs = skipJobs.Except(addedDirs).ToList();

            foreach (Guid deletedJobDir in deletedJobs)
            {
                IJobSummary jobSummary = m_persistencyJobEntityFactory.CreateJobSummary();
                jobSummary.JobId = deletedJobDir;
                jobSummary.JobSummaryState = JobSummaryState.JobDeleted;

                jSummaryList.Add(jobSummary);
            }
            return jSummaryList;
        }

        /// <summary>
        /// Gets the added job summaries.
        /// </summary>
        /// <param name="skipJobs">The skip jobs.</param>
        /// <returns></returns>
        private List<IJobSummary> GetAddedJobSummaries(IList<Guid> skipJobs)
        {
            var jSummaryList = new List<IJobSummary>();

            // All jobs which are there in file system and not listed in skip job list are considered as new jobs
            List<string> availableDirectories = Directory.GetDirectories(m_localPersistencyFolder).ToList();
            // The same folder scan as in GetDeletedJobSummaries, but with new Guid(...) in a try
            // block so that non-Guid folder names are skipped through the exception.
            var availableJobs = new List<Guid>();
            foreach (string jobDirectory in availableDirectories)
            {
                try
                {
                    availableJobs.Add(new Guid(Path.GetFileNameWithoutExtension(jobDirectory)));
                }
                catch (Exception)
                {
                    // Continue with next
                }
            }

            // No job folders at all means there is nothing to add, whatever skipJobs contains.
            if (availableJobs.Count <= 0)
            {
                return jSummaryList;
            }

            // Folder ids the caller does not know yet; duplicates in availableJobs are removed by
            // Except.
            var newJobs = availableJobs.Except(skipJobs).ToList();

            foreach (Guid newJobDirName in newJobs)
            {
                // Opens and closes the connection once for each new job; a folder without a
                // matching row returns null and is left out.
                IJobSummary jobSummary = ReadJobSummary(newJobDirName);

                if (jobSummary != null)
                {
                    jobSummary.JobSummaryState = JobSummaryState.JobAdded;
                    jSummaryList.Add(jobSummary);
                }
            }
            return jSummaryList;
        }

      
        

        /// <summary>
        /// Read Summary item of an existing local job 
        /// </summary>
        /// <param name="jobId">The job id.</param>
        /// <returns></returns>
        private IJobSummary ReadJobSummary(Guid jobId)
        {
            // Re-enters the static lock when called from a method that already holds it.
            lock (m_lockObj)
            {
                IJobSummary jsPersisted = null;
                using (var dbCmd = m_sqliteConnectionAdapter.CreateSQLiteCommand())
                {
                    dbCmd.CommandText = sqlReadJobSummaryWhereJobId;
                    // Bound to :JobId in sqlReadJobSummaryWhereJobId; the parameter name is given
                    // without the colon.
                    dbCmd.Parameters.AddWithValue(cJobId, jobId);

                    try
                    {
                        m_sqliteConnectionAdapter.Open();
                        // Needs the open connection, so it comes after Open; it may add missing
                        // columns before the SELECT * reads them.
                        EnsureDatabaseUpToDate();

                        using (var dbReader = dbCmd.ExecuteReader())
                        {
                            while (dbReader.Read())
                            {
                                IJobSummary jobSummary = CreateJobSummary(dbReader);
                                // General properties are read per job here, while the connection
                                // is still open and inside the same lock.
                                jobSummary.GeneralProperties = m_generalPropertiesPersistencyHandler.Read(jobSummary.JobId);
                                jsPersisted = jobSummary;
                            }

                            dbReader.Close();
                        }
                    }
                    finally
                    {
                        m_sqliteConnectionAdapter.Close();
                    }
                }
                // Null when no row matched the id; GetAddedJobSummaries relies on this to skip
                // such folders.
                return jsPersisted;
            }
        }


        /// <summary>
        /// Save/Update a job summary data to database
        /// </summary>
        public bool SaveJobSummary()
        {
            // False only when no job is bound or the job returns no summary; true is returned
            // below even when nothing was written.
            if (JobSummary == null) return false;

            // A job without general properties is not saved, and the method still returns true.
            if (m_job.GeneralProperties != null && m_job.GeneralProperties.Any())
            {
                lock (m_lockObj)
                {
                    // Copies the job's current type into the summary so that PersistJobSummaryData
                    // writes it with the other columns.
                    JobSummary.JobType = m_job.JobType;

                    try
                    {
                        m_sqliteConnectionAdapter.Open();

                        // SQLite C#
                        using (var t = m_sqliteConnectionAdapter.BeginTransaction())
                        {
                            // INSERT OR REPLACE writes the whole row; it runs in the same
                            // transaction as the general properties, so both are committed
                            // together or not at all.
                            PersistJobSummaryData();

                            // Job is new so this call should create a new entry in the DB except it already exists.
                            m_generalPropertiesPersistencyHandler.SaveJobEntity(JobSummary.GeneralProperties, m_job.ObjectUniqueIdentifier, false);

                            t.Commit();
                        }
                    }
                    finally
                    {
                        m_sqliteConnectionAdapter.Close();
                    }

                    // Runs after the connection was closed and opens it again in a separate
                    // transaction, setting IsSynced to the job's overall sync flag.
                    UpdateJobSummarySyncStatus(m_job);
                }
            }

            return true;
        }

        /// <summary>
        /// Update the job summary table entry for dirty state
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public bool UpdateJobSummarySyncStatus(IJob job)
        {
            // The IsSynced value comes from the job as a whole, not from a single entity.
            return UpdateJobSummarySyncStatus(((IJobInternal)job).IsJobSynced);
        }

        /// <summary>
        /// Update job type
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public bool UpdateJobSummaryJobType(IJob job)
        {
            // Delegates to the private overload, which writes only JobType for the bound job.
            return UpdateJobSummaryJobType(job.JobType);
        }

       

        /// <summary>
        /// Updates the Job Entities
        /// 
        /// In case of General properties used to update generalproperties and update lastupdate of JobSummary
        /// 
        /// When nothing exist, it creates
        /// </summary>
        /// <param name="jobEntity"></param>
        /// <returns></returns>
        public bool UpdateJobEntity(ISynchroObject jobEntity)
        {
            // One transaction per entity; the branch is chosen by the entity's runtime type, in
            // the order written, so the first matching interface wins.
            lock (m_lockObj)
            {
                try
                {
                    m_sqliteConnectionAdapter.Open();

                    // SQLite C#
                    using (var t = m_sqliteConnectionAdapter.BeginTransaction())
                    {
                        // A test change recomputes the whole summary row from the job through
                        // INSERT OR REPLACE.
                        if (jobEntity is ITest)
                        {
                            PersistJobSummaryData();
                        }
                        else if (jobEntity is IUserComment)
                        {
                            // For comments and attachments the stored flags are rebuilt from the
                            // job's current collections; the passed entity is used only for its
                            // sync state.
                            PersistJobSummaryUserCommentData(SyncObjectState.IsSynced(jobEntity));
                        }
                        else if (jobEntity is IAttachmentFile)
                        {
                            PersistJobSummaryAttachmentData(SyncObjectState.IsSynced(jobEntity));
                        }
                        else if (jobEntity is IJob)
                        {
                            UpdateJobCategory(SyncObjectState.IsSynced(jobEntity));
                        }
                        else
                        {
                            // Every type not handled above reaches this branch, including types
                            // that are neither IGeneralProperty nor IAssignee; all of them at
                            // least stamp LastUpdated and IsSynced below.
                            if (jobEntity is IGeneralProperty)
                            {
                                m_generalPropertiesPersistencyHandler.UpdateJobEntity(jobEntity, m_job.ObjectUniqueIdentifier, false, out _);
                            }
                            else if (jobEntity is IAssignee)
                            // We have to update the Operator in the JobSummary if we have an IAssignee which has set the Operator property. Otherwise the Operator will be empty there
                            {
                                UpdateGeneralPropertyInSummary(jobEntity);
                            }

                            // The IsSynced written here is the entity's own state; the call after
                            // the transaction replaces it with the job-level flag.
                            UpdateJobSummary(m_job.ObjectUniqueIdentifier, SyncObjectState.IsSynced(jobEntity));
                        }

                        t.Commit();
                    }
                }
                finally 
                {
                    m_sqliteConnectionAdapter.Close();
                }
            }

            // Outside the first lock block but takes the lock itself; the final IsSynced in the
            // row is therefore always the job's IsJobSynced.
            UpdateJobSummarySyncStatus(m_job);

            return true;
        }

        public bool UpdateJobEntity<T>(IEnumerable<T> jobEntities) where T : ISynchroObject
        {
            // An empty sequence writes nothing, skips the sync status update and returns false.
            if(jobEntities.Any())
            {
                lock (m_lockObj)
                {
                    try
                    {
                        m_sqliteConnectionAdapter.Open();

                        // SQLite C#
                        using (var t = m_sqliteConnectionAdapter.BeginTransaction())
                        {
                            // Note: One observable list is passed so the type of the elements can be checked by the global first element
                            if (jobEntities.ElementAt(0) is ITest)
                            {
                                // The type of the first element decides the branch for the whole
                                // sequence; a sequence of tests re-persists the summary once, not
                                // once per element.
                                PersistJobSummaryData();
                            }
                            else if (jobEntities.ElementAt(0) is IUserComment)
                            {
                                var jobEntity = jobEntities.FirstOrDefault();
                                if (jobEntity != null)
                                {
                                    PersistJobSummaryUserCommentData(SyncObjectState.IsSynced(jobEntity));
                                }
                            }
                            else if (jobEntities.ElementAt(0) is IAttachmentFile)
                            {
                                var jobEntity = jobEntities.FirstOrDefault();
                                if (jobEntity != null)
                                {
                                    // For attachments the sync state is tested with
                                    // State.Equals(Synced) on the first element only.
                                    PersistJobSummaryAttachmentData(jobEntity.State.Equals(SyncObjectState.Synced));
                                }
                            }
                            else if (jobEntities.ElementAt(0) is IGeneralProperty)
                            {
                                foreach (ISynchroObject jobEntity in jobEntities)
                                {
                                    m_generalPropertiesPersistencyHandler.UpdateJobEntity(jobEntity, m_job.ObjectUniqueIdentifier, false, out _);
                                }
                                // The summary counts as synced only when no element is dirty.
                                // Example: three properties, one of them dirty, gives Any(...)
                                // true and so IsSynced false.
                                UpdateJobSummary(m_job.ObjectUniqueIdentifier, !jobEntities.Any(jobEntity => SyncObjectState.IsDirty(jobEntity)));
                            }
                            // We have to update the Operator in the JobSummary if we have an IAssignee which has set the Operator property. Otherwise the Operator will be empty there
                            else if (jobEntities.ElementAt(0) is IAssignee)
                            {
                                // Assignees update the operator general property of the summary
                                // but, unlike general properties, do not stamp LastUpdated here.
                                foreach (ISynchroObject jobEntity in jobEntities)
                                {
                                    UpdateGeneralPropertyInSummary(jobEntity);
                                }
                            }
                            t.Commit();
                        }
                    }
                    finally
                    {
                        m_sqliteConnectionAdapter.Close();
                    }
                }
                // As in the single-entity version, the job-level sync flag is written last in its
                // own transaction.
                UpdateJobSummarySyncStatus(m_job);
                return true;
            }
            // Reached only for an empty sequence.
            return false;
        }



        /// <summary>
        /// Update lastUpdateTime and isSynced flag to job summary table. Select the job from table using <jobid>
        /// </summary>
        /// 
        /// IMPORTANT: THE CALLER MUST HAVE OPEN THE CONNECTION BEFORE CALL
        /// 
        /// <param name="jobId">JobID of the job used in search</param>
        /// <param name="isSynced">Change in the job entity caused the update</param>
        /// <returns></returns>
        private void UpdateJobSummary(Guid jobId, Boolean isSynced)
        {
            // SQLite C#

            using (var dbCmd = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                // Requires the open connection and, from its callers, the surrounding transaction;
                // this method neither opens nor commits.
                dbCmd.CommandText = sqlUpdateSyncWhereJobId;
                dbCmd.Parameters.AddWithValue(cJobId, jobId);
                dbCmd.Parameters.AddWithValue(cIsSynced, isSynced);
                // Ticks count 100-nanosecond intervals from 0001-01-01 UTC, the unit
                // GetUpdatedJobSummaries compares against.
                dbCmd.Parameters.AddWithValue(cLastUpdated, DateTime.UtcNow.Ticks);

                dbCmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Deletes the job entity.
        /// 
        /// If the entity is a job summary, then the internals of the summary storage are handled by this function itself
        /// </summary>
        /// <param name="jobEntity">The job entity.</param>
        /// <param name="keepWithFlag"></param>
        /// <returns></returns>
        public bool DeleteJobEntity(ISynchroObject jobEntity, Boolean keepWithFlag)
        {
            // All branches share one transaction; entity types not listed below commit an empty
            // transaction and still return true.
            lock (m_lockObj)
            {
                try
                {
                    m_sqliteConnectionAdapter.Open();

                    // SQLite C#
                    using (var t = m_sqliteConnectionAdapter.BeginTransaction())
                    {
                        // Removing a test is handled by rewriting the whole row from the job's
                        // current summary.
                        if (jobEntity is ITest)
                        {
                            PersistJobSummaryData();
                        }
                        else if (jobEntity is IUserComment)
                        {
                            // The comment columns are recomputed from the job's remaining
                            // comments, so deleting the first comment moves the next one into the
                            // summary.
                            DeleteUserCommentSummary(SyncObjectState.IsSynced(jobEntity));
                        }
                        else if (jobEntity is IAttachmentFile)
                        {
                            // Like the generic update path, the attachment sync state is taken
                            // from State.Equals(Synced).
                            DeleteAttachmentSummary(jobEntity.State.Equals(SyncObjectState.Synced));
                        }
                        else if (jobEntity is IGeneralProperty)
                        {
                            // keepWithFlag is passed on so that the general-property handler
                            // decides between soft and hard delete.
                            m_generalPropertiesPersistencyHandler.DeleteJobEntity(jobEntity, keepWithFlag);

                            UpdateJobSummary(m_job.ObjectUniqueIdentifier, SyncObjectState.IsSynced(jobEntity));
                        }

                        t.Commit();
                    }
                }
                finally
                {
                    m_sqliteConnectionAdapter.Close();
                }
            }

            // Unlike UpdateJobEntity, no job-level sync status update follows a delete.
            return true;
        }

        public void DeleteJobEntity<T>(IEnumerable<T> jobEntities, Boolean keepWithFlag) where T:ISynchroObject
        {
            // Each element gets its own lock, connection open/close and transaction, so a failure
            // partway leaves the earlier deletes committed.
            foreach (T isyncable in jobEntities)
            {
                DeleteJobEntity(isyncable, keepWithFlag);
            }
        }

        /// <summary>
        /// Deletes the user comment summary.
        /// </summary>
        /// <param name="isSync"></param>
        private void DeleteUserCommentSummary(bool isSync)
        {
            // Deleting needs no SQL of its own; rewriting the flags and texts from the job's
            // current comments gives the state after the delete.
            PersistJobSummaryUserCommentData(isSync);
        }

        /// <summary>
        /// Deletes the attachment summary.
        /// </summary>
        /// <param name="isSync"></param>
        private void DeleteAttachmentSummary(bool isSync)
        {
            // Same approach as for comments: the attachment flag is recomputed from the job's
            // remaining attachments.
            PersistJobSummaryAttachmentData(isSync);

        }

        /// <summary>
        /// Persists the job summary user comment data.
        /// </summary>
        private void PersistJobSummaryUserCommentData(Boolean isSynced)
        {
            // SQLite C#
            using (var dbCmd = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                // Defaults used when no job is bound or the job has no comments: both flags false
                // and both texts written as NULL.
                var isCommentsAvailable = false;
                var isAttachmentAvailable = false;
                string userComment = null;
                string preComment = null;
                if (m_job != null)
                {
                    // Only the first comment is stored in the summary. With no comments, the
                    // comment flag is written as false.
                    isAttachmentAvailable = m_job.Attachments.Any();
                    // The attachment flag is refreshed as well, because sqlUpdateUserComment
                    // always sets both availability columns.
                    if (m_job.Comments.Any())
                    {
                        IUserComment firstComment = m_job.Comments.FirstOrDefault();
                        userComment = firstComment.Comment;
                        preComment = firstComment.PredefinedComment;
                        // Example: Comment "" with PredefinedComment "Rework" gives true; Comment
                        // "" with PredefinedComment null gives false.
                        isCommentsAvailable = !firstComment.Comment.Equals(string.Empty) || !string.IsNullOrEmpty(firstComment.PredefinedComment);
                    }
                }
                
                dbCmd.CommandText = sqlUpdateUserComment;
                dbCmd.Parameters.AddWithValue(cIsCommentsAvailable, isCommentsAvailable);
                dbCmd.Parameters.AddWithValue(cIsAttachmentsAvailable, isAttachmentAvailable);
                dbCmd.Parameters.AddWithValue(cUserComment, userComment);
                dbCmd.Parameters.AddWithValue(cPreComment, preComment);
                dbCmd.Parameters.AddWithValue(cIsSynced, isSynced);
                dbCmd.Parameters.AddWithValue(cLastUpdated, DateTime.UtcNow.Ticks);
                // The job id comes from m_job, so the row written is the bound job's, whatever
                // entity triggered the call.
                dbCmd.Parameters.AddWithValue(cJobId, m_job.ObjectUniqueIdentifier);

                dbCmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Persists the job summary attachment data.
        /// </summary>
        private void PersistJobSummaryAttachmentData(Boolean isSynced)
        {
            // Without a bound job nothing is written.
            if (m_job == null) return;
            // SQLite C#
            using (var dbCmd = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                var isAttachmentAvailable = false;
                if (m_job.Attachments.Any())
                {
                    // Gives the same value as the if condition, so the flag equals
                    // Attachments.Any().
                    isAttachmentAvailable = m_job.Attachments.Any();
                }

                dbCmd.CommandText = sqlUpdateAttachment;
                dbCmd.Parameters.AddWithValue(cIsAttachmentsAvailable, isAttachmentAvailable);

                dbCmd.Parameters.AddWithValue(cIsSynced, isSynced);
                dbCmd.Parameters.AddWithValue(cLastUpdated, DateTime.UtcNow.Ticks);
                dbCmd.Parameters.AddWithValue(cJobId, m_job.ObjectUniqueIdentifier);

                dbCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes the job summary, including GeneralProperties
        /// </summary>
        /// <param name="jobId">The job id.</param>
        /// <param name="keepWithFlag">if set to <c>true</c> [IsDeleted flag is set, else is removed completly from db.</param>
        /// <returns></returns>
        public bool DeleteJobSummary(Guid jobId, bool keepWithFlag)
        {
            lock (m_lockObj)
            {
                try
                {
                    m_sqliteConnectionAdapter.Open();

                    // SQLite C#
                    using (var t = m_sqliteConnectionAdapter.BeginTransaction())
                    {
                        using (var dbCmd = m_sqliteConnectionAdapter.CreateSQLiteCommand())
                        {
                            // Hard delete: the row goes, and the general properties are deleted
                            // below in the same transaction.
                            if (!keepWithFlag)
                            {
                                dbCmd.CommandText = sqlDeleteWhereJobId;
                            }
                            else
                            {
                                // Soft delete: only isDeleted becomes true; CreateJobSummary reads
                                // this flag back, and the general properties stay.
                                dbCmd.CommandText = sqlMarkDeletedWhereJobId;
                                dbCmd.Parameters.AddWithValue(cIsDeleted, true);
                            }
                            dbCmd.Parameters.AddWithValue(cJobId, jobId);
                            dbCmd.ExecuteNonQuery();
                        }

                        // General properties are removed only together with the row, so a
                        // soft-deleted job keeps them.
                        if (!keepWithFlag)
                        {
                            m_generalPropertiesPersistencyHandler.DeleteJobEntity(jobId);
                        }

                        t.Commit();
                    }
                }
                finally
                {
                    m_sqliteConnectionAdapter.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// Binds the job.
        /// This function must be called before a job instance is constructed.
        /// </summary>
        /// <param name="job">The job.</param>
        public void BindJob(IJob job)
        {
            // Replaces any earlier binding; all later writes use this job's id and data.
            m_job = job;
        }

        public void Dispose()
        {
            // The adapter is disposed only when it reports an active connection.
            if (m_sqliteConnectionAdapter.IsSQLiteConnectionActive())
            {
                m_sqliteConnectionAdapter.Dispose();
            }
        }

        // The multiple read functions need reading of the job summaries in many usages. So this jumps over the general properties
        private List<IJobSummary> ReadJobSummarySkipGeneralPropertiesReadAll(String sqlQuery)
        {
            // Reads rows and general properties one query per row; used by GetUpdatedJobSummaries.
            lock (m_lockObj)
            {
                var jSummaryList = new List<IJobSummary>();

                // Opened before the try block; EnsureDatabaseUpToDate needs the open connection to
                // read and alter the schema.
                m_sqliteConnectionAdapter.Open();
                EnsureDatabaseUpToDate();

                // SQLite C#
                using (var dbCmd = m_sqliteConnectionAdapter.CreateSQLiteCommand(sqlQuery))
                {
                    try
                    {
                        using (var dbReader = dbCmd.ExecuteReader())
                        {
                            while (dbReader.Read())
                            {
                                IJobSummary jSummary = CreateJobSummary(dbReader);
                                // One general-property query per row, issued while the reader is
                                // still open on the same connection.
                                jSummary.GeneralProperties = m_generalPropertiesPersistencyHandler.Read(jSummary.JobId);
                                jSummaryList.Add(jSummary);
                            }

                            dbReader.Close();
                        }
                    }
                    catch (Exception)
                    {
                        // A read error gives an empty list instead of the rows read so far; the
                        // finally block still closes the connection.
                        return new List<IJobSummary>();
                    }
                    finally
                    {
                        m_sqliteConnectionAdapter.Close();
                    }
                }

                return jSummaryList;
            }
        }

        // Basic version of multiple read job summaries
        private List<IJobSummary> ReadJobSummary(String sqlQuery)
        {
            // Serves ReadJobSummary() and ReadTemplateSummary().
            lock (m_lockObj)
            {
                var jSummaryList = new List<IJobSummary>();

                m_sqliteConnectionAdapter.Open();
                EnsureDatabaseUpToDate();

                // Loads every stored general property once, before the summary query, so each row
                // can be matched in memory.
                List<DependentSyncEntity<IGeneralProperty>> generalPropertyCache =
                    m_generalPropertiesPersistencyHandler.ReadAll();

                // SQLite C#
                using (var dbCmd = m_sqliteConnectionAdapter.CreateSQLiteCommand(sqlQuery))
                {
                    try
                    {
                        using (var dbReader = dbCmd.ExecuteReader())
                        {
                            while (dbReader.Read())
                            {
                                IJobSummary jSummary = CreateJobSummary(dbReader);

                                // Keeps the entries whose DependentGuid equals the row's JobId;
                                // with N rows and M properties this is N×M comparisons instead of
                                // N queries.
                                jSummary.GeneralProperties = generalPropertyCache
                                    .FindAll(g => g.DependentGuid.Equals(jSummary.JobId))
                                    .Select(g => g.Entity)
                                    .ToList();


                                jSummaryList.Add(jSummary);
                            }

                            dbReader.Close();
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure while reading gives an empty list and the connection is
                        // closed in finally.
                        return new List<IJobSummary>();
                    }
                    finally
                    {
                        m_sqliteConnectionAdapter.Close();
                    }

                }

                return jSummaryList;
            }
        }

        /// <summary>
        /// Maps one reader row to a summary: NOT NULL-era columns are cast directly, and columns
        /// that EnsureDatabaseUpToDate may have added are read with defaults.
        /// </summary>
        private IJobSummary CreateJobSummary(ISQLiteDataReaderAdapter sqReader)
        {
            // Rebuild a jobsummary Object using the configured factory
            IJobSummary js = m_persistencyJobEntityFactory.CreateJobSummary();

            // A direct cast, so the stored JobId must come back from the reader as a Guid.
            js.JobId = (Guid) sqReader[cJobId];

            // Columns that can be NULL use GetValueOrDefault with an explicit fallback, such as
            // string.Empty here.
            js.CreatorApp = sqReader.GetValueOrDefault<String>(cCreatorApp, string.Empty);
            js.PassTests = (int) sqReader[cPass];
            js.FailTests = (int) sqReader[cFail];
            js.UnknownTests = (int) sqReader[cUnknown];
            js.UndoneTests = (int) sqReader[cUndone];
            js.IsCommentsAvailable = (Boolean) sqReader[cIsCommentsAvailable];
            js.IsAttachmentAvailable = sqReader.GetValueOrDefault<Boolean>(cIsAttachmentsAvailable, false);
            js.LastUpdated = sqReader.GetValueOrDefault<Int64>(cLastUpdated, 0);

            js.IsDeleted = sqReader.GetValueOrDefault<Boolean>(cIsDeleted, false);
            js.IsSynced = (Boolean) sqReader[cIsSynced];
            // Enum.Parse accepts both the numeric text and the name, ignoring case, so either
            // stored form reads back.
            // A NULL JobType from a migrated row keeps the factory default.
            var jobTypeText = Convert.ToString(sqReader[cJobType]);
            if (!string.IsNullOrEmpty(jobTypeText))
            {
                js.JobType = (JobType)Enum.Parse(typeof(JobType), jobTypeText, true);
            }
            // Parsed from the stored text ignoring case; a NULL or unknown category makes
            // Enum.Parse throw, which the read methods turn into an empty list.
            js.JobCategory = (JobCategory)Enum.Parse(typeof(JobCategory), sqReader[cJobCategory].ToString(), true);
            // An absent CreationDate is passed on as "" to the date helper.
            js.CreationDate = Utility.GetDateFromSqLiteString(sqReader.GetValueOrDefault<String>(cCreationDate, ""));
            js.UserComment = sqReader.GetValueOrDefault<String>(cUserComment, string.Empty);
            js.PredefinedComment = sqReader.GetValueOrDefault<String>(cPreComment, string.Empty);

            return js;
        }

        /// <summary>
        /// Persists the job summary data.
        /// </summary>
        private void PersistJobSummaryData()
        {
            // With no bound job or no summary, nothing is written.
            if (JobSummary != null)
            {
                // Runs inside the caller's open connection and transaction so that the replace can
                // write the newer columns.
                EnsureDatabaseUpToDate();
                // SQLite C#
                IJobSummary jSummary = JobSummary;

                // INSERT OR REPLACE creates the row for a new job or replaces the existing row
                // with the same JobId.
                using (var dbCmd = m_sqliteConnectionAdapter.CreateSQLiteCommand(sqlPersistAll))
                {
                    dbCmd.Parameters.AddWithValue(cJobId, jSummary.JobId);
                    dbCmd.Parameters.AddWithValue(cCreatorApp, jSummary.CreatorApp);
                    dbCmd.Parameters.AddWithValue(cPass, jSummary.PassTests); 
                    dbCmd.Parameters.AddWithValue(cFail, jSummary.FailTests);
                    dbCmd.Parameters.AddWithValue(cUnknown, jSummary.UnknownTests);
                    dbCmd.Parameters.AddWithValue(cUndone, jSummary.UndoneTests);
                    dbCmd.Parameters.AddWithValue(cIsCommentsAvailable, jSummary.IsCommentsAvailable);
                    dbCmd.Parameters.AddWithValue(cIsAttachmentsAvailable, jSummary.IsAttachmentAvailable);
                    dbCmd.Parameters.AddWithValue(cIsSynced, jSummary.IsSynced);
                    dbCmd.Parameters.AddWithValue(cJobCategory, jSummary.JobCategory);
                    dbCmd.Parameters.AddWithValue(cJobType, jSummary.JobType);
                    // LastUpdated is always the write time; any LastUpdated value on the summary
                    // object is ignored.
                    dbCmd.Parameters.AddWithValue(cLastUpdated, DateTime.UtcNow.Ticks);
                    // Stored as text through the helper; CreateJobSummary turns it back into a
                    // date with the matching helper.
                    dbCmd.Parameters.AddWithValue(cCreationDate, Utility.GetSqLiteDateString(jSummary.CreationDate));
                    dbCmd.Parameters.AddWithValue(cUserComment, jSummary.UserComment);
                    dbCmd.Parameters.AddWithValue(cPreComment, jSummary.PredefinedComment);
                    dbCmd.ExecuteNonQuery();
                }
            }
        }

        
        #region Helper Functions


        /// <summary>
        /// Gets the database path.
        /// </summary>
        /// <returns>Path where db is persisted</returns>
        private String GetDatabasePath()
        {
            // The database file is always JobSummary.db directly inside the persistency folder.
            String path = m_localPersistencyFolder;
            var fName = Path.Combine(path, "JobSummary.db");
            try
            {
                // Creates the folder so that the SQLite file can be created there; existing
                // folders are left alone.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch (IOException e)
            {
                // Only IOException is caught here; the path is returned anyway, and later opens
                // report the problem.
                Console.WriteLine(e.Message);
            }
            return fName;
        }

        // check if database is created
        private Boolean ChkDatabaseExist()
        {
            // Existence of the file is all that is checked; its tables are checked separately.
            return File.Exists(GetDatabasePath());
        }

        /// <summary>
        /// Check if all tables are created by checking the last created table GeneralProperty
        /// </summary>
        /// <returns>
        /// True only if all tables exist
        /// False otherwise
        /// </returns>
        private Boolean CheckAllTableOfJobSummaryCreated()
        {
            // Without the file there is no connection attempt at all.
            if (!ChkDatabaseExist()) return false;

            Boolean generalPropertyTableCreated;

            // Checking the last created table in this storage
            lock (m_lockObj)
            {
                try
                {
                    m_sqliteConnectionAdapter.Open();
                    using (var dbCmd = m_sqliteConnectionAdapter.CreateSQLiteCommand())
                    {
                        // Only the GeneralProperty table is checked; it is created after
                        // JobSummary, so its presence implies the earlier table exists.
                        dbCmd.CommandText =
                            "SELECT name FROM sqlite_master WHERE type = 'table' AND name = 'GeneralProperty'";
                        // ExecuteScalar returns null when the query finds no row, so the result is
                        // true exactly when that table exists.
                        generalPropertyTableCreated = dbCmd.ExecuteScalar() != null;
                    }
                }
                finally
                {
                    m_sqliteConnectionAdapter.Close();
                }
            }

            return generalPropertyTableCreated;
        }

        /// <summary>
        /// Update the job summary table entry for dirty state
        /// </summary>
        /// <param name="isSynced"></param>
        /// <returns></returns>
        private bool UpdateJobSummarySyncStatus(Boolean isSynced)
        {
            // Own lock, connection and transaction, so it can be called after a caller has closed
            // the connection.
            lock (m_lockObj)
            {
                try
                {
                    m_sqliteConnectionAdapter.Open();

                    // SQLite C#
                    using (var t = m_sqliteConnectionAdapter.BeginTransaction())
                    {
                        using (var dbCmd = m_sqliteConnectionAdapter.CreateSQLiteCommand())
                        {
                            // Sets IsSynced and LastUpdated for the bound job's row; nothing else
                            // changes.
                            dbCmd.CommandText = sqlUpdateSyncStatus;
                            dbCmd.Parameters.AddWithValue(cIsSynced, isSynced);
                            dbCmd.Parameters.AddWithValue(cLastUpdated, DateTime.UtcNow.Ticks);
                            // m_job must be bound, or this line throws before the command runs.
                            dbCmd.Parameters.AddWithValue(cJobId, m_job.ObjectUniqueIdentifier);
                            dbCmd.ExecuteNonQuery();
                        }

                        t.Commit();
                    }
                }
                finally
                {
                    m_sqliteConnectionAdapter.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// Update the job type
        /// </summary>
        /// <param name="jobType"></param>
        /// <returns></returns>
        private bool UpdateJobSummaryJobType(JobType jobType)
        {
            // Own lock and transaction like the sync status update; only the JobType column of the
            // bound job changes.
            lock (m_lockObj)
            {
                try
                {
                    m_sqliteConnectionAdapter.Open();

                    // SQLite C#
                    using (var t = m_sqliteConnectionAdapter.BeginTransaction())
                    {
                        using (var dbCmd = m_sqliteConnectionAdapter.CreateSQLiteCommand())
                        {
                            // LastUpdated is not stamped here, unlike most other updates.
                            dbCmd.CommandText = sqlUpdateJobType;
                            dbCmd.Parameters.AddWithValue(cJobType, jobType);
                            dbCmd.Parameters.AddWithValue(cJobId, m_job.ObjectUniqueIdentifier);
                            dbCmd.ExecuteNonQuery();
                        }

                        t.Commit();
                    }
                }
                finally
                {
                    m_sqliteConnectionAdapter.Close();
                }
            }
            return true;
        }


        /// <summary>
        /// Per instance, not static, so each handler checks the schema once after it succeeds.
        /// </summary>
        private bool m_databaseUpToDate; // Not a nice solution, but at least avoids a lot unneccessary database accesses
        /// <summary>
        /// Requires an open connection and is called under the lock by every reader and by
        /// PersistJobSummaryData.
        /// </summary>
        public void EnsureDatabaseUpToDate() // Has to be public to ensure the new collumnes can be accessed already when exercising the JobSummaries found under App Service
        {
            // Once all checks have passed, later calls return without touching the database.
            if (m_databaseUpToDate)
            {
                return;
            }
            var columns = new List<String>();
            using (var dbCmd = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                // This runs through the same connection, and inside the caller's transaction when
                // one is active.
                dbCmd.CommandText = "PRAGMA table_info(JobSummary)";
                using (var sqReader = dbCmd.ExecuteReader())
                {
                    var nameIndex = sqReader.GetOrdinal("Name");
                    while (sqReader.Read())
                    {
                        columns.Add(sqReader.GetString(nameIndex));
                    }
                    sqReader.Close();
                }

                // Each column added after the first schema is added separately when missing;
                // existing rows hold NULL there, which CreateJobSummary expects.
                if (!columns.Contains(cIsDeleted))
                {
                    dbCmd.CommandText = "ALTER TABLE JobSummary ADD COLUMN " + cIsDeleted + " bool";
                    dbCmd.ExecuteNonQuery();
                }

                if (!columns.Contains(cJobType))
                {
                    dbCmd.CommandText = "ALTER TABLE JobSummary ADD COLUMN " + cJobType + " byte";
                    dbCmd.ExecuteNonQuery();
                }

                if (!columns.Contains(cCreationDate))
                {
                    dbCmd.CommandText = "ALTER TABLE JobSummary ADD COLUMN " + cCreationDate + " TEXT";
                    dbCmd.ExecuteNonQuery();
                }

                if (!columns.Contains(cUserComment))
                {
                    dbCmd.CommandText = "ALTER TABLE JobSummary ADD COLUMN " + cUserComment + " TEXT";
                    dbCmd.ExecuteNonQuery();
                }

                if (!columns.Contains(cIsAttachmentsAvailable))
                {
                    dbCmd.CommandText = "ALTER TABLE JobSummary ADD COLUMN " + cIsAttachmentsAvailable + " bool";
                    dbCmd.ExecuteNonQuery();
                }

                if (!columns.Contains(cPreComment))
                {
                    dbCmd.CommandText = "ALTER TABLE JobSummary ADD COLUMN " + cPreComment + " TEXT";
                    dbCmd.ExecuteNonQuery();
                }

                // Set only after all checks and ALTERs succeeded; if one throws, the flag stays
                // false and the next call checks again.
                m_databaseUpToDate = true;
            }

        }

        /// <summary>
        /// Returns a copy that keeps the original's ObjectUniqueIdentifier when the property
        /// supports copying, otherwise the instance itself.
        /// </summary>
        private IGeneralProperty GetCopyOfGeneralProperty(IGeneralProperty generalProperty)
        {
            if (generalProperty is ICopy<IGeneralProperty> generalPropertyCopyable)
            {
                var copy = generalPropertyCopyable.Copy();
                // In this case the GeneralProperty is conceptually a copy of the Assignee
                ((ISynchroObjectInternal)copy).ObjectUniqueIdentifier = generalProperty.ObjectUniqueIdentifier;
                // Because the id is kept, the later update targets the same stored general
                // property while changing the copy instead of the found object.
                return copy;
            }
            else
            {
                // Without ICopy support, the value assignment in UpdateGeneralPropertyInSummary
                // changes the job's own property object.
                return generalProperty;
            }
        }

        /// <summary>
        /// Stores an assignee's UserId as the value of the general property that the assignee's
        /// Operator id refers to.
        /// </summary>
        private void UpdateGeneralPropertyInSummary(ISynchroObject jobEntity)
        {
            // Only assignees with both FirstName and LastName empty are handled; any other
            // assignee, or a non-assignee, leaves the summary unchanged.
            if (jobEntity is IAssignee assigneeEntity && string.IsNullOrEmpty(assigneeEntity.FirstName) && string.IsNullOrEmpty(assigneeEntity.LastName))
            {
                // Looks up the job's general property whose id equals the assignee's Operator; no
                // match means nothing is written.
                var foundGeneralProperty = m_job.GeneralProperties.FirstOrDefault(x=>x.ObjectUniqueIdentifier == assigneeEntity.Operator);
                if (foundGeneralProperty != null)
                {
                    var generalPropertyCopy = GetCopyOfGeneralProperty(foundGeneralProperty);
                    ((IGeneralPropertyInternal)generalPropertyCopy).Value = assigneeEntity.UserId;
                    // Written through the general-property handler on the caller's open connection
                    // and transaction.
                    m_generalPropertiesPersistencyHandler.UpdateJobEntity(generalPropertyCopy, m_job.ObjectUniqueIdentifier, false, out _);
                }
            }
        }

        /// <summary>
        /// Requires the caller's open connection; writes the bound job's category and stamps
        /// LastUpdated and IsSynced.
        /// </summary>
        private void UpdateJobCategory(bool isSynced)
        {
            // Nothing is written without a bound job.
            if (m_job == null) return;
            using (var dbCmd = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                dbCmd.CommandText = sqlUpdateJobCategory;
                // The enum value is bound directly; CreateJobSummary parses the stored text back,
                // ignoring case.
                dbCmd.Parameters.AddWithValue(cJobCategory, m_job.JobCategory);
                dbCmd.Parameters.AddWithValue(cIsSynced, isSynced);
                dbCmd.Parameters.AddWithValue(cLastUpdated, DateTime.UtcNow.Ticks);
                dbCmd.Parameters.AddWithValue(cJobId, m_job.ObjectUniqueIdentifier);

                dbCmd.ExecuteNonQuery();
            }
        }

        #endregion
    }
}
