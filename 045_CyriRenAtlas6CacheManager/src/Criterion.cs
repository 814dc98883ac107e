/*
 * Builds filter criteria for queries against the SQLite cache: each static factory turns a
 * user-supplied string into a stored parameter value and returns a Criterion naming the column,
 * the comparison and the parameter names. Every factory goes through AddSelectFilterParameter,
 * which appends to a dictionary the caller passes in and shares across criteria, so parameter
 * names stay unique within one query. Date and time values are parsed with the current culture and
 * rewritten in SQLite's format. Date-time columns filtered by a date alone also get a date field
 * function.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using CyriRen.Atlas6.Common.Extensions;
using Perceiveit.Data.Query;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.SQLite;

namespace CyriRen.Atlas6.CacheManager
{
    public class Criterion
    {
        /// <summary>
        /// Fixed in the constructor from the column's field type; reassigning Column later changes
        /// neither this nor DbFieldName.
        /// </summary>
        private readonly DbType _type;
        private readonly List<string> _parameterNames = new List<string>();

        public bool IsNegate { get; set; }
        public string DbFieldName { get; set; }
        public FieldString FilterField { get; set; }
        public EntityField Column { get; set; }
        public CompareOperation Compare { get; set; }
        public string FieldFunction { get; set; }

        public DbType DbType { get { return _type; } }
        /// <summary>
        /// Holds one name for single-value comparisons and two for Between, minimum first and then
        /// maximum.
        /// </summary>
        public List<string> ParameterNames { get { return _parameterNames; } }

        /// <summary>
        /// The factories pass names they have just added to the shared parameter dictionary, in the
        /// order the comparison reads them.
        /// </summary>
        internal Criterion(FieldString filterField, EntityField column, CompareOperation compare, params string[] paramNames)
        {
            DbFieldName = column.GetName();
            _type = SQLiteUtility.GetDbType(column.GetFieldType());
            FilterField = filterField;
            Column = column;
            Compare = compare;
            ParameterNames.AddRange(paramNames);
        }

        /// <summary>
        /// Read on each access, so parsing follows whatever culture the current thread has at call
        /// time.
        /// </summary>
        private static CultureInfo Culture { get { return CultureInfo.CurrentCulture; } }

        /// <summary>
        /// Parameter names are d followed by the dictionary's count, so an empty dictionary yields
        /// d0 and the next call d1. A key already present under that name makes Add throw. Values
        /// that fail to parse stay exactly as given. fieldFunction stays empty for every column
        /// type except date-time.
        /// </summary>
        private static string AddSelectFilterParameter(EntityField field, Dictionary<string,string> paramsList, string value, out string fieldFunction)
        {
            fieldFunction = string.Empty;
            var paramName = string.Format("d{0}", paramsList.Count);

            var type = SQLiteUtility.GetDbType(field.GetFieldType());

            if (type == DbType.Date)
            {
                DateTime dt;
                if (DateTime.TryParse(value, Culture, DateTimeStyles.None, out dt))
                {
                    value = SQLiteUtility.FormatDate(dt);
                }
            }
            else if (type == DbType.DateTime)
            {
                // A space is taken as a sign of a time part, so a date followed by a clock time
                // keeps full precision and is compared against the whole column value.
                if (DBHelper.ContainsTimeString(value))
                {
                    DateTime dt;
                    if (DateTime.TryParse(value, Culture, DateTimeStyles.None, out dt))
                    {
                        value = SQLiteUtility.FormatDateTime(dt);
                    }
                }
                else
                {
                    // Records the date function name for this criterion and cuts the value down to
                    // a date, so a date-only filter on a date-time column is compared date to
                    // date.
                    fieldFunction = DBHelper.Functions.DATE;

                    DateTime dt;
                    if (DateTime.TryParse(value, Culture, DateTimeStyles.None, out dt))
                    {
                        value = SQLiteUtility.FormatDate(dt);
                    }
                }
            }
            else if (type == DbType.Time)
            {
                DateTime dt;
                if (DateTime.TryParse(value, Culture, DateTimeStyles.None, out dt))
                {
                    value = SQLiteUtility.FormatTime(dt);
                }
            }

            paramsList.Add(paramName, value);
            return paramName;
        }

        public static Criterion Like(FieldString filterField, EntityField field, string value, Dictionary<string, string> paramsList)
        {
            string fieldFunction;
            var paramName = AddSelectFilterParameter(field, paramsList, value, out fieldFunction);
            return new Criterion(filterField, field, CompareOperation.Like, paramName) { FieldFunction = fieldFunction};
        }

        public static Criterion Exact(FieldString filterField, EntityField field, string value, Dictionary<string, string> paramsList)
        {
            string fieldFunction;
            var paramName = AddSelectFilterParameter(field, paramsList, value, out fieldFunction);
            return new Criterion(filterField, field, CompareOperation.Equals, paramName) { FieldFunction = fieldFunction };
        }

        public static Criterion GreaterThan(FieldString filterField, EntityField field, string value, Dictionary<string, string> paramsList)
        {
            string fieldFunction;
            var paramName = AddSelectFilterParameter(field, paramsList, value, out fieldFunction);
            return new Criterion(filterField, field, CompareOperation.GreaterThan, paramName) { FieldFunction = fieldFunction };
        }

        public static Criterion GreaterThanEqual(FieldString filterField, EntityField field, string value, Dictionary<string, string> paramsList)
        {
            string fieldFunction;
            var paramName = AddSelectFilterParameter(field, paramsList, value, out fieldFunction);
            return new Criterion(filterField, field, CompareOperation.GreaterThanEqual, paramName) { FieldFunction = fieldFunction };
        }

        public static Criterion LessThan(FieldString filterField, EntityField field, string value, Dictionary<string, string> paramsList)
        {
            string fieldFunction;
            var paramName = AddSelectFilterParameter(field, paramsList, value, out fieldFunction);
            return new Criterion(filterField, field, CompareOperation.LessThan, paramName) { FieldFunction = fieldFunction };
        }

        public static Criterion LessThanEqual(FieldString filterField, EntityField field, string value, Dictionary<string, string> paramsList)
        {
            string fieldFunction;
            var paramName = AddSelectFilterParameter(field, paramsList, value, out fieldFunction);
            return new Criterion(filterField, field, CompareOperation.LessThanEqual, paramName) { FieldFunction = fieldFunction };
        }

        /// <summary>
        /// Both bounds share one field function; when only one bound has a time part, the column is
        /// compared as a full date-time and a date-only bound covers its whole day.
        /// </summary>
        public static Criterion Between(FieldString filterField, EntityField field, string min, string max, Dictionary<string, string> paramsList)
        {
            string minFunction, maxFunction;
            var paramMin = AddSelectFilterParameter(field, paramsList, min, out minFunction);
            var paramMax = AddSelectFilterParameter(field, paramsList, max, out maxFunction);
            // Trace on a date-time column: a date-only bound reports date and a bound with a time
            // reports empty. When both bounds agree, that shared function is kept. For every other
            // column type both are empty.
            var fieldFunction = minFunction;
            if (minFunction != maxFunction)
            {
                fieldFunction = string.Empty;
                DateTime dt;
                // The raw strings are parsed again because the stored values were already cut to
                // dates. The minimum becomes the start of its day and the maximum one tick before
                // the next day begins, so both work as date-time bounds.
                if (minFunction == DBHelper.Functions.DATE && DateTime.TryParse(min, Culture, DateTimeStyles.None, out dt))
                {
                    paramsList[paramMin] = SQLiteUtility.FormatDateTime(dt.Date);
                }
                if (maxFunction == DBHelper.Functions.DATE && DateTime.TryParse(max, Culture, DateTimeStyles.None, out dt))
                {
                    paramsList[paramMax] = SQLiteUtility.FormatDateTime(dt.Date.AddDays(1).AddTicks(-1));
                }
            }
            // The minimum parameter goes first and the maximum second, which fixes the order of
            // ParameterNames.
            return new Criterion(filterField, field, CompareOperation.Between, paramMin, paramMax) { FieldFunction = fieldFunction };
        }
    }
}
