/*
 * Stores general properties in a SQLite table named GeneralProperty, where each row is tied to an
 * owning entity through DependentEntityGuid. AddTable creates the table. Every save path funnels
 * into PersistGeneralProperty, which upserts one row keyed by ObjectUniqueIdentifier. The readers
 * rebuild property objects through the injected factory. After a server sync, EntitySyncedToServer
 * first writes each entity's State inside one transaction, then removes the rows of entities that
 * are marked deleted and already synced. Both DeleteJobEntity overloads serialize on a private
 * lock object, but the save and read paths do not take that lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlow.Persistency
{
    /// <summary>
    /// The keepHistory arguments this handler receives are never read, and it keeps no history
    /// rows.
    /// </summary>
    internal class GeneralPropertySummaryPersistencyHandler :
        IDependentJobEntityPersistencyHandler<IGeneralProperty>
    {
        #region Fields

        /// <summary>
        /// Every command in this handler is built from this adapter, and Dispose disposes it, so
        /// the handler ends the life of the adapter passed to the constructor.
        /// </summary>
        private readonly ISQLiteConnectionAdapter m_sqLiteConnectionAdapter;
        private readonly IPersistencyJobEntityFactory m_persistencyJobEntityFactory;
        /// <summary>
        /// Only the two DeleteJobEntity overloads take this lock; reads and upserts run without it.
        /// </summary>
        private readonly object m_locObj = new object();

        #endregion Fields

        #region Constructor

        public GeneralPropertySummaryPersistencyHandler(
            ISQLiteConnectionAdapter sqLiteConnectionAdapter, IPersistencyJobEntityFactory persistencyJobEntityFactory)
        {
            m_sqLiteConnectionAdapter = sqLiteConnectionAdapter;
            m_persistencyJobEntityFactory = persistencyJobEntityFactory;
        }

        #endregion Constructor

        #region IDependentJobEntityPersistencyHandler

        #region JobGeneralProperty

        /// <summary>
        /// The statement has no IF NOT EXISTS, so SQLite rejects a call made when the table already
        /// exists. The method never returns false.
        /// </summary>
        public bool AddTable()
        {
            using (ISQLiteCommandAdapter command = m_sqLiteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText =
                    "CREATE TABLE " +
                    "GeneralProperty" +
                    "(ObjectUniqueIdentifier guid PRIMARY KEY,DependentEntityGuid guid,DisplayName TEXT,Value TEXT,Category byte)";
                command.ExecuteNonQuery();
            }

            return true;
        }

        /// <summary>
        /// Returns every row in the table and pairs each rebuilt property with the owner guid from
        /// DependentEntityGuid; an empty table gives an empty list.
        /// </summary>
        public List<DependentSyncEntity<IGeneralProperty>> ReadAll()
        {
            var generalPropertyList = new List<DependentSyncEntity<IGeneralProperty>>();
            using (ISQLiteCommandAdapter command = m_sqLiteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText =
                    "SELECT * FROM GeneralProperty";
                using (ISQLiteDataReaderAdapter reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The cast throws InvalidCastException if the factory returns an object
                        // that does not implement IGeneralPropertyInternal.
                        var generalProperty = (IGeneralPropertyInternal)m_persistencyJobEntityFactory.CreateGeneralProperty();
                        // The direct cast requires ObjectUniqueIdentifier to be non-null in every
                        // row; the two text columns below fall back to string.Empty instead.
                        generalProperty.ObjectUniqueIdentifier = (Guid)reader["ObjectUniqueIdentifier"];
                        generalProperty.DisplayName = reader.GetValueOrDefault<string>("DisplayName", string.Empty);
                        generalProperty.Value = reader.GetValueOrDefault<string>("Value", string.Empty);
                        // Enum.Parse with ignoreCase accepts either a member name in any letter
                        // case or a numeric string. A stored "2" and a stored name both parse, and
                        // a text that is neither throws.
                        generalProperty.Category =
                            (GeneralPropertyCategory)Enum.Parse(typeof(GeneralPropertyCategory), reader["Category"].ToString(), true);
                        var dependentEntity = new DependentSyncEntity<IGeneralProperty>((Guid)reader["DependentEntityGuid"], generalProperty);
                        generalPropertyList.Add(dependentEntity);
                    }
                }
            }
            return generalPropertyList;
        }

        /// <summary>
        /// Maps rows the same way ReadAll does, but only for one owner and without the owner guid
        /// in the result; an owner with no rows yields an empty list.
        /// </summary>
        public List<IGeneralProperty> Read(Guid dependentEntityUniqueId)
        {            
            var generalPropertyList = new List<IGeneralProperty>();
            using (ISQLiteCommandAdapter command = m_sqLiteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText =
                    "SELECT * FROM GeneralProperty where DependentEntityGuid = @dependentEntityGuid";
                command.Parameters.AddWithValue(
                    "@dependentEntityGuid",
                    dependentEntityUniqueId);
                using (ISQLiteDataReaderAdapter reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var generalProperty = 
                            (IGeneralPropertyInternal)m_persistencyJobEntityFactory.CreateGeneralProperty();
                        generalProperty.ObjectUniqueIdentifier = (Guid)reader["ObjectUniqueIdentifier"];
                        generalProperty.DisplayName = reader.GetValueOrDefault<string>("DisplayName", string.Empty);
                        generalProperty.Value = reader.GetValueOrDefault<string>("Value", string.Empty);
                        generalProperty.Category =
                            (GeneralPropertyCategory)Enum.Parse(typeof (GeneralPropertyCategory), reader["Category"].ToString(), true);
                        generalPropertyList.Add(generalProperty);
                    }
                }
            }
            return generalPropertyList;
        }

        /// <summary>
        /// historyEntity is always null, so callers get no history copy from this handler.
        /// </summary>
        public bool UpdateJobEntity(ISynchroObject jobEntity, Guid dependentEntityUniqueId, bool keepHistory, out ISynchroObject historyEntity)
        {
            historyEntity = null;
            PersistGeneralProperty((IGeneralProperty) jobEntity, dependentEntityUniqueId);
            return true;
        }

        public bool UpdateJobEntity(IEnumerable<ISynchroObject> jobEntities, Guid dependentEntityUniqueId, bool keepHistory)
        {
            foreach (ISynchroObject jobEntity in jobEntities)
                PersistGeneralProperty((IGeneralProperty) jobEntity, dependentEntityUniqueId);
            return true;
        }

        /// <summary>
        /// Locks on the entity instance itself, so other code locking that same object waits while
        /// it is written. The other save overloads take no lock.
        /// </summary>
        public bool UpdateJobEntity(IGeneralProperty generalPropertyEntity, Guid dependentEntityGuid, bool keepHistory)
        {
            lock (generalPropertyEntity)
            {
                PersistGeneralProperty(generalPropertyEntity, dependentEntityGuid);
            }
            return true;
        }

        /// <summary>
        /// Each property is upserted under the same owner guid, one statement per item.
        /// </summary>
        public bool SaveJobEntity(IEnumerable<IGeneralProperty> jobEntities, Guid dependentEntityUniqueId, bool keepHistory)
        {
            foreach (IGeneralProperty generalProperty in jobEntities)
                PersistGeneralProperty(generalProperty, dependentEntityUniqueId);
            return true;
        }

        /// <summary>
        /// Removes every property of one owner in a single statement.
        /// </summary>
        public bool DeleteJobEntity(Guid dependentEntityUniqueId)
        {
            lock (m_locObj)
            {
                string deleteCommandText =
                    "delete from GeneralProperty where DependentEntityGuid = @dependentEntityGuid";
                using (ISQLiteCommandAdapter deleteCommand = m_sqLiteConnectionAdapter.CreateSQLiteCommand(deleteCommandText))
                {
                    deleteCommand.CommandText =
                        "delete from GeneralProperty where DependentEntityGuid = @dependentEntityGuid";
                    deleteCommand.Parameters.AddWithValue(
                        "@dependentEntityGuid",
                        dependentEntityUniqueId);
                    deleteCommand.ExecuteNonQuery();
                }
            }
            return true;
        }

        /// <summary>
        /// Always removes the row outright; keepWithFlag is ignored, and the table schema has no
        /// deleted-flag column.
        /// </summary>
        public bool DeleteJobEntity(ISynchroObject jobentity, bool keepWithFlag)
        {
            lock (m_locObj)
            {
                var generalProperty = (IGeneralProperty) jobentity;
                using (ISQLiteCommandAdapter command = m_sqLiteConnectionAdapter.CreateSQLiteCommand())
                {
                    command.CommandText =
                        "delete from GeneralProperty where ObjectUniqueIdentifier = @objectUniqueIdentifier";
                    command.Parameters.AddWithValue(
                        "@objectUniqueIdentifier",
                        generalProperty.ObjectUniqueIdentifier);
                    command.ExecuteNonQuery();
                }
            }
            return true;
        }

        /// <summary>
        /// Passes false for every entity, so each row is removed rather than flagged.
        /// </summary>
        public bool DeleteJobEntities(IEnumerable<ISynchroObject> jobEntities, bool keepWithFlag)
        {
            foreach (ISynchroObject jobEntity in jobEntities)
                DeleteJobEntity(jobEntity, false);
            return true;
        }

        /// <summary>
        /// A null or empty property collection is skipped, and the method returns true either way.
        /// </summary>
        public bool JobSyncedToServer(IJob job)
        {
            if (job.GeneralProperties != null && job.GeneralProperties.Any())
                EntitySyncedToServer(job.GeneralProperties);
            return true;
        }

        /// <summary>
        /// changeEntities is enumerated twice: once to write states, and again lazily by the
        /// deleted-entity query while DeleteJobEntities iterates. A sequence that can only be read
        /// once would yield nothing on the second pass.
        /// </summary>
        public void EntitySyncedToServer<T>(IEnumerable<T> changeEntities)
            where T : ISynchroObject
        {
            UpdateAllSyncStatus(changeEntities);

            // Example: among three entities, if one has IsDeleted set and SyncObjectState.IsSynced
            // returns true for it, only that row is removed. An entity that is deleted but not yet
            // synced keeps its row.
            var deletedEntities = from entity in changeEntities
                                  where entity.IsDeleted && SyncObjectState.IsSynced(entity)
                                  select entity;
            DeleteJobEntities(deletedEntities.Cast<ISynchroObject>(), false);
        }

        /// <summary>
        /// All state writes share one transaction, and Commit is reached only after the loop has
        /// handled every entity.
        /// </summary>
        private void UpdateAllSyncStatus<T>(IEnumerable<T> synchroEntities) where T : ISynchroObject
        {
            using (var transaction = m_sqLiteConnectionAdapter.BeginTransaction())
            {
                foreach (T synchroEntity in synchroEntities)
                {
                    UpdateSyncStatus(synchroEntity.ObjectUniqueIdentifier, synchroEntity.State);
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Writes the State byte for the row with this ObjectUniqueIdentifier; an id with no row
        /// updates nothing.
        /// </summary>
        private void UpdateSyncStatus(Guid objectUniqueIdentifier, byte syncState)
        {
            using (var command = m_sqLiteConnectionAdapter.CreateSQLiteCommand())
            {
                command.CommandText = "UPDATE " +
                    "GeneralProperty" +
                    " SET State=@syncState where ObjectUniqueIdentifier = @objectUniqueIdentifier";

                command.Parameters.AddWithValue("@syncState", syncState);
                command.Parameters.AddWithValue("@objectUniqueIdentifier", objectUniqueIdentifier);

                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// INSERT OR REPLACE keys on the ObjectUniqueIdentifier primary key. A new id inserts a
        /// row. An existing id replaces the whole row, which can also move the property to a
        /// different DependentEntityGuid.
        /// </summary>
        private void PersistGeneralProperty(IGeneralProperty generalPropertyEntity, Guid dependentEntityGuid)
        {
            string sqlCommand = "INSERT OR REPLACE INTO " +
                "GeneralProperty" +
                "(ObjectUniqueIdentifier," +
                    "DependentEntityGuid," +                        
                        "DisplayName," +
                            "Value," +
                                "Category)";
            sqlCommand += "VALUES(@objectUniqueIdentifier," +
                            "@dependentEntityGuid," +
                                "@displayName," +
                                    "@value," +
                                        "@category)";
            using (
                ISQLiteCommandAdapter command = m_sqLiteConnectionAdapter.CreateSQLiteCommand(sqlCommand))
            {
                command.Parameters.AddWithValue(
                    "@objectUniqueIdentifier",
                    generalPropertyEntity.ObjectUniqueIdentifier);
                command.Parameters.AddWithValue(
                    "@dependentEntityGuid",
                    dependentEntityGuid);
                command.Parameters.AddWithValue(
                    "@displayName",
                    generalPropertyEntity.DisplayName);
                command.Parameters.AddWithValue(
                    "@value",
                    generalPropertyEntity.Value);
                // Category goes to the adapter as the enum value, and Read and ReadAll parse it
                // back from the stored column's text.
                command.Parameters.AddWithValue(
                    "@category",
                    generalPropertyEntity.Category);
                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Disposes the connection adapter, so any other holder of the same adapter instance is
        /// left with a disposed one.
        /// </summary>
        public void Dispose()
        {
            m_sqLiteConnectionAdapter.Dispose();
        }

        #endregion JobGeneralProperty

        #endregion IDependentJobEntityPersistencyHandler
    }
}
