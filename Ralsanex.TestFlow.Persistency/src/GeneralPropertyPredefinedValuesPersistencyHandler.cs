/*
 * Stores the predefined values of general properties in the PredefinedValue table, where each row
 * is keyed by its own ObjectUniqueIdentifier and linked to its parent through DependentEntityGuid.
 * Reads either fetch one parent's values or fetch every row paired with its parent guid, so a
 * caller can group them in memory. Writes are single-row INSERT OR REPLACE statements; the general
 * property handler in this document first deletes all rows of a parent and then saves the current
 * list, which replaces the whole set. Before any read or write, the table is probed once for a
 * Json column, and the SQL and mapping are shaped by that result.
 */
using System;
using System.Collections.Generic;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlow.Persistency
{
    /// <summary>
    /// Persistent Object that handles Persistency for GeneralProperty's PredefinedValues.
    /// </summary>    
    internal class GeneralPropertyPredefinedValuesPersistencyHandler
    {
        #region Private Properties
        /// <summary>
        /// m_sqliteConnectionAdapter variable that holds SQLiteConnectionAdapter object.
        /// </summary>
        private readonly ISQLiteConnectionAdapter m_sqliteConnectionAdapter;

        /// <summary>
        /// m_persistencyJobEntityFactory variable that holds PersistencyJobEntityFactory.
        /// </summary>
        private readonly IPersistencyJobEntityFactory m_persistencyJobEntityFactory;

        /// <summary>
        /// m_predefineValueJsonColumnExists flag that holds whether the Json column exists.
        /// </summary>
        private bool m_predefineValueJsonColumnExists;
        /// <summary>
        /// Set to true after the first Json column probe, whatever that probe finds. The probe
        /// therefore runs at most once per instance, and a column added later is not seen by this
        /// instance.
        /// </summary>
        private bool m_readColumnDetails;

        #endregion

        #region public methods
        /// <summary>
        /// Initializes a new instance of the GeneralPropertyPredefinedValuesPersistencyHandler class.
        /// </summary>
        /// <param name="sqliteConnectionAdapter">Connection to SQLite.</param>
        /// <param name="persistencyJobEntityFactory">Persistency Entity Factory to create objects.</param>
        public GeneralPropertyPredefinedValuesPersistencyHandler(ISQLiteConnectionAdapter sqliteConnectionAdapter, IPersistencyJobEntityFactory persistencyJobEntityFactory)
        {
            m_sqliteConnectionAdapter = sqliteConnectionAdapter;
            m_persistencyJobEntityFactory = persistencyJobEntityFactory;
            // m_predefineValueJsonColumnExists is not set here and keeps the default false until
            // HasJsonColumn runs.
            m_readColumnDetails = false;
        }

        /// <summary>
        /// Add GeneralProperty PredefinedValues Table.
        /// </summary>
        /// <returns>Returns true if Table Created</returns>
        public bool AddTable()
        {
            using (ISQLiteCommandAdapter sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                // The new table already has a Json column, so a later probe against it sets the
                // Json flag. DependentEntityGuid is not a key, so many rows can share one parent.
                sqliteCommand.CommandText = "CREATE TABLE PredefinedValue(" +
                    "DependentEntityGuid guid," +
                    "ObjectUniqueIdentifier guid PRIMARY KEY," +
                    "Value TEXT," +
                    "PredefineValueConstraint byte," +
                    "Json TEXT" +
                    ")";

                sqliteCommand.ExecuteNonQuery();
            }
            return true;
        }

        /// <summary>
        /// Read PredefinedValue From SQLite.
        /// </summary>
        /// <param name="dependentEntityGuid">dependent GeneralProperty Guid.</param>
        /// <returns>Returns list of PredefinedValue.</returns>
        public List<IPredefinedValue> Read(Guid dependentEntityGuid)
        {
            // The probe must run before the SELECT, because the mapping below reads Json only when
            // the flag is set.
            if (!m_readColumnDetails)
            {
                HasJsonColumn();
            }

            var predefinedValues = new List<IPredefinedValue>();

            using (ISQLiteCommandAdapter sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                sqliteCommand.CommandText = "SELECT * FROM PredefinedValue where DependentEntityGuid = :dependentEntityGuid ";
                // Binds the parent guid so that only that parent's rows come back; an unknown guid
                // gives an empty list.
                sqliteCommand.Parameters.AddWithValue("dependentEntityGuid", dependentEntityGuid);
                using (ISQLiteDataReaderAdapter sqliteDataReader = sqliteCommand.ExecuteReader())
                {
                    while (sqliteDataReader.Read())
                    {
                        IPredefinedValueInternal predefinedValue = (IPredefinedValueInternal)m_persistencyJobEntityFactory.CreatePredefinedValue();
                        predefinedValue.ObjectUniqueIdentifier = (Guid)sqliteDataReader["ObjectUniqueIdentifier"];
                        predefinedValue.Value = sqliteDataReader["value"].ToString();
                        // Enum.Parse accepts either the numeric text or a member name, ignoring
                        // case. For example, a stored 2 reads as "2" and maps to the Constraint
                        // member whose value is 2.
                        predefinedValue.Constraint = (Constraint)Enum.Parse(typeof(Constraint), sqliteDataReader["PredefineValueConstraint"].ToString(), true);
                        if (m_predefineValueJsonColumnExists)
                        {
                            // GetValueOrDefault supplies an empty string where the adapter yields
                            // no value for Json.
                            predefinedValue.VersionInCompatibleFields = sqliteDataReader.GetValueOrDefault("Json", string.Empty);
                        }

                        predefinedValues.Add(predefinedValue);
                    }
                }
            }

            return predefinedValues;
        }

        /// <summary>
        /// Read all PredefinedValue From SQLite.
        /// </summary>
        /// <returns>Returns list of PredefinedValue.</returns>
        public List<DependentEntity<IPredefinedValue>> ReadAll()
        {
            if (!m_readColumnDetails)
            {
                HasJsonColumn();
            }

            List<DependentEntity<IPredefinedValue>> predefinedValues = new List<DependentEntity<IPredefinedValue>>();

            using (ISQLiteCommandAdapter sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                // No filter is applied, so the whole table is loaded in one pass; the general
                // property handler does this once per Read and then matches values to parents in
                // memory.
                sqliteCommand.CommandText = "SELECT * FROM PredefinedValue";
                using (ISQLiteDataReaderAdapter sqliteDataReader = sqliteCommand.ExecuteReader())
                {
                    while (sqliteDataReader.Read())
                    {
                        IPredefinedValueInternal predefinedValue = (IPredefinedValueInternal)m_persistencyJobEntityFactory.CreatePredefinedValue();
                        predefinedValue.ObjectUniqueIdentifier = (Guid)sqliteDataReader["ObjectUniqueIdentifier"];
                        predefinedValue.Value = sqliteDataReader["value"].ToString();
                        predefinedValue.Constraint = (Constraint)Enum.Parse(typeof(Constraint), sqliteDataReader["PredefineValueConstraint"].ToString(), true);
                        if (m_predefineValueJsonColumnExists)
                        {
                            predefinedValue.VersionInCompatibleFields = sqliteDataReader.GetValueOrDefault("Json", string.Empty);
                        }

                        // Keeps the parent guid beside each value, because IPredefinedValue itself
                        // carries no link to its general property.
                        Guid dependentEntityGuid = (Guid)sqliteDataReader["DependentEntityGuid"];
                        predefinedValues.Add(new DependentEntity<IPredefinedValue>(dependentEntityGuid, predefinedValue));
                    }
                }
            }

            return predefinedValues;
        }

        /// <summary>
        /// Update Job Entity for PredefinedValue In SQLite.
        /// </summary>
        /// <param name="predefinedValueEntity">JobEntity To be updated</param>
        /// <param name="dependentEntityGuid">GeneralProperty Guid</param>
        /// <returns>True if Success</returns>
        public bool UpdateJobEntity(IPredefinedValue predefinedValueEntity, Guid dependentEntityGuid)
        {
            // Takes the same INSERT OR REPLACE path as SaveJobEntity, so an update of an id not
            // yet stored inserts it.
            PersistPredefinedValue(dependentEntityGuid, predefinedValueEntity);

            return true;
        }

        /// <summary>
        /// Save Job Entity for PredefinedValue In SQLite.
        /// </summary>
        /// <param name="predefinedValues">List of JobEntity To be Saved</param>
        /// <param name="dependentEntityGuid">GeneralProperty Guid</param>
        /// <returns>True if Success</returns>
        public bool SaveJobEntity(List<IPredefinedValue> predefinedValues, Guid dependentEntityGuid)
        {
            // Each value is written with its own statement. An empty list writes nothing, and a
            // null list throws on the foreach.
            foreach (IPredefinedValue predefinedValue in predefinedValues)
            {
                PersistPredefinedValue(dependentEntityGuid, predefinedValue);
            }

            return true;
        }

        /// <summary>
        /// Delete Job Entities from PredefinedValue Table In SQLite.
        /// </summary>
        /// <param name="dependentEntityGuid">dependent GeneralProperty Guid.</param>
        /// <returns>True if Success</returns>
        public bool DeleteJobEntity(Guid dependentEntityGuid)
        {
            using (ISQLiteCommandAdapter sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                // Removes every value of the parent at once. A guid with no rows deletes nothing
                // and still returns true.
                sqliteCommand.CommandText = "delete from PredefinedValue where DependentEntityGuid = :dependentEntityGuid";
                sqliteCommand.Parameters.AddWithValue("dependentEntityGuid", dependentEntityGuid);
                sqliteCommand.ExecuteNonQuery();
            }

            return true;
        }

        /// <summary>
        /// Persist PredefinedValue Details To SQLite.
        /// </summary>
        /// <param name="generalPropertyId">GeneralPropertyGuid</param>
        /// <param name="predefineValue">PredefinedValue for insert or update Object.</param>
        private void PersistPredefinedValue(Guid generalPropertyId, IPredefinedValue predefineValue)
        {
            if (!m_readColumnDetails)
            {
                HasJsonColumn();
            }

            // Both ternaries test the same flag, so the column list and the VALUES list always
            // have the same length and order. With the Json column present, the statement names 5
            // columns and 5 placeholders; without it, 4 of each.
            string insertOrReplaceCommand = m_predefineValueJsonColumnExists ?
                "INSERT OR REPLACE INTO PredefinedValue(DependentEntityGuid,ObjectUniqueIdentifier,Value,PredefineValueConstraint,Json)" :
                "INSERT OR REPLACE INTO PredefinedValue(DependentEntityGuid,ObjectUniqueIdentifier,Value,PredefineValueConstraint)";

            // OR REPLACE resolves a clash on the ObjectUniqueIdentifier primary key by replacing
            // the old row. A value saved again under a different parent guid therefore moves to
            // that parent.
            insertOrReplaceCommand += m_predefineValueJsonColumnExists ?
                "VALUES(@dependentEntityGuid,@objectUniqueIdentifier,@value,@predefineValueConstraint,@json)" :
                "VALUES(@dependentEntityGuid,@objectUniqueIdentifier,@value,@predefineValueConstraint)";

            using (ISQLiteCommandAdapter sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand(insertOrReplaceCommand))
            {
                sqliteCommand.Parameters.AddWithValue("@dependentEntityGuid", generalPropertyId);
                sqliteCommand.Parameters.AddWithValue("@objectUniqueIdentifier", predefineValue.ObjectUniqueIdentifier);
                sqliteCommand.Parameters.AddWithValue("@value", predefineValue.Value);
                sqliteCommand.Parameters.AddWithValue("@predefineValueConstraint", predefineValue.Constraint);
                // The @json parameter is only bound when the statement contains the @json
                // placeholder.
                if (m_predefineValueJsonColumnExists)
                {
                    // The Json text lives only on the internal interface, so an IPredefinedValue
                    // that does not implement IPredefinedValueInternal throws InvalidCastException
                    // here.
                    sqliteCommand.Parameters.AddWithValue("@json", ((IPredefinedValueInternal)predefineValue).VersionInCompatibleFields);
                }

                sqliteCommand.ExecuteNonQuery();
            }
        }
        #endregion

        /// <summary>
        /// Detects whether the PredefinedValue table has a Json column, setting
        /// m_predefineValueJsonColumnExists and marking the check as done.
        /// </summary>
        private void HasJsonColumn()
        {
            using (var sqliteCommand = m_sqliteConnectionAdapter.CreateSQLiteCommand())
            {
                sqliteCommand.CommandText = "PRAGMA table_info(PredefinedValue)";

                using (var sqliteDataReader = sqliteCommand.ExecuteReader())
                {
                    // The name field's index is looked up once before the loop and reused for
                    // every row.
                    int columnNameIndex = sqliteDataReader.GetOrdinal("Name");
                    while (sqliteDataReader.Read())
                    {
                        // String.Equals here is an ordinal, case-sensitive match, so only a column
                        // spelled exactly Json sets the flag. The loop stops at the first match.
                        if (sqliteDataReader.GetString(columnNameIndex).Equals("Json"))
                        {
                            m_predefineValueJsonColumnExists = true;
                            break;
                        }
                    }

                    sqliteDataReader.Close();
                }
            }

            // Set outside the loop and the reader, so the probe counts as done even when no Json
            // column was found.
            m_readColumnDetails = true;
        }
    }
}
