/*
 * Changes cached data and schema directly on the shared AtlasCacheManager connection: it replaces
 * entity metadata, adds a nullable column along with its field metadata, updates cached rows by a
 * key column, and reads rows grouped under a "property/label" key.
 */
#region using
using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.SQLite;
using System.Data;
using System.Data.Common;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.Metadata;

#endregion using

namespace CyriRen.Atlas6.ServerServiceLibrary.HubSpot
{
    public class HubspotCacheManagerOperations
    {
        /// <summary>
        /// Every command in this class runs on this manager's Connection, which throws once the
        /// manager is closed.
        /// </summary>
        private CacheManager.AtlasCacheManager _cacheManager;

        public HubspotCacheManagerOperations(CacheManager.AtlasCacheManager cacheManager)
        {
            _cacheManager = cacheManager;
        }

        /// <summary>
        /// Replaces only the metadata; AddField handles the table change.
        /// </summary>
        public void UpdateCacheSchema(CyriRen.Atlas6.Common.Metadata.Entity entity)
        {
            _cacheManager.UpdateEntitySchema(entity);
        }

        /// <summary>
        /// Adds a nullable column to the cache table, then records the field in the entity's
        /// metadata.
        /// </summary>
        public void AddField(CyriRen.Atlas6.Common.Metadata.Entity entity, EntityField field)
        {
            var type = SQLiteUtility.GetDbType(field.GetFieldType());
            string suffix;
            // Example: an Int64 field "amount" on "Deals" gives "ALTER TABLE [Deals] ADD COLUMN
            // [amount] INTEGER NULL "; a text field gets "VARCHAR(255)" followed by "COLLATE
            // NOCASE".
            var sql = string.Format("ALTER TABLE [{0}] ADD COLUMN [{1}] {2} NULL {3}", entity.GetName(), field.GetName(), GetSqliteType(type, out  suffix), suffix);

            using (DbCommand cmd = _cacheManager.Connection.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }

            // Metadata changes only after the ALTER succeeded, so a failed ALTER leaves the entity
            // as it was.
            AtlasExtensions.AddField(entity, field);
        }

        /// <summary>
        /// Maps a DbType to a SQLite column type; types not listed are stored as text with a NOCASE
        /// collation, which makes comparisons on them ignore case.
        /// </summary>
        private   string GetSqliteType(DbType dbType, out string suffix)
        {
            suffix = "";
            string strDataType;
            switch (dbType)
            {
                case DbType.Date:
                    strDataType = "DATE";
                    break;
                case DbType.DateTime:
                    strDataType = "DATETIME";
                    break;
                case DbType.Int16:
                case DbType.Int32:
                case DbType.Int64:
                    strDataType = "INTEGER";
                    break;
                case DbType.Double:
                    strDataType = "DOUBLE";
                    break;
                case DbType.Time:
                    strDataType = "TIME";
                    break;
                default:
                    strDataType = "VARCHAR(255)";
                    suffix = "COLLATE NOCASE";
                    break;
            }

            return strDataType;
        }

        /// <summary>
        /// Binds values as strings, and a null value is sent as an empty string.
        /// </summary>
        private static void AddParameter(DbCommand cmd, string name, string value)
        {
            var parameter = cmd.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? string.Empty;
            cmd.Parameters.Add(parameter);
        }

        /// <summary>
        /// Updates one row per record, matching on keyField and setting every other column in the
        /// record from string values.
        /// </summary>
        public void UpdateCacheRecords(List<Dictionary<string, string>> records, string entity, string keyField)
        {
            var sb = new System.Text.StringBuilder();

            // One command is reused for all records, so its parameters are cleared at the start of
            // each one.
            using (DbCommand cmd = _cacheManager.Connection.CreateCommand())
            {

                foreach (var record in records)
                {
                    sb.Clear();
                    cmd.Parameters.Clear();
                    string keyValue = null;
                    int fieldCount = 0;
                    sb.AppendFormat("update [{0}] set", entity);
                    foreach (var keyValuePair in record)
                    {
                        // The key column is found ignoring case, but the WHERE clause below uses
                        // keyField as passed.
                        if (keyValuePair.Key.Equals(keyField, StringComparison.OrdinalIgnoreCase))
                        {
                            keyValue = keyValuePair.Value;
                        }
                        else
                        {
                            if (fieldCount > 0)
                            {
                                sb.Append(",");
                            }
                            // Example: record {Id: 7, name: x, stage: y} with keyField "id" gives
                            // "update [deals] set [name] = @p0, [stage] = @p1 where [id] = @key".
                            var parameterName = "@p" + fieldCount;
                            sb.AppendFormat(" [{0}] = {1}", keyValuePair.Key, parameterName);
                            AddParameter(cmd, parameterName, keyValuePair.Value);
                            fieldCount ++;
                        }
                    }

                    // These checks throw partway through the loop, and earlier records stay
                    // updated because no transaction is used.
                    if (keyValue == null)
                    {
                        throw new Exception("Key field not found - cannot update record");
                    }

                    if (fieldCount == 0)
                    {
                        throw new Exception("There were not fields specified to update");
                    }

                    sb.AppendFormat(" where [{0}] = @key", keyField);
                    AddParameter(cmd, "@key", keyValue);
                    
                    cmd.CommandText = sb.ToString();
                    cmd.ExecuteNonQuery();
                }

            }

        }

        /// <summary>
        /// Reads every row for one entity name and returns each row as column-to-string values,
        /// keyed by "property/label".
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetEntityOptionFieldValues(string tableName, string entityNameField, string entityName, string propertyNameField, string optionLabelField)
        {
            var rows = new Dictionary<string, Dictionary<string, string>>();
            using (DbCommand cmd = _cacheManager.Connection.CreateCommand())
            {
                var sql = string.Format("select * from {0} where {1} = @entityName", tableName, entityNameField);
                cmd.CommandText = sql;
                AddParameter(cmd, "@entityName", entityName);
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            var values = new object[reader.FieldCount];
                            reader.GetValues(values);
                            var row = new Dictionary<string, string>(reader.FieldCount);
                            string strValue;
                            string propertyName = null;
                            string labelValue = null;
                            for (var iRow = 0; iRow < reader.FieldCount; iRow++)
                            {
                                var fieldName = reader.GetName(iRow);
                                var value = reader.GetValue(iRow);
                                // A database NULL becomes "" here, because DBNull.Value's ToString
                                // gives an empty string.
                                strValue = value != null ? value.ToString() : "";
                                row.Add(fieldName, strValue);

                                // Column names are matched ignoring case; because of the else-if,
                                // one column can fill only the property name, never also the
                                // label.
                                if (fieldName.Equals(propertyNameField, StringComparison.OrdinalIgnoreCase))
                                {
                                    propertyName = strValue;
                                }
                                else if (fieldName.Equals(optionLabelField, StringComparison.OrdinalIgnoreCase))
                                {
                                    labelValue = strValue;
                                }
                            }

                            // Throws when either named column is absent from the table's columns.
                            if (propertyName == null || labelValue == null)
                            {
                                throw new Exception("Invalid PropertyName or OptionLabel field name specified in GetEntityOptionFieldValues");
                            }

                            // Example: property "dealstage" and label "Won" give the key
                            // "dealstage/Won"; a second row with the same pair makes Add throw.
                            rows.Add(propertyName + "/" + labelValue, row);
                        }
                    }
                }
            }

            return rows;
        }

    }
}
