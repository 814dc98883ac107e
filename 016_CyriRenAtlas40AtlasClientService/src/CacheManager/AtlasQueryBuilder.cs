/*
 * Turns an Atlas query into the text of one SQL SELECT statement over cached data, and collects
 * the values of its filters into a caller-supplied dictionary of named parameters.
 * BuildQuerySqlStatement drives the steps in turn: the select list with aggregates, inversion and
 * paging, then the FROM on the primary data source, GROUP BY, ORDER BY and finally WHERE. The
 * filter text of each range field is split on commas, and one regular expression parses each part
 * into a Criterion, whose factory methods add the parameter values. Every query field is looked up
 * in the FieldCollection, which maps query names to database names and types.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Perceiveit.Data;
using Perceiveit.Data.Query;


namespace CyriRen.Atlas40.AtlasClientServiceLibrary.CacheManager
{
    public class AtlasQueryBuilder
    {
        /// <summary>
        /// Parses one filter part. A leading ! negates it; min..max, min.. or ..max is a range;
        /// &gt;x and &lt;x are strict bounds; text without * or ? is an exact value; anything else
        /// is a wildcard pattern. The alternatives are tried left to right, so "5..10" is a range
        /// and not an exact value. An empty part matches EX with an empty value.
        /// </summary>
        private readonly Regex _criteriaParser = new Regex(@"^(?<NOT>!)?(?:(?<INC>(?<MIN>.+)?\.\.(?<MAX>.+)?)|(?:\>(?<GT>.*))|(?:\<(?<LT>.*))|(?<EX>[^*?]*)|(?<LIKE>.*))$", RegexOptions.Compiled);

        #region Methods

        /// <summary>
        /// The criteria name their parameters "d" plus the dictionary's current count, so a
        /// dictionary that is not empty continues that numbering. Dictionary.Add throws if a key
        /// with the generated name already exists.
        /// </summary>
        public string BuildQuerySqlStatement(CyriRen.Atlas40.AtlasCommon.Type.Query query, FieldCollection fields, Dictionary<string, string> paramsList)
        {
            var sqlQuery = BuildQuerySelect(query, fields);

            BuildQueryFrom(query, sqlQuery);

            BuildQueryGroupBy(query, sqlQuery, fields);

            BuildQueryOrderBy(query, sqlQuery, fields);

            var queryWhere = BuildQueryWhereClause(query, fields, paramsList);
            BuildQueryWhere(queryWhere, sqlQuery);

            // The returned text refers to the parameters only by name; their values are the
            // entries added to paramsList.
            return DBHelper.ToSQL(sqlQuery);

        }

        private List<List<Criterion>> BuildQueryWhereClause(CyriRen.Atlas40.AtlasCommon.Type.Query query,
            FieldCollection fields, Dictionary<string, string> paramsList)
        {
            var result = new List<List<Criterion>>();
            var rangeFields = query.GetRangeFields();

            // The data-area filter is added only when the trimmed id is not empty. It then becomes
            // one more AND-ed group, like any other range field.
            var dataAreaId = (query.DataAreaId ?? string.Empty).Trim();
            if (!string.IsNullOrEmpty(dataAreaId))
            {
                rangeFields.Add(AtlasExtensions.CreateDataAreaIdFilter(query.PrimaryDataSource, dataAreaId));
            }

            foreach (var rangeField in rangeFields)
            {
                // A null value becomes an empty string. That gives a single empty part, which
                // turns into an exact match on the empty string.
                var value = (rangeField.Value ?? string.Empty).ToString();

                var compareCollection = new List<Criterion>();
                // The range field must exist in the collection, because the Criterion factories
                // read the descriptor's DbName and DbType.
                var field = fields.FindByName(rangeField.Name);
                // Comma-separated parts are alternatives for the same field. For example, "A*,!B"
                // gives a LIKE criterion with pattern A% and a negated exact criterion for B, both
                // in one group.
                var parts = value.Split(',').Select(val => val.Trim());

                foreach (var part in parts)
                {
                    Criterion cri = null;
                    var rule = part;

                    var match = _criteriaParser.Match(rule);
                    var neg = match.Groups["NOT"].Success;

                    Group g;
                    // Only the alternative that matched reports success, so the order of these
                    // checks does not change the outcome.
                    if ((g = match.Groups["LIKE"]).Success)
                    {
                        cri = Criterion.Like(field, g.Value, paramsList);
                    }
                    else if ((g = match.Groups["EX"]).Success)
                    {
                        cri = Criterion.Exact(field, g.Value, paramsList);
                    }
                    else if ((g = match.Groups["GT"]).Success)
                    {
                        cri = Criterion.GreaterThan(field, g.Value, paramsList);
                    }
                    else if ((g = match.Groups["LT"]).Success)
                    {
                        cri = Criterion.LessThan(field, g.Value, paramsList);
                    }
                    else if (match.Groups["INC"].Success)
                    {
                        var min = match.Groups["MIN"];
                        var max = match.Groups["MAX"];

                        // When one side of a range is missing, the range becomes an inclusive
                        // one-sided bound: "5.." becomes >= 5 and "..10" becomes <= 10. A bare
                        // ".." leaves cri null, so the part is skipped.
                        if (min.Success && max.Success)
                        {
                            cri = Criterion.Between(field, min.Value, max.Value, paramsList);
                        }
                        else if (min.Success)
                        {
                            cri = Criterion.GreaterThanEqual(field, min.Value, paramsList);
                        }
                        else if (max.Success)
                        {
                            cri = Criterion.LessThanEqual(field, max.Value, paramsList);
                        }
                    }
                    else
                    {
                        // Reached only when the whole pattern fails to match. The raw part is then
                        // used as a LIKE pattern.
                        cri = Criterion.Like(field, rule, paramsList);
                    }

                    if (cri != null)
                    {
                        // Negation is stored on the criterion and applied later in
                        // BuildQueryWhere, where it also decides how this part joins the parts
                        // before it.
                        cri.IsNegate = neg;
                        compareCollection.Add(cri);
                    }
                }

                // A list is added for every range field, even an empty one; BuildQueryWhere skips
                // any group that yields no comparison.
                result.Add(compareCollection);
            }

            return result;
        }

        private static DBSelectQuery BuildQuerySelect(CyriRen.Atlas40.AtlasCommon.Type.Query query, FieldCollection fields)
        {
            DBSelectQuery sqlQuery;

            var fieldsList = query.Columns.SelectMany(col => col.Fields).Where(field => field != null).ToList();

            // No available field list - Select all
            if (fieldsList.Count == 0)
            {
                // With no column fields, every output field of every data source is selected. Only
                // if that list is empty as well does the query become SELECT *.
                fieldsList = query.DataSources.SelectMany(ds => ds.OutputFields.Values).ToList();
            }

            if(fieldsList.Count > 0)
            {
                sqlQuery = DBQuery.Select();

                foreach (var queryField in fieldsList)
                {
                    // The lookup result is used without a null check, so every selected field must
                    // be present in the collection.
                    var fieldName = fields.FindByName(queryField.Name).DbName;
                    var withAs = false;
                    DBClause what = DBField.Field(fieldName);

                    if (queryField.Aggregation != CyriRen.Atlas40.AtlasCommon.Aggregation.None)
                    {
                        withAs = true;
                        // Sum is the default and stays in place for any aggregation value not
                        // mapped below.
                        var func = AggregateFunction.Sum;

                        switch (queryField.Aggregation)
                        {
                            case CyriRen.Atlas40.AtlasCommon.Aggregation.Sum:
                                func = AggregateFunction.Sum;
                                break;
                            case CyriRen.Atlas40.AtlasCommon.Aggregation.Average:
                                func = AggregateFunction.Avg;
                                break;
                            case CyriRen.Atlas40.AtlasCommon.Aggregation.Count:
                                func = AggregateFunction.Count;
                                break;
                            case CyriRen.Atlas40.AtlasCommon.Aggregation.Max:
                                func = AggregateFunction.Max;
                                break;
                            case CyriRen.Atlas40.AtlasCommon.Aggregation.Min:
                                func = AggregateFunction.Min;
                                break;
                        }

                        what = DBAggregate.Aggregate(func, what);
                    }

                    if (queryField.Invert)
                    {
                        withAs = true;
                        // Inversion is applied after any aggregate, as 0 minus the expression, so
                        // Sum together with Invert gives 0 - SUM(col).
                        what = DBCalc.Calculate(DBConst.Const((object)0), BinaryOp.Subtract, what);
                    }

                    sqlQuery.Field(what);
                    // Computed expressions are aliased with the plain database column name, so the
                    // result column keeps that name.
                    if (withAs) sqlQuery.As(fieldName);
                }
            }
            else
            {
                sqlQuery = DBQuery.SelectAll();
            }

            // Paging window
            string pageString, rowsString;
            if (query.Attributes.TryGetValue(CyriRen.Atlas40.AtlasCommon.Type.AtlasQueryAttributeName.PageStartIndex, out pageString))
            {
                if (query.Attributes.TryGetValue(CyriRen.Atlas40.AtlasCommon.Type.AtlasQueryAttributeName.PageLimit, out rowsString))
                {
                    int page, rows;
                    if (int.TryParse(pageString, out page) && int.TryParse(rowsString, out rows))
                    {
                        // PageStartIndex is one-based, hence the minus one; both attributes must be
                        // present and numeric or no paging is applied. For example PageStartIndex 21
                        // and PageLimit 20 start at offset 20 and take 20 rows.
                        sqlQuery.TopRange(page - 1, rows);
                    }
                }
            }


            return sqlQuery;
        }

        private static void BuildQueryFrom(CyriRen.Atlas40.AtlasCommon.Type.Query query, DBSelectQuery sqlQuery)
        {
            sqlQuery.From(query.PrimaryDataSource.Name);
        }

        private static void BuildQueryGroupBy(CyriRen.Atlas40.AtlasCommon.Type.Query query, DBSelectQuery sqlQuery, FieldCollection fields)
        {

            // Grouping is added only when the query has an aggregation. Each non-aggregated column
            // field becomes a GROUP BY term so it can appear beside the aggregates.
            if (query.hasAggregation())
            {
                var groupFields = query.Columns
                    .SelectMany(col => col.Fields)
                    .Where(field => field != null)
                    .Where(field => field.Aggregation == CyriRen.Atlas40.AtlasCommon.Aggregation.None)
                    .Select(field => fields.FindByName(field.Name).DbName);

                foreach (var groupField in groupFields)
                {
                    sqlQuery.GroupBy(groupField);
                }
            }
        }

        private static void BuildQueryOrderBy(CyriRen.Atlas40.AtlasCommon.Type.Query query, DBSelectQuery sqlQuery, FieldCollection fields)
        {            
            // Columns are applied in their listed order. Each field of a column is sorted with
            // that column's direction.
            var sortableCols = query.Columns.Where(col => col.SortOrder != CyriRen.Atlas40.AtlasCommon.SortOrder.None);
            foreach (var column in sortableCols)
            {
                // Ascending is the fallback for any sort value other than Desc.
                var order = Order.Ascending;

                switch (column.SortOrder)
                {
                    case CyriRen.Atlas40.AtlasCommon.SortOrder.Asc:
                        order = Order.Ascending;
                        break;
                    case CyriRen.Atlas40.AtlasCommon.SortOrder.Desc:
                        order = Order.Descending;
                        break;
                }

                // The projection is lazy, so the lookup and any exception happen only as the
                // foreach below enumerates it.
                var sortFields = column.Fields.Where(field => field != null).Select(field =>
                {
                    var descriptor = fields.FindByName(field.Name);
                    // Unlike the other lookups, a missing sort field raises KeyNotFoundException.
                    // Its message lists every cached name with its database name, one per line.
                    if (descriptor == null)
                    {
                        string allFields = string.Join("\r\n", fields
                            .Select(f => string.Format("{0}: {1}", f.Name, f.DbName)));

                        throw new KeyNotFoundException(string.Format(
                            "Order-by field '{0}' not available in cache.\r\n{1}"
                            , field.Name, allFields));
                    }

                    return descriptor.DbName;
                });
                
                foreach (var field in sortFields)
                {
                    sqlQuery.OrderBy(field, order);
                }
            }
        }

        private static void BuildQueryWhere(IEnumerable<List<Criterion>> queryWhere, DBSelectQuery sqlQuery)
        {
            // first becomes true once the WHERE has been started. The first group that yields a
            // comparison goes to Where and every later one to AndWhere, so the groups are joined
            // with AND.
            var first = false;

            foreach (var groupWhere in queryWhere)
            {
                DBComparison groupComparison = null;

                foreach (var criterion in groupWhere)
                {
                    var sqlComparison = GenerateWhereClause(criterion);
                    // A null comparison comes from a LIKE on a non-string column, and that part is
                    // dropped from its group.
                    if (sqlComparison == null) continue;

                    var neg = criterion.IsNegate;
                    if (neg)
                    {
                        sqlComparison = DBComparison.Not(sqlComparison);
                    }

                    if (groupComparison == null)
                    {
                        groupComparison = sqlComparison;
                    }
                    else
                    {
                        // Within a group, a plain part is OR-ed with what came before and a
                        // negated part is AND-ed with it. So "A,B" means A or B, and "!A,!B" means
                        // neither A nor B. Mixed parts nest from left to right: "A,!B" gives A AND
                        // NOT B.
                        groupComparison = neg
                            ? DBComparison.All(groupComparison, sqlComparison)
                            : DBComparison.Any(groupComparison, sqlComparison);
                    }
                }

                if (!first)
                {
                    if (groupComparison != null)
                    {
                        sqlQuery.Where(groupComparison);
                        first = true;
                    }
                }
                else
                {
                    if (groupComparison != null)
                    {
                        sqlQuery.AndWhere(groupComparison);
                    }
                }
            }
        }

        private static DBComparison GenerateWhereClause(Criterion criterion)
        {
            DBClause field = DBField.Field(criterion.DbFieldName);

            // FieldFunction wraps the column in a function call. Criterion sets it to the date
            // function when a DateTime value carries no time, so only the column's date part is
            // compared.
            if (!string.IsNullOrEmpty(criterion.FieldFunction))
            {
                field = DBHelper.WithParameters(DBHelper.Call(DBFunction.Function(), criterion.FieldFunction), new DBClause[] { field });
            }

            var t = criterion.DbType;

            DBComparison comparison = null;
            switch (criterion.Compare)
            {
                case CompareOperation.Equals:
                    comparison = DBComparison.Equal(field, DBParam.Param(criterion.ParameterNames[0]));
                    break;
                case CompareOperation.GreaterThan:
                    comparison = DBComparison.Compare(field, Compare.GreaterThan, DBParam.Param(criterion.ParameterNames[0]));
                    break;
                case CompareOperation.GreaterThanEqual:
                    comparison = DBComparison.Compare(field, Compare.GreaterThanEqual, DBParam.Param(criterion.ParameterNames[0]));
                    break;
                case CompareOperation.LessThan:
                    comparison = DBComparison.Compare(field, Compare.LessThan, DBParam.Param(criterion.ParameterNames[0]));
                    break;
                case CompareOperation.LessThanEqual:
                    comparison = DBComparison.Compare(field, Compare.LessThanEqual, DBParam.Param(criterion.ParameterNames[0]));
                    break;
                // Between reads two parameter names, the minimum first and then the maximum, in
                // the order Criterion.Between adds them.
                case CompareOperation.Between:
                    comparison = DBComparison.Between(field
                        , DBParam.Param(criterion.ParameterNames[0])
                        , DBParam.Param(criterion.ParameterNames[1]));
                    break;
                case CompareOperation.Like:
                    // LIKE is built only for string columns. For any other type the result stays
                    // null and BuildQueryWhere skips the part.
                    if (t == DbType.String)
                    {
                        comparison = DBComparison.Compare(field, Compare.Like, DBParam.Param(criterion.ParameterNames[0]));
                    }
                    break;
                default:
                    // Any CompareOperation value not handled above throws here, which stops
                    // building the whole statement.
                    throw new ArgumentOutOfRangeException("Unsupported compare method: " + criterion.Compare);
            }

            return comparison;
        }
        #endregion

    }


}
