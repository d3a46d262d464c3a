/*
 * Persists test entities in the Test table of a SQLite database and coordinates the per-test child
 * handlers for configuration files, result files, user comments, attachments and history
 * snapshots. Writes go through PersistData, which can first save the stored row as a history
 * snapshot and then replaces the row and reconciles its children. Read and ReadTestTable rebuild
 * entities from rows plus child records, and both call EnsureDatabaseUpToDate first so that
 * columns added later exist in older databases. After a server sync, EntitySyncedToServer sends
 * history snapshots to the history handler, updates the stored sync state and hard-deletes rows
 * that were soft-deleted and are now synced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlow.Persistency
{
  /// <summary>
  /// Implements the generic job-entity persistency contract for ITest and casts every incoming
  /// ISynchroObject to ITest or ITestInternal, so other entity types fail with an
  /// InvalidCastException.
  /// </summary>
  internal class TestsPersistencyHandler : IJobEntitiesPersistencyHandler<ITest>
  {
    private readonly ISQLiteConnectionAdapter sqliteConnectionAdapter;
    private readonly IPersistencyJobEntityFactory persistencyJobEntityFactory;

    /// <summary>
    /// Child handlers keyed by the owning test's ObjectUniqueIdentifier; PersistData, Read and
    /// DeleteJobEntity all route the test's children through them.
    /// </summary>
    private readonly TestConfigurationFilePersistencyHandler configurationFilePersistencyHandler;
    private readonly TestUserCommentPersistencyHandler userCommentPersistencyHandler;
    private readonly TestResultFilePersistencyHandler testResultFilePersistencyHandler;
    private readonly TestHistoryPersistencyHandler testHistoryPersistencyHandler;
    private readonly TestAttachmentFilePersistencyHandler testAttachmentFilePersistenceHandler;
    /// <summary>
    /// Per-instance cache: once the column check has completed, later calls to
    /// EnsureDatabaseUpToDate return at once without querying the schema.
    /// </summary>
    private bool databaseUpToDate;
    /// <summary>
    /// Job captured at construction; UpdateAllSyncStatus searches its Tests to push new sync state
    /// into the in-memory test objects.
    /// </summary>
    private IJob job;

    public TestsPersistencyHandler(ISQLiteConnectionAdapter sqliteConnectionAdapter,
      IPersistencyJobEntityFactory persistencyJobEntityFactory,
      TestConfigurationFilePersistencyHandler configurationFilePersistencyHandler,
      TestUserCommentPersistencyHandler userCommentPersistencyHandler,
      TestResultFilePersistencyHandler testResultFilePersistencyHandler,
      TestHistoryPersistencyHandler testHistoryPersistencyHandler,
      TestAttachmentFilePersistencyHandler testAttachmentFilePersistencyHandler,
      IJob job)
    {
      this.sqliteConnectionAdapter = sqliteConnectionAdapter;
      this.persistencyJobEntityFactory = persistencyJobEntityFactory;
      this.configurationFilePersistencyHandler = configurationFilePersistencyHandler;
      this.userCommentPersistencyHandler = userCommentPersistencyHandler;
      this.testResultFilePersistencyHandler = testResultFilePersistencyHandler;
      this.testHistoryPersistencyHandler = testHistoryPersistencyHandler;
      this.testAttachmentFilePersistenceHandler = testAttachmentFilePersistencyHandler;
      this.job = job;
    }

    /// <summary>
    /// Creates the Test table with all current columns, so a new database needs no later ALTER
    /// TABLE, and then has the history handler create its own table; it returns true on every path
    /// that does not throw.
    /// </summary>
    public bool AddTable()
    {
      using (ISQLiteCommandAdapter CreateTableCommand = this.sqliteConnectionAdapter.CreateSQLiteCommand())
      {
        // IsDeleted is NOT NULL DEFAULT 0, so any insert that leaves it out stores a test that is
        // not deleted.
        CreateTableCommand.CommandText =
          $"CREATE TABLE {nameof(Test)}({nameof(ITest.ObjectUniqueIdentifier)} guid PRIMARY KEY," +
          $"{nameof(ITest.TestCategory)} guid," +
          $"{nameof(ITest.TestIdentifier)} guid," +
          "TestVerdict byte," +
          $"{nameof(ITest.AcquisitionTime)} TEXT," +
          $"{nameof(ITest.TimeStamp)} TEXT," +
          $"{nameof(ITest.State)} Byte," +
          "Json string," +
          $"{nameof(ITest.ExecutedBy)} TEXT," +
          "IsDeleted BOOLEAN NOT NULL DEFAULT 0," +
          "Latitude TEXT," +
          "Longitude TEXT," +
          "GeoTimeStamp TEXT," +
          "Altitude TEXT," +
          "HorizontalAccuracy TEXT," +
          "GeoError TEXT)";

        CreateTableCommand.ExecuteNonQuery();
      }
      // The history table is created immediately after the Test table, so both exist before the
      // first PersistData call with keepHistory set.
      this.testHistoryPersistencyHandler.AddTable();
      return true;
    }

    /// <summary>
    /// Single-entity update that can hand back the snapshot PersistData stored in history, or null
    /// when no snapshot was taken.
    /// </summary>
    public bool UpdateJobEntity(ISynchroObject jobentity, Guid dependentEntityUniqueId, bool keepHistory, out ISynchroObject historyEntity)
    {
      return this.PersistData((ITest)jobentity, keepHistory, out historyEntity);
    }

    /// <summary>
    /// Each entity is persisted separately; history snapshots are still saved but not returned, and
    /// the result is true unless an exception is thrown.
    /// </summary>
    public bool UpdateJobEntity(IEnumerable<ISynchroObject> jobEntities, Guid dependentEntityUniqueId, bool keepHistory)
    {
      foreach (ISynchroObject entity in jobEntities)
      {
        this.PersistData((ITest)entity, keepHistory, out _);
      }
      return true;
    }

    public bool UpdateJobEntity(ITest jobentity, bool keepHistory)
    {
      return this.PersistData(jobentity, false, out _);
    }

    /// <summary>
    /// Casts and forwards to the ITest overload, which does the actual row and child deletion.
    /// </summary>
    public bool DeleteJobEntity(ISynchroObject jobentity, bool keepWithFlag)
    {
      return this.DeleteJobEntity((ITest)jobentity, keepWithFlag);
    }

    /// <summary>
    /// Goes through the ISynchroObject overload one entity at a time; EntitySyncedToServer uses
    /// this path with keepWithFlag false to remove rows outright.
    /// </summary>
    public bool DeleteJobEntities(IEnumerable<ISynchroObject> jobEntities, bool keepWithFlag)
    {
      foreach (ISynchroObject entity in jobEntities)
      {
        this.DeleteJobEntity(entity, keepWithFlag);
      }
      return true;
    }

    /// <summary>
    /// Uses the Tests of the job passed in, not the stored job field, and does nothing when that
    /// collection is null or empty.
    /// </summary>
    public bool JobSyncedToServer(IJob job)
    {
      if (job.Tests != null && job.Tests.Any())
        this.EntitySyncedToServer(job.Tests);
      return true;
    }

    /// <summary>
    /// Entities flagged as history copies go to the history handler, and all others get their
    /// stored and in-memory sync state updated. For example, with three entities where one is a
    /// history copy and one non-history entity is IsDeleted and synced afterwards, one goes to the
    /// history handler, two get their State updated and one row is then deleted.
    /// </summary>
    public void EntitySyncedToServer<T>(IEnumerable<T> changeEntities) where T : ISynchroObject
    {
      if (changeEntities.Any())
      {
        var history = changeEntities.Where(i => ((ITestInternal)i).IsHistory).ToList();
        if (history.Any())
          this.testHistoryPersistencyHandler.EntitySyncedToServer(history);

        var nonHistoryEntities = changeEntities.Where(i => !((ITestInternal)i).IsHistory).ToList();
        if (nonHistoryEntities.Any())
        {
          this.UpdateAllSyncStatus(nonHistoryEntities);

          // This query is deferred, so IsDeleted and IsSynced are only checked while
          // DeleteJobEntities enumerates it, which is after UpdateAllSyncStatus has run.
          IEnumerable<T> deletables = nonHistoryEntities
            .Where(entity => ((ISynchroObjectInternal)entity).IsDeleted && SyncObjectState.IsSynced(entity));
          this.DeleteJobEntities(deletables.Cast<ISynchroObject>(), false);
        }
      }
    }

    /// <summary>
    /// All entities are handled inside one transaction, which is committed only after the loop has
    /// finished for every entity.
    /// </summary>
    private void UpdateAllSyncStatus<T>(IEnumerable<T> synchroEntities) where T : ISynchroObject
    {
      using (ISQLiteTransactionAdapter transaction = this.sqliteConnectionAdapter.BeginTransaction())
      {
        foreach (T synchroEntity in synchroEntities)
        {
          // The entity receives ReadTestTable to load its stored row and UpdateSyncStatus to write
          // a new State byte, and decides itself which of them to call.
          synchroEntity.UpdatePersistencySyncStatus(ReadTestTable, UpdateSyncStatus);
          // Looks up the live test in the job by identifier and copies the sync state onto it, so
          // the in-memory job matches the database; entities with no match in the job are updated
          // only in storage.
          ITest updatableEntity = this.job.Tests.FirstOrDefault(x => x != null && x.ObjectUniqueIdentifier == synchroEntity.ObjectUniqueIdentifier);
          if (updatableEntity != null)
            updatableEntity.UpdateSyncStateFromSyncCopy(synchroEntity);
        }
        transaction.Commit();
      }
    }

    /// <summary>
    /// Changes only the State column of one row; when no row has that identifier, nothing is
    /// changed and no error is raised.
    /// </summary>
    private void UpdateSyncStatus(Guid objectUniqueIdentifier, byte syncState)
    {
      using (var UpdateSyncStatusCommand = sqliteConnectionAdapter.CreateSQLiteCommand())
      {
        UpdateSyncStatusCommand.CommandText =
          $"UPDATE {nameof(Test)} SET {nameof(ISynchroObject.State)}=@syncState where {nameof(ITest.ObjectUniqueIdentifier)} = @objectUniqueIdentifier";
        UpdateSyncStatusCommand.Parameters.AddWithValue("@syncState", syncState);
        UpdateSyncStatusCommand.Parameters.AddWithValue("@objectUniqueIdentifier", objectUniqueIdentifier);
        UpdateSyncStatusCommand.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Child rows for all tests are loaded once into lookups keyed by owning test id, and each test
    /// row then takes its part by indexer rather than running a query per test.
    /// </summary>
    public List<ITest> Read()
    {
      List<ITest> tests = new List<ITest>();
      try
      {
        var testConfigurationFiles = this.configurationFilePersistencyHandler.ReadAll().ToLookup(c => c.DependentGuid, c => c.Entity);
        var testResultFiles = this.testResultFilePersistencyHandler.ReadAll().ToLookup(c => c.DependentGuid, c => c.Entity);
        var testUserComments = this.userCommentPersistencyHandler.ReadAll().ToLookup(c => c.DependentGuid, c => c.Entity);

        // Runs after the child reads but before the Test query, which reads ExecutedBy and the
        // geolocation columns and needs them to exist.
        this.EnsureDatabaseUpToDate();

        // The inner join returns a test only when its TestIdentifier matches a row in the
        // TestIdentifier table, and the results come back in that table's RowNr order.
        using (ISQLiteCommandAdapter sqliteCommand = this.sqliteConnectionAdapter.CreateSQLiteCommand(
          $"select T.* from {nameof(Test)} T inner join {nameof(ITest.TestIdentifier)} TI " +
          $"on T.{nameof(ITest.TestIdentifier)} = TI.{nameof(ITest.ObjectUniqueIdentifier)} order by TI.{nameof(TestTypeDefinition.RowNr)}\t"))
        {
          using (var reader = sqliteCommand.ExecuteReader())
          {
            while (reader.Read())
            {
              ITestInternal entity = (ITestInternal)this.persistencyJobEntityFactory.CreateTest();
              Guid objectUniqueIdentifier = (Guid)reader[nameof(ITest.ObjectUniqueIdentifier)];
              entity.ObjectUniqueIdentifier = objectUniqueIdentifier;
              entity.TestCategory = (Guid)reader[nameof(ITest.TestCategory)];
              entity.TestIdentifier = (Guid)reader[nameof(ITest.TestIdentifier)];
              entity.AcquisitionTime = Utility.GetDateFromSqLiteString(reader[nameof(ITest.AcquisitionTime)].ToString());
              entity.TimeStamp = Utility.GetDateFromSqLiteString(reader[nameof(ITest.TimeStamp)].ToString());
              entity.State = byte.Parse(reader[nameof(ITest.State)].ToString());
              entity.IsDeleted = (bool)reader["IsDeleted"];
              ITest parentEntity = entity;

              // We expect to be able to read entities and then write them onto the server regardless of their complete dependencies being in place first.
              // Normally they are in place by the time they are read here, but if tests are written first and the rest afterwards,
              // there will be moments where not all files are present, so a missing dependency must not cause an error
              // simply because one entity isn't completely read.
              List<ITestConfigurationFile> test_configurationFiles = testConfigurationFiles[parentEntity.ObjectUniqueIdentifier].ToList();
              // The loaded configuration files get their TestId set back to the parent test, and
              // the comment below gets the same.
              foreach (var file in test_configurationFiles)
              {
                ((ITestConfigurationFileInternal)file).TestId = objectUniqueIdentifier;
              }
              entity.ConfigurationFiles = test_configurationFiles;
              // Indexing a lookup with a missing key yields an empty sequence, so a test with no
              // results gets an empty list rather than null.
              entity.Results = testResultFiles[parentEntity.ObjectUniqueIdentifier].ToList();
              // Only the first stored comment is used; if there are none, Comment keeps whatever
              // the factory-created entity holds.
              var comment = testUserComments[parentEntity.ObjectUniqueIdentifier].ToList().FirstOrDefault();
              if (comment != null)
              {
                ((ITestUserCommentInternal)comment).TestId = objectUniqueIdentifier;
                entity.Comment = comment;
              }
              // Enum.Parse with ignoreCase accepts either a member name in any letter case or its
              // numeric value as text, so either stored form parses.
              entity.Verdict = (TestVerdict)Enum.Parse(typeof(TestVerdict), reader["TestVerdict"].ToString(), true);
              entity.VersionInCompatibleFields = (string)reader["Json"];
              entity.ExecutedBy = reader.GetValueOrDefault(nameof(ITest.ExecutedBy), string.Empty);
              // Attachments are read with one query per test, unlike configuration files, results
              // and comments, which come from the lookups built above.
              entity.AttachmentFiles = this.testAttachmentFilePersistenceHandler.Read(objectUniqueIdentifier);

              entity.Geolocation.Lat = reader.GetValueOrDefault("Latitude", string.Empty);
              entity.Geolocation.Long = reader.GetValueOrDefault("Longitude", string.Empty);
              entity.Geolocation.TimeStamp = Utility.GetDateTimeOffsetFromSqLiteString(reader["GeoTimeStamp"].ToString());
              entity.Geolocation.Alt = reader.GetValueOrDefault("Altitude", string.Empty);
              entity.Geolocation.HorzAccuracy = reader.GetValueOrDefault("HorizontalAccuracy", string.Empty);
              // A NULL GeoError, which rows written without geolocation or before the column was
              // added contain, leaves Error at its factory default.
              if (!(reader["GeoError"] is DBNull))
              {
                entity.Geolocation.Error = (GeoLocationError)Enum.Parse(typeof(GeoLocationError), reader["GeoError"].ToString(), true);
              }

              tests.Add(entity);
            }
          }
        }
      }
      catch (Exception)
      {
        throw;
      }
      return tests;
    }

    /// <summary>
    /// Loads one stored test by identifier for PersistData's history check and for sync-status
    /// updates; it returns null when no row matches. Only results and attachments are attached
    /// here, not configuration files or the comment.
    /// </summary>
    private ITest ReadTestTable(Guid testGuid)
    {
      ITest test = null;
      this.EnsureDatabaseUpToDate();

      // Every result row in the database is read and grouped just to pick out the results of this
      // one test.
      var testResultFiles = this.testResultFilePersistencyHandler.ReadAll().ToLookup(c => c.DependentGuid, c => c.Entity);
      using (ISQLiteCommandAdapter sqliteCommand = this.sqliteConnectionAdapter.CreateSQLiteCommand(
        $"SELECT * FROM {nameof(Test)} where {nameof(ITest.ObjectUniqueIdentifier)} = @objectUniqueIdentifier"))
      {
        sqliteCommand.Parameters.AddWithValue("@objectUniqueIdentifier", testGuid);
        using (var reader = sqliteCommand.ExecuteReader())
        {
          // The identifier is the primary key, so this loop runs once at most and test holds that
          // single row.
          while (reader.Read())
          {

            ITestInternal entity = (ITestInternal)this.persistencyJobEntityFactory.CreateTest();
            entity.ObjectUniqueIdentifier = (Guid)reader[nameof(ITest.ObjectUniqueIdentifier)];
            entity.TestCategory = (Guid)reader[nameof(ITest.TestCategory)];
            entity.TestIdentifier = (Guid)reader[nameof(ITest.TestIdentifier)];
            test = entity;
            entity.AcquisitionTime = Utility.GetDateFromSqLiteString(reader[nameof(ITest.AcquisitionTime)].ToString());
            entity.TimeStamp = Utility.GetDateFromSqLiteString(reader[nameof(ITest.TimeStamp)].ToString());
            entity.State = byte.Parse(reader[nameof(ITest.State)].ToString());
            entity.IsDeleted = (bool)reader["IsDeleted"];
            entity.Results = testResultFiles[test.ObjectUniqueIdentifier].ToList();
            entity.Verdict = (TestVerdict)Enum.Parse(typeof(TestVerdict), reader["TestVerdict"].ToString(), true);
            entity.VersionInCompatibleFields = (string)reader["Json"];
            entity.ExecutedBy = reader.GetValueOrDefault(nameof(ITest.ExecutedBy), string.Empty);
            entity.AttachmentFiles = this.testAttachmentFilePersistenceHandler.Read(testGuid);
            entity.Geolocation.Lat = reader.GetValueOrDefault("Latitude", string.Empty);
            entity.Geolocation.Long = reader.GetValueOrDefault("Longitude", string.Empty);
            entity.Geolocation.TimeStamp = Utility.GetDateTimeOffsetFromSqLiteString(reader["GeoTimeStamp"].ToString());
            entity.Geolocation.Alt = reader.GetValueOrDefault("Altitude", string.Empty);
            entity.Geolocation.HorzAccuracy = reader.GetValueOrDefault("HorizontalAccuracy", string.Empty);
            if (!(reader["GeoError"] is DBNull))
            {
              entity.Geolocation.Error = (GeoLocationError)Enum.Parse(typeof(GeoLocationError), reader["GeoError"].ToString(), true);
            }

            test = entity;
          }

        }


      }


      return test;
    }


    /// <summary>
    /// Persists each test in turn and returns true unless one of them throws.
    /// </summary>
    public bool SaveJobEntity(IEnumerable<ITest> jobentity, bool keepHistory)
    {
      foreach (ITest test in jobentity)
      {
        this.PersistData(test, false, out _);
      }
      return true;
    }

    /// <summary>
    /// With keepWithFlag the row stays and IsDeleted is set to true for a later sync; without it
    /// the row is removed. Either way the test's configuration files, result files and comment are
    /// deleted through the child handlers.
    /// </summary>
    public bool DeleteJobEntity(ITest jobEntity, bool keepWithFlag)
    {
      using (var LocalSqliteCommand = this.sqliteConnectionAdapter.CreateSQLiteCommand())
      {
        if (keepWithFlag)
        {
          LocalSqliteCommand.CommandText = $"Update {nameof(Test)} set IsDeleted = @isDeleted, {nameof(ISynchroObject.State)}=@isDirty where {nameof(ITest.ObjectUniqueIdentifier)} = @objectUniqueIdentifier";
          LocalSqliteCommand.Parameters.AddWithValue("isDeleted", true);
          LocalSqliteCommand.Parameters.AddWithValue("isDirty", true);
        }
        else
          LocalSqliteCommand.CommandText = $"delete from {nameof(Test)} where {nameof(ITest.ObjectUniqueIdentifier)} = @objectUniqueIdentifier";
        // Bound in both branches because both statements filter on @objectUniqueIdentifier.
        LocalSqliteCommand.Parameters.AddWithValue("objectUniqueIdentifier", jobEntity.ObjectUniqueIdentifier);

        LocalSqliteCommand.ExecuteNonQuery();
        this.configurationFilePersistencyHandler.DeleteJobEntity(jobEntity.ObjectUniqueIdentifier);
        this.testResultFilePersistencyHandler.DeleteJobEntity(jobEntity.ObjectUniqueIdentifier);
        this.userCommentPersistencyHandler.DeleteJobEntity(jobEntity.ObjectUniqueIdentifier);
      }
      return true;
    }

    /// <summary>
    /// Locking the entity serialises concurrent saves of the same test object, so the history
    /// check, row replace and child reconciliation for it do not interleave.
    /// </summary>
    private bool PersistData(ITest jobEntity, bool keepHistory, out ISynchroObject history)
    {
      lock (jobEntity)
      {
        history = null;

        if (keepHistory)
        {
          ITest existingEntity = this.ReadTestTable(jobEntity.ObjectUniqueIdentifier);

          // A snapshot is stored only when all four hold: a stored row exists, its verdict is not
          // NotExecuted, the incoming AcquisitionTime differs from the stored one, and the stored
          // row is still Dirty. For example, a stored Dirty row with a verdict set and a new
          // acquisition time is copied to history before being overwritten.
          if (this.testHistoryPersistencyHandler != null && existingEntity != null && existingEntity.Verdict != TestVerdict.NotExecuted && jobEntity.AcquisitionTime != existingEntity.AcquisitionTime &&
            existingEntity.State == SyncObjectState.Dirty)
          {
            this.testHistoryPersistencyHandler.SaveJobEntity(new[] { existingEntity }, true);
            history = existingEntity;
          }
        }

        // Must run before the insert, which names ExecutedBy and the geolocation columns that
        // older tables may lack.
        this.EnsureDatabaseUpToDate();

        // this create test is in fact a replace test, since primary key is objectguid and replace will occur. 
        // This makes for more stable code but may require some analysis in terms og wheter we need 
        // 1. update current test 2. replace test 3. create test if no update and no replace is required.
        using (var LocalSqliteCommand = this.sqliteConnectionAdapter.CreateSQLiteCommand())
        {
          // INSERT OR REPLACE on the primary key deletes any existing row and inserts a fresh one,
          // so IsDeleted, which is not listed, goes back to its default of 0 on each save.
          LocalSqliteCommand.CommandText = $"INSERT OR REPLACE INTO {nameof(Test)}(" +
            $"{nameof(ISynchroObject.ObjectUniqueIdentifier)}," +
            $"{nameof(ITest.TestCategory)}," +
            $"{nameof(ITest.TestIdentifier)}," +
            "TestVerdict," +
            $"{nameof(ITest.AcquisitionTime)}," +
            $"{nameof(ITest.TimeStamp)}," +
            $"{nameof(ITest.State)}," +
            "Json," +
            $"{nameof(ITest.ExecutedBy)}," +
            "Latitude," +
            "Longitude," +
            "GeoTimeStamp," +
            "Altitude," +
            "HorizontalAccuracy," +
            "GeoError) " +
              $"VALUES(" +
            ":objectUniqueIdentifier," +
            ":testCategory," +
            ":testIdentifier," +
            ":testVerdict," +
            ":acquisitionTime," +
            ":timeStamp," +
            ":state," +
            ":json," +
            ":executedBy," +
            ":latitude," +
            ":longitude," +
            ":geoTimeStamp," +
            ":altitude," +
            ":horizontalAccuracy," +
            ":geoError)";
          LocalSqliteCommand.Parameters.AddWithValue("objectUniqueIdentifier", jobEntity.ObjectUniqueIdentifier);
          LocalSqliteCommand.Parameters.AddWithValue("testCategory", jobEntity.TestCategory);
          LocalSqliteCommand.Parameters.AddWithValue("testIdentifier", jobEntity.TestIdentifier);
          LocalSqliteCommand.Parameters.AddWithValue("testVerdict", jobEntity.Verdict);
          LocalSqliteCommand.Parameters.AddWithValue("acquisitionTime", Utility.GetSqLiteDateString(jobEntity.AcquisitionTime));
          LocalSqliteCommand.Parameters.AddWithValue("timeStamp", Utility.GetSqLiteDateString(jobEntity.TimeStamp));
          LocalSqliteCommand.Parameters.AddWithValue("state", jobEntity.State);
          LocalSqliteCommand.Parameters.AddWithValue("json", jobEntity.VersionInCompatibleFields);
          // Without a Geolocation object every geolocation column is written as NULL, which Read
          // then treats as absent, for example leaving Error at its default.
          if (jobEntity.Geolocation != null)
          {
            LocalSqliteCommand.Parameters.AddWithValue("latitude", jobEntity.Geolocation.Lat);
            LocalSqliteCommand.Parameters.AddWithValue("longitude", jobEntity.Geolocation.Long);
            LocalSqliteCommand.Parameters.AddWithValue("geoTimeStamp", Utility.GetSqLiteDateTimeOffsetString(jobEntity.Geolocation.TimeStamp));
            LocalSqliteCommand.Parameters.AddWithValue("altitude", jobEntity.Geolocation.Alt);
            LocalSqliteCommand.Parameters.AddWithValue("horizontalAccuracy", jobEntity.Geolocation.HorzAccuracy);
            LocalSqliteCommand.Parameters.AddWithValue("geoError", jobEntity.Geolocation.Error);
          }
          else
          {
            LocalSqliteCommand.Parameters.AddWithValue<string>("latitude", null);
            LocalSqliteCommand.Parameters.AddWithValue<string>("longitude", null);
            LocalSqliteCommand.Parameters.AddWithValue<string>("geoTimeStamp", null);
            LocalSqliteCommand.Parameters.AddWithValue<string>("altitude", null);
            LocalSqliteCommand.Parameters.AddWithValue<string>("horizontalAccuracy", null);
            LocalSqliteCommand.Parameters.AddWithValue<string>("geoError", null);
          }
          // A null ExecutedBy is stored as an empty string so the column holds text for every
          // saved test.
          string executedBy = string.Empty;
          if (jobEntity.ExecutedBy != null)
          {
            executedBy = jobEntity.ExecutedBy;
          }
          LocalSqliteCommand.Parameters.AddWithValue($"{nameof(ITest.ExecutedBy)}", executedBy);
          LocalSqliteCommand.ExecuteNonQuery();
        }

        // Configuration files are matched with Except using the files' own equality: files stored
        // but no longer on the entity are deleted, and only files not yet stored are written.
        var localTestConfigurationFiles = this.configurationFilePersistencyHandler.Read(jobEntity.ObjectUniqueIdentifier);
        var deletedFileconfigurations = localTestConfigurationFiles.Except(jobEntity.ConfigurationFiles);
        foreach (var deleted in deletedFileconfigurations)
          this.configurationFilePersistencyHandler.DeleteJobEntity(deleted, false);
        var newFileConfigurations = jobEntity.ConfigurationFiles.Except(localTestConfigurationFiles);
        foreach (var newEntity in newFileConfigurations)
          this.configurationFilePersistencyHandler.UpdateJobEntity(newEntity, jobEntity.ObjectUniqueIdentifier, keepHistory);

        var localTestResultFiles = this.testResultFilePersistencyHandler.Read(jobEntity.ObjectUniqueIdentifier);
        // Results are matched by ObjectUniqueIdentifier. For example, with stored results A and B
        // and entity results B and C, only A is deleted, and then B and C are both written.
        var deletedResult = localTestResultFiles.Select(r => r.ObjectUniqueIdentifier).Except(jobEntity.Results.Select(r => r.ObjectUniqueIdentifier));
        foreach (var deleted in localTestResultFiles.Where(x => deletedResult.Contains(x.ObjectUniqueIdentifier)))
          this.testResultFilePersistencyHandler.DeleteJobEntity(deleted, false);
        foreach (var entity in jobEntity.Results)
          this.testResultFilePersistencyHandler.UpdateJobEntity(entity, jobEntity.ObjectUniqueIdentifier, keepHistory);

        // The comment is written on every save, with the test's id as its owner.
        this.userCommentPersistencyHandler.UpdateJobEntity(jobEntity.Comment, jobEntity.ObjectUniqueIdentifier, keepHistory);

        // Every attachment on the entity is written on every save; attachments stored but no
        // longer on the entity are not removed in this loop.
        foreach (var entity in jobEntity.AttachmentFiles)
          this.testAttachmentFilePersistenceHandler.UpdateJobEntity(entity, jobEntity.ObjectUniqueIdentifier, keepHistory);
      }
      return true;
    }

    /// <summary>
    /// Adds any of the seven columns missing from an older Test table, so reads and writes can name
    /// every current column. It is called before Read, ReadTestTable and PersistData access the
    /// table.
    /// </summary>
    public void EnsureDatabaseUpToDate()
    {
      if (this.databaseUpToDate)
        return;

      List<string> existingColumns = new List<string>();
      using (ISQLiteCommandAdapter UpdateColumnsCommand = this.sqliteConnectionAdapter.CreateSQLiteCommand())
      {
        UpdateColumnsCommand.CommandText = $"PRAGMA table_info({nameof(Test)})";

        using (var reader = UpdateColumnsCommand.ExecuteReader())
        {
          int nameIndex = reader.GetOrdinal("Name");
          while (reader.Read())
            existingColumns.Add(reader.GetString(nameIndex));
          // The reader is closed before the same command object is reused for the ALTER TABLE
          // statements.
          reader.Close();
        }

        // Each column is checked and added on its own, so a table missing only some of them, such
        // as one that has ExecutedBy but no geolocation columns, gets exactly the missing ones.
        if (!existingColumns.Contains(nameof(ITest.ExecutedBy)))
        {
          UpdateColumnsCommand.CommandText = $"ALTER TABLE {nameof(Test)} ADD COLUMN {nameof(ITest.ExecutedBy)} TEXT";
          UpdateColumnsCommand.ExecuteNonQuery();
        }
        if (!existingColumns.Contains("Latitude"))
        {
          UpdateColumnsCommand.CommandText = $"ALTER TABLE {nameof(Test)} ADD COLUMN Latitude TEXT";
          UpdateColumnsCommand.ExecuteNonQuery();
        }
        if (!existingColumns.Contains("Longitude"))
        {
          UpdateColumnsCommand.CommandText = $"ALTER TABLE {nameof(Test)} ADD COLUMN Longitude TEXT";
          UpdateColumnsCommand.ExecuteNonQuery();
        }
        if (!existingColumns.Contains("GeoTimeStamp"))
        {
          UpdateColumnsCommand.CommandText = $"ALTER TABLE {nameof(Test)} ADD COLUMN GeoTimeStamp TEXT";
          UpdateColumnsCommand.ExecuteNonQuery();
        }
        if (!existingColumns.Contains("Altitude"))
        {
          UpdateColumnsCommand.CommandText = $"ALTER TABLE {nameof(Test)} ADD COLUMN Altitude TEXT";
          UpdateColumnsCommand.ExecuteNonQuery();
        }
        if (!existingColumns.Contains("HorizontalAccuracy"))
        {
          UpdateColumnsCommand.CommandText = $"ALTER TABLE {nameof(Test)} ADD COLUMN HorizontalAccuracy TEXT";
          UpdateColumnsCommand.ExecuteNonQuery();
        }
        if (!existingColumns.Contains("GeoError"))
        {
          UpdateColumnsCommand.CommandText = $"ALTER TABLE {nameof(Test)} ADD COLUMN GeoError TEXT";
          UpdateColumnsCommand.ExecuteNonQuery();
        }

        // Set only after every check has run, so if a statement throws the flag stays false and
        // the next call checks the schema again.
        this.databaseUpToDate = true;
      }
    }
  }
}
