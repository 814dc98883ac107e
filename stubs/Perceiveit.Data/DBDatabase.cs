// Stand-in for Perceiveit.Data (DynamicSQL): DBDatabase names an ADO.NET provider and gives the
// statement builder that writes built statements as SQL text (the callers run the text themselves).
using System;
using System.Data.Common;

namespace Perceiveit.Data
{
    public class DBDatabase
    {
        protected DBDatabase(DbProviderFactory factory)
        {
            if (factory == null) throw new ArgumentNullException("factory");
        }

        public static DBDatabase Create(string connectionString, string providerName, DbProviderFactory factory)
        {
            return new DBDatabase(factory);
        }

        public virtual DBStatementBuilder CreateStatementBuilder()
        {
            return new DBStatementBuilder();
        }
    }
}
