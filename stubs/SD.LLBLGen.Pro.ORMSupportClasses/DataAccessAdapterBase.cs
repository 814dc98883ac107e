// Stand-in for LLBLGen Pro 4.0 ORMSupportClasses: the adapter, which runs the SQL that QueryBuilder
// makes through ADO.NET. The generated DataAccessAdapter supplies the connection type.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    /// <summary>Database access of adapter entities.</summary>
    public interface IDataAccessAdapter : IDisposable
    {
        string ConnectionString { get; set; }
        bool KeepConnectionOpen { get; set; }
        void StartTransaction(IsolationLevel isolationLevelToUse, string name);
        void Commit();
        void Rollback();
        void CloseConnection();
        bool SaveEntity(IEntity2 entityToSave);
        bool SaveEntity(IEntity2 entityToSave, bool refetchAfterSave);
        bool SaveEntity(IEntity2 entityToSave, bool refetchAfterSave, bool recurse);
        int DeleteEntitiesDirectly(string entityName, IRelationPredicateBucket filterBucket);
        bool FetchEntity(IEntity2 entityToFetch);
        void FetchEntityCollection(IEntityCollection2 collectionToFill, IRelationPredicateBucket filterBucket);
        void FetchEntityCollection(IEntityCollection2 collectionToFill, IRelationPredicateBucket filterBucket, int maxNumberOfItemsToReturn, ISortExpression sortClauses);
        void FetchTypedList(IEntityFields2 fieldCollectionToFetch, DataTable dataTableToFill, IRelationPredicateBucket filterBucket,
                            int maxNumberOfItemsToReturn, ISortExpression sortClauses, bool allowDuplicates, IGroupByCollection groupByClause);
    }

    /// <summary>Base of the generated DataAccessAdapter.</summary>
    public abstract class DataAccessAdapterBase : IDataAccessAdapter
    {
        private readonly IPersistenceInfoProvider _persistenceInfoProvider;
        private DbConnection _connection;
        private DbTransaction _transaction;
        private bool _disposed;

        protected DataAccessAdapterBase(IPersistenceInfoProvider persistenceInfoProvider)
        {
            if (persistenceInfoProvider == null)
            {
                throw new ArgumentNullException("persistenceInfoProvider");
            }
            _persistenceInfoProvider = persistenceInfoProvider;
        }

        public string ConnectionString { get; set; }

        /// <summary>When false the connection is closed after each action outside a transaction.</summary>
        public bool KeepConnectionOpen { get; set; }

        /// <summary>Seconds a command may run.</summary>
        public int CommandTimeOut { get; set; }


        /// <summary>A new connection of the database's provider.</summary>
        protected abstract DbConnection CreateNewPhysicalConnection(string connectionString);

        #region Connection and transaction
        public void OpenConnection()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            if (_connection == null)
            {
                _connection = CreateNewPhysicalConnection(ConnectionString);
            }
            if (_connection.State != ConnectionState.Open)
            {
                _connection.Open();
            }
        }

        public void CloseConnection()
        {
            if (_transaction != null)
            {
                return;
            }
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }

        public void StartTransaction(IsolationLevel isolationLevelToUse, string name)
        {
            if (_transaction != null)
            {
                throw new InvalidOperationException("A transaction is already in progress.");
            }
            OpenConnection();
            try
            {
                _transaction = _connection.BeginTransaction(isolationLevelToUse);
            }
            catch (ArgumentException)
            {
                // the provider does not offer this isolation level (SQLite has Serializable and ReadCommitted only)
                _transaction = _connection.BeginTransaction();
            }
        }

        public void Commit()
        {
            if (_transaction == null)
            {
                throw new InvalidOperationException("No transaction is in progress.");
            }
            try
            {
                _transaction.Commit();
            }
            finally
            {
                EndTransaction();
            }
        }

        public void Rollback()
        {
            if (_transaction == null)
            {
                throw new InvalidOperationException("No transaction is in progress.");
            }
            try
            {
                _transaction.Rollback();
            }
            finally
            {
                EndTransaction();
            }
        }

        private void EndTransaction()
        {
            _transaction.Dispose();
            _transaction = null;
            if (!KeepConnectionOpen)
            {
                CloseConnection();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed || !disposing)
            {
                return;
            }
            if (_transaction != null)
            {
                try
                {
                    _transaction.Rollback();
                }
                finally
                {
                    _transaction.Dispose();
                    _transaction = null;
                }
            }
            CloseConnection();
            _disposed = true;
        }

        private DbCommand CreateCommand()
        {
            OpenConnection();
            DbCommand command = _connection.CreateCommand();
            command.Transaction = _transaction;
            if (CommandTimeOut > 0)
            {
                command.CommandTimeout = CommandTimeOut;
            }
            return command;
        }

        private void EndAction()
        {
            if (!KeepConnectionOpen && _transaction == null)
            {
                CloseConnection();
            }
        }
        #endregion

        #region Meta data
        /// <summary>The database type name of the field's column, e.g. "NVarChar" or "DateTime".</summary>
        public string GetDbTypeName(IEntityFieldCore field)
        {
            return _persistenceInfoProvider.GetFieldPersistenceInfo(field.ContainingObjectName, field.Name).SourceColumnDbType;
        }
        #endregion

        #region Fetch
        public void FetchTypedList(IEntityFields2 fieldCollectionToFetch, DataTable dataTableToFill, IRelationPredicateBucket filterBucket,
                                   int maxNumberOfItemsToReturn, ISortExpression sortClauses, bool allowDuplicates, IGroupByCollection groupByClause)
        {
            if (fieldCollectionToFetch == null || fieldCollectionToFetch.Count == 0)
            {
                throw new ArgumentException("No fields to fetch.", "fieldCollectionToFetch");
            }
            if (dataTableToFill == null)
            {
                throw new ArgumentNullException("dataTableToFill");
            }
            try
            {
                using (DbCommand command = CreateCommand())
                {
                    var builder = new QueryBuilder(_persistenceInfoProvider, command);
                    command.CommandText = builder.BuildSelect(fieldCollectionToFetch, filterBucket, sortClauses, groupByClause, maxNumberOfItemsToReturn, allowDuplicates);
                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        var columnTypes = new Type[reader.FieldCount];
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            IEntityField2 field = i < fieldCollectionToFetch.Count ? fieldCollectionToFetch[i] : null;
                            columnTypes[i] = ColumnType(field);
                            string name = reader.GetName(i);
                            if (dataTableToFill.Columns.Contains(name))
                            {
                                continue;
                            }
                            dataTableToFill.Columns.Add(name, columnTypes[i]);
                        }
                        dataTableToFill.BeginLoadData();
                        while (reader.Read())
                        {
                            var values = new object[reader.FieldCount];
                            for (int i = 0; i < values.Length; i++)
                            {
                                object value = ConvertFromDb(reader.GetValue(i), columnTypes[i]);
                                values[i] = value ?? DBNull.Value;
                            }
                            dataTableToFill.LoadDataRow(values, true);
                        }
                        dataTableToFill.EndLoadData();
                    }
                }
            }
            finally
            {
                EndAction();
            }
        }

        public void FetchEntityCollection(IEntityCollection2 collectionToFill, IRelationPredicateBucket filterBucket)
        {
            FetchEntityCollection(collectionToFill, filterBucket, 0, null);
        }

        public void FetchEntityCollection(IEntityCollection2 collectionToFill, IRelationPredicateBucket filterBucket, int maxNumberOfItemsToReturn, ISortExpression sortClauses)
        {
            if (collectionToFill == null)
            {
                throw new ArgumentNullException("collectionToFill");
            }
            IEntityFactory2 factory = collectionToFill.EntityFactoryToUse;
            if (factory == null)
            {
                throw new InvalidOperationException("The collection has no entity factory.");
            }
            IEntityFields2 fields = factory.CreateFields();
            bool hasRelations = filterBucket != null && filterBucket.Relations.Count > 0;
            try
            {
                using (DbCommand command = CreateCommand())
                {
                    var builder = new QueryBuilder(_persistenceInfoProvider, command);
                    // joins may repeat an entity's row, so they make the select distinct
                    command.CommandText = builder.BuildSelect(fields, filterBucket, sortClauses, null, maxNumberOfItemsToReturn, !hasRelations);
                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            IEntityFields2 rowFields = factory.CreateFields();
                            ReadFields(reader, rowFields);
                            IEntity2 entity = factory.Create(rowFields);
                            entity.IsNew = false;
                            entity.IsDirty = false;
                            collectionToFill.Add(entity);
                        }
                    }
                }
            }
            finally
            {
                EndAction();
            }
        }

        /// <summary>Reads the entity with the primary key values it holds; false when there is no such row.</summary>
        public bool FetchEntity(IEntity2 entityToFetch)
        {
            if (entityToFetch == null)
            {
                throw new ArgumentNullException("entityToFetch");
            }
            try
            {
                using (DbCommand command = CreateCommand())
                {
                    var builder = new QueryBuilder(_persistenceInfoProvider, command);
                    var text = new StringBuilder();
                    text.Append(builder.BuildSelect(entityToFetch.Fields, null, null, null, 0, true));
                    builder.AppendWhere(text, PrimaryKeyFilter(entityToFetch, false));
                    command.CommandText = text.ToString();
                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        if (!reader.Read())
                        {
                            return false;
                        }
                        ReadFields(reader, entityToFetch.Fields);
                        entityToFetch.IsNew = false;
                        entityToFetch.IsDirty = false;
                        return true;
                    }
                }
            }
            finally
            {
                EndAction();
            }
        }

        private static void ReadFields(DbDataReader reader, IEntityFields2 fields)
        {
            for (int i = 0; i < fields.Count; i++)
            {
                var field = (EntityField2)fields[i];
                object value = ConvertFromDb(reader.GetValue(i), field.DataType);
                field.ForcedCurrentValueWrite(value, value);
                field.IsChanged = false;
            }
        }
        #endregion

        #region Save and delete
        public bool SaveEntity(IEntity2 entityToSave)
        {
            return SaveEntity(entityToSave, false, true);
        }

        public bool SaveEntity(IEntity2 entityToSave, bool refetchAfterSave)
        {
            return SaveEntity(entityToSave, refetchAfterSave, true);
        }

        /// <summary>Inserts a new entity or updates the changed fields of a fetched one. With recurse, the related
        /// entities it depends on are saved first and the ones depending on it after; all in one transaction.</summary>
        public bool SaveEntity(IEntity2 entityToSave, bool refetchAfterSave, bool recurse)
        {
            if (entityToSave == null)
            {
                throw new ArgumentNullException("entityToSave");
            }
            bool ownTransaction = _transaction == null;
            if (ownTransaction)
            {
                StartTransaction(IsolationLevel.ReadCommitted, "SaveEntity");
            }
            try
            {
                var saved = new HashSet<IEntity2>(new ReferenceComparer());
                SaveEntityGraph(entityToSave, recurse, saved);
                if (refetchAfterSave)
                {
                    FetchEntity(entityToSave);
                }
                if (ownTransaction)
                {
                    Commit();
                }
            }
            catch
            {
                if (ownTransaction && _transaction != null)
                {
                    Rollback();
                }
                throw;
            }
            return true;
        }

        private void SaveEntityGraph(IEntity2 entity, bool recurse, HashSet<IEntity2> saved)
        {
            if (!saved.Add(entity))
            {
                return;
            }
            var entityBase = entity as EntityBase2;
            if (recurse && entityBase != null)
            {
                foreach (IEntity2 dependent in entityBase.DependentEntitiesForSave())
                {
                    SaveEntityGraph(dependent, true, saved);
                }
            }
            if (entity.IsNew || entity.IsDirty)
            {
                if (entityBase != null)
                {
                    entityBase.ValidateBeforeSave();
                }
                if (entity.IsNew)
                {
                    InsertEntity(entity);
                }
                else
                {
                    UpdateEntity(entity);
                }
                entity.AcceptChanges();
                if (entityBase != null)
                {
                    entityBase.RaiseAfterSave();
                }
            }
            if (recurse && entityBase != null)
            {
                foreach (IEntity2 depending in entityBase.DependingEntitiesForSave())
                {
                    SaveEntityGraph(depending, true, saved);
                }
            }
        }

        private void InsertEntity(IEntity2 entity)
        {
            using (DbCommand command = CreateCommand())
            {
                var builder = new QueryBuilder(_persistenceInfoProvider, command);
                var columns = new List<string>();
                var values = new List<string>();
                foreach (IEntityField2 field in entity.Fields)
                {
                    if (!field.IsChanged)
                    {
                        // unset fields take the column default
                        continue;
                    }
                    IFieldPersistenceInfo info = builder.GetPersistenceInfo(field);
                    // An identity column makes this stub throw NotSupportedException as soon as
                    // the entity being inserted has a changed value for that field. LLBLGen Pro's
                    // real adapter supports identity columns: it inserts the entity and reads the
                    // value the database generated back into the field.
                    if (info.IsIdentity)
                    {
                        throw new NotSupportedException("Identity columns are not supported by this runtime: " + field.ContainingObjectName + "." + field.Name);
                    }
                    columns.Add(QueryBuilder.Quote(info.SourceColumnName));
                    values.Add(builder.AddParameter(field.CurrentValue));
                }
                string table = QueryBuilder.Quote(builder.GetTableName(entity.LLBLGenProEntityName));
                command.CommandText = columns.Count == 0
                    ? "INSERT INTO " + table + " DEFAULT VALUES"
                    : "INSERT INTO " + table + " (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", values) + ")";
                command.ExecuteNonQuery();
            }
        }

        private void UpdateEntity(IEntity2 entity)
        {
            using (DbCommand command = CreateCommand())
            {
                var builder = new QueryBuilder(_persistenceInfoProvider, command);
                var sets = new List<string>();
                foreach (IEntityField2 field in entity.Fields)
                {
                    if (field.IsChanged)
                    {
                        sets.Add(QueryBuilder.Quote(builder.GetPersistenceInfo(field).SourceColumnName) + " = " + builder.AddParameter(field.CurrentValue));
                    }
                }
                if (sets.Count == 0)
                {
                    return;
                }
                var text = new StringBuilder("UPDATE ");
                text.Append(QueryBuilder.Quote(builder.GetTableName(entity.LLBLGenProEntityName))).Append(" SET ").Append(string.Join(", ", sets));
                text.Append(" WHERE ").Append(PrimaryKeyCondition(builder, entity, true));
                command.CommandText = text.ToString();
                if (command.ExecuteNonQuery() == 0)
                {
                    throw new DBConcurrencyException("No row of " + entity.LLBLGenProEntityName + " was updated: it is no longer in the database.");
                }
            }
        }

        /// <summary>Deletes the rows of the entity's table that match the filter; returns the number deleted.</summary>
        public int DeleteEntitiesDirectly(string entityName, IRelationPredicateBucket filterBucket)
        {
            if (filterBucket != null && filterBucket.Relations.Count > 0)
            {
                throw new NotSupportedException("DeleteEntitiesDirectly takes a filter on the entity's own fields only.");
            }
            try
            {
                using (DbCommand command = CreateCommand())
                {
                    var builder = new QueryBuilder(_persistenceInfoProvider, command);
                    var text = new StringBuilder("DELETE FROM ");
                    text.Append(QueryBuilder.Quote(builder.GetTableName(entityName)));
                    builder.AppendWhere(text, filterBucket == null ? null : filterBucket.PredicateExpression);
                    command.CommandText = text.ToString();
                    return command.ExecuteNonQuery();
                }
            }
            finally
            {
                EndAction();
            }
        }

        private static string PrimaryKeyCondition(QueryBuilder builder, IEntity2 entity, bool useDbValues)
        {
            IPredicate filter = PrimaryKeyFilter(entity, useDbValues);
            return filter.ToQueryText(builder);
        }

        private static IPredicate PrimaryKeyFilter(IEntity2 entity, bool useDbValues)
        {
            List<IEntityField2> pkFields = entity.Fields.PrimaryKeyFields;
            if (pkFields.Count == 0)
            {
                throw new InvalidOperationException(entity.LLBLGenProEntityName + " has no primary key.");
            }
            var filter = new PredicateExpression();
            foreach (IEntityField2 field in pkFields)
            {
                object value = useDbValues && field.DbValue != null ? field.DbValue : field.CurrentValue;
                // a key field is compared without table alias
                filter.Add(new FieldCompareValuePredicate(new EntityField2(((EntityField2)field).FieldInfo), null, ComparisonOperator.Equal, value));
            }
            return filter;
        }
        #endregion

        #region Values
        private static Type ColumnType(IEntityField2 field)
        {
            if (field == null)
            {
                return typeof(object);
            }
            switch (field.AggregateFunctionToApply)
            {
                case AggregateFunction.None:
                case AggregateFunction.Max:
                case AggregateFunction.Min:
                    return Nullable.GetUnderlyingType(field.DataType) ?? field.DataType;
                default:
                    return typeof(object);
            }
        }

        /// <summary>Turns a value read from the database into the field's .NET type (null for DBNull).</summary>
        public static object ConvertFromDb(object value, Type targetType)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            Type type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (type == typeof(object) || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(Guid))
            {
                var bytes = value as byte[];
                return bytes != null ? new Guid(bytes) : new Guid(value.ToString());
            }
            if (type == typeof(DateTime))
            {
                return value is string ? DateTime.Parse((string)value, CultureInfo.InvariantCulture) : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
            }
            if (type == typeof(TimeSpan))
            {
                return value is string ? TimeSpan.Parse((string)value, CultureInfo.InvariantCulture) : TimeSpan.FromTicks(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private class ReferenceComparer : IEqualityComparer<IEntity2>
        {
            public bool Equals(IEntity2 x, IEntity2 y) { return ReferenceEquals(x, y); }
            public int GetHashCode(IEntity2 obj) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj); }
        }
        #endregion
    }
}
