/*
 * Keeps entity metadata by table name in two places: this case-insensitive dictionary and an
 * entities table of the SQLite cache, where each entity is stored as DataContract XML. Initialize
 * must run first; it stores the connection, creates the table if it is missing and loads every
 * stored row into memory. AddEntity writes the row before updating memory, while DeleteEntity
 * removes the memory entry before deleting the row. A failing command therefore leaves the two
 * copies out of step only when deleting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.SQLite;
using Perceiveit.Data;
using Perceiveit.Data.Query;

namespace CyriRen.Atlas6.CacheManager
{
    public class EntitiesDictionary : Dictionary<string, Entity>
    {
        private const string EntitiesTableName = "entities";
        private const string EntitiesNameColumn = "name";
        private const string EntitiesXmlColumn = "xml";

        /// <summary>
        /// Null until Initialize runs; every database method uses it, so calling them earlier
        /// throws.
        /// </summary>
        private DbConnection _connection;

        /// <summary>
        /// Keys match regardless of case under invariant culture rules, so names that differ only
        /// in case share one entry.
        /// </summary>
        public EntitiesDictionary() : base(StringComparer.InvariantCultureIgnoreCase) { }

        public void Initialize(DbConnection connection)
        {
            _connection = connection;

            //create the necessary tables, if they don't already exist
            try
            {
                var createSql = SQLiteUtility.ToSQL(DBQuery.Create.Table(EntitiesTableName).IfNotExists()
                    .Add(EntitiesNameColumn, DbType.String, DBColumnFlags.PrimaryKey)
                    .Add(EntitiesXmlColumn, DbType.String));

                DbCommand cmd = _connection.CreateCommand();
                cmd.CommandText = createSql;
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to create 'entities' table", ex);
            }

            //load the entities
            try
            {
                // LoadDbEntities is an iterator, so its query runs only when this loop starts and
                // any failure surfaces here. Add throws on a key already present, so a second
                // Initialize on a filled dictionary fails.
                foreach (var item in LoadDbEntities())
                {
                    // Keys come from the stored table name, as AddEntity stores them, so lookups
                    // survive a reload.
                    Add(item.Key, item.Value);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to load 'entities' table", ex);
            }
        }

        public void AddEntity(string tableName, Entity entity)
        {
            AddEntityDb(tableName, entity);
            // Reached only if the insert succeeded; the indexer replaces any entry already held
            // under the same name.
            this[tableName] = entity;
        }

        public void DeleteEntity(string tableName)
        {
            // Memory goes first, so if the delete command throws, the entry is already gone from
            // the dictionary.
            Remove(tableName);
            DeleteEntityDb(tableName);
        }

        public bool ContainsEntity(string tableName)
        {
            return ContainsKey(tableName);
        }

        /// <summary>
        /// Returns null when no entity is held under that name.
        /// </summary>
        public Entity TryGetEntity(string tableName)
        {
            Entity ret;
            TryGetValue(tableName, out ret);
            return ret;
        }

        private void AddEntityDb(string tableName, Entity entity)
        {
            DbCommand cmd = _connection.CreateCommand();

            DbParameter tableNameParam = cmd.CreateParameter();
            tableNameParam.ParameterName = "pName";
            cmd.Parameters.Add(tableNameParam);
            tableNameParam.Value = tableName;

            DbParameter entityParam = cmd.CreateParameter();
            entityParam.ParameterName = "pXml";
            cmd.Parameters.Add(entityParam);
            entityParam.Value = Serialize(entity);

            // The insert lists no columns, so the values go by position into name and then xml.
            // Name is the primary key, so a name already stored makes the command fail.
            cmd.CommandText = SQLiteUtility.ToSQL(DBQuery.InsertInto(EntitiesTableName)
                .Values(DBParam.Param(tableNameParam.ParameterName), DBParam.Param(entityParam.ParameterName)));
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to add entity entry '{0}'.\r\n" +
                                                      "Command: {1}", tableName, cmd.CommandText), ex);
            }
        }

        private IEnumerable<KeyValuePair<string, Entity>> LoadDbEntities()
        {
            DbCommand cmd = _connection.CreateCommand();
            var selectQuery = DBQuery.Select(DBField.Field(EntitiesNameColumn), DBField.Field(EntitiesXmlColumn)).From(EntitiesTableName);
            cmd.CommandText = SQLiteUtility.ToSQL(selectQuery);
            var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                var name = reader[0] as string;
                var entityXml = reader[1] as string;
                // Rows whose name or xml column is not a string, for example NULL, are skipped.
                if (name != null && entityXml != null)
                {
                    yield return new KeyValuePair<string, Entity>(name, Deserialize<Entity>(entityXml));
                }
            }
        }

        private string Serialize<T>(T obj)
        {
            DataContractSerializer dcs = new DataContractSerializer(typeof(T));
            MemoryStream ms = new MemoryStream();
            dcs.WriteObject(ms, obj);
            // Rewinds the stream so the reader starts at the serialized XML rather than at its
            // end.
            ms.Position = 0;
            StreamReader reader = new StreamReader(ms);
            return reader.ReadToEnd();
        }

        private T Deserialize<T>(string xml)
        {
            DataContractSerializer dcs = new DataContractSerializer(typeof(T));
            // Turns the text back into UTF-8 bytes for the serializer.
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(xml));
            return (T)dcs.ReadObject(ms);
        }

        private void DeleteEntityDb(string tableName)
        {
            // The name goes into the statement as a string constant rather than as a command
            // parameter.
            var sql = SQLiteUtility.ToSQL(DBQuery.DeleteFrom(EntitiesTableName).Where(DBField.Field(EntitiesNameColumn), Compare.Equals, DBConst.String(tableName)));
            try
            {
                DbCommand cmd = _connection.CreateCommand();
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to delete entity entry '{0}'\r\n" +
                                                      "Command:{1}", tableName, sql), ex);
            }
        }
    }
}
