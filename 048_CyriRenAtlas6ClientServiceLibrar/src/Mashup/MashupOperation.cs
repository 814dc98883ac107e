/*
 * Joins the results of several server queries inside an in-memory SQLite database and then
 * computes the master query's client-side columns. PerformMashup gives each server query's fields
 * short aliases. CreateTables copies each result into a table named T plus its position.
 * BuildQuery turns the master query's columns, sorts, joins and grouping into one SELECT over
 * those tables, and ExecuteQuery runs it, converts every cell to its column's type and fills rank,
 * formula, running-balance and percentage columns in dependency order. BuildQuery stores column
 * types, labels, indices and calculation columns in fields that PrepareCalculatedColumns and
 * ExecuteQuery read later, so the steps must run in that order.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Transactions;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonClient.Compiler;
using CyriRen.Atlas6.CommonClient.Compiler.Visitors;
using Perceiveit.Data;

namespace CyriRen.Atlas6.ClientServiceLibrary.Mashup
{
    using System;

    using CyriRen.Atlas6.Common;
    using CyriRen.Atlas6.Common.PCL;
    using CyriRen.Atlas6.Common.Query;
    using CyriRen.Atlas6.Common.SQLite;
    using CyriRen.Atlas6.CacheManager;

    using Perceiveit.Data.Query;

    using AggregateFunction = Perceiveit.Data.AggregateFunction;
    using AtlasType = CyriRen.Atlas6.Common.PCL.AtlasType;

    public class MashupOperation
    {
        /// <summary>
        /// Opened once by the constructor and shared by table creation, the bulk inserts and the
        /// final select, so every table a mashup creates lives on this one connection.
        /// </summary>
        private readonly DbConnection _connection;

        /// <summary>
        /// Computed type of each master-query column in list order, filled by BuildQuery and handed
        /// to the formula evaluator together with the labels.
        /// </summary>
        private List<string> _columnTypes;

        private List<string> _columnLabels;

        /// <summary>
        /// ColumnIndex of each master-query column in list order; ExecuteQuery uses these to pick a
        /// row's values for formula evaluation, treating each ColumnIndex as a position in the row
        /// array.
        /// </summary>
        private List<int> _columnIndices;

        /// <summary>
        /// Columns whose values are produced after the select (format, rank, running balance and
        /// percentage, but not managed columns), collected by BuildQuery in column order and
        /// reordered by PrepareCalculatedColumns.
        /// </summary>
        private List<Column> _calculationColumns;

        /// <summary>
        /// Parsed formula per format column, rebuilt by each PrepareCalculatedColumns call.
        /// </summary>
        private Dictionary<FormatColumn, FormatColumnInfo> _formatColumns;

        /// <summary>
        /// Running-total state per running-balance column, rebuilt by each PrepareCalculatedColumns
        /// call so every sum starts at zero.
        /// </summary>
        private Dictionary<RunningBalanceColumn, RunningBalanceColumnInfo> _runningBalanceColumns;

        public MashupOperation()
        {
            _connection = DBHelper.CreateMemoryDbConnection();
            // Opened with no ambient transaction: under Mono the WCF thread this runs on may hold a
            // completed TransactionScope as Transaction.Current, which SQLite's Open reads.
            using (new TransactionScope(TransactionScopeOption.Suppress))
            {
                _connection.Open();
            }
        }

        /// <summary>
        /// masterQuery.ServerQueries and queryResultList are paired by position: alias set i and
        /// table Ti come from entry i of each list, so both lists must be in the same order, and
        /// queryResultList may not be longer than ServerQueries or the alias lookup in CreateTables
        /// fails.
        /// </summary>
        public IQueryResult PerformMashup(IMasterQuery masterQuery, List<IQueryResult> queryResultList)
        {
            // Maps query position to field key to alias. Aliases restart at f0 for each query,
            // e.g. a query with fields Name and Amount gets Name as f0 and Amount as f1; names
            // stay unique because each query has its own table. A repeated field key within one
            // query makes Add throw.
            var fieldAliasDictionary = new Dictionary<int, Dictionary<string, string>>();
            var queryIndex = 0;
            foreach (var serverQuery in masterQuery.ServerQueries)
            {
                var fieldIndex = 0;
                fieldAliasDictionary.Add(queryIndex, new Dictionary<string, string>());
                foreach (var field in serverQuery.Fields)
                {
                    fieldAliasDictionary[queryIndex].Add(field.Key, "f" + fieldIndex);
                    fieldIndex++;
                }
                queryIndex++;
            }

            CreateTables(queryResultList, fieldAliasDictionary);

            // BuildQuery also fills the column fields that ExecuteQuery relies on, so it has to
            // run before ExecuteQuery.
            var selectQuery = BuildQuery(masterQuery, fieldAliasDictionary);

            return ExecuteQuery(masterQuery, selectQuery);
        }

        /// <summary>
        /// For each result creates table T plus its position with one nullable column per aliased
        /// field, then copies every row through a single reused parameterised INSERT inside one
        /// transaction per table.
        /// </summary>
        private void CreateTables(List<IQueryResult> queryResultList, Dictionary<int, Dictionary<string, string>> fieldAliasDictionary)
        {
            var tableIndex = 0;
            foreach (var queryResult in queryResultList)
            {
                var serverQuery = queryResult.ServerQuery;
                // The table number is the position in queryResultList, which BuildQuery matches
                // with the server query's position in ServerQueries.
                var tableName = "T" + tableIndex;
                var createTableQuery = DBQuery.Create.Table(tableName);
                var fields = serverQuery.Fields;
                var aliasDictionary = fieldAliasDictionary[tableIndex];
                foreach (var field in fields)
                {
                    // Columns are created only for fields that have an alias; the aliases come
                    // from the master query's server query at this index, while the fields
                    // iterated here come from the result's own ServerQuery.
                    if (aliasDictionary.ContainsKey(field.Key))
                    {
                        var collation = string.Empty;
                        var type = field.GetComputedType();
                        // String and VarString columns use NOCASE collation, so SQLite compares
                        // their values without regard to ASCII case in joins, sorting and
                        // grouping.
                        if (type == "String" || type == "VarString")
                        {
                            collation = "COLLATE NOCASE";
                        }
                        createTableQuery.Add(aliasDictionary[field.Key], type.GetDbType(), -1, DBColumnFlags.Nullable, collation);
                    }
                }
                var command = _connection.CreateCommand();
                command.CommandText = createTableQuery.ToSQL();
                command.ExecuteNonQuery();

                // A fresh command for the inserts; its parameters are created once below and only
                // their values change from row to row.
                command = _connection.CreateCommand();
                var insertIntoQuery = DBQuery.InsertInto(tableName);
                var fieldNameParamDictionary = new Dictionary<string, DbParameter>();
                var fieldIndex = 0;
                foreach (var field in fields)
                {
                    if (aliasDictionary.ContainsKey(field.Key))
                    {
                        var fieldName = aliasDictionary[field.Key];
                        insertIntoQuery.Field(fieldName);
                        // The counter advances only for aliased fields, so p0, p1, ... line up
                        // one-to-one with the inserted columns.
                        var paramName = "p" + fieldIndex;
                        insertIntoQuery.Value(DBParam.Param(paramName));

                        var parameter = command.CreateParameter();
                        parameter.ParameterName = paramName;
                        command.Parameters.Add(parameter);
                        // Keyed by alias so the row loop can set each value directly instead of
                        // searching the command's Parameters.
                        fieldNameParamDictionary.Add(fieldName, parameter);
                        fieldIndex++;
                    }
                }

                command.CommandText = insertIntoQuery.ToSQL();

                // All rows of one result are committed together instead of each insert committing
                // on its own.
                using (var transaction = _connection.BeginTransaction())
                {
                    queryResult.InitReader();
                    while (queryResult.Read())
                    {
                        foreach (var field in fields)
                        {
                            if (aliasDictionary.ContainsKey(field.Key))
                            {
                                // Despite its name this holds the field's alias, which is the key
                                // of fieldNameParamDictionary.
                                var paramName = aliasDictionary[field.Key];
                                var value = queryResult.GetValue(field.Key);
                                // Each value is converted according to the field's computed type
                                // before it is bound to its parameter.
                                value = SQLiteUtility.FormatCellValueBeforeInsert(field.GetComputedType(), value, true, true);

                                fieldNameParamDictionary[paramName].Value = value;
                            }
                        }
                        // Every aliased field is assigned on each row before this runs, so no
                        // value carries over from the previous row.
                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }

                tableIndex++;
            }
        }

        /// <summary>
        /// Builds one SELECT over T0 plus joined tables with one select item per master-query
        /// column in column order, so reader positions match column positions. Calculated columns
        /// get constant placeholders that ExecuteQuery overwrites. Also records types, labels,
        /// indices and calculation columns in the fields.
        /// </summary>
        private DBQuery BuildQuery(IMasterQuery masterQuery, Dictionary<int, Dictionary<string, string>> fieldAliasDictionary)
        {
            _calculationColumns = new List<Column>();
            var columnClauses = new List<DBColumnInfo>();
            var groupBy = new List<DBClause>();
            var selectQuery = DBQuery.Select();
            // The three lists below are parallel to masterQuery.Columns.
            var sortedColumns = masterQuery.Columns.ToArray();
            _columnTypes = sortedColumns.Select(column => column.GetComputedType()).ToList();
            _columnLabels = sortedColumns.Select(column => column.Label).ToList();
            _columnIndices = sortedColumns.Select(column => column.ColumnIndex).ToList();
            // Grouping is wanted when any server query aggregates, but it is applied only inside
            // the optimiseAggregation branch below.
            var useGroupBy = masterQuery.ServerQueries.Any(s => s.HasAggregation());
            var orderByList = new Dictionary<DBColumnInfo, Order>();
            // True when at least one field column rounds at a stage other than WhenEvaluating;
            // only then are aggregates and rounding pushed into SQL, otherwise every field is
            // selected raw.
            var optimiseAggregation = masterQuery.Columns.OfType<FieldColumn>().Any(column => column.Field.DataRounding != DataRoundingType.WhenEvaluating);
            for (var columnIndex = 0; columnIndex < masterQuery.Columns.Count; columnIndex++)
            {
                var column = masterQuery.Columns[columnIndex];
                if (column is FieldColumn)
                {
                    var fieldColumn = (FieldColumn)column;
                    var fieldOutputField = fieldColumn.Field;
                    // The table number is the server query's position in ServerQueries, which must
                    // equal the position its result had in queryResultList.
                    var queryIndex = masterQuery.ServerQueries.IndexOf(fieldColumn.ServerQuery);
                    var tableName = "T" + queryIndex;
                    var aliasName = fieldAliasDictionary[queryIndex][fieldColumn.Field.Key];
                    var queryField = DBField.Field(tableName, aliasName);
                    DBClause queryColumn;
                    if (optimiseAggregation)
                    {
                        if (fieldOutputField.Aggregation != Aggregation.None)
                        {
                            switch (fieldOutputField.Aggregation)
                            {
                                case Aggregation.Sum:
                                    queryColumn = DBAggregate.Aggregate(AggregateFunction.Sum, queryField);
                                    break;
                                case Aggregation.Average:
                                    queryColumn = DBAggregate.Aggregate(AggregateFunction.Avg, queryField);
                                    break;
                                // Count also uses SUM, adding up the values stored in the field,
                                // e.g. stored values 3 and 4 within one group give 7 rather than a
                                // count of 2.
                                case Aggregation.Count:
                                    queryColumn = DBAggregate.Aggregate(AggregateFunction.Sum, queryField);
                                    break;
                                case Aggregation.Maximum:
                                    queryColumn = DBAggregate.Aggregate(AggregateFunction.Max, queryField);
                                    break;
                                case Aggregation.Minimum:
                                    queryColumn = DBAggregate.Aggregate(AggregateFunction.Min, queryField);
                                    break;
                                default:
                                    // Any other Aggregation value is rejected.
                                    throw new ArgumentOutOfRangeException();
                            }
                        }
                        else
                        {
                            // Optimise aggregation by rounding value before group by
                            if (fieldColumn.Field.DataRounding != DataRoundingType.WhenEvaluating)
                            {
                                // Wraps the field in a call to a function named round whose first
                                // argument is the DataRounding name as a string; grouping uses
                                // this wrapped expression, so rows whose values round alike fall
                                // into one group.
                                queryColumn = DBHelper.Call(DBFunction.Function(), "round").WithParameters(DBConst.String(fieldColumn.Field.DataRounding.ToString()), queryField);
                            }
                            else
                            {
                                queryColumn = queryField;
                            }

                            // Every non-aggregated field, rounded or raw, becomes a GROUP BY term
                            // when grouping is in use.
                            if (useGroupBy)
                                groupBy.Add(queryColumn);
                        }
                    }
                    else
                    {
                        // Without optimisation the field is selected as is, with no aggregate and
                        // no GROUP BY term.
                        queryColumn = queryField;
                    }
                    var dbColumn = new DBColumnInfo { Clause = queryColumn };
                    columnClauses.Add(dbColumn);
                    // Sorts are recorded against the select item itself; any other SortOrder
                    // leaves the column unsorted.
                    if (fieldColumn.SortOrder == SortOrder.Ascending)
                    {
                        orderByList.Add(dbColumn, Order.Ascending);

                    }
                    else if (fieldColumn.SortOrder == SortOrder.Descending)
                    {
                        orderByList.Add(dbColumn, Order.Descending);
                    }
                }
                else if (column is FormatColumn)
                {
                    // The NULL placeholder keeps this column's select position; its value is
                    // computed later from its formula.
                    var dbColumn = new DBColumnInfo { Clause = DBConst.Null() };
                    columnClauses.Add(dbColumn);
                    _calculationColumns.Add(column);
                }
                else if (column is ManagedColumn)
                {
                    // Managed columns select an empty string and are not calculated afterwards.
                    columnClauses.Add(new DBColumnInfo
                    {
                        Clause = DBConst.String("")
                    });
                }
                else if (column is RankColumn)
                {
                    // Placeholder only; ExecuteQuery replaces it with the 1-based row position
                    // after sorting.
                    columnClauses.Add(new DBColumnInfo
                    {
                        Clause = DBConst.Int32(0)
                    });
                    _calculationColumns.Add(column);
                }
                else if (column is RunningBalanceColumn)
                {
                    // Placeholder only; the running total is filled in after all rows are read.
                    columnClauses.Add(new DBColumnInfo
                    {
                        Clause = DBConst.Double(0),
                    });
                    _calculationColumns.Add(column);
                }
                else if (column is PercentageColumn)
                {
                    // Placeholder only; the share needs the total over all rows, which is known
                    // only after reading.
                    columnClauses.Add(new DBColumnInfo
                    {
                        Clause = DBConst.Double(0),
                    });
                    _calculationColumns.Add(column);
                }
                else
                {
                    // Any other column type stops the mashup, which is why ExecuteQuery's type
                    // filter keeps every column.
                    throw new Exception(string.Format("Unsupported column type: {0} ({1})", column, column.GetType()));
                }
            }

            // Items are added in column order; an alias is emitted only when one is set.
            foreach (var columnClause in columnClauses)
            {
                selectQuery.Field(columnClause.Clause);
                if (!string.IsNullOrEmpty(columnClause.Alias))
                {
                    selectQuery.As(columnClause.Alias);
                }
            }

            // T0, the first server query's table, is always the base of the FROM clause; other
            // tables enter only through the relations below.
            selectQuery.From("T0");

            foreach (var pair in orderByList)
            {
                // Each sort term uses the same clause that is selected, so a rounded or aggregated
                // column is ordered by its rounded or aggregated value.
                selectQuery.OrderBy(pair.Key.Clause, pair.Value);
            }
            // Each relation adds one inner or left join of its secondary table, with a condition
            // built from paired key fields.
            foreach (var relation in masterQuery.ServerQueryRelations)
            {
                var primaryTableName = "T" + relation.PrimaryServerQueryIndex;
                var secondaryTableName = "T" + relation.SecondaryServerQueryIndex;
                switch (relation.JoinMode)
                {
                    case DataSourceJoinMode.Inner:
                        selectQuery.InnerJoin(secondaryTableName);
                        break;
                    case DataSourceJoinMode.Left:
                        selectQuery.LeftJoin(secondaryTableName);
                        break;
                    default:
                        throw new Exception("Join mode not supported");
                }

                var index = 0;
                // Primary and foreign key lists are paired by position, so ForeignKeyRelation
                // needs at least as many entries; the first pair becomes ON and later pairs are
                // ANDed, e.g. keys aliased f0 and f1 in T0 against f2 and f0 in T1 give ON T0.f0 =
                // T1.f2 AND T0.f1 = T1.f0.
                foreach (var field in relation.PrimaryKeyRelation)
                {
                    var primaryField = fieldAliasDictionary[relation.PrimaryServerQueryIndex][field.Key];
                    var secondaryField = fieldAliasDictionary[relation.SecondaryServerQueryIndex][relation.ForeignKeyRelation[index].Key];
                    if (index == 0)
                    {
                        selectQuery.On(primaryTableName, primaryField, Compare.Equal, secondaryTableName, secondaryField);
                    }
                    else
                    {
                        selectQuery.And(primaryTableName, primaryField, Compare.Equal, secondaryTableName, secondaryField);
                    }
                    index++;
                }
            }

            // GROUP BY terms are appended in column order.
            foreach (var clause in groupBy)
            {
                selectQuery = selectQuery.GroupBy(clause);
            }

            return selectQuery;
        }

        /// <summary>
        /// Runs the select, converts up to RecordLimit rows to the columns' .NET types, applies the
        /// calculated columns over the whole row set in dependency order, then returns the rows
        /// keyed by column index.
        /// </summary>
        private IQueryResult ExecuteQuery(IMasterQuery masterQuery, DBQuery selectQuery)
        {
            IQueryResult result;
            using (var command = _connection.CreateCommand())
            {
                command.CommandText = selectQuery.ToSQL();
                var dataReader = command.ExecuteReader();
                // Since BuildQuery throws on any other column type, this list has the same order
                // and length as masterQuery.Columns and as the select items.
                var columns = masterQuery.Columns.Where(col => col is FieldColumn || col is FormatColumn || col is ManagedColumn || col is RankColumn || col is RunningBalanceColumn || col is PercentageColumn).ToList();
                // Per column: the .NET type, computed type name and default value used for empty
                // cells, indexed in the same order as columns.
                var columnProperties = masterQuery.Columns.Select(col =>
                {
                    Type dataType;
                    string computedType;
                    object defaultValue;
                    if (col is FieldColumn)
                    {
                        computedType = ((FieldColumn)col).GetComputedType();
                        dataType = computedType.DataType();
                        defaultValue = computedType.GetDefaultValue();
                    }
                    else
                    {
                        computedType = col.GetComputedType();
                        dataType = computedType.DataType();
                        defaultValue = computedType.GetDefaultValue();
                    }
                    return new { dataType, computedType, defaultValue };
                }).ToArray();
                // Also rebuilds the formula and running-balance lookups used in the calculation
                // loop below.
                var calculationColumns = PrepareCalculatedColumns();
                var rowIndex = 0;
                var rows = new List<object[]>();
                var limit = masterQuery.RecordLimit;
                // The limit is tested after Read, so reading stops once RecordLimit rows are kept;
                // a null limit keeps every row and a limit of 0 keeps none.
                while (dataReader.Read() && (!limit.HasValue || rowIndex < limit.Value))
                {
                    // Incremented before use, so the first row's rank is 1.
                    rowIndex++;
                    var values = new object[masterQuery.Columns.Count(col => col is FieldColumn || col is FormatColumn || col is ManagedColumn || col is RankColumn || col is RunningBalanceColumn || col is PercentageColumn)];
                    dataReader.GetValues(values);
                    var convertedValues = new object[columns.Count];
                    for (var columnIndex = 0; columnIndex < columns.Count; columnIndex++)
                    {
                        var column = columns[columnIndex];
                        var value = values[columnIndex];
                        var properties = columnProperties[columnIndex];

                        // Rank is the row's position in the sorted result, e.g. the third row read
                        // gets 3.
                        if (column is RankColumn)
                        {
                            value = rowIndex;
                        }
                        else if (DBNull.Value.Equals(value))
                        {
                            value = properties.defaultValue;
                        }
                        else if (properties.dataType.Equals(typeof(AtlasType.Time)))
                        {
                            value = DBHelper.DateTimeToTime((DateTime)value);
                        }
                        else if (properties.computedType.Equals("DateTime"))
                        {
                            var utcTime = (DateTime)Convert.ChangeType(value, properties.dataType);
                            utcTime = DateTime.SpecifyKind(utcTime, DateTimeKind.Utc);
                            value = utcTime.ToLocalTime();
                        }
                        else if (properties.computedType.IsNumeric())
                        {
                            if (value == null || (value is string && string.IsNullOrEmpty((string)value)))
                            {
                                value = properties.defaultValue;
                            }
                            else
                            {
                                value = Convert.ChangeType(value, properties.dataType);
                            }
                        }
                        else
                        {
                            // Convert.ChangeType throws when the cell cannot be converted to the
                            // column's type.
                            value = Convert.ChangeType(value, properties.dataType);
                        }
                        convertedValues[columnIndex] = value;
                    }
                    rows.Add(convertedValues);
                }

                // Apply calculations in order of dependency
                var valueEvaluator = new ValueEvaluator();
                // Dates are not treated as UTC, matching the DateTime cells, which were already
                // turned into local time above.
                valueEvaluator.IsTreatDateAsUtc = false;
                // Each calculation runs over all rows before the next starts, so a column that
                // reads another calculated column sees its finished values.
                foreach (var calcColumn in calculationColumns)
                {
                    var formatColumn = calcColumn as FormatColumn;
                    var runningBalanceColumn = calcColumn as RunningBalanceColumn;
                    var percentageColumn = calcColumn as PercentageColumn;
                    if (formatColumn != null)
                    {
                        valueEvaluator.ColumnLabels = _columnLabels;
                        valueEvaluator.ColumnTypes = _columnTypes;
                        var expressionNode = _formatColumns[formatColumn].ExpressionNode;
                        foreach (var row in rows)
                        {
                            // Builds the formula's inputs from the current row, using each
                            // column's ColumnIndex as its position in the row.
                            var columnValues = _columnIndices.Select(i => row[i]).ToList();
                            valueEvaluator.ColumnValues = columnValues;
                            var valueEvalResult = valueEvaluator.VisitNode(expressionNode);
                            
                            // Written in place, where calculations later in the order can read it.
                            row[formatColumn.ColumnIndex] = valueEvalResult.Value;
                        }
                    }
                    else if (runningBalanceColumn != null)
                    {
                        // The info's Sum starts at zero and carries from row to row, e.g. values
                        // 5, 3 and 2 give balances 5, 8 and 10.
                        var info = _runningBalanceColumns[runningBalanceColumn];
                        foreach (var row in rows)
                        {
                            var value = Convert.ToDecimal(row[info.BalanceColumnIndex]);
                            info.Sum += value;
                            row[info.OutputIndex] = info.Sum;
                        }
                    }
                    else if (percentageColumn != null)
                    {
                        // The total covers only the rows kept under RecordLimit. The unboxing
                        // casts require the value column's cells to be boxed decimals.
                        var totalValue = rows.Sum(row => (decimal)row[percentageColumn.ValueColumn.ColumnIndex]);
                        foreach (var row in rows)
                        {
                            var value = (decimal)row[percentageColumn.ValueColumn.ColumnIndex];
                            // The share is a fraction, e.g. 25 out of a total of 100 gives 0.25; a
                            // zero total gives 0 for every row.
                            row[percentageColumn.ColumnIndex] = totalValue == 0 ? 0m : value/totalValue;
                        }
                    }
                }

                // Convert row arrays to dictionaries for building IQueryResult
                var rowDictionaries = new List<Dictionary<string, object>>();
                // Keys are each column's ColumnIndex as a string, while values are taken by
                // position in the row.
                foreach (var row in rows)
                {
                    var dic = new Dictionary<string, object>();
                    for (var columnIndex = 0; columnIndex < columns.Count; columnIndex++)
                    {
                        var column = columns[columnIndex];
                        dic[column.ColumnIndex.ToString()] = row[columnIndex];
                    }
                    rowDictionaries.Add(dic);
                }

                result = QueryResultOperations.CreateQueryResultFromListofDictionaries(masterQuery, rowDictionaries);
            }
            return result;
        }

        /// <summary>
        /// Returns _calculationColumns in the order ExecuteQuery must apply them and fills
        /// _formatColumns and _runningBalanceColumns. A single calculation column needs no
        /// ordering; otherwise a graph over column indices is built, where an edge means one
        /// calculation reads another, and sorted. Percentage and rank columns get no lookup entry,
        /// since ExecuteQuery computes them from the column itself.
        /// </summary>
        private List<Column> PrepareCalculatedColumns()
        {
            var expressionParser = new AtlasFormulaParser();
            _formatColumns = new Dictionary<FormatColumn, FormatColumnInfo>();
            _runningBalanceColumns = new Dictionary<RunningBalanceColumn, RunningBalanceColumnInfo>();
            List<Column> result;

            // With one column there is nothing to order, so its formula is parsed or its running
            // total set up directly.
            if (_calculationColumns.Count == 1)
            {
                var column = _calculationColumns[0];
                result = new List<Column>(new[] { column });

                var formatColumn = column as FormatColumn;
                var runningBalance = column as RunningBalanceColumn;
                if (formatColumn != null)
                {
                    var formula = formatColumn.Formula;
                    var node = expressionParser.Parse(formula);
                    _formatColumns.Add(formatColumn, new FormatColumnInfo { Column = formatColumn, ExpressionNode = node });
                }
                else if (runningBalance != null)
                {
                    var valueColumnIndex = ((RunningBalanceColumn)column).ValueColumn.ColumnIndex;
                    var info = new RunningBalanceColumnInfo(runningBalance.ColumnIndex, valueColumnIndex) { Sum = 0 };
                    _runningBalanceColumns.Add(runningBalance, info);
                }
            }
            else
            {
                var calculationGraph = new Graph<int>();
                // Looks up calculation columns by ColumnIndex; two calculation columns sharing an
                // index would make ToDictionary throw.
                var calculationColumnIndices = _calculationColumns.ToDictionary(c => c.ColumnIndex);
                DependencyEvaluator dependencyEvaluator = null;
                foreach (var column in _calculationColumns)
                {
                    var formatColumn = column as FormatColumn;
                    var runningBalance = column as RunningBalanceColumn;
                    var percentageColumn = column as PercentageColumn;

                    if (formatColumn != null)
                    {
                        // Created once, on the first format column met.
                        dependencyEvaluator = dependencyEvaluator ?? new DependencyEvaluator();
                        var formula = formatColumn.Formula;
                        var node = expressionParser.Parse(formula);
                        // Keeps only references to other calculation columns; field columns need
                        // no ordering because their values are ready straight after the select.
                        var dependentColumnIndices = dependencyEvaluator.VisitNode(node).DependentColumnIndices.Where(index => calculationColumnIndices.ContainsKey(index)).ToArray();
                        if (dependentColumnIndices.Length == 0)
                        {
                            // A formula with no calculated inputs is still added as a node so the
                            // sort returns it; the check avoids adding it twice.
                            if(!calculationGraph.Nodes.Contains(column.ColumnIndex))
                                calculationGraph.Nodes.Add(column.ColumnIndex);

                        }
                        else {
                            foreach (var index in dependentColumnIndices)
                            {
                                // Records that this column must be computed after the referenced
                                // one.
                                calculationGraph.DependsOn(column.ColumnIndex, index);
                            }

                        }

                        _formatColumns.Add(formatColumn, new FormatColumnInfo { Column = formatColumn, ExpressionNode = node });

                    }
                    else if (runningBalance != null)
                    {
                        var valueColumn = runningBalance.ValueColumn;
                        // A running balance over a plain field needs no ordering; over a
                        // calculated column it must follow that column.
                        if (!_calculationColumns.Contains(valueColumn))
                        {
                            if(!calculationGraph.Nodes.Contains(column.ColumnIndex))
                                calculationGraph.Nodes.Add(column.ColumnIndex);
                        }
                        else
                        {
                            calculationGraph.DependsOn(column.ColumnIndex, valueColumn.ColumnIndex);
                        }
                        var valueColumnIndex = ((RunningBalanceColumn)column).ValueColumn.ColumnIndex;
                        var info = new RunningBalanceColumnInfo(runningBalance.ColumnIndex, valueColumnIndex) { Sum = 0 };
                        _runningBalanceColumns.Add(runningBalance, info);
                    }
                    else if (percentageColumn != null)
                    {
                        var valueColumn = percentageColumn.ValueColumn;
                        // Same rule as for running balances: only a calculated value column
                        // creates an ordering edge.
                        if (!_calculationColumns.Contains(valueColumn))
                        {
                            if(!calculationGraph.Nodes.Contains(column.ColumnIndex))
                                calculationGraph.Nodes.Add(column.ColumnIndex);
                        }
                        else
                        {
                            calculationGraph.DependsOn(column.ColumnIndex, valueColumn.ColumnIndex);
                        }
                    }
                   else 
                    {
                        if (!calculationGraph.Nodes.Contains(column.ColumnIndex))
                        calculationGraph.Nodes.Add(column.ColumnIndex);
                    }
                }
                // Maps the sorted indices back to columns; ExecuteQuery applies them in exactly
                // this order, so each column must follow those it depends on.
                result = calculationGraph.Sort().Select(index => calculationColumnIndices[index]).ToList();
            }

            return result;
        }

        /// <summary>
        /// One select item: its SQL clause and an optional alias.
        /// </summary>
        private class DBColumnInfo
        {
            internal DBClause Clause { get; set; }

            internal string Alias { get; set; }
        }

        /// <summary>
        /// Running-total state for one running-balance column: where to read, where to write and
        /// the sum so far.
        /// </summary>
        private class RunningBalanceColumnInfo
        {
            public int BalanceColumnIndex { get; private set; }

            public int OutputIndex { get; set; }

            public decimal Sum { get; set; }

            /// <summary>
            /// The output position comes first, then the value column's position.
            /// </summary>
            public RunningBalanceColumnInfo(int output, int balanceColumnIndex)
            {
                BalanceColumnIndex = balanceColumnIndex;
                OutputIndex = output;
            }
        }

        /// <summary>
        /// Pairs a format column with its parsed formula tree, so the formula is parsed once per
        /// query rather than once per row.
        /// </summary>
        private class FormatColumnInfo
        {
            public AstNode ExpressionNode { get; set; }

            public FormatColumn Column { get; set; }
        }
    }
}
