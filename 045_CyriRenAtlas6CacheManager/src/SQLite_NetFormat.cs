/*
 * Registers a scalar SQLite function named fmt that applies string.Format, using the first
 * argument as the format and the rest as values; fmt('{0}-{1}', 'a', 'b') returns a-b.
 */
using System.Data.SQLite;
using System.Linq;

namespace CyriRen.Atlas6.CacheManager
{
    [SQLiteFunction(Name = NAME, FuncType = FunctionType.Scalar)]
    public class SQLite_NetFormat : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return string.Format(args[0].ToString(), args.Skip(1).ToArray());
        }

        public const string NAME = "fmt";
    }
}
