// Stand-in for Perceiveit.Data (DynamicSQL): entry points of the query builder.
namespace Perceiveit.Data.Query
{
    public abstract class DBQuery : DBStatement
    {
        public static DBCreateBuilder Create
        {
            get { return new DBCreateBuilder(); }
        }

        public static DBInsertQuery InsertInto(string table)
        {
            return new DBInsertQuery(table);
        }
    }

    /// <summary>
    /// Starts the CREATE statements (DBQuery.Create.Table...).
    /// </summary>
    public class DBCreateBuilder
    {
        public DBCreateTableQuery Table(string name)
        {
            return new DBCreateTableQuery(name);
        }
    }
}
