/*
 * Stores one job and its related entities in a SQLite file at localPersistencyFolder/jobId/Job.db,
 * and reads them back. The Job and Author rows are written with SQL directly. Child entities go
 * through handlers kept in a dictionary keyed by runtime type name, and all of those handlers
 * share one main connection. Each public method opens that connection and closes it again around
 * its work, mostly inside a transaction. ReadJob rebuilds the job, rebinds the handlers to it and
 * registers lazy loaders for test identifiers, tests and optionally test history; each loader uses
 * a connection of its own. Column flags, detected once by HasJsonColumn, decide whether optional
 * columns are read or written, and static lock objects serialize writes across all instances in
 * the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlow.Persistency
{
    /// <summary>
    /// Each instance is bound to one job id and owns one main connection adapter, which Dispose
    /// closes and releases.
    /// </summary>
    internal class JobPersistencyHandler : IJobPersistencyHandler, IDisposable
    {
        #region ctor

        /// <summary>
        /// Builds only the connection for localPersistencyFolder/jobId/Job.db. No tables are
        /// created and the handler map stays empty until ReadJob fills it, so generic update,
        /// delete and sync calls made before ReadJob find no handler and write nothing. The job
        /// field also stays null here.
        /// </summary>
        public JobPersistencyHandler(Guid jobId, ILocalPersistencyOptions localPersistencyOptions, IPersistencyJobEntityFactory persistencyJobEntityFactory, ISQLiteFactory sqliteFactory, string localPersistencyFolder)
        {
            this.jobId = jobId;
            this.localPersistencyOptions = localPersistencyOptions;
            this.persistencyJobEntityFactory = persistencyJobEntityFactory;
            this.sqliteFactory = sqliteFactory;
            readColumnDetails = false;
            this.localPersistencyFolder = localPersistencyFolder;
            // The adapter must exist before the job-based constructor body runs, because
            // InitializeInternalPersistencyHandlers passes this same adapter to every handler it
            // creates.
            CreateConnectionHandler("Job.db");
        }

        /// <summary>
        /// Chains to the id constructor with the job's ObjectUniqueIdentifier, then registers
        /// handlers for this job and builds a fresh database. Any Job.db file already at the path
        /// is deleted first.
        /// </summary>
        public JobPersistencyHandler(IJob job, ILocalPersistencyOptions localPersistencyOptions, IPersistencyJobEntityFactory persistencyJobEntityFactory, ISQLiteFactory sqliteFactory, string localPersistencyFolder) :
            this(job.ObjectUniqueIdentifier, localPersistencyOptions, persistencyJobEntityFactory, sqliteFactory, localPersistencyFolder)
        {
            this.job = job;
            readColumnDetails = false;
            if (job != null)
            {
                bool isIntransitState = ((IJobInternal)job).JobType == JobType.InTransit;
                // Handlers have to be registered before CreateJobDatabase, because that method
                // calls AddTable on each registered handler inside the schema transaction.
                InitializeInternalPersistencyHandlers(job);
                CreateJobDatabase(isIntransitState, "Job.db");
            }
        }
        #endregion

        #region IJobPersistencyHandler

        /// <summary>
        /// Prepares an empty database file for the job: it makes sure the job folder exists,
        /// removes any previous Job.db and creates the Job and Author tables plus every handler's
        /// tables in one transaction. The connection is closed again afterwards, so later calls
        /// reopen it.
        /// </summary>
        private void CreateJobDatabase(bool isIntransitState, string databaseName)
        {
            string databasePath = GetDatabasePath(databaseName);
            string directoryName = Path.GetDirectoryName(databasePath);
            // A missing folder is created. If the folder already exists, any earlier database file
            // is removed, because a plain CREATE TABLE fails on a file that already has a Job
            // table.
            if (!Directory.Exists(directoryName) && !string.IsNullOrEmpty(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }
            else if (directoryName != null)
            {
                // Combining the folder with the name gives the same path as databasePath, since
                // GetDatabasePath is itself folder plus name.
                string oldDatabasePath = Path.Combine(directoryName, databaseName);
                if (File.Exists(oldDatabasePath))
                {
                    File.Delete(oldDatabasePath);
                }
            }

            // lockObjWrite is static, so schema creation here is serialized with every write on
            // every instance in the process.
            lock (lockObjWrite)
            {
                try
                {
                    sqliteConnectionAdapter.Open();
                    // All tables are created in one transaction. If AddTable on any handler
                    // throws, the transaction is disposed without Commit and none of the CREATE
                    // statements are kept.
                    using (var transaction = sqliteConnectionAdapter.BeginTransaction())
                    {
                        using (var command = sqliteConnectionAdapter.CreateSQLiteCommand())
                        {
                            // Each column name here has to match what SaveJob inserts and what
                            // ReadJob and UpdateJobEntity read or set. Enum values go into the
                            // byte-typed columns, and dates go into TEXT through Utility.
                            command.CommandText = "CREATE TABLE Job(ObjectUniqueIdentifier guid, CreatorApp TEXT,Description TEXT,AuthorId guid,CreationDate TEXT,Version text,JobStatus byte,JobType byte,JobCategory byte, SourceJobObjectUniqueIdentifier guid, SourceJobName TEXT,TimeStamp TEXT,State byte, Json TEXT, TestExecutionOrder byte); CREATE TABLE Author(ObjectUniqueIdentifier guid,UserId TEXT,Account TEXT,FirstName TEXT,LastName TEXT,TimeStamp TEXT,State byte,Json TEXT);";
                            command.Transaction = transaction;
                            command.ExecuteNonQuery();
                            foreach (IPersistencyHandler persistencyHandler in persistencyHandlers.Values)
                            {
                                persistencyHandler.AddTable();
                            }
                        }
                        transaction.Commit();
                    }
                }
                finally
                {
                    // The connection is closed in finally, so a failed schema build does not leave
                    // it open for the next caller.
                    sqliteConnectionAdapter.Close();
                }
            }
        }

        /// <summary>
        /// Moves the file the connection reports as its database to this job's Job.db path. The
        /// move happens only when no file exists there yet. It returns true only when a move was
        /// done, and false when the target already exists.
        /// </summary>
        public bool RenameDatabase()
        {
            lock (lockObjWrite)
            {
                bool renameStatus = false;

                string inTransitDBPath = GetDatabasePath("Job.db");
                // File.Move throws if the destination exists. The File.Exists check turns that
                // case into a false result instead of an exception.
                if (inTransitDBPath != null && !File.Exists(inTransitDBPath))
                {
                    File.Move(sqliteConnectionAdapter.GetDatabasePath(), inTransitDBPath);
                    renameStatus = true;
                }
                return renameStatus;
            }
        }

        /// <summary>
        /// Records the current State and JobType of the job field in its Job row. The method
        /// returns true whenever no exception is thrown, even when the job field is null and
        /// nothing was written.
        /// </summary>
        public bool JobSyncedToServer()
        {
            lock (lockObjWrite)
            {
                try
                {
                    sqliteConnectionAdapter.Open();
                    JobSyncedToServerInternal();
                    return true;
                }
                finally
                {
                    sqliteConnectionAdapter.Close();
                }
            }
        }

        /// <summary>
        /// Hands a batch of synced entities to the handler matching the runtime type name of the
        /// first element, inside one transaction.
        /// </summary>
        public void EntitySyncedToServer<T>(IEnumerable<T> changeEntity) where T : ISynchroObject
        {
            // An empty sequence returns at once, without opening the connection or taking the
            // lock.
            if (changeEntity.Any())
            {
                lock (lockObjWrite)
                {
                    try
                    {
                        sqliteConnectionAdapter.Open();
                        // Only the first element's runtime type is checked. For example, if its
                        // class is named AttachmentFile, the whole batch goes to the
                        // "AttachmentFile" handler, so a batch is expected to hold one entity
                        // type.
                        Type type = changeEntity.ElementAt(0).GetType();
                        // An unknown type name writes nothing and raises no error; the connection
                        // is still opened and closed.
                        if (persistencyHandlers.ContainsKey(type.Name))
                        {
                            IPersistencyHandler persistencyHandler = persistencyHandlers[type.Name];
                            using (var transaction = sqliteConnectionAdapter.BeginTransaction())
                            {
                                persistencyHandler.EntitySyncedToServer(changeEntity);
                                transaction.Commit();
                            }
                        }
                    }
                    finally
                    {
                        sqliteConnectionAdapter.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Expects the main connection to be open already. Only the State and JobType columns of
        /// the job's row change, and no transaction is used.
        /// </summary>
        private bool JobSyncedToServerInternal()
        {
            if (job != null)
            {
                using (var cmdUpdateValues = sqliteConnectionAdapter.CreateSQLiteCommand())
                {
                    cmdUpdateValues.CommandText = "UPDATE Job SET State=@state, JobType =@jobType where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                    cmdUpdateValues.Parameters.AddWithValue("@state", job.State);
                    cmdUpdateValues.Parameters.AddWithValue("@jobType", job.JobType);
                    cmdUpdateValues.Parameters.AddWithValue("@objectUniqueIdentifier", job.ObjectUniqueIdentifier);
                    cmdUpdateValues.ExecuteNonQuery();
                }
            }
            return true;
        }

        /// <summary>
        /// Inserts the job row and writes the author and every non-null child collection in one
        /// transaction. It then recomputes HasValidJob. Because it inserts a new row, it expects a
        /// database created by CreateJobDatabase that has no row for this job yet.
        /// </summary>
        public bool SaveJob()
        {
            lock (lockObjWrite)
            {
                try
                {
                    sqliteConnectionAdapter.Open();
                    using (var transaction = sqliteConnectionAdapter.BeginTransaction())
                    {
                        // Each placeholder in VALUES fills the column at the same position in the
                        // column list. @displayName therefore fills CreatorApp.
                        string cmdInsert = "INSERT INTO Job (ObjectUniqueIdentifier, CreatorApp,Description,AuthorId,CreationDate,Version,JobStatus,JobType,JobCategory,SourceJobObjectUniqueIdentifier,SourceJobName,TimeStamp,State,Json,TestExecutionOrder) VALUES";
                        cmdInsert = cmdInsert + "(@objectUniqueIdentifier, @displayName, @description,@author,@creationDate,@version,@jobStatus,@jobType,@jobCategory,@sourceJobId,@sourceJobName,@timeStamp,@state,@json,@testExecutionOrder)";
                        using (var command = sqliteConnectionAdapter.CreateSQLiteCommand(cmdInsert))
                        {
                            command.Parameters.AddWithValue("@objectUniqueIdentifier", job.ObjectUniqueIdentifier);
                            command.Parameters.AddWithValue("@displayName", job.CreatorApp);
                            command.Parameters.AddWithValue("@description", job.Description);
                            // Guid.Empty is stored when there is no author. ReadJob treats an
                            // AuthorId of Guid.Empty as "no author" and skips the Author lookup.
                            command.Parameters.AddWithValue("@author", job.Author != null ? job.Author.ObjectUniqueIdentifier : Guid.Empty);
                            command.Parameters.AddWithValue("@creationDate", Utility.GetSqLiteDateString(job.TimeStamp));
                            // Version is stored as text via ToString, and ReadJob reads it back
                            // with a plain string cast.
                            command.Parameters.AddWithValue("@version", job.Version.ToString());
                            command.Parameters.AddWithValue("@jobStatus", job.JobStatus);
                            command.Parameters.AddWithValue("@jobType", job.JobType);
                            command.Parameters.AddWithValue("@jobCategory", job.JobCategory);
                            command.Parameters.AddWithValue("@sourceJobId", job.SourceJobObjectUniqueIdentifier);
                            command.Parameters.AddWithValue("@sourceJobName", job.SourceJobName);
                            command.Parameters.AddWithValue("@timeStamp", Utility.GetSqLiteDateString(job.TimeStamp));
                            command.Parameters.AddWithValue("@state", job.State);
                            command.Parameters.AddWithValue("@json", job.VersionInCompatibleFields);
                            command.Parameters.AddWithValue("@testExecutionOrder", job.TestExecutionOrder);
                            command.Transaction = transaction;
                            command.ExecuteNonQuery();
                            // Runs on the same open connection after the job row; nothing is
                            // written when the job has no author.
                            InsertOrUpdateAuthor(job);

                            // Null collections are skipped; an empty collection is still passed to
                            // its handler. Dependent handlers also receive the job id as an extra
                            // argument, while the job-level handlers (GeneralProperty,
                            // TestCategory, TestIdentifier, Test) do not.
                            if (job.GeneralProperties != null)
                            {
                                ((IJobEntitiesPersistencyHandler<IGeneralProperty>)persistencyHandlers["GeneralProperty"]).SaveJobEntity(job.GeneralProperties, false);
                            }

                            if (job.Assignees != null)
                            {
                                ((IDependentJobEntityPersistencyHandler<IAssignee>)persistencyHandlers["Assignee"]).SaveJobEntity(job.Assignees, job.ObjectUniqueIdentifier, false);
                            }

                            if (job.Attachments != null)
                            {
                                ((IDependentJobEntityPersistencyHandler<IAttachmentFile>)persistencyHandlers["AttachmentFile"]).SaveJobEntity(job.Attachments, job.ObjectUniqueIdentifier, false);
                            }

                            if (job.ConfigurationFiles != null)
                            {
                                ((IDependentJobEntityPersistencyHandler<IConfigurationFile>)persistencyHandlers["ConfigurationFile"]).SaveJobEntity(job.ConfigurationFiles, job.ObjectUniqueIdentifier, false);
                            }

                            if (job.PredefinedComments != null)
                            {
                                ((IDependentJobEntityPersistencyHandler<IPredefinedComment>)persistencyHandlers["PredefinedComment"]).SaveJobEntity(job.PredefinedComments, job.ObjectUniqueIdentifier, false);
                            }

                            if (job.TestCategories != null)
                            {
                                ((IJobEntitiesPersistencyHandler<ITestCategory>)persistencyHandlers["TestCategory"]).SaveJobEntity(job.TestCategories, false);
                            }

                            if (job.Comments != null)
                            {
                                ((IDependentJobEntityPersistencyHandler<IUserComment>)persistencyHandlers["UserComment"]).SaveJobEntity(job.Comments, job.ObjectUniqueIdentifier, false);
                            }

                            // The test identifier list comes from the master list on IJobInternal,
                            // not from a property of the public IJob.
                            List<ITestIdentifier> testIdentifiers = ((IJobInternal)job).MasterTestIdentifiers.MasterItems;
                            if (testIdentifiers != null)
                            {
                                ((IJobEntitiesPersistencyHandler<ITestIdentifier>)persistencyHandlers["TestIdentifier"]).SaveJobEntity(testIdentifiers, false);
                            }

                            if (job.Tests != null)
                            {
                                ((IJobEntitiesPersistencyHandler<ITest>)persistencyHandlers["Test"]).SaveJobEntity(job.Tests, false);
                            }

                            // The commit runs only after every collection save has returned, so an
                            // exception from any handler leaves the transaction uncommitted.
                            transaction.Commit();
                        }
                    }
                    // A job is marked valid only if it has at least one general property and is
                    // not InTransit. For example, an InTransit job with three general properties
                    // gives false, and a job of another type with zero general properties also
                    // gives false.
                    var generalPropertiesValue = job.GeneralProperties;
                    ((IJobInternal)job).HasValidJob = generalPropertiesValue != null && generalPropertiesValue.Any() && job.JobType != JobType.InTransit;
                    return true;
                }
                finally
                {
                    sqliteConnectionAdapter.Close();
                }
            }
        }

        /// <summary>
        /// Writes the author row on the already-open connection. authorJsonColumnExists is set only
        /// by HasJsonColumn. SaveJob does not call that method, so on an instance that has not yet
        /// run ReadJob or the single-entity UpdateJobEntity, the Json column is left out.
        /// </summary>
        private void InsertOrUpdateAuthor(IJob job)
        {
            if (job.Author != null)
            {
                // The INSERT OR IGNORE is followed in the same command text by an UPDATE keyed on
                // ObjectUniqueIdentifier. Whether or not the insert added a row, the matching rows
                // then carry the author's current values.
                string cmdInsertOrUpdate = authorJsonColumnExists ? "INSERT OR IGNORE INTO Author(ObjectUniqueIdentifier,UserId,Account,FirstName,LastName,TimeStamp,State,Json) VALUES (@objectUniqueIdentifier, @userId, @account,@firstName,@lastName,@timeStamp,@state,@json);" : "INSERT OR IGNORE INTO Author(ObjectUniqueIdentifier,UserId,Account,FirstName,LastName,TimeStamp,State) VALUES (@objectUniqueIdentifier, @userId, @account,@firstName,@lastName,@timeStamp,@state);";
                cmdInsertOrUpdate += authorJsonColumnExists ? "UPDATE Author SET UserId = @userId,Account = @account,FirstName= @firstName, LastName=@lastName,TimeStamp =@timeStamp, State=@state, Json=@json where ObjectUniqueIdentifier = @objectUniqueIdentifier" : "UPDATE Author SET UserId = @userId,Account = @account,FirstName= @firstName, LastName=@lastName,TimeStamp =@timeStamp, State=@state where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                using (var command = sqliteConnectionAdapter.CreateSQLiteCommand(cmdInsertOrUpdate))
                {
                    command.Parameters.AddWithValue("@objectUniqueIdentifier", job.Author.ObjectUniqueIdentifier);
                    command.Parameters.AddWithValue("@userId", job.Author.UserId);
                    command.Parameters.AddWithValue("@account", job.Author.Tenant.AccountName);
                    command.Parameters.AddWithValue("@firstName", job.Author.FirstName);
                    command.Parameters.AddWithValue("@lastName", job.Author.LastName);
                    command.Parameters.AddWithValue("@timeStamp", Utility.GetSqLiteDateString(job.Author.TimeStamp));
                    command.Parameters.AddWithValue("@state", job.Author.State);
                    // The @json parameter is added only when the chosen SQL actually references
                    // it.
                    if (authorJsonColumnExists)
                    {
                        command.Parameters.AddWithValue("@json", job.Author.VersionInCompatibleFields);
                    }
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// A reduced form of SaveJob: it inserts the job row and the general properties only. It
        /// writes no author row and no other collections, and it leaves HasValidJob unchanged.
        /// </summary>
        public bool SaveBasicJob()
        {
            lock (lockObjWrite)
            {
                sqliteConnectionAdapter.Open();
                using (var transaction = sqliteConnectionAdapter.BeginTransaction())
                {
                    string cmdInsert = "INSERT INTO Job (ObjectUniqueIdentifier, CreatorApp,Description,AuthorId,CreationDate,Version,JobStatus,JobType,JobCategory,SourceJobObjectUniqueIdentifier,SourceJobName,TimeStamp,State,Json,TestExecutionOrder) VALUES";
                    cmdInsert = cmdInsert + "(@objectUniqueIdentifier, @displayName, @description,@author,@creationDate,@version,@jobStatus,@jobType,@jobCategory,@sourceJobId,@sourceJobName,@timeStamp,@state,@json,@testExecutionOrder)";
                    using (var command = sqliteConnectionAdapter.CreateSQLiteCommand(cmdInsert))
                    {
                        command.Parameters.AddWithValue("@objectUniqueIdentifier", job.ObjectUniqueIdentifier);
                        command.Parameters.AddWithValue("@displayName", job.CreatorApp);
                        command.Parameters.AddWithValue("@description", job.Description);
                        command.Parameters.AddWithValue("@author", job.Author != null ? job.Author.ObjectUniqueIdentifier : Guid.Empty);
                        command.Parameters.AddWithValue("@creationDate", Utility.GetSqLiteDateString(job.TimeStamp));
                        command.Parameters.AddWithValue("@version", job.Version.ToString());
                        command.Parameters.AddWithValue("@jobStatus", job.JobStatus);
                        command.Parameters.AddWithValue("@jobType", job.JobType);
                        command.Parameters.AddWithValue("@jobCategory", job.JobCategory);
                        command.Parameters.AddWithValue("@sourceJobId", job.SourceJobObjectUniqueIdentifier);
                        command.Parameters.AddWithValue("@sourceJobName", job.SourceJobName);
                        command.Parameters.AddWithValue("@timeStamp", Utility.GetSqLiteDateString(job.TimeStamp));
                        command.Parameters.AddWithValue("@state", job.State);
                        command.Parameters.AddWithValue("@json", job.VersionInCompatibleFields);
                        command.Parameters.AddWithValue("@testExecutionOrder", job.TestExecutionOrder);
                        command.Transaction = transaction;
                        command.ExecuteNonQuery();

                        if (job.GeneralProperties != null)
                        {
                            ((IJobEntitiesPersistencyHandler<IGeneralProperty>)persistencyHandlers["GeneralProperty"]).SaveJobEntity(job.GeneralProperties, false);
                        }
                    }
                    transaction.Commit();
                }
                sqliteConnectionAdapter.Close();
            }
            // Returns true whenever no exception escapes.
            return true;
        }

        /// <summary>
        /// Deletes the whole job folder, recursively, if a Job.db file exists in it. Any exception
        /// during the delete is swallowed, so the caller cannot tell whether the folder was
        /// removed.
        /// </summary>
        public void DeleteInTransitJob()
        {
            lock (lockObjWrite)
            {
                // Nothing happens while the job field is null, for example on an instance built
                // from a job id before ReadJob has run.
                if (job != null)
                {
                    string databasPath = GetDatabasePath("Job.db");
                    if (File.Exists(databasPath))
                    {
                        try
                        {
                            string directoryName = Path.GetDirectoryName(databasPath);
                            if (directoryName != null)
                            {
                                // The directory holding Job.db is the job folder, so the database
                                // and everything else in that folder are removed together.
                                Directory.Delete(directoryName, true);
                            }
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds a job object from the Job table. It rebinds the handlers to that object, loads
        /// the job-level collections right away and registers lazy loaders for the larger test
        /// data. The returned object also replaces the job field, which the sync and delete methods
        /// use.
        /// </summary>
        public IJob ReadJob()
        {
            lock (lockObjRead)
            {
                sqliteConnectionAdapter.Open();

                // Column detection runs once per instance; after that the cached flags are reused.
                if (!readColumnDetails)
                {
                    HasJsonColumn();
                }

                using (var command = sqliteConnectionAdapter.CreateSQLiteCommand("SELECT * FROM Job"))
                {
                    // The factory's job is cast to IJobInternal so that setters such as JobType
                    // and HasValidJob can be used.
                    IJobInternal job = (IJobInternal)persistencyJobEntityFactory.CreateJob();

                    // If the Job table has no rows, this stays Guid.Empty and the dependent reads
                    // below are made with Guid.Empty as the job id.
                    Guid jobUniqueIdentifier = Guid.Empty;
                    using (var sqLiteDataReader = command.ExecuteReader())
                    {
                        // Every row overwrites the same job object, so if the table held several
                        // rows, the last one read would win.
                        while (sqLiteDataReader.Read())
                        {
                            jobUniqueIdentifier = (Guid)sqLiteDataReader["ObjectUniqueIdentifier"];
                            job.ObjectUniqueIdentifier = jobUniqueIdentifier;
                            job.CreatorApp = sqLiteDataReader.GetValueOrDefault("CreatorApp", string.Empty);
                            // Description is cast directly, unlike CreatorApp, which falls back to
                            // an empty string.
                            job.Description = (string)sqLiteDataReader["Description"];
                            Guid authorId = (Guid)sqLiteDataReader["AuthorId"];
                            // An AuthorId of Guid.Empty is the value SaveJob writes for "no
                            // author", so no Author lookup is made for it.
                            if (authorId != Guid.Empty)
                            {
                                job.Author = ReadAuthor(authorId);
                            }
                            job.CreationDate = Utility.GetDateFromSqLiteString(sqLiteDataReader["CreationDate"].ToString());
                            job.Version = (string)sqLiteDataReader["Version"];
                            // The stored value is turned into text and parsed with case ignored.
                            // Enum.Parse accepts a number such as "2" as well as a member name, so
                            // either storage form maps back to the enum.
                            job.JobStatus = (JobStatus)Enum.Parse(typeof(JobStatus), sqLiteDataReader["JobStatus"].ToString(), true);
                            job.JobType = (JobType)Enum.Parse(typeof(JobType), sqLiteDataReader["JobType"].ToString(), true);
                            job.JobCategory = (JobCategory)Enum.Parse(typeof(JobCategory), sqLiteDataReader["JobCategory"].ToString(), true);                            
                            // Databases without the SourceJobObjectUniqueIdentifier column leave
                            // the factory defaults in both source-job properties.
                            if (jobSourceJobGuidColumnExists)
                            {
                                job.SourceJobObjectUniqueIdentifier = sqLiteDataReader.GetValueOrDefault("SourceJobObjectUniqueIdentifier", Guid.Empty);
                                job.SourceJobName = sqLiteDataReader.GetValueOrDefault("SourceJobName", string.Empty);
                            }
                            job.TimeStamp = Utility.GetDateFromSqLiteString(sqLiteDataReader["TimeStamp"].ToString());
                            // State is parsed from text, so a non-numeric stored value throws and
                            // stops the whole read.
                            job.State = Byte.Parse(sqLiteDataReader["State"].ToString());
                            if (jobJsonColumnExists)
                            {
                                job.VersionInCompatibleFields = sqLiteDataReader.GetValueOrDefault("Json", string.Empty);
                            }
                            job.TestExecutionOrder = TryParseJobTestExecutionOrder(sqLiteDataReader);
                        }
                    }
                    // The job field is set before the handlers are rebuilt, so later update, sync
                    // and delete calls work on this object.
                    this.job = job;
                    // Replaces any handlers registered by the job-based constructor with new ones
                    // bound to the object just read.
                    InitializeInternalPersistencyHandlers(job);
                    // General properties and test categories are merged into the collections the
                    // factory created. The other collections are assigned as whole new lists.
                    job.GeneralProperties.Merge(((IJobEntitiesPersistencyHandler<IGeneralProperty>)persistencyHandlers["GeneralProperty"]).Read());

                    job.PredefinedComments = ((IDependentJobEntityPersistencyHandler<IPredefinedComment>)persistencyHandlers["PredefinedComment"]).Read(jobUniqueIdentifier);
                    job.ConfigurationFiles = ((IDependentJobEntityPersistencyHandler<IConfigurationFile>)persistencyHandlers["ConfigurationFile"]).Read(jobUniqueIdentifier);
                    job.Attachments = ((IDependentJobEntityPersistencyHandler<IAttachmentFile>)persistencyHandlers["AttachmentFile"]).Read(jobUniqueIdentifier);
                    job.Comments = ((IDependentJobEntityPersistencyHandler<IUserComment>)persistencyHandlers["UserComment"]).Read(jobUniqueIdentifier);
                    job.TestCategories.Merge(((IJobEntitiesPersistencyHandler<ITestCategory>)persistencyHandlers["TestCategory"]).Read());
                    job.Assignees = ((IDependentJobEntityPersistencyHandler<IAssignee>)persistencyHandlers["Assignee"]).Read(jobUniqueIdentifier);
                    
                    // Test identifiers are loaded on demand through a connection of their own,
                    // so the load does not open or close the shared main connection.
                    job.MasterTestIdentifiers.RegisterDelayLoading(() =>
                    {
                        // Each kind of lazy load has its own static lock, so a test identifier
                        // load and a test load can run at the same time, while two loads of the
                        // same kind wait for each other.
                        lock (lockObjReadDelayLoadingTestIdentifiers)
                        {
                            // The path is computed when the loader runs, not when it is
                            // registered.
                            ISQLiteConnectionAdapter sqLiteConnectionAdapter = sqliteFactory.CreateConnection(GetDatabasePath("Job.db"));
                            sqLiteConnectionAdapter.Open();
                            try
                            {
                                return new TestIdentifiersPersistencyHandler(sqLiteConnectionAdapter, persistencyJobEntityFactory, job).Read();
                            }
                            finally
                            {
                                sqLiteConnectionAdapter.Close();
                            }
                        }
                    });

                    // The test loader builds fresh child handlers on its private connection. The
                    // registered handlers hold the main connection, which may be closed when the
                    // loader runs.
                    job.Tests.RegisterDelayLoading(() =>
                    {
                        lock (lockObjReadDelayLoadingTests)
                        {
                            ISQLiteConnectionAdapter sqLiteConnectionAdapter = sqliteFactory.CreateConnection(GetDatabasePath("Job.db"));
                            sqLiteConnectionAdapter.Open();
                            List<ITest> tests = GetTestPersistencyHandler(sqLiteConnectionAdapter, new TestUserCommentPersistencyHandler(sqLiteConnectionAdapter, persistencyJobEntityFactory, job), new TestConfigurationFilePersistencyHandler(sqLiteConnectionAdapter, persistencyJobEntityFactory, job), new TestAttachmentFilePersistencyHandler(sqLiteConnectionAdapter, persistencyJobEntityFactory, job, localPersistencyFolder), job).Read();
                            sqLiteConnectionAdapter.Close();
                            return tests;
                        }
                    });

                    // Test history gets a loader only when the options ask for history; otherwise
                    // none is registered.
                    if (localPersistencyOptions.IsHistoryRequire)
                    {
                        job.RegisterTestHistoryDelayLoading(() =>
                        {
                            lock (lockObjReadDelayLoadingTestHistory)
                            {
                                ISQLiteConnectionAdapter sqLiteConnectionAdapter = sqliteFactory.CreateConnection(GetDatabasePath("Job.db"));
                                sqLiteConnectionAdapter.Open();
                                List<ITest> tests = GetTestHistoryPersistencyHandler(sqLiteConnectionAdapter, job).Read();
                                sqLiteConnectionAdapter.Close();
                                return tests;
                            }
                        });
                    }
                    // The main connection is closed once the loaders are registered; the loaders
                    // open their own connections when they are called.
                    sqliteConnectionAdapter.Close();

                    var generalPropertiesValue = this.job.GeneralProperties;
                    // Same validity rule as in SaveJob: there must be at least one general
                    // property and the job type must not be InTransit.
                    job.HasValidJob = generalPropertiesValue != null && generalPropertiesValue.Any() && job.JobType != JobType.InTransit;
                    return job;
                }
            }
        }

        /// <summary>
        /// Reads one author on the main connection, which ReadJob has already opened. Taking
        /// lockObjRead again here does not block, because C# lock lets the thread that holds it
        /// enter again. The row is turned into an assignee object from the factory; the first
        /// matching row is returned, or null if there is none.
        /// </summary>
        private IUser ReadAuthor(Guid authorId)
        {
            lock (lockObjRead)
            {
                using (var command = sqliteConnectionAdapter.CreateSQLiteCommand())
                {
                    command.CommandText = "SELECT * FROM Author where ObjectUniqueIdentifier = :objectUniqueIdentifier";
                    command.Parameters.AddWithValue("objectUniqueIdentifier", authorId);
                    using (var sqLiteDataReader = command.ExecuteReader())
                    {
                        while (sqLiteDataReader.Read())
                        {
                            var assignee = (IAssigneeInternal)persistencyJobEntityFactory.CreateAssignee();
                            assignee.ObjectUniqueIdentifier = (Guid)sqLiteDataReader["ObjectUniqueIdentifier"];
                            assignee.Tenant.AccountName = sqLiteDataReader.GetValueOrDefault("Account", string.Empty);
                            assignee.FirstName = sqLiteDataReader.GetValueOrDefault("FirstName", string.Empty);
                            assignee.LastName = sqLiteDataReader.GetValueOrDefault("LastName", string.Empty);
                            assignee.UserId = sqLiteDataReader.GetValueOrDefault("UserId", string.Empty);
                            assignee.TimeStamp = Utility.GetDateFromSqLiteString(sqLiteDataReader["TimeStamp"].ToString());
                            assignee.State = Byte.Parse(sqLiteDataReader["State"].ToString());
                            if (authorJsonColumnExists)
                            {
                                assignee.VersionInCompatibleFields = sqLiteDataReader.GetValueOrDefault("Json", string.Empty);
                            }
                            return assignee;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Updates one entity inside a transaction. A job goes to the direct Job-table update; any
        /// other entity goes to the handler named by its runtime type. The method returns the
        /// handler's status, or false for an unknown type, and passes back a history copy when the
        /// handler produces one.
        /// </summary>
        public bool UpdateJobEntity<T>(T jobEntity, bool keepHistory, out T historyEntity) where T : ISynchroObject
        {
            bool updateStatus = false;
            historyEntity = default(T);
            lock (lockObjWrite)
            {
                try
                {
                    sqliteConnectionAdapter.Open();
                    // Runs column detection so that the direct Job update knows whether to set the
                    // Json column.
                    if (!readColumnDetails)
                    {
                        HasJsonColumn();
                    }
                    using (var transaction = sqliteConnectionAdapter.BeginTransaction())
                    {
                        IJob job = jobEntity as IJob;
                        if (job != null)
                        {
                            updateStatus = UpdateJobEntity(job);
                        }
                        else
                        {
                            // Job-level entities are updated under the job id. Test-scoped
                            // entities use their own TestId instead.
                            Guid testId = jobId;
                            if (jobEntity is ITestEntity)
                            {
                                testId = ((ITestEntity)jobEntity).TestId;
                                // Test-scoped entities never keep history, whatever the caller
                                // passed.
                                keepHistory = false;
                            }
                            Type type = jobEntity.GetType();
                            // For an unknown type name, updateStatus stays false and the empty
                            // transaction is still committed.
                            if (persistencyHandlers.ContainsKey(type.Name))
                            {
                                IPersistencyHandler persistencyHandler = persistencyHandlers[type.Name];
                                ISynchroObject historyCopy;
                                updateStatus = persistencyHandler.UpdateJobEntity(jobEntity, testId, keepHistory, out historyCopy);
                                // historyEntity stays default(T) when the handler returns no copy.
                                if (historyCopy != null)
                                {
                                    historyEntity = (T)historyCopy;
                                }
                            }
                        }
                        transaction.Commit();
                    }
                    return updateStatus;
                }
                finally
                {
                    sqliteConnectionAdapter.Close();
                }
            }
        }

        /// <summary>
        /// Updates a batch that is assumed to hold one entity type, using the first element to pick
        /// the type and the test id. The entityJson argument is not used here.
        /// </summary>
        public bool UpdateJobEntity<T>(IEnumerable<T> jobEntities, string entityJson, bool keepHistory) where T : ISynchroObject
        {
            // An empty sequence returns false without opening the connection.
            if (jobEntities.Any())
            {
                lock (lockObjWrite)
                {
                    try
                    {
                        sqliteConnectionAdapter.Open();
                        T testEntity = jobEntities.ElementAt(0);
                        Type type = testEntity.GetType();

                        // The Job case is detected by type name. Only the first element is
                        // written, without a transaction, and the written columns depend on column
                        // flags from an earlier HasJsonColumn run; before any such run the flags
                        // are false and Json is not written.
                        if (type.Name == "Job")
                        {
                            IJob job = jobEntities.First() as IJob;
                            UpdateJobEntity(job);
                            return true;
                        }

                        // The test id of the first entity is used for the whole batch.
                        Guid testId = jobId;
                        if (testEntity is ITestEntity)
                        {
                            testId = ((ITestEntity)testEntity).TestId;
                        }
                        // An unknown type name returns false; the finally block still closes the
                        // connection.
                        if (persistencyHandlers.ContainsKey(type.Name))
                        {
                            IPersistencyHandler persistencyHandler = persistencyHandlers[type.Name];
                            using (var transaction = sqliteConnectionAdapter.BeginTransaction())
                            {
                                persistencyHandler.UpdateJobEntity(jobEntities.Cast<ISynchroObject>(), testId, keepHistory);
                                transaction.Commit();
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    finally
                    {
                        sqliteConnectionAdapter.Close();
                    }
                }
                // Returns true once the batch has been handed to a handler and committed; the
                // handler's own result is not checked.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes one entity through the handler for its runtime type name, passing keepWithFlag
        /// through unchanged. An unknown type returns false after an empty commit.
        /// </summary>
        public bool DeleteJobEntity<T>(T jobEntity, bool keepWithFlag) where T : ISynchroObject
        {
            lock (lockObjWrite)
            {
                bool deleteStatus = false;
                try
                {
                    sqliteConnectionAdapter.Open();
                    using (var transaction = sqliteConnectionAdapter.BeginTransaction())
                    {
                        Type type = jobEntity.GetType();
                        if (persistencyHandlers.ContainsKey(type.Name))
                        {
                            deleteStatus = persistencyHandlers[type.Name].DeleteJobEntity(jobEntity, keepWithFlag);
                        }
                        transaction.Commit();
                    }
                    return deleteStatus;
                }
                finally
                {
                    sqliteConnectionAdapter.Close();
                }
            }
        }

        /// <summary>
        /// Deletes a batch through the handler chosen by the first element's type name, all in one
        /// transaction.
        /// </summary>
        public bool DeleteJobEntity<T>(IEnumerable<T> jobEntities, bool keepWithFlag) where T : ISynchroObject
        {
            if (jobEntities.Any())
            {
                lock (lockObjWrite)
                {
                    bool deleteStatus = false;
                    try
                    {
                        sqliteConnectionAdapter.Open();
                        using (var transaction = sqliteConnectionAdapter.BeginTransaction())
                        {
                            T testEntity = jobEntities.ElementAt(0);
                            Type type = testEntity.GetType();
                            if (persistencyHandlers.ContainsKey(type.Name))
                            {
                                IPersistencyHandler persistencyHandler = persistencyHandlers[type.Name];
                                foreach (T jobEntity in jobEntities)
                                {
                                    // The status is overwritten on each pass, so only the last
                                    // entity's result is returned. For example, results true, true
                                    // and false give false even though two deletes succeeded.
                                    deleteStatus = persistencyHandler.DeleteJobEntity(jobEntity, keepWithFlag);
                                }
                            }
                            transaction.Commit();
                        }
                        return deleteStatus;
                    }
                    finally
                    {
                        sqliteConnectionAdapter.Close();
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Recursively removes the job folder, Job.db included, without taking any lock. It returns
        /// true whether or not the folder existed.
        /// </summary>
        public bool DeleteJob()
        {
            string jobFolderPath = GetJobFolderPath();
            if (Directory.Exists(jobFolderPath))
            {
                Directory.Delete(jobFolderPath, true);
            }
            return true;
        }

        /// <summary>
        /// The folder name is the job id in the default Guid text form (32 hex digits separated by
        /// hyphens), placed under localPersistencyFolder.
        /// </summary>
        private string GetJobFolderPath()
        {
            return Path.Combine(localPersistencyFolder, jobId.ToString());
        }

        /// <summary>
        /// Closes and then disposes the main adapter, if one was created. The lazy loaders create
        /// and close their own adapters, so those are not touched here.
        /// </summary>
        public void Dispose()
        {
            if (sqliteConnectionAdapter != null)
            {
                sqliteConnectionAdapter.Close();
                sqliteConnectionAdapter.Dispose();
            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// Creates the adapter only once. A second call keeps the first adapter, so the database
        /// path is fixed by the first call.
        /// </summary>
        private void CreateConnectionHandler(string databaseName)
        {
            if (sqliteConnectionAdapter == null)
            {
                sqliteConnectionAdapter = sqliteFactory.CreateConnection(GetDatabasePath(databaseName));
            }
        }

        /// <summary>
        /// Rewrites the job's row from the given object on the already-open connection and then
        /// makes that object the job field. The public callers already hold lockObjWrite, and
        /// taking it again here does not block because C# lock lets the thread that holds it enter
        /// again.
        /// </summary>
        private bool UpdateJobEntity(IJob jobEntity)
        {
            lock (lockObjWrite)
            {
                using (var command = sqliteConnectionAdapter.CreateSQLiteCommand())
                {
                    // There are four SQL variants: author present or absent, each with or without
                    // the Json column. AuthorId changes only when an author is set, so a null
                    // author keeps the stored id. None of the variants touch the source-job
                    // columns, which keep the values written at insert.
                    if (jobEntity.Author != null)
                    {
                        command.CommandText = jobJsonColumnExists ? "update Job set CreatorApp = :creatorApp,Description = :description,CreationDate = :creationDate,Version = :version,JobStatus = :jobStatus,JobType = :jobType,JobCategory = :jobCategory,Json = :json,TimeStamp = :timeStamp,State = :state, TestExecutionOrder = :testExecutionOrder, AuthorId = :authorId where ObjectUniqueIdentifier=:objectUniqueIdentifier" : "update Job set CreatorApp = :creatorApp,Description = :description,CreationDate = :creationDate,Version = :version,JobStatus = :jobStatus,JobType = :jobType,JobCategory = :jobCategory,TimeStamp = :timeStamp,State = :state, TestExecutionOrder = :testExecutionOrder, AuthorId = :authorId where ObjectUniqueIdentifier=:objectUniqueIdentifier";
                        // The author row is upserted as well, so the Author table stays in step
                        // with the new AuthorId.
                        command.Parameters.AddWithValue("authorId", jobEntity.Author.ObjectUniqueIdentifier);
                        //update author entry into the Author Table.
                        InsertOrUpdateAuthor(jobEntity);                                              
                    }
                    else
                    {
                        command.CommandText = jobJsonColumnExists ? "update Job set CreatorApp = :creatorApp,Description = :description,CreationDate = :creationDate,Version = :version,JobStatus = :jobStatus,JobType = :jobType,JobCategory = :jobCategory,Json = :json,TimeStamp = :timeStamp,State = :state, TestExecutionOrder = :testExecutionOrder where ObjectUniqueIdentifier=:objectUniqueIdentifier" : "update Job set CreatorApp = :creatorApp,Description = :description,CreationDate = :creationDate,Version = :version,JobStatus = :jobStatus,JobType = :jobType,JobCategory = :jobCategory,TimeStamp = :timeStamp,State = :state, TestExecutionOrder = :testExecutionOrder where ObjectUniqueIdentifier=:objectUniqueIdentifier";
                    }
                    command.Parameters.AddWithValue("objectUniqueIdentifier", jobEntity.ObjectUniqueIdentifier);
                    command.Parameters.AddWithValue("creatorApp", jobEntity.CreatorApp);
                    command.Parameters.AddWithValue("creationDate", Utility.GetSqLiteDateString(jobEntity.CreationDate));
                    command.Parameters.AddWithValue("description", jobEntity.Description);
                    command.Parameters.AddWithValue("version", jobEntity.Version);
                    command.Parameters.AddWithValue("jobStatus", jobEntity.JobStatus);
                    command.Parameters.AddWithValue("jobType", jobEntity.JobType);
                    command.Parameters.AddWithValue("jobCategory", jobEntity.JobCategory);
                    command.Parameters.AddWithValue("timeStamp", Utility.GetSqLiteDateString(jobEntity.TimeStamp));
                    command.Parameters.AddWithValue("state", jobEntity.State);
                    // The Json parameter is added only when the selected SQL has a Json
                    // assignment.
                    if (jobJsonColumnExists)
                    {
                        command.Parameters.AddWithValue("Json", jobEntity.VersionInCompatibleFields);
                    }
                    command.Parameters.AddWithValue("testExecutionOrder", jobEntity.TestExecutionOrder);
                    command.ExecuteNonQuery();
                }
            }
            // JobSyncedToServer reads State and JobType from this field, so it will report the
            // object passed in here.
            job = jobEntity;
            return true;
        }

        /// <summary>
        /// Every database path points into the job folder. For example, "Job.db" becomes
        /// localPersistencyFolder/jobId/Job.db.
        /// </summary>
        private string GetDatabasePath(string databaseName)
        {
            return Path.Combine(GetJobFolderPath(), databaseName);
        }

        /// <summary>
        /// Every handler shares the main connection. The keys must equal the runtime type names of
        /// the entities, because the update, delete and sync methods look them up through
        /// type.Name. The map is cleared first, so registering again replaces the earlier
        /// handlers.
        /// </summary>
        private void InitializeInternalPersistencyHandlers(IJob job)
        {
            persistencyHandlers.Clear();
            var generalPropertyJob = new GeneralPropertyJobPersistencyHandler(sqliteConnectionAdapter, persistencyJobEntityFactory, job);
            var configurationFile = new ConfigurationFilePersistencyHandler(sqliteConnectionAdapter, persistencyJobEntityFactory, job);
            var attachmentFile = new AttachmentFilePersistencyHandler(sqliteConnectionAdapter, persistencyJobEntityFactory, job, localPersistencyFolder);
            var predefinedComment = new PredefinedCommentPersistencyHandler(sqliteConnectionAdapter, persistencyJobEntityFactory, job);
            var userComment = new UserCommentPersistencyHandler(sqliteConnectionAdapter, persistencyJobEntityFactory, job);

            var testCategory = new TestCategoryPersistencyHandler(sqliteConnectionAdapter, persistencyJobEntityFactory, job);
            var testIdentifier = new TestIdentifiersPersistencyHandler(sqliteConnectionAdapter, persistencyJobEntityFactory, job);

            // The result history handler is not registered itself. It is only passed to the result
            // file handler, so updates cannot reach it by type name.
            var resultHistory = new TestResultHistoryPersistencyHandler(sqliteConnectionAdapter, persistencyJobEntityFactory, jobId.ToString(), localPersistencyFolder);
            var resultFile = new TestResultFilePersistencyHandler(sqliteConnectionAdapter, persistencyJobEntityFactory, resultHistory, jobId.ToString(), job, localPersistencyFolder);

            var testUserComment = new TestUserCommentPersistencyHandler(sqliteConnectionAdapter, persistencyJobEntityFactory, job);
            var testConfigurationFile = new TestConfigurationFilePersistencyHandler(sqliteConnectionAdapter, persistencyJobEntityFactory, job);
            var testAttachmentFile = new TestAttachmentFilePersistencyHandler(sqliteConnectionAdapter, persistencyJobEntityFactory, job, localPersistencyFolder);
            // The Test handler receives the same three test child handler instances that are
            // registered below under their own keys.
            var test = GetTestPersistencyHandler(sqliteConnectionAdapter, testUserComment, testConfigurationFile, testAttachmentFile, job);

            var jobAssignee = new JobAssigneePersistencyHandler(sqliteConnectionAdapter, persistencyJobEntityFactory, job);

            // Each key must equal the class name of the entity it serves. A new entity type
            // therefore needs a key exactly equal to its runtime type name, or its updates and
            // deletes return false.
            persistencyHandlers.Add("GeneralProperty", generalPropertyJob);
            persistencyHandlers.Add("ConfigurationFile", configurationFile);
            persistencyHandlers.Add("AttachmentFile", attachmentFile);
            persistencyHandlers.Add("PredefinedComment", predefinedComment);
            persistencyHandlers.Add("UserComment", userComment);

            persistencyHandlers.Add("TestCategory", testCategory);
            persistencyHandlers.Add("TestIdentifier", testIdentifier);

            persistencyHandlers.Add("ResultFile", resultFile);
            persistencyHandlers.Add("Test", test);

            persistencyHandlers.Add("TestUserComment", testUserComment);
            persistencyHandlers.Add("TestConfigurationFile", testConfigurationFile);
            persistencyHandlers.Add("TestAttachmentFile", testAttachmentFile);

            persistencyHandlers.Add("Assignee", jobAssignee);
        }

        /// <summary>
        /// Composes the tests handler together with its result file and test history helpers, all
        /// on the given connection. It is called with the main connection during registration and
        /// with a private connection in the lazy test loader.
        /// </summary>
        private TestsPersistencyHandler GetTestPersistencyHandler(ISQLiteConnectionAdapter sqLiteConnectionAdapter, TestUserCommentPersistencyHandler testUserCommentPersistencyHandler, TestConfigurationFilePersistencyHandler testConfigurationFilePersistencyHandler, TestAttachmentFilePersistencyHandler testAttachmentFilePersistencyHandler, IJob job)
        {
            var resultHistory = new TestResultHistoryPersistencyHandler(sqLiteConnectionAdapter, persistencyJobEntityFactory, jobId.ToString(), localPersistencyFolder);
            var resultFile = new TestResultFilePersistencyHandler(sqLiteConnectionAdapter, persistencyJobEntityFactory, resultHistory, jobId.ToString(), job, localPersistencyFolder);
            var testHistory = new TestHistoryPersistencyHandler(sqLiteConnectionAdapter, persistencyJobEntityFactory, resultHistory, job);
            return new TestsPersistencyHandler(sqLiteConnectionAdapter, persistencyJobEntityFactory, testConfigurationFilePersistencyHandler, testUserCommentPersistencyHandler, resultFile, testHistory, testAttachmentFilePersistencyHandler, job);
        }

        /// <summary>
        /// Builds a history handler on the given connection. It is used only by the lazy history
        /// loader, with that loader's own connection.
        /// </summary>
        private TestHistoryPersistencyHandler GetTestHistoryPersistencyHandler(ISQLiteConnectionAdapter sqLiteConnectionAdapter, IJob job)
        {
            var resultHistory = new TestResultHistoryPersistencyHandler(sqLiteConnectionAdapter, persistencyJobEntityFactory, jobId.ToString(), localPersistencyFolder);
            return new TestHistoryPersistencyHandler(sqLiteConnectionAdapter, persistencyJobEntityFactory, resultHistory, job);
        }

        /// <summary>
        /// Any exception while parsing, such as a missing column or a value that is not a member of
        /// the enum, results in TestExecutionOrder.Unknown instead of stopping ReadJob.
        /// </summary>
        private TestExecutionOrder TryParseJobTestExecutionOrder(ISQLiteDataReaderAdapter sqLiteDataReader)
        {
            var newTestExecutionOrder = TestExecutionOrder.Unknown;
            try
            {
                newTestExecutionOrder = (TestExecutionOrder)Enum.Parse(typeof(TestExecutionOrder), sqLiteDataReader["TestExecutionOrder"].ToString(), true);
            }
            catch (Exception)
            {
                // Not existing testexecutionorder results in Unknown
            }
            return newTestExecutionOrder;
        }

        /// <summary>
        /// Reads the schema of the Job and Author tables on the already-open main connection and
        /// sets the column flags. The flags are only ever set to true, and readColumnDetails keeps
        /// the check from running twice on one instance.
        /// </summary>
        private void HasJsonColumn()
        {
            using (var command = sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText = "PRAGMA table_info(Job)";
                using (var sqLiteDataReader = command.ExecuteReader())
                {
                    int nameIndex = sqLiteDataReader.GetOrdinal("Name");
                    while (sqLiteDataReader.Read())
                    {
                        // The loop stops as soon as it finds Json. In the table from
                        // CreateJobDatabase, SourceJobObjectUniqueIdentifier comes before Json, so
                        // both flags are set for such a database.
                        if (sqLiteDataReader.GetString(nameIndex).Equals("Json"))
                        {
                            jobJsonColumnExists = true;
                            break;
                        }

                        if (sqLiteDataReader.GetString(nameIndex).Equals("SourceJobObjectUniqueIdentifier"))
                        {
                            jobSourceJobGuidColumnExists = true;
                        }

                        if (jobJsonColumnExists && jobSourceJobGuidColumnExists)
                        {
                            break;
                        }
                    }
                    // The reader is closed before the same command object is reused for the Author
                    // query.
                    sqLiteDataReader.Close();
                }
                command.CommandText = "PRAGMA table_info(Author)";
                using (var sqLiteDataReader = command.ExecuteReader())
                {
                    int nameIndex = sqLiteDataReader.GetOrdinal("Name");
                    while (sqLiteDataReader.Read())
                    {
                        if (sqLiteDataReader.GetString(nameIndex).Equals("Json"))
                        {
                            authorJsonColumnExists = true;
                            break;
                        }
                    }
                    sqLiteDataReader.Close();
                }

                // Marks detection as done, even when neither table had any of the optional
                // columns.
                readColumnDetails = true;
            }
        }

        #endregion

        #region Members

        /// <summary>
        /// This maps a runtime type name to the handler for that entity type. It is filled by
        /// InitializeInternalPersistencyHandlers.
        /// </summary>
        private readonly Dictionary<string, IPersistencyHandler> persistencyHandlers = new Dictionary<string, IPersistencyHandler>();
        /// <summary>
        /// The job being persisted. It is set by the job-based constructor, by ReadJob and by each
        /// direct Job update, and it stays null on an id-built instance until ReadJob runs.
        /// </summary>
        private IJob job;
        /// <summary>
        /// Only IsHistoryRequire is read from these options, to decide whether ReadJob registers a
        /// test history loader.
        /// </summary>
        private readonly ILocalPersistencyOptions localPersistencyOptions;
        private readonly IPersistencyJobEntityFactory persistencyJobEntityFactory;
        private readonly ISQLiteFactory sqliteFactory;
        /// <summary>
        /// The main connection shared by every registered handler. It is opened and closed per
        /// public call and released only in Dispose.
        /// </summary>
        private ISQLiteConnectionAdapter sqliteConnectionAdapter;
        /// <summary>
        /// The job id used for the folder and database path, and as the default test id for
        /// job-level entity updates.
        /// </summary>
        private Guid jobId;
        /// <summary>
        /// The three flags start false and only HasJsonColumn sets them true. Until it runs, SQL
        /// leaves out the Json and source-job columns.
        /// </summary>
        private bool jobJsonColumnExists = false;
        private bool jobSourceJobGuidColumnExists = false;
        private bool authorJsonColumnExists = false;
        /// <summary>
        /// Set to false by both constructors and true after HasJsonColumn, so column detection
        /// happens at most once per instance.
        /// </summary>
        private bool readColumnDetails;
        /// <summary>
        /// The root folder; each job's database lives in a subfolder named by its id.
        /// </summary>
        private readonly string localPersistencyFolder;

        /// <summary>
        /// These locks are static, so all handler instances in the process share them. Writes to
        /// different jobs wait for each other, and each lazy loader kind is serialized across jobs.
        /// </summary>
        private static readonly object lockObjRead = new object();
        private static readonly object lockObjWrite = new object();
        private static readonly object lockObjReadDelayLoadingTests = new object();
        private static readonly object lockObjReadDelayLoadingTestHistory = new object();
        private static readonly object lockObjReadDelayLoadingTestIdentifiers = new object();

        #endregion
    }
}
