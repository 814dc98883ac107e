// Stand-in for Perceiveit.Data (DynamicSQL): the SQLite provider implementation, which names the
// ADO.NET provider and makes the database whose statement builder writes SQLite's dialect.
using System.Data.Common;

namespace Perceiveit.Data.SqLite
{
    public class DBSqLiteImplementaion
    {
        public string ProviderName
        {
            get { return "System.Data.SQLite"; }
        }

        public static DBSqLiteImplementaion Create()
        {
            return new DBSqLiteImplementaion();
        }

        public DBDatabase CreateDatabase(string connectionString, string providerName, DbProviderFactory factory)
        {
            return DBDatabase.Create(connectionString, providerName, factory);
        }
    }
}
