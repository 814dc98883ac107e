/*
 * Turns a server query definition into SQLite SQL text through a statement-builder object model.
 * BuildQuerySqlStatement first fills _dsKeyToAliasLookup with the aliases T0, T1, … in data-source
 * list order. It then adds the select columns, the FROM table, the joins walked from the primary
 * data source's children, group by, order by and where, and renders the result. The where part
 * comes from the static BuildQueryWhereClause, which parses each range field's comma-separated
 * value into criteria; BuildQueryWhere then folds those into comparisons. The aggregation variant
 * swaps the two field delegates for key-based ones, aliases only the primary source, skips joins
 * and where, and restores the delegates in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.SQLite;
using Perceiveit.Data;
using Perceiveit.Data.Query;

namespace CyriRen.Atlas6.CacheManager
{
    /// <summary>
    /// Builds SQL text for a stored query. Table aliases are per-call state, and the two field
    /// delegates are replaced by the aggregation builder while it builds. For both reasons one
    /// instance should not build two queries at the same time.
    /// </summary>
    public class AtlasQueryBuilder
    {
        /// <summary>
        /// Constructs the actual SQL Query from a Atlas Service Query definition
        /// </summary>
        public AtlasQueryBuilder(IAtlasQueryBuilderCallback callback)
        {
            // The callback supplies entity metadata: GetEntity for where criteria and
            // GetEntityRelation for relation joins.
            Callback = callback;
            // The default field mapping qualifies each column with its table alias, for example
            // [T1].[Name]. It reads _dsKeyToAliasLookup, so it works only inside a build call that
            // has already filled the aliases. The rethrow adds the field name and keeps the alias
            // error as the inner exception.
            GetDbField = output =>
            {
                try
                {
                    return DBField.Field(GetTableDbAlias(output.DataSourceKey), output.Name);
                }
                catch (KeyNotFoundException ex)
                {
                    throw new KeyNotFoundException($"Field '{output.Name}' exception", ex);
                }
            };
            // Default output column name is the field Name. The aggregation builder replaces this
            // and GetDbField for its own call only, and puts them back when it is done.
            GetDBFieldName = output => output.Name;
        }

        private IAtlasQueryBuilderCallback Callback { get; set; }


        /// <summary>
        /// Converts an ODataAtlas query definition to SQL
        /// </summary>
        public string BuildQuerySqlStatement(IServerQuery query, Dictionary<string, string> paramsList)
        {
            // generate short aliases for table names [table_1] => [T0], [tbl_2] => [T1], [100] => [T2] etc
            _dsKeyToAliasLookup = new Dictionary<string, string>();
            // Aliases follow list position, so three data sources become T0, T1 and T2. A repeated
            // key makes Dictionary.Add throw before any SQL is built.
            for (var i = 0; i < query.DataSourcesList.Count; i++)
            {
                var ds = query.DataSourcesList[i];
                _dsKeyToAliasLookup.Add(ds.Key, "T" + i);
            }
            // The record limit is always applied on this path. Joins start from the primary
            // source's children because the primary table itself is placed in FROM.
            var sqlQuery = BuildQuerySelect(query, true);
            BuildQueryFrom(query, sqlQuery);
            BuildQueryJoins(query.PrimaryDataSource.ChildDataSources.Values, sqlQuery);
            BuildQueryGroupBy(query, sqlQuery);
            BuildQueryOrderBy(query, sqlQuery);
            // Passing GetEntity lets the static builder look up metadata without this instance.
            // The lambda turns user wildcards into LIKE syntax, so "AB?C*" becomes "AB_C%".
            var queryWhere = BuildQueryWhereClause(query, paramsList, Callback.GetEntity,
                value => value.Replace("*", "%").Replace("?", "_"));
            BuildQueryWhere(queryWhere, sqlQuery);
            return sqlQuery.ToSQL();
        }

		public string BuildODataAggregationQuerySqlStatement(IServerQuery query, bool isApplyRecordLimit)
		{
			//No need to fix aggregation column values as sqlite does not allow aggregation function in group by clause
			//Otherwise all the group by columns should be written in SQL query as received without replacing with aliases.
			var getDBFieldName = GetDBFieldName;
			var getDbField = GetDbField;
			// Columns are referenced and aliased by their Key, with no table qualifier, so select,
			// group by and order by all use the same bare name.
			GetDBFieldName = output => output.Key;
			GetDbField = output =>
			{
				try
				{
					return DBField.Field(output.Key);
				}
				catch (KeyNotFoundException ex)
				{
					throw new KeyNotFoundException($"Field '{output.Name}' exception", ex);
				}
			};
			// Only the primary source gets an alias because this path builds no joins. The rowid
			// fallback in order by therefore adds only T0.rowid.
			_dsKeyToAliasLookup = new Dictionary<string, string>
			{
				{query.PrimaryDataSource.Key, "T0"} //Always use T0 for the primary DataSource
			};

			// The where clause is never built here, so range fields do not filter an aggregation
			// query.
			try
			{
				var sqlQuery = BuildQuerySelect(query, isApplyRecordLimit);
				BuildQueryFrom(query, sqlQuery);
				BuildQueryGroupBy(query, sqlQuery);
				BuildQueryOrderBy(query, sqlQuery);
				return sqlQuery.ToSQL();
			}
			finally
			{
				// A later query on this instance is built with the field mapping it had before.
				GetDBFieldName = getDBFieldName;
				GetDbField = getDbField;
			}
		}

		/// <summary>
		/// Returns one inner list per range field. The caller ANDs the inner lists together, and
		/// BuildQueryWhere combines the criteria inside each list. paramsList is handed to every
		/// Criterion factory.
		/// </summary>
		public static List<List<Criterion>> BuildQueryWhereClause(IServerQuery query, Dictionary<string, string> paramsList, Func<string, Entity> getEntityCallback, Func<string, string> 
            processWildCardCallback, bool ignoreDataAreaId = false)
        {
            // all *And* where criteria
            var queryWhere = new List<List<Criterion>>();
            // Every range field adds a list, even an empty one such as for "*". BuildQueryWhere
            // skips lists that produce no comparison.
            foreach (var rangeField in query.GetRangeFields())
            {
                // A null value becomes empty text. That matches EX and gives an exact comparison
                // with an empty string.
                var fieldValue = (rangeField.Value ?? string.Empty).ToString();
                var criteria = new List<Criterion>();

                // The entity is found by the range field's data-source name. GetEntityField throws
                // KeyNotFoundException when the field is not in it.
                var entity = getEntityCallback(rangeField.DsName);

                var fieldName = rangeField.Name;
                var entityField = GetEntityField(entity, fieldName);

                // all *OR* where criteria
                foreach (var testCriteria in fieldValue.Split(',').Select(val => val.Trim()))
                {
                    Criterion ctr = null;
                    var testCriteria1 = testCriteria;
                    // The pattern tries its alternatives in the order range, >, <, exact, lone *,
                    // then like, so only one of these groups succeeds. Examples: "!10..20" gives a
                    // negated range, ">5" gives GT "5", "ABC" gives EX, and "AB*" gives LIKE.
                    var match = _criteriaParser.Match(testCriteria1);
                    var negate = match.Groups["NOT"].Success;
                    Group group;
                    if ((group = match.Groups["LIKE"]).Success)
                    {
						// Only values that contain * or ? reach this branch, so this is the only
						// place where wildcard conversion runs.
						var wildcardProcessed = processWildCardCallback(group.Value);
						ctr = Criterion.Like(rangeField, entityField, wildcardProcessed, paramsList);
					}
                    else if ((group = match.Groups["EX"]).Success)
                    {
						// EX holds text with no * or ?, so it is compared exactly without LIKE.
						ctr = Criterion.Exact(rangeField, entityField, group.Value, paramsList);
                    }
                    else if ((group = match.Groups["GT"]).Success)
                    {
                        ctr = Criterion.GreaterThan(rangeField, entityField, group.Value, paramsList);
                    }
                    else if ((group = match.Groups["LT"]).Success)
                    {
                        ctr = Criterion.LessThan(rangeField, entityField, group.Value, paramsList);
                    }
                    else if (match.Groups["INC"].Success)
                    {
                        // "10..20" becomes Between 10 and 20, "10.." becomes >= 10 and "..20"
                        // becomes <= 20. A bare ".." sets neither group, so no criterion is added.
                        var groupMin = match.Groups["MIN"];
                        var groupMax = match.Groups["MAX"];

                        if (groupMin.Success && groupMax.Success)
                        {
                            ctr = Criterion.Between(rangeField, entityField, groupMin.Value, groupMax.Value, paramsList);
                        }
                        else if (groupMin.Success)
                        {
                            ctr = Criterion.GreaterThanEqual(rangeField, entityField, groupMin.Value, paramsList);
                        }
                        else if (groupMax.Success)
                        {
                            ctr = Criterion.LessThanEqual(rangeField, entityField, groupMax.Value, paramsList);
                        }
                    }
                    else if (match.Groups["STAR"].Success)
                    {

                    }
                    else
                    {
                        // Reached only when the pattern does not match at all. The raw text is
                        // used without wildcard conversion.
                        ctr = Criterion.Like(rangeField, entityField, testCriteria1, paramsList);
                    }

                    if (ctr != null)
                    {
                        // A leading "!" applies to every kind of criterion. BuildQueryWhere turns
                        // it into NOT and changes how the criterion is joined to its neighbours.
                        ctr.IsNegate = negate;
                        criteria.Add(ctr);
                    }
                }

                queryWhere.Add(criteria);
            }
            return queryWhere;
        }




        /// <summary>
        /// Missing fields fail with the table name in the message, rather than surfacing later as a
        /// null criterion field.
        /// </summary>
        private static EntityField GetEntityField(Entity entity, string fieldName)
        {
            EntityField field;
            entity.Fields.TryGetValue(fieldName, out field);
            if (field == null)
            {
                throw new KeyNotFoundException(
                    $"Field '{fieldName}' not found in table '{entity.GetName()}'");
            }
            return field;
        }

        #region DataSource Alias
        /// <summary>
        /// Maps data-source key to SQL alias. It is replaced at the start of each build call and
        /// read by the default field mapping, FROM, joins and the rowid ordering.
        /// </summary>
        private Dictionary<string, string> _dsKeyToAliasLookup;

	    private string GetTableDbAlias(string dataSourceKey)
        {
            string alias;
            if (!_dsKeyToAliasLookup.TryGetValue(dataSourceKey, out alias))
            {
                throw new KeyNotFoundException(
                    $"No alias for table '{dataSourceKey}'");
            }
            return alias;
        }

        #endregion

        #region data Attributes

        /// <summary>
        /// The null initializer is always replaced in the constructor. Replacing it changes how
        /// select, group by and order by columns are referenced.
        /// </summary>
        public Func<FieldOutputField, DBField> GetDbField { get; set; } = null;

	    private DBSelectQuery BuildQuerySelect(IServerQuery query, bool isApplyRecordLimit)
        {
            // Null entries are dropped. When nothing remains, every output field of every data
            // source is selected. A SELECT * is used only if the sources also expose no fields.
            var outputFields = query.Fields.Where(field => field != null).ToList();
            if (outputFields.Count == 0)
            {
                // no column names, so use all columns
                outputFields = query.DataSourcesList
                    .SelectMany(ds => ds.OutputFields.Values)
                    .ToList();
            }
            DBSelectQuery sql;
            if (outputFields.Count > 0)
            {
                sql = DBQuery.Select();
                foreach (var outputField in outputFields)
                {
                    // The name is applied only when BuildColumnClause wrapped the column, because
                    // a plain field already carries its own name.
                    var dbFieldName = GetDBFieldName(outputField);
                    bool needFieldAlias;
                    var dbClause = BuildColumnClause(outputField, out needFieldAlias);

                    sql.Field(dbClause);
                    if (needFieldAlias)
                    {
                        sql.As(dbFieldName);
                    }
                }
            }
            else
            {
                sql = DBQuery.SelectAll();
            }


            string sqlOffsetStart;
            string sqlOffsetEnd;
            // An offset-start attribute takes over from the record limit. If the start or end is
            // missing or not an integer, neither is applied. For example, start "11" and end "20"
            // call TopRange(10, 20).
            if (query.Attributes.TryGetValue(AtlasQueryAttributeName.sqloffsetstart, out sqlOffsetStart))
            {
                int iOffsetStart;
                int iOffsetEnd;
                if (query.Attributes.TryGetValue(AtlasQueryAttributeName.sqloffsetend, out sqlOffsetEnd)
                    && int.TryParse(sqlOffsetStart, out iOffsetStart)
                    && int.TryParse(sqlOffsetEnd, out iOffsetEnd))
                {
                    sql.TopRange(iOffsetStart - 1, iOffsetEnd); //for SQLite($skip is one less than the row number in sqlite offset)
                }
            }
            else
            {
                if (query.RecordLimit != null)
                {
                    // The aggregation path can pass false here to leave the row count unlimited.
                    if (isApplyRecordLimit)
                    {
                        sql.TopRange(0, (int)query.RecordLimit.Value);
                    }
                }
            }
            return sql;
        }

	    /// <summary>
	    /// Wraps the column in this order: aggregate, then date rounding, then inversion. For
	    /// example, Sum with Invert gives 0 - SUM(field), and a date with Max and rounding gives
	    /// round('&lt;rounding&gt;', MAX(field)). Any wrapping asks the caller for a column alias.
	    /// </summary>
	    private DBClause BuildColumnClause(FieldOutputField outputField, out bool needFieldAlias)
        {
            DBClause dbClause = GetDbField(outputField);
            needFieldAlias = false;
			if (outputField.Aggregation != Aggregation.None)
			{
				needFieldAlias = true;
				// Aggregation values not listed in the switch keep Average.
				var aggregateFunction = AggregateFunction.Average;
				switch (outputField.Aggregation)
				{
					case Aggregation.Average:
						aggregateFunction = AggregateFunction.Average;
						break;
					case Aggregation.Maximum:
						aggregateFunction = AggregateFunction.Max;
						break;
					case Aggregation.Minimum:
						aggregateFunction = AggregateFunction.Min;
						break;
					case Aggregation.Sum:
						aggregateFunction = AggregateFunction.Sum;
						break;
                    case Aggregation.Count:
                        aggregateFunction = AggregateFunction.Count;
                        break;
                }
				dbClause = DBAggregate.Aggregate(aggregateFunction, dbClause);
			}

			// Rounding is applied only to date-typed fields. Other types ignore DataRounding.
			if ((outputField.DataRounding != DataRoundingType.None) && TypeUtil.IsDate(outputField.GetComputedType()))
			{
                // Round function to format the dates 
				var dbRounding = DBHelper.WithParameters(DBHelper.Call(DBFunction.Function(), "round"),
					DBConst.String(outputField.DataRounding.ToString()),
					dbClause);
				dbClause = dbRounding;
				needFieldAlias = true;
			}

			if (outputField.Invert)
			{
				// multiply value by -1
				needFieldAlias = true;
				// The value is written as 0 - value, so inversion also works on aggregated or
				// rounded expressions.
				dbClause = DBCalc.Calculate(DBConst.Const(0), BinaryOp.Subtraction, dbClause);
			}
			return dbClause;
        }


        public Func<FieldOutputField, string> GetDBFieldName { get; set; }

	    #endregion

        #region FROM

        private void BuildQueryFrom(IServerQuery query, DBSelectQuery sqlQuery)
        {
            var ds = query.PrimaryDataSource;
            // The primary table always gets the alias chosen for its key, which is T0 in both
            // build paths.
            var tbl = DBTable.Table(ds.Name);
            var tblAlias = GetTableDbAlias(ds.Key);
            tbl.As(tblAlias);
            sqlQuery.From(tbl);
        }

        #endregion

        #region JOINS

        /// <summary>
        /// Walks the tree depth-first, so each child's joins follow its own join before the next
        /// sibling's. Every joined table must already have an alias, or GetTableDbAlias throws.
        /// </summary>
        private void BuildQueryJoins(IEnumerable<DataSource> joinDataSources, DBSelectQuery sqlQuery)
        {
            foreach (var ds in joinDataSources)
            {
                EntityRelation relationship;
                if (ds.IsRelationJoin)
                {
                    // For relation joins, the parent data source and field pick the relation
                    // metadata from the callback.
                    relationship = Callback.GetEntityRelation(ds.ParentDataSourceName, ds.ParentFieldName);
                }
                else
                {
                    // simulate a Relation from a manual join
                    relationship = new EntityRelation
                    {
                        FieldRelationships = new List<FieldRelationship>()
                    };
                    relationship.FieldRelationships.Add(
                        new FieldRelationship
                        {
                            PkField = ds.ParentFieldName,
                            FkField = ds.RelatedFieldName
                        });
                }

                var tblAlias = GetTableDbAlias(ds.Key);
                // The parent's alias is found by ParentFieldDataSourceKey, so the ON clause
                // compares the parent's PkField with this table's FkField.
                var tblPkAlias = GetTableDbAlias(ds.ParentFieldDataSourceKey); // this DS.Join( Parent DS)

                switch (ds.JoinMode)
                {
                    case DataSourceJoinMode.InnerJoin:
                        sqlQuery.InnerJoin(ds.Name);
                        sqlQuery.As(tblAlias);
                        break;
                    case DataSourceJoinMode.OuterJoin:
                        sqlQuery.LeftJoin(ds.Name);
                        sqlQuery.As(tblAlias);
                        break;
                    default:
                        throw new Exception("Join mode not supported");
                }

                // The first field pair forms the ON condition and later pairs are ANDed to it,
                // which supports multi-column keys.
                for (var i = 0; i < relationship.FieldRelationships.Count; i++)
                {
                    var fr = relationship.FieldRelationships[i];
                    if (i == 0)
                    {
                        sqlQuery.On(tblPkAlias, fr.PkField, Compare.Equal, tblAlias, fr.FkField);
                    }
                    else
                    {
                        sqlQuery.And(tblPkAlias, fr.PkField, Compare.Equal, tblAlias, fr.FkField);
                    }
                }

                BuildQueryJoins(ds.ChildDataSources.Values, sqlQuery);
            }
        }

        #endregion

        #region GROUP BY

        private void BuildQueryGroupBy(IServerQuery query, DBSelectQuery sqlQuery)
        {
            // must always explictly state group by for any non aggregated field
            if (query.HasAggregation())
            {
                // Grouping reuses BuildColumnClause, so rounded or inverted plain columns are
                // grouped by the same expression they are selected with.
                foreach (var outputField in query.Fields.Where(outputField => outputField != null).Where(outputField => outputField.Aggregation == Aggregation.None))
                {
                    bool needFieldAlias;
                    var dbClause = BuildColumnClause(outputField, out needFieldAlias);
                    sqlQuery.GroupBy(dbClause);
                }
            }
        }

        #endregion

        #region ORDER BY

        private void BuildQueryOrderBy(IServerQuery query, DBSelectQuery sqlQuery)
        {
            var orderByCols = query.Fields.Where(col => col.SortOrder != SortOrder.None);
            // hadOne records whether any ascending or descending sort was added. The rowid
            // fallback below depends on it.
            var hadOne = false;
            foreach (var orderByCol in orderByCols)
            {
                var order = Order.Ascending;
                switch (orderByCol.SortOrder)
                {
                    case SortOrder.Ascending:
                        order = Order.Ascending;
                        hadOne = true;
                        break;
                    case SortOrder.Descending:
                        order = Order.Descending;
                        hadOne = true;
                        break;
                }
                bool needFieldAlias;
                var dbClause = BuildColumnClause(orderByCol, out needFieldAlias);
                sqlQuery.OrderBy(dbClause, order);

            }
            // A sort value that is neither Ascending nor Descending still adds an ascending sort,
            // but it does not set hadOne. The rowid fallback is then appended as well.
            if (!hadOne)
            {
                // need to do some sort otherwise it is undetermined random
                // so need to apply some default sorting, we will use the rowid.
                // note: adding [rowid] to the output column fields will later
                // cause a exception in serverquerytable.Init: The entity TXNCOHERENCETRANS has a duplicate field
                // so we have to use the table aliases
                foreach (var alias in _dsKeyToAliasLookup.Values)
                {
                    // One rowid sort is added per aliased table, so joined rows also come back in
                    // a stable order.
                    sqlQuery.OrderBy(DBField.Field(alias, "rowid"), Order.Ascending);
                }
            }
        }

        #endregion

        #region WHERE

        /// <summary>
        /// Within one range field, criteria are folded left: a negated criterion is ANDed with what
        /// came before, and a positive one is ORed. "A*, B*, !C" gives ((LIKE 'A%' OR LIKE 'B%')
        /// AND NOT = 'C'). The first non-empty group becomes WHERE and later groups are appended
        /// with AND.
        /// </summary>
        private static void BuildQueryWhere(IEnumerable<List<Criterion>> queryWhere, DBSelectQuery sqlQuery)
        {
            var ok = false;
            foreach (var andCriteria in queryWhere)
            {
                DBComparison comparerAnd = null;
                foreach (var orCriteria in andCriteria)
                {
                    var comparerOr = GenerateWhereClause(orCriteria);
                    if (comparerOr != null)
                    {
                        var negate = orCriteria.IsNegate;
                        if (negate)
                        {
                            comparerOr = DBComparison.Not(comparerOr);
                        }

                        if (comparerAnd == null)
                        {
                            comparerAnd = comparerOr;
                        }
                        else if (negate)
                        {
                            comparerAnd = DBComparison.All(comparerAnd,
                                comparerOr); // negated orClauses are *And* conditions
                        }
                        else
                        {
                            comparerAnd = DBComparison.Any(comparerAnd,
                                comparerOr); // positive orClauses are *Or* conditions
                        }
                    }
                }
                // ok keeps later groups from calling Where again. A group with no comparison is
                // skipped without affecting this.
                if (!ok)
                {
                    if (comparerAnd != null)
                    {
                        sqlQuery.Where(comparerAnd);
                        ok = true;
                    }
                }
                else
                {
                    if (comparerAnd != null)
                    {
                        sqlQuery.AndWhere(comparerAnd);
                    }
                }
            }
        }

        private static DBComparison GenerateWhereClause(Criterion criterion)
        {
            // The column is referenced by its bare DbFieldName, with no table alias.
            DBClause fieldName = DBField.Field(criterion.DbFieldName);

            if (!string.IsNullOrEmpty(criterion.FieldFunction))
            {
                // A field function wraps the column, so FieldFunction "lower" compares
                // lower(field).
                fieldName = DBHelper.WithParameters(DBHelper.Call(DBFunction.Function(), criterion.FieldFunction), fieldName);
            }

            var dbType = criterion.DbType;

            DBComparison comparer = null;
            switch (criterion.Compare)
            {
                case CompareOperation.Equals:
                    // Values are bound through parameter names, never written into the SQL text.
                    comparer = DBComparison.Equal(fieldName, DBParam.Param(criterion.ParameterNames[0]));
                    break;
                case CompareOperation.GreaterThan:
                    comparer = DBComparison.Compare(fieldName, Compare.GreaterThan,
                        DBParam.Param(criterion.ParameterNames[0]));
                    break;
                case CompareOperation.GreaterThanEqual:
                    comparer = DBComparison.Compare(fieldName, Compare.GreaterThanEqual,
                        DBParam.Param(criterion.ParameterNames[0]));
                    break;
                case CompareOperation.LessThan:
                    comparer = DBComparison.Compare(fieldName, Compare.LessThan,
                        DBParam.Param(criterion.ParameterNames[0]));
                    break;
                case CompareOperation.LessThanEqual:
                    comparer = DBComparison.Compare(fieldName, Compare.LessThanEqual,
                        DBParam.Param(criterion.ParameterNames[0]));
                    break;
                case CompareOperation.Between:
                    comparer = DBComparison.Between(fieldName, DBParam.Param(criterion.ParameterNames[0]),
                        DBParam.Param(criterion.ParameterNames[1]));
                    break;
                case CompareOperation.Like:
                    // LIKE is produced only for string columns. For any other type comparer stays
                    // null and BuildQueryWhere drops the criterion.
                    if (dbType == DbType.String)
                    {
                        comparer = DBComparison.Compare(fieldName, Compare.Like,
                            DBParam.Param(criterion.ParameterNames[0]));
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException(
                        string.Format("Unsupported compare method: {0}", criterion.Compare));
            }
            return comparer;
        }
        #endregion WHERE



        /// <summary>
        /// Range is tried first, so any text containing ".." becomes a range even if it has
        /// wildcards. EX accepts the empty string. The trailing .* alternative catches everything
        /// else on a single line.
        /// </summary>
        private static readonly Regex _criteriaParser = new Regex( "^(?<NOT>!)?(?:(?<INC>(?<MIN>.+)?\\.\\.(?<MAX>.+)?)|(?:\\>(?<GT>.*))|(?:\\<(?<LT>.*))|(?<EX>[^*?]*)|(?<STAR>\\*)|(?<LIKE>.*))$", RegexOptions.Compiled );
    }
}
