using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Perceiveit.Data;
using Perceiveit.Data.Query;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.AtlasType;

namespace CyriRen.Atlas6.Common.SQLite
{
    /// <summary>
    /// Maps Atlas field types to database types, renders built statements as SQLite text and puts
    /// cell values into the storage form the SQLite caches read back (dates and times as text).
    /// </summary>
    public static class SQLiteUtility
    {
        private static DBDatabase _db;

        /// <summary>
        /// Only serves as the SQL dialect for rendering statements.
        /// </summary>
        public static DBDatabase DB
        {
            get
            {
                if (_db == null)
                {
                    _db = DBDatabase.Create("Data Source=:memory:", "System.Data.SQLite", SQLiteFactory.Instance);
                }
                return _db;
            }
        }

        private static readonly Dictionary<string, DbType> _atlasTypeToDbType =
            new Dictionary<string, DbType>(StringComparer.InvariantCultureIgnoreCase)
            {
                {Constants.SupportedTypes.DATE, DbType.Date},
                {Constants.SupportedTypes.DATETIME, DbType.DateTime},
                {Constants.SupportedTypes.ENUM, DbType.String},
                {Constants.SupportedTypes.INT16, DbType.Int16},
                {Constants.SupportedTypes.INT64, DbType.Int64},
                {Constants.SupportedTypes.INTEGER, DbType.Int32},
                {Constants.SupportedTypes.REAL, DbType.Double},
                {Constants.SupportedTypes.STRING, DbType.String},
                {Constants.SupportedTypes.TIME, DbType.Time},
                {Constants.SupportedTypes.VARSTRING, DbType.String},
                {Constants.SupportedTypes.GUID, DbType.String},
            };

        /// <summary>
        /// Type names match without regard to case; an unknown or null type is stored as a string.
        /// </summary>
        public static DbType GetDbType(this string type)
        {
            DbType val;
            if (type == null || !_atlasTypeToDbType.TryGetValue(type, out val))
            {
                val = DbType.String;
            }
            return val;
        }

        public static string ToSQL(this DBStatement statement)
        {
            return statement.ToSQLString(DB);
        }

        public static string FormatDate(DateTime cellValue)
        {
            return cellValue.ToString("yyyy-MM-dd");
        }

        public static string FormatDateTime(DateTime cellValue)
        {
            return cellValue.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static string FormatTime(DateTime cellValue)
        {
            return cellValue.ToString("HH:mm:ss");
        }

        /// <summary>
        /// The time value is a count of seconds since midnight, e.g. 3725 becomes 01:02:05.
        /// </summary>
        public static string FormatTime(Time cellValue)
        {
            return FormatTime(new DateTime(TimeSpan.FromSeconds((int)cellValue).Ticks));
        }

        /// <summary>
        /// Converts a cell to the form stored for its Atlas type: dates, date-times and times as
        /// text, reals as double, enums and strings as text. A null stays DBNull when allowNull,
        /// else becomes the type's empty value (for NOT NULL columns). With toUniversalTime a
        /// date-time is stored in UTC, and readers turn it back to local time.
        /// </summary>
        public static object FormatCellValueBeforeInsert(string type, object value, bool allowNull, bool toUniversalTime)
        {
            if (value == null || value is DBNull)
            {
                if (allowNull)
                {
                    return DBNull.Value;
                }
                return EmptyValue(type);
            }

            switch (type)
            {
                case Constants.SupportedTypes.DATE:
                    if (value is DateTime) return FormatDate((DateTime)value);
                    break;
                case Constants.SupportedTypes.DATETIME:
                    if (value is DateTime)
                    {
                        var dateTime = (DateTime)value;
                        return FormatDateTime(toUniversalTime ? dateTime.ToUniversalTime() : dateTime);
                    }
                    break;
                case Constants.SupportedTypes.TIME:
                    if (value is Time) return FormatTime((Time)value);
                    if (value is DateTime) return FormatTime((DateTime)value);
                    if (value is TimeSpan) return FormatTime(new DateTime(((TimeSpan)value).Ticks));
                    if (value is int) return FormatTime(new Time((int)value));
                    break;
                case Constants.SupportedTypes.REAL:
                    if (value is decimal || value is float) return Convert.ToDouble(value);
                    break;
                case Constants.SupportedTypes.ENUM:
                case Constants.SupportedTypes.STRING:
                case Constants.SupportedTypes.VARSTRING:
                case Constants.SupportedTypes.GUID:
                    return value.ToString();
            }
            return value;
        }

        private static object EmptyValue(string type)
        {
            switch (type)
            {
                case Constants.SupportedTypes.DATE:
                    return FormatDate(new DateTime(1900, 1, 1));
                case Constants.SupportedTypes.DATETIME:
                    return FormatDateTime(new DateTime(1900, 1, 1));
                case Constants.SupportedTypes.TIME:
                    return FormatTime(DateTime.MinValue);
                case Constants.SupportedTypes.REAL:
                    return 0d;
                case Constants.SupportedTypes.INT16:
                case Constants.SupportedTypes.INTEGER:
                case Constants.SupportedTypes.INT64:
                    return 0;
                default:
                    return string.Empty;
            }
        }
    }
}
