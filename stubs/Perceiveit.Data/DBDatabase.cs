// Stand-in for Perceiveit.Data (DynamicSQL): DBDatabase names a connection string and an ADO.NET
// provider, picks the SQL dialect from the provider name and runs built statements on it.
using System;
using System.Data;
using System.Data.Common;
using Perceiveit.Data.Query;

namespace Perceiveit.Data
{
    public class DBDatabase
    {
        public string ConnectionString { get; private set; }
        public string ProviderName { get; private set; }
        public DbProviderFactory Factory { get; private set; }

        protected DBDatabase(string connectionString, string providerName, DbProviderFactory factory)
        {
            if (factory == null) throw new ArgumentNullException("factory");
            ConnectionString = connectionString;
            ProviderName = providerName;
            Factory = factory;
        }

        /// <summary>
        /// The provider must be registered with DbProviderFactories (machine or application config).
        /// </summary>
        public static DBDatabase Create(string connectionString, string providerName)
        {
            return new DBDatabase(connectionString, providerName, DbProviderFactories.GetFactory(providerName));
        }

        public static DBDatabase Create(string connectionString, string providerName, DbProviderFactory factory)
        {
            return new DBDatabase(connectionString, providerName, factory);
        }

        public virtual DBStatementBuilder CreateStatementBuilder()
        {
            return new DBStatementBuilder(ProviderName);
        }

        public DbConnection CreateConnection()
        {
            var connection = Factory.CreateConnection();
            connection.ConnectionString = ConnectionString;
            return connection;
        }

        /// <summary>
        /// Builds the statement's text and a command on the connection, with one parameter for each
        /// DBParam the statement holds (values of parameters created without one stay DBNull).
        /// </summary>
        public DbCommand CreateCommand(DbConnection connection, DBStatement statement)
        {
            var builder = CreateStatementBuilder();
            statement.BuildStatement(builder);
            var command = connection.CreateCommand();
            command.CommandText = builder.ToString();
            foreach (var param in builder.Parameters)
            {
                var p = command.CreateParameter();
                p.ParameterName = builder.GetParameterName(param.Name);
                p.DbType = param.DbType;
                p.Value = param.Value ?? DBNull.Value;
                command.Parameters.Add(p);
            }
            return command;
        }

        public int ExecuteNonQuery(DBStatement statement)
        {
            using (var connection = CreateConnection())
            {
                connection.Open();
                using (var command = CreateCommand(connection, statement))
                {
                    return command.ExecuteNonQuery();
                }
            }
        }

        public object ExecuteScalar(DBStatement statement)
        {
            using (var connection = CreateConnection())
            {
                connection.Open();
                using (var command = CreateCommand(connection, statement))
                {
                    return command.ExecuteScalar();
                }
            }
        }

        public void ExecuteRead(DBStatement statement, Action<DbDataReader> readCallback)
        {
            using (var connection = CreateConnection())
            {
                connection.Open();
                using (var command = CreateCommand(connection, statement))
                using (var reader = command.ExecuteReader())
                {
                    readCallback(reader);
                }
            }
        }
    }
}
