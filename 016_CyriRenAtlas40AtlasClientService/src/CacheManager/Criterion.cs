using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;


namespace CyriRen.Atlas40.AtlasClientServiceLibrary.CacheManager
{
    /// <summary>
    /// One comparison of a cached column against one or two named parameters, as produced by the
    /// factories below.
    /// </summary>
    public class Criterion
    {
        private readonly List<string> _parameterNames = new List<string>();

        private readonly DbType _type;

        internal Criterion(FieldDescription field, CompareOperation compare, params string[] paramNames)
        {
            DbFieldName = field.DbName;
            _type = field.DbType;
            Compare = compare;
            ParameterNames.AddRange(paramNames);
        }

        #region Fields ----------------------------------------------------------

        public bool IsNegate { get; set; }

        public string DbFieldName { get; set; }

        public CompareOperation Compare { get; set; }

        public string FieldFunction { get; set; }

        #endregion


        #region Properties ------------------------------------------------------

        public DbType DbType { get { return _type; } }

        public List<string> ParameterNames { get { return _parameterNames; } }

        #endregion


        #region Private ---------------------------------------------------------

        /// <summary>
        /// Filter text is parsed with the current culture, so the same date string can mean
        /// different dates on machines with different settings.
        /// </summary>
        private static CultureInfo Culture { get { return CultureInfo.CurrentCulture; } }

        /// <summary>
        /// Stores the value in paramsList under a new name and returns that name. Names run d0, d1,
        /// ... from the dictionary size, so entries must only be added here; a removal could reuse
        /// a name and make Add throw.
        /// </summary>
        private static string AddSelectFilterParameter(FieldDescription field, Dictionary<string, string> paramsList
            , string value, out string fieldFunction)
        {
            fieldFunction = string.Empty;
            var paramName = "d" + paramsList.Count;


            switch (field.DbType)
            {
                case DbType.Date:
                    {
                        DateTime date;
                        // Text that does not parse as a date is stored unchanged and compared as
                        // given.
                        if (DateTime.TryParse(value, Culture, DateTimeStyles.None, out date))
                            value = DBHelper.FormatDate(date);
                    }
                    break;
                case DbType.DateTime:
                    {
                        // A date-time filter with no time part compares on the date only, through
                        // the DATE function, so "1.1.2020" matches every time that day.
                        var valueHasTime = DBHelper.ContainsTimeString(value);

                        if (valueHasTime)
                        {
                            DateTime dateTime;
                            if (DateTime.TryParse(value, Culture, DateTimeStyles.None, out dateTime))
                                value = DBHelper.FormatDateTime(dateTime);
                        }
                        else
                        {
                            fieldFunction = DBHelper.Functions.DATE;
                            DateTime date;
                            if (DateTime.TryParse(value, Culture, DateTimeStyles.None, out date))
                                value = DBHelper.FormatDate(date);
                        }
                    }
                    break;
                case DbType.Time:
                    {
                        DateTime time;
                        if (DateTime.TryParse(value, Culture, DateTimeStyles.None, out time))
                            value = DBHelper.FormatTime(time);
                    }
                    break;
            }

            paramsList.Add(paramName, value);
            return paramName;
        }

        #endregion


        #region Factory ---------------------------------------------------------

        /// <summary>
        /// Create a LIKE comparison for the given database field and comparison expression.
        /// </summary>
        /// <param name="field">The cached field key.</param>
        /// <param name="value">The comparison expression.</param>
        /// <returns>Returns a Criterion for storing expression.</returns>
        public static Criterion Like(FieldDescription field, string value, Dictionary<string, string> paramsList)
        {

            string fieldFunction;
            // User wildcards map to SQL ones: * becomes % and ? becomes _. A literal % or _ in the
            // text also acts as a wildcard.
            var paramName = AddSelectFilterParameter(field, paramsList, value.Replace("*", "%").Replace("?", "_"), out fieldFunction);
            var criterion = new Criterion(field, CompareOperation.Like, paramName);
            criterion.FieldFunction = fieldFunction;
            return criterion;
        }

        /// <summary>
        /// Create a Exact comparison for the given database field and comparison expression.
        /// </summary>
        /// <param name="field">The cached field key.</param>
        /// <param name="value">The exact value.</param>
        /// <returns>Returns a Criterion for storing expression.</returns>
        public static Criterion Exact(FieldDescription field, string value, Dictionary<string, string> paramsList)
        {
            string fieldFunction;
            var paramName = AddSelectFilterParameter(field, paramsList, value, out fieldFunction);
            var criterion = new Criterion(field, CompareOperation.Equals, paramName);
            criterion.FieldFunction = fieldFunction;
            return criterion;
        }

        /// <summary>
        /// Create a GreaterThan comparison for the given database field and comparison expression.
        /// </summary>
        /// <param name="field">The cached field key.</param>
        /// <param name="value">The exact value.</param>
        /// <returns>Returns a Criterion for storing expression.</returns>
        public static Criterion GreaterThan(FieldDescription field, string value, Dictionary<string, string> paramsList)
        {
            string fieldFunction;
            var paramName = AddSelectFilterParameter(field, paramsList, value, out fieldFunction);
            var criterion = new Criterion(field, CompareOperation.GreaterThan, paramName);
            criterion.FieldFunction = fieldFunction;
            return criterion;
        }

        /// <summary>
        /// Create a GreaterThanEqual comparison for the given database field and comparison expression.
        /// </summary>
        /// <param name="field">The cached field key.</param>
        /// <param name="value">The exact value.</param>
        /// <returns>Returns a Criterion for storing expression.</returns>
        public static Criterion GreaterThanEqual(FieldDescription field, string value, Dictionary<string, string> paramsList)
        {
            string fieldFunction;
            var paramName = AddSelectFilterParameter(field, paramsList, value, out fieldFunction);
            var criterion = new Criterion(field, CompareOperation.GreaterThanEqual, paramName);
            criterion.FieldFunction = fieldFunction;
            return criterion;
        }

        /// <summary>
        /// Create a LessThan comparison for the given database field and comparison expression.
        /// </summary>
        /// <param name="field">The cached field key.</param>
        /// <param name="value">The exact value.</param>
        /// <returns>Returns a Criterion for storing expression.</returns>
        public static Criterion LessThan(FieldDescription field, string value, Dictionary<string, string> paramsList)
        {
            string fieldFunction;
            var paramName = AddSelectFilterParameter(field, paramsList, value, out fieldFunction);
            var criterion = new Criterion(field, CompareOperation.LessThan, paramName);
            criterion.FieldFunction = fieldFunction;
            return criterion;
        }

        /// <summary>
        /// Create a LessThanEqual comparison for the given database field and comparison expression.
        /// </summary>
        /// <param name="field">The cached field key.</param>
        /// <param name="value">The exact value.</param>
        /// <returns>Returns a Criterion for storing expression.</returns>
        public static Criterion LessThanEqual(FieldDescription field, string value, Dictionary<string, string> paramsList)
        {
            string fieldFunction;
            var paramName = AddSelectFilterParameter(field, paramsList, value, out fieldFunction);
            var criterion = new Criterion(field, CompareOperation.LessThanEqual, paramName);
            criterion.FieldFunction = fieldFunction;
            return criterion;
        }

        /// <summary>
        /// Create a Between comparison for the given database field and comparison expression.
        /// </summary>
        /// <param name="field">The cached field key.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        /// <returns>Returns a Criterion for storing expression.</returns>
        public static Criterion Between(FieldDescription field, string min, string max, Dictionary<string, string> paramsList)
        {
            string fieldFunctionMin;
            string fieldFunction;
            var paramNameMin = AddSelectFilterParameter(field, paramsList, min, out fieldFunctionMin);
            // The column function applies to both bounds, so it is used only when both bounds
            // agree; when one bound has a time and the other does not, the full value is compared
            // and a date-only maximum is moved to the end of its day.
            var paramNameMax = AddSelectFilterParameter(field, paramsList, max, out fieldFunction);
            DateTime maxDate;
            if (fieldFunctionMin != fieldFunction && fieldFunction == DBHelper.Functions.DATE && DateTime.TryParse(max, Culture, DateTimeStyles.None, out maxDate))
                paramsList[paramNameMax] = DBHelper.FormatDateTime(maxDate.Date.AddDays(1).AddTicks(-1));
            var criterion = new Criterion(field, CompareOperation.Between, paramNameMin, paramNameMax);
            criterion.FieldFunction = fieldFunctionMin == fieldFunction ? fieldFunction : string.Empty;
            return criterion;
        }

        #endregion
    }
}
