// Stand-in for Perceiveit.Data (DynamicSQL): entry points of the query builder.
namespace Perceiveit.Data.Query
{
    public abstract class DBQuery : DBStatement
    {
        public static DBCreateBuilder Create
        {
            get { return new DBCreateBuilder(); }
        }

        public static DBDropBuilder Drop
        {
            get { return new DBDropBuilder(); }
        }

        public static DBInsertQuery InsertInto(string table)
        {
            return new DBInsertQuery(table);
        }

        public static DBDeleteQuery DeleteFrom(string table)
        {
            return new DBDeleteQuery(table);
        }

        /// <summary>
        /// SELECT of the given fields; more follow with Field(...).
        /// </summary>
        public static DBSelectQuery Select(params DBClause[] fields)
        {
            var select = new DBSelectQuery();
            foreach (var field in fields)
                select.Field(field);
            return select;
        }

        public static DBSelectQuery SelectAll()
        {
            return new DBSelectQuery();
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

        public DBCreateIndexQuery Index(string name)
        {
            return new DBCreateIndexQuery(name);
        }
    }

    /// <summary>
    /// Starts the DROP statements (DBQuery.Drop.Table...).
    /// </summary>
    public class DBDropBuilder
    {
        public DBDropTableQuery Table(string name)
        {
            return new DBDropTableQuery(name);
        }
    }
}
