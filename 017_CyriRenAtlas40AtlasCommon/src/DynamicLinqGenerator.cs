/*
 * Filters, sorts and pages a query result in memory, and fills text and number formulas from query
 * data. GenerateSelectExpression parses each range field's criterion text, with forms such as
 * '..', '<', '>', '*' and '!', into an ExpressionComposite tree whose GenerateExpression output is
 * a DataTable.Select filter. FilterResult copies the result table and adds integer columns for
 * Time-typed columns so time criteria compare numbers, then selects and sorts rows and cuts out
 * the requested page. RunTable replaces @ and % field tokens in a calculated column's formula with
 * labels or formatted values from the first row. RunBalance sums aggregated fields over all rows
 * and combines the sums with a formula read left to right. STR_TIME_COLUMN_SUFFIX and
 * ConvertTimeStringToInt tie the filter text to the added Time columns, so both sides must change
 * together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.AtlasCommon
{
    [Serializable]
    [DataContract]
    public class DynamicLinqGenerator
    {
        public DynamicLinqGenerator()
        {
        }

        #region Query result filter

        /// <summary>
        /// Name pattern for the computed integer copy of a Time column, so column Start gives
        /// Start_Time. FilterResultToDataTable creates the column under this name and
        /// GenerateSelectExpression points Time criteria at it, so both must use this same format.
        /// </summary>
        private const string STR_TIME_COLUMN_SUFFIX = "{0}_Time";

        public enum OperationType
        {
            ALL,
            GT,
            LT,
            GE,
            LE,
            EQ,
            NOT,
            BETWEEN,
            TEXT
        }

        public enum LogicOperator
        {
            AND,
            OR,
            NOT,
            NONE
        }

        public enum FieldDataype
        {
            NONSTRING,
            STRING
        }

        /// <summary>
        /// Node of a filter expression tree: a leaf carries a FilterEntry and renders one
        /// comparison, while a branch has no NodeFilter and joins its children's text with its
        /// LogicOperator. GenerateSelectExpression builds a root AND, one OR per field, then
        /// leaves, NOT wrappers or AND pairs for closed ranges under those.
        /// </summary>
        public class ExpressionComposite
        {
            private LogicOperator _logic;
            private FilterEntry _nodeFilter;
            private List<ExpressionComposite> _list;

            /// <summary>
            /// Branch constructor; children are added afterwards through AddFilter, Children or
            /// AddFilterToRoot.
            /// </summary>
            public ExpressionComposite(LogicOperator logic)
            {
                LogicOperator = logic;
                NodeFilter = null;
                Children = new List<ExpressionComposite>();
            }

            /// <summary>
            /// Leaf constructor; the Children list is created, but GenerateExpression ignores it
            /// while NodeFilter is set.
            /// </summary>
            public ExpressionComposite(FilterEntry filter)
            {
                LogicOperator = LogicOperator.NONE;
                NodeFilter = filter;
                Children = new List<ExpressionComposite>();
            }

            public LogicOperator LogicOperator
            {
                get { return _logic; }
                set { _logic = value; }
            }

            public FilterEntry NodeFilter
            {
                get { return _nodeFilter; }
                set { _nodeFilter = value; }
            }

            public List<ExpressionComposite> Children
            {
                get { return _list; }
                set { _list = value; }
            }

            public void AddFilter(FilterEntry filter)
            {
                Children.Add(new ExpressionComposite(filter));
            }

            /// <summary>
            /// Renders the subtree as DataTable filter text. A branch wraps each non-empty child in
            /// parentheses and puts its operator before every child but the first, or before every
            /// child when the operator is NOT. Example: an AND branch over leaves [Qty] &gt;= '1'
            /// and [Qty] &lt;= '5' gives ([Qty] &gt;= '1')AND([Qty] &lt;= '5'), and a NOT branch
            /// over [Qty] = '7' gives NOT([Qty] = '7').
            /// </summary>
            public string GenerateExpression()
            {
                StringBuilder result = new StringBuilder();

                if (NodeFilter == null)
                {
                    foreach (ExpressionComposite filter in Children)
                    {
                        string expression = filter.GenerateExpression();

                        // Empty children come from ALL leaves or from branches whose own children
                        // all render empty; skipping them keeps empty parentheses and dangling
                        // operators out of the text, and a branch with only such children renders
                        // empty in turn.
                        if (!string.IsNullOrEmpty(expression))
                        {
                            result.AppendFormat("{0}({1})",
                                                LogicOperator == LogicOperator.NOT || result.Length > 0
                                                    ? LogicOperatorString.ToString(LogicOperator)
                                                    : string.Empty, expression);
                        }
                    }
                }
                else
                {
                    // An ALL leaf yields nothing, so it removes no rows. Other leaves quote the
                    // value as a string literal, such as [Name] LIKE '*abc', so the value must
                    // already have its single quotes doubled.
                    if (NodeFilter.OpType != OperationType.ALL)
                    {
                        result.AppendFormat("{0} {1} '{2}'", NodeFilter.FieldName,
                                            OperationTypeString.ToString(NodeFilter.OpType), NodeFilter.Value);
                    }
                }

                return result.ToString();
            }

            /// <summary>
            /// Attaches a leaf to root; when negated it goes under a new NOT branch holding only
            /// this leaf, which renders as NOT(...).
            /// </summary>
            public static void AddFilterToRoot(ExpressionComposite root, FilterEntry node, bool isNegate)
            {
                if (isNegate)
                {
                    ExpressionComposite negateNode = new ExpressionComposite(LogicOperator.NOT);
                    negateNode.AddFilter(node);
                    root.Children.Add(negateNode);
                }
                else
                    root.AddFilter(node);
            }

            /// <summary>
            /// Same as the leaf overload but attaches a whole subtree, so for a closed range !1..5
            /// one NOT covers both bounds together.
            /// </summary>
            public static void AddFilterToRoot(ExpressionComposite root, ExpressionComposite node, bool isNegate)
            {
                if (isNegate)
                {
                    ExpressionComposite negateNode = new ExpressionComposite(LogicOperator.NOT);
                    negateNode.Children.Add(node);
                    root.Children.Add(negateNode);
                }
                else
                    root.Children.Add(node);
            }
        }

        /// <summary>
        /// Maps an OperationType to the operator text written between the field name and the quoted
        /// value in a leaf; a value outside the enum throws ArgumentOutOfRangeException.
        /// </summary>
        private static class OperationTypeString
        {
            public static string ToString(OperationType opType)
            {
                string result = string.Empty;

                switch (opType)
                {
                    case OperationType.ALL:
                        result = "*";
                        break;
                    case OperationType.GT:
                        result = ">";
                        break;
                    case OperationType.LT:
                        result = "<";
                        break;
                    case OperationType.GE:
                        result = ">=";
                        break;
                    case OperationType.LE:
                        result = "<=";
                        break;
                    case OperationType.EQ:
                        result = "=";
                        break;
                    case OperationType.NOT:
                        result = "!";
                        break;
                    case OperationType.BETWEEN:
                        result = "";
                        break;
                    case OperationType.TEXT:
                        result = "LIKE";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("opType");
                }

                return result;
            }
        }
        
        /// <summary>
        /// Maps a LogicOperator to the word written before a child's parentheses; NONE gives an
        /// empty string, so children of a NONE branch would be joined with nothing between them.
        /// </summary>
        public static class LogicOperatorString
        {
            public static string ToString(LogicOperator logic)
            {
                string result = "";

                switch (logic)
                {
                    case LogicOperator.AND:
                        result = "AND";
                        break;
                    case LogicOperator.OR:
                        result = "OR";
                        break;
                    case LogicOperator.NOT:
                        result = "NOT";
                        break;
                    case LogicOperator.NONE:
                        result = "";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("logic");
                }

                return result;
            }
        }

        // This is a regex used to parse strings of format {text}*, *{text}, {text}*{text}
        private static Regex rangeFilterPatterns = new Regex(@"^(?<op>\.\.)(?<rangeEnd>.*)$|^(?<rangeStart>.*)(?<op>\.\.)$|^(?<rangeStart>.*?)(?<op>\.\.)(?<rangeEnd>.*?)$|^(?<op>[><])(?<range>[\w\W]+)$|^(?<text>(?<op>\*)[^*]+)$|^(?<text>[^*]+(?<op>\*))$|^(?<text>(?<op>\*)[^*]+(?<op>\*))$|^(?<op>\*)$");

        /// <summary>
        /// Returns a new array on each call, so changes to the returned array do not reach the
        /// internal list.
        /// </summary>
        public object[] Variables
        {
            get
            {
                return _variables.ToArray();
            }
        }

        /// <summary>
        /// One comparison: a bracketed field name, an operation, and a value that
        /// GenerateExpression writes between single quotes unchanged.
        /// </summary>
        public class FilterEntry
        {
            private string _fieldName;
            private OperationType _opType;
            private string _value;

            public FilterEntry(string fieldName, OperationType opType, string value)
            {
                FieldName = fieldName;
                OpType = opType;
                Value = value;
            }

            public string FieldName
            {
                get { return _fieldName; }
                set { _fieldName = value; }
            }

            public OperationType OpType
            {
                get { return _opType; }
                set { _opType = value; }
            }

            public string Value
            {
                get { return _value; }
                set { _value = value; }
            }
        }

        private List<object> _variables = new List<object>();

        /// <summary>
        /// Applies the query's range criteria, sort order and page attributes to the result's rows
        /// and wraps what remains, with the same query, in a new QueryResultImpl.
        /// </summary>
        public QueryResult FilterResult(QueryResult result, Query query)
        {
            DataTable table = FilterResultToDataTable(result, query);
            return new QueryResultImpl(query, table);
        }

        private DataTable FilterResultToDataTable(QueryResult result, Query query)
        {
            DataTable originTable = result.ToDataTable();
            // Copy takes both schema and rows, so the added computed columns and the filtering
            // touch only this copy and not the original result table.
            DataTable clonedTable = originTable.Copy();
            List<DataColumn> dynamicColumns = new List<DataColumn>();

            // New columns are gathered first and added after the loop, because adding to Columns
            // while enumerating it would throw.
            foreach (DataColumn column in clonedTable.Columns)
            {
                if (column.DataType.Equals(typeof(Time)))
                {
                    string variableColumnName = string.Format(STR_TIME_COLUMN_SUFFIX, column.ColumnName);

                    if (!clonedTable.Columns.Contains(variableColumnName))
                    {
                        // DataTable evaluates this expression column per row by converting the
                        // Time value to Int32, so Time criteria, which ConvertTimeStringToInt also
                        // turns into integers, compare numbers. It is skipped when a column with
                        // that name already exists.
                        DataColumn timeConvertedColumn = new DataColumn(variableColumnName, typeof(int), string.Format("Convert([{0}], 'System.Int32')", column.ColumnName));
                        dynamicColumns.Add(timeConvertedColumn);
                    }
                }
              }

            foreach (DataColumn variableColumn in dynamicColumns)
            {
                clonedTable.Columns.Add(variableColumn);
            }

            // Filter and sort text are both in DataTable.Select syntax; an empty filter selects
            // every row and an empty sort keeps table order.
            string selectStatement = GenerateSelectExpression(result, query);
            string sortStatement = GenerateSortStatement(query);
            DataRow[] destinationTable = clonedTable.Select(selectStatement, sortStatement);
            // Clone copies only the schema, computed columns included, and ImportRow then copies
            // each selected row with its values into it.
            DataTable table = clonedTable.Clone();

            foreach (DataRow row in destinationTable)
            {
                table.ImportRow(row);
            }

            return PaginateQueryResult(table, query);
        }

        /// <summary>
        /// Builds the sort argument for DataTable.Select from query columns that have a sort order
        /// and at least one field, in column order. Each contributes its first field's Key with ASC
        /// or DESC; two sorted columns build ,Amount DESC,Name ASC, and the leading comma is cut
        /// off to give Amount DESC,Name ASC. With no sorted column the result is empty, and keys
        /// are written without brackets.
        /// </summary>
        private string GenerateSortStatement(Query query)
        {
            List<Column> sortedColumns = new List<Column>();

            foreach (Column column in query.Columns)
            {
                if (column.Fields.Count > 0
                    && column.SortOrder != SortOrder.None)
                {
                    sortedColumns.Add(column);
                }
            }

            StringBuilder sb = new StringBuilder();

            foreach (Column column in sortedColumns)
            {
                // in case there are multiple "sort" fields, we can only use the first one for 
                // sorting which is DataTable, this is because we directly generate column with 
                // name FieldKey from data table
                Field field = column.Fields[0];

                sb.AppendFormat(",{0} {1}",
                                field.Key,
                                column.SortOrder == SortOrder.Ascending
                                    ? "ASC"
                                    : "DESC");
            }

            return sb.Length > 0 ? sb.ToString(1, sb.Length - 1) : string.Empty;
        }

        /// <summary>
        /// Keeps one page of rows only when the query has both PageLimit and PageStartIndex; with
        /// either missing the table is returned as it is. PageStartIndex counts from 1: start 11
        /// with limit 10 over 15 rows gives indexes 10 to 14, since the end is clamped to the row
        /// count. A start of 0 or less, or one past the last row, gives an empty table with the
        /// same schema, and non-numeric attribute text makes Convert.ToInt32 throw.
        /// </summary>
        private static DataTable PaginateQueryResult(DataTable table, Query query)
        {
            string pageLimitAttributeValue;
            bool hasPageLimit = query.Attributes.TryGetValue(AtlasQueryAttributeName.PageLimit, out pageLimitAttributeValue);

            string pageStartIndexAttributeValue;
            bool hasPageStartIndex = query.Attributes.TryGetValue(AtlasQueryAttributeName.PageStartIndex, out pageStartIndexAttributeValue);

            DataTable paginated = table;

            if (hasPageLimit && hasPageStartIndex)
            {
                int pageStartIndex = Convert.ToInt32(pageStartIndexAttributeValue);
                int pageLimit = Convert.ToInt32(pageLimitAttributeValue);
                int minimumIndex = pageStartIndex-1;
                int maximumIndex = minimumIndex + pageLimit;

                maximumIndex = maximumIndex > table.Rows.Count ? table.Rows.Count : maximumIndex;

                paginated = table.Clone();

                // maximumIndex was clamped just above, so this check only rejects a negative
                // start.
                if (minimumIndex >= 0 && maximumIndex <= table.Rows.Count)
                {
                    for (int index = minimumIndex; index < maximumIndex; index++)
                    {
                        paginated.ImportRow(table.Rows[index]);
                    }
                }
            }

            return paginated;
        }

        #endregion

        #region AxTable

        private static readonly Regex _regexColumnField = new Regex(@"(?<Op>[@%])(?<FieldKey>(?:\w+\.)?\w+(?:\[\d+\])?)(?:\{(?<Format>[^}]*?)\})?|(asc|desc)\((?<Op>[@%])(?<FieldKey>(?:\w+\.)?\w+(?:\[\d+\])?)(?:\{(?<Format>[^}]*?)\})?\)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Fills the formula of the query's calculated column from the first result row and returns
        /// it in an array. When several columns are calculated the last one's formula is used, and
        /// when none is, the formula and the output are empty. No rows, or any exception (which is
        /// logged), give a single empty string instead.
        /// </summary>
        public string[] RunTable(QueryResult queryData, Query query, List<Aot> aotList)
        {
            List<string> results = new List<string>();

            try
            {
                DataTable table = queryData.ToDataTable();

                if (table.Rows.Count > 0)
                {
                    DataRow record = table.Rows[0];
                    string calcFormula = string.Empty;

                    foreach (Column col in query.Columns)
                    {
                        if (col.ColumnType == ColumnType.CalculatedField)
                        {
                            calcFormula = col.Calculation;
                        }
                    }

                    calcFormula = RunTable(query, calcFormula, aotList, record);

                    if (!results.Contains(calcFormula))
                    {
                        results.Add(calcFormula);
                    }
                }
            }
            catch (Exception e)
            {
                AtlasEventLog.Write("Exception in DynamicLinqGenerator:RunTableOld()", e);

                results.Add(string.Empty);
            }

            // Callers get at least one element in every case.
            if (results.Count == 0)
                results.Add(string.Empty);

            return results.ToArray();
        }

        /// <summary>
        /// Builds a lookup from logical field key to label, value, default format and type for
        /// every output field of each data source that has an Aot with a matching Name, then
        /// replaces each token found by _regexColumnField. Fields of the primary data source, the
        /// one with no parent, are keyed by bare name, and others as DataSource.Field; these
        /// lookups ignore case. Duplicate Aot names or duplicate logical keys make ToDictionary
        /// throw, which the public RunTable catches.
        /// </summary>
        private static string RunTable(Query query, string formula, List<Aot> aotList, DataRow record)
        {
            string result;

            Dictionary<string, Aot> aotLookup = aotList.ToDictionary(aot => aot.Attributes["Name"], StringComparer.InvariantCultureIgnoreCase);
            var fieldLookup = query.DataSources
                .Where(dataSource => aotLookup.ContainsKey(dataSource.Name))
                .SelectMany(dataSource =>
                {
                    bool isPrimary = string.IsNullOrEmpty(dataSource.ParentDataSourceName);
                    Aot aot = aotLookup[dataSource.Name];

                    return dataSource.OutputFields.Values.Select(outputField =>
                    {
                        AxField field = (from entry in aot.Fields
                                         where entry.Key.Equals(outputField.Name, StringComparison.InvariantCultureIgnoreCase)
                                         select entry.Value).FirstOrDefault();

                        // An output field with no matching AxField in its Aot is left out, so
                        // tokens naming it stay unreplaced in the text.
                        if (field == null)
                            return null;

                        string fieldLabel;

                        // The label falls back to the output field's name, and the type falls back
                        // to String.
                        if (!field.Attributes.TryGetValue("Label", out fieldLabel))
                            fieldLabel = outputField.Name;

                        string fieldType;

                        if (!field.Attributes.TryGetValue("Type", out fieldType))
                            fieldType = "String";

                        // The value is read by the output field's Key, which must be a column of
                        // the result table.
                        object fieldValue = record[outputField.Key];
                        string defaultFormat = "";

                        // Default formats: Date uses short date d; DateTime uses general G after
                        // treating the stored value as UTC and converting it to local time; Real
                        // uses N2. Any other type gets an empty format, so {0:} prints the value's
                        // plain ToString.
                        switch (fieldType)
                        {
                            case "Date":
                                defaultFormat = "d";
                                break;
                            case "DateTime":
                                defaultFormat = string.Format("G");
                                if (fieldValue is DateTime)
                                    fieldValue = DateTime.SpecifyKind((DateTime)fieldValue, DateTimeKind.Utc).ToLocalTime();
                                break;
                            case "Real":
                                defaultFormat = "N2";
                                break;
                        }

                        string logicalFieldName = isPrimary
                            ? outputField.Name
                            : string.Format("{0}.{1}", dataSource.Name, outputField.Name);

                        return new
                        {
                            FieldLabel = fieldLabel,
                            FieldValue = fieldValue,
                            DefaultFormat = defaultFormat,
                            FieldType = fieldType,
                            FieldKey = logicalFieldName
                        };
                    }).Where(fieldEntry => fieldEntry != null);
                })
                .Where(entry => entry != null)
                .ToList()
                .ToDictionary(entry => entry.FieldKey, StringComparer.InvariantCultureIgnoreCase);

            // Unknown keys return the match unchanged. @ gives the label, while % formats the
            // value with the token's {format} if present, else with the type's default. Example:
            // %Amount on a Real value 1234.25 gives 1,234.25 under an en-US culture, and
            // %Amount{F0} gives 1234.
            result = _regexColumnField.Replace(formula, match =>
            {
                if (!match.Success)
                    return match.Value;

                string fieldKey = match.Groups["FieldKey"].Value;

                if (!fieldLookup.ContainsKey(fieldKey))
                    return match.Value;

                var fieldEntry = fieldLookup[fieldKey];
                string tableValueString;

                if (match.Groups["Op"].Value.Equals("@"))
                {
                    tableValueString = fieldEntry.FieldLabel;
                }
                else
                {
                    string format = fieldEntry.DefaultFormat;

                    if (match.Groups["Format"].Success)
                    {
                        format = match.Groups["Format"].Value;
                    }

                    // Builds a composite format such as {0:N2}; if formatting with it throws, the
                    // catch writes the exception message in angle brackets in place of the token,
                    // so the rest of the formula is still filled.
                    string stringFormat = string.Format("{{0:{0}}}", format);

                    try
                    {
                        tableValueString = string.Format(stringFormat, fieldEntry.FieldValue);
                    }
                    catch (Exception tableFormatException)
                    {
                        tableValueString = string.Format("<{0}>", tableFormatException.Message);
                    }
                }

                return tableValueString;
            });

            return result;
        }

        #endregion


        #region AxBalance

        /// <summary>
        /// Operator characters for the balance formula; each of + - * / separates field names, so
        /// names cannot contain them.
        /// </summary>
        private static readonly Regex _balanceOpParser = new Regex("[-+*/]", RegexOptions.Compiled);

        /// <summary>
        /// Sums each aggregated output field over all result rows by field name, then combines the
        /// sums with the first calculated column's formula. Without a formula, the result is the
        /// sum of all field totals if that column has fields, else 0. Empty data returns 0, and any
        /// exception is logged and also gives 0.
        /// </summary>
        public double RunBalance(QueryResult queryData, Query query)
        {
            double result = 0D;

            try
            {
                if (queryData.Count() == 0)
                    return 0D;
                
                string calcFormula = string.Empty;
                bool columnHasSource = false;
                Column balanceColumn = query.Columns.FirstOrDefault(col => col.ColumnType == ColumnType.CalculatedField);

                if (balanceColumn != null)
                {
                    calcFormula = balanceColumn.Calculation;
                    columnHasSource = balanceColumn.Fields.Count > 0;
                }

                Dictionary<string, double> balanceList = new Dictionary<string, double>();
                // Only fields with an aggregation take part. They are keyed by Name, so two data
                // sources with the same field name make Add throw, and the method returns 0.
                List<FieldOutputField> outputFields = (from ds in query.DataSources
                                                       from field in ds.OutputFields.Values
                                                       where !(field.Aggregation == Aggregation.None)
                                                       select field).ToList();

                foreach (FieldOutputField item in outputFields)
                {
                    balanceList.Add(item.Name, 0.0);
                }

                // Rows are then walked with Read, and values are fetched by each field's Key
                // through GetValue.
                queryData.InitReader();

                //===============================
                // CALCULATE SUM IN TABLE BINDING
                //===============================

                while (queryData.Read())
                {
                    foreach (FieldOutputField item in outputFields)
                    {
                        string key = item.Key;
                        string name = item.Name;

                        object val = queryData.GetValue(key);
                        // Null values are skipped and add nothing; any other value must convert to
                        // double, or the catch returns 0.
                        if (val != null)
                        {
                            double num = Convert.ToDouble(val);

                            balanceList[name] += num;
                        }
                    }
                }

                //===============================
                // Starting CALCULATION
                //===============================

                if (String.IsNullOrEmpty(calcFormula))
                {
                    if (columnHasSource)
                    {
                        foreach (double item in balanceList.Values)
                        {
                            result += (double)item;
                        }
                    }
                }
                else
                {
                    // Split and Matches use the same regex, so names and operators alternate:
                    // A-B/C gives names A, B, C and operators -, /. Evaluation runs strictly left
                    // to right with no precedence, so with A=100, B=40, C=2 the result is
                    // (100-40)/2 = 30, not 80. Names are looked up exactly as written, spaces and
                    // case included, and an unknown name throws and ends in 0.
                    string[] balanceLists = _balanceOpParser.Split(calcFormula);
                    MatchCollection matchedCollect = _balanceOpParser.Matches(calcFormula);
                    var opList = new List<string>();

                    foreach (Match item in matchedCollect)
                    {
                        opList.Add(item.Value);
                    }

                    bool addCondition1 = balanceLists.Length > 0;
                    bool addCondition2 = (balanceLists.Length - opList.Count == 1);

                    if (addCondition1 && addCondition2)
                    {
                        result = balanceList[balanceLists[0]];

                        for (int i = 1; i < balanceLists.Length; i++)
                        {
                            double tempResult = balanceList[balanceLists[i]];

                            switch (opList[i - 1])
                            {
                                case "+": result += tempResult; break;
                                case "-": result -= tempResult; break;
                                case "*": result *= tempResult; break;
                                // Division by a zero sum yields infinity or NaN for doubles rather
                                // than an exception.
                                case "/": result /= tempResult; break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AtlasEventLog.Write("Exception in DynamicLinqGenerator:RunBalance()", e);

                result = 0D;
            }

            return result;
        }

        #endregion

        #region Common
        /// <summary>
        /// Collects the query's range criteria. When the DataAreaId attribute is non-empty and the
        /// result has the primary data source's DataAreaId field, that value is put first as an
        /// extra criterion, so it is ANDed with the rest.
        /// </summary>
        public string GenerateSelectExpression(QueryResult result, Query query)
        {
            List<FieldString> rangeFields = query.GetRangeFields();
            string dataAreaId;

            if (query.Attributes.TryGetValue(AtlasQueryAttributeName.DataAreaId, out dataAreaId))
            {
                if (!string.IsNullOrEmpty(dataAreaId))
                {
                    FieldString fieldString = new FieldString(dataAreaId, query.PrimaryDataSource, "DataAreaId");

                    if (result.GetField(fieldString.Key) != null)
                    {
                        rangeFields.Insert(0, fieldString);
                    }
                }
            }
            
            return GenerateSelectExpression(rangeFields);
        }

        /// <summary>
        /// Parses each field's criterion text into one OR branch under a root AND and renders the
        /// tree. The text is split on commas, each part trimmed and optionally prefixed with ! to
        /// negate it, and parts become range, comparison, LIKE or equality leaves as matched by
        /// rangeFilterPatterns. Example: field Qty with 1..5, !7 gives ((([Qty] &gt;= '1')AND([Qty]
        /// &lt;= '5'))OR(NOT([Qty] = '7'))). Fields whose value is empty or not a string add
        /// nothing.
        /// </summary>
        public static string GenerateSelectExpression(List<FieldString> criteria)
        {
            ExpressionComposite rootCompositeFilter = new ExpressionComposite(LogicOperator.AND);

            foreach (FieldString field in criteria)
            {
                // A ] inside the key is escaped as \] so the bracketed column name in the filter
                // stays intact.
                string afterParsedFieldName = field.Key.Replace("]", "\\]");
                bool isTimeField = false;

                string fieldType;

                if (field.Attributes.TryGetValue("Type", out fieldType))
                {
                    if (!string.IsNullOrEmpty(fieldType)
                        && fieldType.Equals("Time"))
                    {
                        // Time fields are compared on the computed integer column, and their
                        // criterion values are converted to the same integers further down.
                        afterParsedFieldName = string.Format(STR_TIME_COLUMN_SUFFIX, afterParsedFieldName);
                        isTimeField = true;
                    }
                }
                string parsedFieldName = ("[" + afterParsedFieldName + "]");
                string criteriaValue = field.Value as string;

                if (string.IsNullOrEmpty(criteriaValue))
                    continue;

                // Doubling single quotes keeps a quote in a value from ending the quoted literal
                // that GenerateExpression writes.
                criteriaValue = criteriaValue.Replace("'", "''");

                // Commas always separate alternatives, so a single value cannot itself contain a
                // comma.
                string[] criterias = criteriaValue.Split(',');

                for (int index = 0; index < criterias.Length; index++)
                {
                    criterias[index] = criterias[index].Trim();
                }

                ExpressionComposite parentFilter = new ExpressionComposite(LogicOperator.OR);
                rootCompositeFilter.Children.Add(parentFilter);

                foreach (string criterion in criterias)
                {
                    bool isNegateValue = false;
                    string parsedCriteria = criterion;

                    if (criterion.StartsWith("!"))
                    {
                        parsedCriteria = criterion.Substring(1);
                        isNegateValue = true;
                    }

                    // A part that matches no alternative, such as a plain 7, leaves op empty and
                    // falls through to the equality branch.
                    Match rangeMatch = rangeFilterPatterns.Match(parsedCriteria);
                    Group operationGroup = rangeMatch.Groups["op"];

                    if (operationGroup != null)
                    {
                        string operationValue = operationGroup.Value;

                        // Open ranges become one bound: 5.. gives >= 5 and ..5 gives <= 5, and a
                        // bare .. adds nothing. A closed range 1..5 becomes an AND of both bounds,
                        // attached as one subtree so that ! negates the pair.
                        if (operationValue.Equals(".."))
                        {
                            Group rangeStartGroup = rangeMatch.Groups["rangeStart"];
                            string rangeStart = rangeStartGroup.Success ? rangeStartGroup.Value : null;
                            Group rangeEndGroup = rangeMatch.Groups["rangeEnd"];
                            string rangeEnd = rangeEndGroup.Success ? rangeEndGroup.Value : null;

                            bool hasRangeStart = !string.IsNullOrEmpty(rangeStart);
                            bool hasRangeEnd = !string.IsNullOrEmpty(rangeEnd);
                            bool isBetween = hasRangeStart && hasRangeEnd;

                            FilterEntry geFilter = null;
                            FilterEntry leFilter = null;

                            if (hasRangeStart)
                            {
                                geFilter = new FilterEntry(parsedFieldName, OperationType.GE, ConvertTimeStringToInt(rangeStart, isTimeField));
                            }

                            if (hasRangeEnd)
                            {
                                leFilter = new FilterEntry(parsedFieldName, OperationType.LE, ConvertTimeStringToInt(rangeEnd, isTimeField));
                            }

                            if (isBetween)
                            {
                                ExpressionComposite betweenFilter = new ExpressionComposite(LogicOperator.AND);
                                betweenFilter.AddFilter(geFilter);
                                betweenFilter.AddFilter(leFilter);

                                ExpressionComposite.AddFilterToRoot(parentFilter, betweenFilter, isNegateValue);
                            }
                            else
                            {
                                if (hasRangeStart)
                                    ExpressionComposite.AddFilterToRoot(parentFilter, geFilter, isNegateValue);
                                if (hasRangeEnd)
                                    ExpressionComposite.AddFilterToRoot(parentFilter, leFilter, isNegateValue);
                            }
                        }
                        else if (operationValue.Equals("*"))
                        {
                            // The text group keeps the asterisks, so *abc, abc* and *abc* go to
                            // LIKE as written, while a lone * has no text and adds no filter.
                            Group textGroup = rangeMatch.Groups["text"];
                            string text = (textGroup.Success ? textGroup.Value : string.Empty);

                            if (!string.IsNullOrEmpty(text))
                            {
                                FilterEntry likeFilter = new FilterEntry(parsedFieldName, OperationType.TEXT, text);
                                ExpressionComposite.AddFilterToRoot(parentFilter, likeFilter, isNegateValue);
                            }
                        }
                        else if (operationValue.Equals(">"))
                        {
                            // >5 gives a strict greater-than leaf, and the range group holds
                            // everything after the sign.
                            Group rangeGroup = rangeMatch.Groups["range"];
                            string range = rangeGroup.Value;
                            FilterEntry greaterThanFilter = new FilterEntry(parsedFieldName, OperationType.GT, ConvertTimeStringToInt(range, isTimeField));
                            ExpressionComposite.AddFilterToRoot(parentFilter, greaterThanFilter, isNegateValue);
                        }
                        else if (operationValue.Equals("<"))
                        {
                            // <5 gives a strict less-than leaf in the same way.
                            Group rangeGroup = rangeMatch.Groups["range"];
                            string range = rangeGroup.Value;
                            FilterEntry lessThanFilter = new FilterEntry(parsedFieldName, OperationType.LT, ConvertTimeStringToInt(range, isTimeField));
                            ExpressionComposite.AddFilterToRoot(parentFilter, lessThanFilter, isNegateValue);
                        }
                        else
                        {
                            FilterEntry equalFilter = new FilterEntry(parsedFieldName, OperationType.EQ, ConvertTimeStringToInt(parsedCriteria, isTimeField));
                            ExpressionComposite.AddFilterToRoot(parentFilter, equalFilter, isNegateValue);
                        }
                    }
                }
            }

            return rootCompositeFilter.GenerateExpression();
        }

        /// <summary>
        /// For Time fields, parses the text with the Time constructor and writes its integer value,
        /// matching the Convert-to-Int32 column built in FilterResultToDataTable; other values pass
        /// through unchanged.
        /// </summary>
        private static string ConvertTimeStringToInt(string criteriaValue, bool isTimeField)
        {
            if (isTimeField)
            {
                Time time = new Time(criteriaValue);
                criteriaValue = ((int)time).ToString();
            }

            return criteriaValue;
        }

        #endregion
    }
}
