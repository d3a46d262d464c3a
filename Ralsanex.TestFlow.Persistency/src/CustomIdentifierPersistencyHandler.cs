/*
 * Keeps custom identifiers in a SQLite table keyed by ObjectUniqueIdentifier and grouped by the
 * guid of the entity that owns them. The other methods all query the table that AddTable creates,
 * so it has to exist before they run. Read and ReadAll get blank entities from the factory and
 * fill them row by row, and ReadAll also pairs each one with its owner's guid. UpdateJobEntity and
 * SaveJobEntity both go through PersistData, which upserts one row per identifier, while
 * DeleteJobEntity removes every row of one owner.
 */
namespace Ralsanex.TestFlow.Persistency
{
    using System;
    using System.Collections.Generic;
    using Ralsanex.TestFlow.JobManager.Definitions;
    /// <summary>
    /// Stores custom identifiers per dependent entity; unlike configuration files they have no sync
    /// state and no history.
    /// </summary>
    internal class CustomIdentifierPersistencyHandler
    {
        private readonly ISQLiteConnectionAdapter m_sqliteConnectionAdapter;
        private readonly IPersistencyJobEntityFactory m_persistencyJobEntityFactory;
        public CustomIdentifierPersistencyHandler(ISQLiteConnectionAdapter sqliteConnectionAdapter, IPersistencyJobEntityFactory persistencyJobEntityFactory)
        {
            m_sqliteConnectionAdapter = sqliteConnectionAdapter;
            m_persistencyJobEntityFactory = persistencyJobEntityFactory;
        }
        public bool AddTable()
        {
            using (var sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                // Plain CREATE TABLE, so calling this on an existing database throws.
                sqliteCommand.CommandText = @"CREATE TABLE CustomIdentifier(ObjectUniqueIdentifier guid PRIMARY KEY,DependentEntityGuid guid,DisplayName TEXT,Value TEXT,Json TEXT)";
                sqliteCommand.ExecuteNonQuery();
            }
            return true;
        }
        public List<ICustomIdentifier> Read(Guid dependentEntityUniqueId)
        {
            // Stays empty when no row has the given DependentEntityGuid, so a missing owner gives
            // an empty list rather than null.
            List<ICustomIdentifier> identitfiers = new List<ICustomIdentifier>();
            using (var sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                sqliteCommand.CommandText = "SELECT* FROM CustomIdentifier where DependentEntityGuid = :dependentEntityGuid";
                sqliteCommand.Parameters.AddWithValue("dependentEntityGuid", dependentEntityUniqueId);
                using (var reader = sqliteCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The cast to the internal interface is what makes the setters below
                        // reachable; a factory result that does not implement it throws
                        // InvalidCastException before any field is set.
                        ICustomIdentifierInternal resultIdentifier = (ICustomIdentifierInternal)m_persistencyJobEntityFactory.CreateCustomIdentifier();
                        resultIdentifier.ObjectUniqueIdentifier = (Guid)reader["ObjectUniqueIdentifier"];
                        resultIdentifier.DisplayName = (string)reader["DisplayName"];
                        resultIdentifier.Value = (string)reader["Value"];
                        // Json falls back to empty when NULL, while DisplayName and Value casts
                        // throw on NULL.
                        resultIdentifier.VersionInCompatibleFields = reader.GetValueOrDefault("Json", string.Empty);
                        identitfiers.Add(resultIdentifier);
                    }
                    return identitfiers;
                }
            }
        }

        public List<DependentEntity<ICustomIdentifier>> ReadAll()
        {
            // ReadAll returns rows of every owner, each wrapped with its own DependentEntityGuid,
            // and an empty list for an empty table.
            List<DependentEntity<ICustomIdentifier>> identitfiers = new List<DependentEntity<ICustomIdentifier>>();
            using (var sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                sqliteCommand.CommandText = "SELECT* FROM CustomIdentifier";
                using (var reader = sqliteCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ICustomIdentifierInternal resultIdentifier = (ICustomIdentifierInternal)m_persistencyJobEntityFactory.CreateCustomIdentifier();
                        resultIdentifier.ObjectUniqueIdentifier = (Guid)reader["ObjectUniqueIdentifier"];
                        resultIdentifier.DisplayName = (string)reader["DisplayName"];
                        resultIdentifier.Value = (string)reader["Value"];
                        resultIdentifier.VersionInCompatibleFields = reader.GetValueOrDefault("Json", string.Empty);
                        // The owner guid is taken from the same row, so a caller can regroup the
                        // flat list by owner.
                        Guid dependentEntityUniqueId = (Guid)reader["DependentEntityGuid"];
                        identitfiers.Add(new DependentEntity<ICustomIdentifier>(dependentEntityUniqueId, resultIdentifier));
                    }
                    return identitfiers;
                }
            }
        }

        /// <summary>
        /// keepHistory is accepted for a shared call shape but ignored; no history table exists for
        /// identifiers.
        /// </summary>
        public bool UpdateJobEntity(ICustomIdentifier jobEntity, Guid dependentEntityUniqueId, bool keepHistory)
        {
            PersistData(jobEntity, dependentEntityUniqueId);
            // Always true; a failed write shows up as an exception from PersistData rather than as
            // false.
            return true;
        }
        /// <summary>
        /// keepHistory is ignored here as well, and no transaction is opened, so each identifier is
        /// written by its own command. If the list holds two entries with the same
        /// ObjectUniqueIdentifier, the second replace overwrites the first, and one row remains
        /// with the later values.
        /// </summary>
        public bool SaveJobEntity(List<ICustomIdentifier> jobEntity, Guid dependentEntityUniqueId, bool keepHistory)
        {
            foreach (var identifier in jobEntity)
            {
                PersistData(identifier, dependentEntityUniqueId);
            }
            return true;
        }

        public bool DeleteJobEntity(Guid dependentEntityUniqueId)
        {
            // The WHERE clause matches DependentEntityGuid, so all identifiers of the given
            // dependent entity are removed.
            using (var sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand("delete from CustomIdentifier where DependentEntityGuid = :dependentEntityGuid"))
            {
                sqliteCommand.Parameters.AddWithValue("dependentEntityGuid", dependentEntityUniqueId);
                sqliteCommand.ExecuteNonQuery();
            }
            // Returns true even when no row matched, so deleting an owner with no identifiers is
            // not an error.
            return true;
        }
        void PersistData(ICustomIdentifier jobEntity, Guid dependentEntityUniqueId)
        {
            // The replace is keyed on ObjectUniqueIdentifier, so saving an existing identifier
            // overwrites all its columns.
            string query = "INSERT OR REPLACE INTO CustomIdentifier(DependentEntityGuid,ObjectUniqueIdentifier,DisplayName,Value,Json)";
            query += "VALUES(@dependentEntityGuid, @objectUniqueIdentifier,@displayName,@value,@json)";
            using (var sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                sqliteCommand.CommandText = query;
                // DependentEntityGuid comes from the argument, not from the entity, so saving an
                // existing identifier under another owner moves its row to that owner.
                sqliteCommand.Parameters.AddWithValue("@dependentEntityGuid", dependentEntityUniqueId);
                sqliteCommand.Parameters.AddWithValue("@objectUniqueIdentifier", jobEntity.ObjectUniqueIdentifier);
                sqliteCommand.Parameters.AddWithValue("@displayName", jobEntity.DisplayName);
                sqliteCommand.Parameters.AddWithValue("@value", jobEntity.Value);
                // Throws InvalidCastException if the entity does not also implement
                // ICustomIdentifierInternal.
                sqliteCommand.Parameters.AddWithValue("@json", ((ICustomIdentifierInternal)jobEntity).VersionInCompatibleFields);
                sqliteCommand.ExecuteNonQuery();
            }
        }
    }
}
