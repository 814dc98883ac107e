/*
 * Turns a query result and its report query into a row-by-row report grid. It also builds the side
 * lists that an Excel or browser renderer needs to lay that grid out: styles, page breaks, list
 * object ranges, Excel formulas and drill-down criteria. PopulateReportData must run first. It
 * adds rounded date columns to the DataTable, reads the layout attributes, builds the nested group
 * item tree with GroupsPrepare, and expands crosstab label/value pairs into extra output columns
 * with CrosstabPrepare. It then walks the tree through ProcessGroup and ProcessGroupItem, which
 * append heading, data and total rows to _data, while CurrentRow gives every side list the same
 * row numbering. Afterwards callers read Data or TransposedData, which hand over the grid and
 * release _data, or they walk OutputObjects and the string accessors, which need _data still
 * present.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.AtlasCommonClient.Report
{
    /// <summary>
    /// ReportData contains all fields and methods to allow for an Excel or HTML report to be created. This is an AtlasQuery
    /// UI thread object.
    /// </summary>
    public class ReportData
    {
        #region Atlas Excel objects in Atlas Name Reference

        /// <summary>
        /// Pieces of the Excel structured table reference that ExcelAggregate assembles for list
        /// object totals; the placeholder text is written into the formula as it stands.
        /// </summary>
        public const string ATLAS_REPORT_PREFIX = "AtlasReport_";
        public const string ATLAS_REPORT_PLACEHOLDER = "(n)";
        public const string ATLAS_DATA_SUFFIX = "_Data";
        public const string ATLAS_PIVOTTABLE_SUFFIX = "_PivotTable";
        public const string ATLAS_TABLE = "_Table";
        /// <summary>
        /// Browser heading-numbering field code that GroupLabel puts in front of a numbered group
        /// heading, where Excel output gets a dotted position path instead.
        /// </summary>
        public const string FIELDCODE_AUTONUMLGL = "~{AutoNumlgl}";
        /// <summary>
        /// Marker that ExcelAggregate puts in place of the leading '=' when a total formula refers
        /// to list object totals; TotalRow records a Formula entry for every cell whose text starts
        /// with it.
        /// </summary>
        public const string ATLAS_FORMULA = "[AtlasFormula]";
        public const string REFERENCE_ERROR = "#Reference Error";

        /// <summary>
        /// COL_REF joins a list object reference to a column offset to form the drill-down key of a
        /// crosstab cell in ProcessGroup.
        /// </summary>
        public const string ROW_REF = "_R";
        public const string COL_REF = "_C";
        public const string DOT = ".";

#endregion

        #region private fields

        /// <summary>
        /// Set when the query returned no records; the report is still built, so Excel shows the
        /// field headings with no data under them.
        /// </summary>
        private bool _isEmpty;
        /// <summary>
        /// Becomes true once ExcelAggregate has written a structured reference to an Excel table
        /// totals row into any formula.
        /// </summary>
        private bool _listObjectCellReference;
        /// <summary>
        /// Starts true, but ExtractReportProperties overwrites it with the LevelIndent attribute or
        /// false, so this value only holds until PopulateReportData runs. When true, group columns
        /// keep their own grid columns; when false they fold into column 0 and every row is
        /// narrower.
        /// </summary>
        private bool _levelIndent = true;
        private bool _showColumnHeadings;
        /// <summary>
        /// Read from the CSIMode attribute; when set, Excel output skips the default column
        /// headings and the list object total rows.
        /// </summary>
        private bool _nude;
        private bool _transpose;
        private HostAppType _hostAppType;
        /// <summary>
        /// Index in OutputColumns of the first non-group column, equal to the number of group
        /// columns once PopulateReportData has counted them.
        /// </summary>
        private int _dataColumn;
        /// <summary>
        /// crosstab label grouping index
        /// </summary>
        private int _iGroupByLabelKey;
        /// <summary>
        /// when we have datagrouping the crosstabs have to be recalculated at the crosstab label groupingno
        /// </summary>
        private int _groupingCrosstabLabelChange = -1;
        /// <summary>
        /// Count of Excel table total rows that TotalRow has reserved without writing values;
        /// CurrentRow adds it to _data.Count so that recorded row numbers allow for those rows.
        /// </summary>
        private int _listObjectTotalRows;
        /// <summary>
        /// Per-level count of the items output so far under the current parent. ProcessGroup resets
        /// it and ProcessGroupItem increments it, and ListObjectReference reads it as the position
        /// path of the current item. It is sized one longer than the group count.
        /// </summary>
        private int[] _groupItemCount;
        /// <summary>
        /// Created lazily by DataRounding or ListDataSourceFieldValue; it stays null while no
        /// column rounds its values.
        /// </summary>
        private DataRounding _dataRounding = null;
        /// <summary>
        /// Cache of crosstab total formulas by field key, so ExcelCrossTabTotal builds each formula
        /// only once.
        /// </summary>
        Dictionary<string, string> _excelCrossTabTotalFormulas = new Dictionary<string, string>();
        /// <summary>
        /// Drill-down filters keyed by report address: '_' for the whole query, group item
        /// references, and crosstab cell references.
        /// </summary>
        private Dictionary<string, List<DataSourceFieldValue>> _drillDownCriteria = new Dictionary<string, List<DataSourceFieldValue>>();
        /// <summary>
        /// One Group per group column. Only _groups[0] holds items directly; deeper levels hang off
        /// each GroupItem's Items. TotalRows on each entry collects the total rows that the level
        /// above sums.
        /// </summary>
        private List<Group> _groups = new List<Group>();
        /// <summary>
        /// Row numbers before which a page break goes, in the CurrentRow numbering.
        /// </summary>
        private List<int> _pageBreaks = new List<int>();
        private List<ListObjectReport> _listObjectReports = new List<ListObjectReport>();
        /// <summary>
        /// The report grid being built; every row has RowLength() cells, each starting as an empty
        /// string.
        /// </summary>
        private List<object[]> _data = new List<object[]>();
        private List<Style> _styles = new List<Style>();
        private List<Formula> _formulas = new List<Formula>();
        private List<Column> _fieldDataColumns;
        private List<Column> _outputColumns;
        private List<Column> _crosstabLabelColumns;
        private List<Column> _crosstabValueColumns;
        private readonly IQueryResult _queryResult;
        private readonly PeriodResult _periodResult;
        private readonly DataTable _queryResultDataTable = new DataTable();
        private Type _typeFieldDateTime;
        private List<object> _crossTabLabels;
        private readonly string _seperator = "|";
        private string _nullLabel = "N/A";
        /// <summary>
        /// Excel's limit on formula length; ExcelAggregate returns an empty string for a formula
        /// this long or longer.
        /// </summary>
        private readonly int MaxFormulaLength = 8192;
        private ReportStyles _reportStyles = new ReportStyles();
        /// <summary>
        /// Excel regional settings keyed by Locale; only the list separator is seeded, with a
        /// comma.
        /// </summary>
        private Dictionary<Locale, string> _localeSetting;
        private string _shortdatePattern;
        private readonly Query _reportQuery;

        /// <summary>
        /// Names of regional settings. ApplicationInternationalKeysStart selects them by the start
        /// of the enum name, so the prefix of a member's name decides which list it falls in.
        /// </summary>
        public enum Locale
        {
            xlListSeparator,
            sys9999
        };

        /// <summary>
        /// Kind of a recorded total row: Formula rows are summed through relative row references,
        /// ListObject rows through Excel table totals references.
        /// </summary>
        public enum TotalType
        {
            Formula,
            ListObject
        };

        private Query ReportQuery
        {
            get { return _reportQuery; }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportData"/> class.
        /// </summary>
        /// <param name="reportQuery">The report query.</param>
        /// <param name="queryResult">Query engine query result</param>
        /// <param name="hostAppType">Client based host application type</param>
        /// <param name="periodResult">Client query's  closed periods</param>
        /// <param name="shortdatePattern">The shortdate pattern.</param>
        public ReportData(Query reportQuery, IQueryResult queryResult, HostAppType hostAppType, PeriodResult periodResult, string shortdatePattern)
        {
            _reportQuery = reportQuery;
            _queryResult = queryResult;
            // The DataTable form of the result is kept in a field so that DataRounding can add
            // rounded columns to it and FilterView can build every filtered view over it.
            _queryResultDataTable = QueryResult.ToDataTable();

            _hostAppType = hostAppType;
            _periodResult = periodResult;
            this._shortdatePattern = shortdatePattern;
            // Seeds the list separator before any formula is built; ExcelAggregate indexes it
            // directly.
            ApplicationInternationalSet();
        }

        /// <summary>
        /// Set the host product International settings.
        /// </summary>
        private void ApplicationInternationalSet()
        {
            // add the default separator for by-action
            _localeSetting = new Dictionary<Locale,string>();
            ApplicationInternational.Add(Locale.xlListSeparator, ",");
        }

        /// <summary>
        /// List regional setting for Excel worksheet functions
        /// </summary>
        /// <returns></returns>
        public List<Locale> ApplicationInternationalXl()
        {
            return ApplicationInternationalKeysStart("xl");
        }

        /// <summary>
        /// Lst regional settings for Excel axis labels
        /// </summary>
        /// <returns></returns>
        public List<Locale> ApplicationInternationalAxLabels()
        {
            return ApplicationInternationalKeysStart("@sys");
        }

        /// <summary>
        /// List the regional settings whose name starts with the given text
        /// </summary>
        /// <param name="keyStart"></param>
        /// <returns></returns>
        private List<Locale> ApplicationInternationalKeysStart(string keyStart)
        {
            List<Locale> locales = new List<Locale>();
            foreach (Locale locale in ApplicationInternational.Keys)
            {
                string localeName = locale.ToString();
                // A setting matches only if its name is longer than the prefix and starts with it,
                // compared case-sensitively; xlListSeparator matches "xl", but a name equal to the
                // prefix would not.
                if (localeName.Length > keyStart.Length && localeName.Substring(0, keyStart.Length).Equals(keyStart))
                {
                    locales.Add(locale);
                }
            }
            return locales;
        }

        #region Public Methods

        /// <summary>
        /// Construct the Linked Groups which drive the report layout
        /// </summary>
        public void PopulateReportData()
        {
            // The order matters. Rounded columns must exist before GroupsPrepare and FilterView
            // refer to them by FieldKey. The layout attributes must be read before
            // OutputColumnNoSet and RowNew use _levelIndent. The '_' drill-down entry goes in
            // before any item entries.
            DataRounding();
            ExtractReportProperties();
            FilterSaveForDrillDown();

            // A prompted query in Excel reports every column and skips grouping, so no Group
            // entries are made and ProcessGroup goes straight to the data rows.
            bool allFields = (ReportQuery.QueryType == QueryType.Prompted) && (_hostAppType == HostAppType.Excel);
            _typeFieldDateTime = typeof(DateTime);
            // The top-level view comes from QueryResult.ToDataTable() directly, whereas every
            // filtered view made later by FilterView is built over QueryResultDataTable, which
            // carries the rounded columns.
            DataView validRecords = new DataView(QueryResult.ToDataTable());
            if (QueryResult.Count() == 0)
            {
                // then show the Excel field headings but no data 
                _isEmpty = true;
            }

            // UI tweaks to Excel Layout
            _outputColumns = allFields ? ReportQuery.Columns : ReportQuery.OutputColumns;
            // Sorting by column order puts the group columns first; later code indexes
            // OutputColumns[groupNo] as the group column of level groupNo.
            OutputColumns.Sort(Column.OrderComparison);

            // 2013-02-13 TTRACKER-572 - Added to help generate correct date intervals for Excel Reports
            OutputColumnRangeValues();

            List<Column> groups = new List<Column>();
            if (!allFields)
            {
                foreach (Column column in ReportQuery.Columns)
                {
                    if (column.Group)
                    {
                        groups.Add(column);
                        _groups.Add(new Group());
                    }
                }
                // If every output column is a group column there is nothing to show beneath the
                // headings, so the report is rejected.
                if (groups.Count >= OutputColumns.Count)
                {
                    // then user hasn't selected any data columns
                    throw new Exception("Invalid report: no data columns selected.");
                }
                groups.Sort(Column.OrderComparison);

                // One slot per group level plus one for the data level below the last group.
                _groupItemCount = new int[groups.Count + 1];
            }

            // ensure fields are added to the calculation
            Dictionary<string, Expression> expressions = new Dictionary<string, Expression>();
            // Collects a named Expression for each expression column, holding the keys of its
            // fields.
            List<Column> calcColumns = new List<Column>();
            foreach (Column column in ReportQuery.Columns)
            {
                if (column.ColumnType == ColumnType.Expression)
                    calcColumns.Add(column);
            }
            foreach (Column column in calcColumns)
            {
                expressions.Add(column.Name, new Expression(column.Name, column.Calculation));
                foreach (FieldOutputField field in column.Fields)
                    expressions[column.Name].Fields.Add(field.Key);
            }

            // point the footer columns key to the data column key
            foreach (Column column in ReportQuery.Columns)
            {
                if (column.FooterColumns != null)
                {
                    List<Column> columns = column.FooterColumns;
                    // A footer column's Order counts from the first data column, so it maps to
                    // ReportQuery.Columns[groups.Count + Order]. With two group columns, a footer
                    // of Order 1 takes the key of Columns[3]. Footers that would point past the
                    // last column keep their own key.
                    foreach (Column c in columns.Where(footerColumn => groups.Count + footerColumn.Order < ReportQuery.Columns.Count))
                    {
                        c.Key = ReportQuery.Columns[groups.Count + c.Order].Key;
                    }
                }
            }

            // if a string format isn't set then use the defaults for the field type
            ColumnFormatStringDefaultSet();

            // order the columns, do the groupings and store the data
            if (!groups.Count.Equals(0))
            {
                // Builds the group item tree for every level, narrowing the records at each step.
                GroupsPrepare(0, groups, validRecords, null);
            }

            if (ReportQuery.IsCrossTab)
            {
                // Needs the group tree already built, because a date-rounded group makes it read
                // the first group item to generate labels. It also appends the generated crosstab
                // columns to OutputColumns.
                validRecords = CrosstabPrepare(groups, validRecords);
            }

            // Must follow CrosstabPrepare, which renumbers the columns, and precede
            // OutputColumnNoSet, which shifts column numbers by _dataColumn.
            _dataColumn = groups.Count;
            _fieldDataColumns = new List<Column>();
            OutputColumnNoSet();

            // report title
            if (ReportQuery.ShowReportTitle)
            {
                object[] reportTitleRow = RowNew();
                reportTitleRow[0] = ReportQuery.ReportTitle;
                var paraStyleName = string.Empty;
                // A title style named in the query attributes is used only if the current style
                // set contains it, otherwise none is used. With no attribute, the default Title
                // style is used when present.
                if (ReportQuery.Attributes.TryGetValue(AtlasQueryAttributeName.ReportTitleStyle, out paraStyleName))
                {
                    if (!ReportStyles.CurrentStyles.Contains(paraStyleName)) 
                        paraStyleName = string.Empty;
                }
                else
                    paraStyleName = ReportStyles.Title.Present ? ReportStyles.Title.Name : string.Empty;
                if (paraStyleName.Length > 0)
                    _styles.Add(new Style(CurrentRow, paraStyleName));
                _data.Add(reportTitleRow);
            }

            // Walks every level from 0. The result is the number of data rows at the level
            // reached, which the grand total uses for its relative range.
            int rowCount = ProcessGroup(0, validRecords, new Dictionary<string, string>(), null);

            if (ReportQuery.AggregationColumns.Count > 0)
            {
                // A null column tells TotalRow that this is the final, grand total.
                TotalRow(0, null, validRecords, null, rowCount);
            }

            // store output column numbers
            foreach (Column column in ReportQuery.Columns)
            {
                foreach (Column outputColumn in OutputColumns)
                {
                    if (column.Key.Equals(outputColumn.Key))
                    {
                        column.Attributes[ColumnAttributes.OutputColumnNo] = outputColumn.OutputColumnNo.ToString();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Parses the query's range criterion for each date output field and stores the bounds as
        /// FromValue and ToValue on the single-field report column that shows missing periods.
        /// Accepted forms are from..to, from.., ..to, &lt;to and &gt;from, read with the short date
        /// pattern passed to the constructor. For example, in ..X the separator is at 0, so only
        /// the to value is parsed. An absent end stays default(DateTime) and gets no attribute, and
        /// the old attributes are removed first so earlier bounds do not remain.
        /// </summary>
        private void OutputColumnRangeValues()
        {
            var query = _queryResult.Query;
            foreach (var qField in query.DataSources[0].RangeFields.Values)
            {
                // TTRACKER-324, can't presently handle range columns for fields other than dates
                if (query.DataSources[0].OutputFields.ContainsKey(qField.Key)
                    && query.DataSources[0].OutputFields[qField.Key].Type.Equals("Date")
                    && IsFromToRange(qField.Value))
                {
                    Column column = null;
                    foreach (var col in ReportQuery.Columns)
                    {
                        // Only a column built from exactly this one field receives the bounds; the
                        // first such column wins.
                        if (col.Fields.Count == 1 && col.Fields[0].Key.Equals(qField.Key))
                        {
                            column = col;
                            break;
                        }
                    }

                    if (column != null && column.ShowMissingPeriods)
                    {
                        column.Attributes.Remove(ColumnAttributes.FromValue);
                        column.Attributes.Remove(ColumnAttributes.ToValue);
                        DateTime fromValue = new DateTime();
                        DateTime toValue = new DateTime();
                        var rangeValue = qField.Value.ToString().Trim();
                        var posSeperator = rangeValue.IndexOf("..");
                        var dateFormat = new System.Globalization.DateTimeFormatInfo();
                        dateFormat.ShortDatePattern = _shortdatePattern;
                        if (!posSeperator.Equals(-1))
                        {
                            if (posSeperator > 0)
                                fromValue = Convert.ToDateTime(rangeValue.Substring(0, posSeperator), dateFormat);
                            // A to value exists only if text follows the two-character separator;
                            // for X.. the separator sits at Length - 2, so only from is read.
                            if (posSeperator < rangeValue.Length - 2)
                                toValue = Convert.ToDateTime(rangeValue.Substring(posSeperator + 2), dateFormat);
                        }
                        else if (!rangeValue.Length.Equals(0))
                        {
                            if (rangeValue.IndexOf('<').Equals(0))
                                toValue = Convert.ToDateTime(rangeValue.Substring(1), dateFormat);
                            else if (rangeValue.IndexOf('>').Equals(0))
                                fromValue = Convert.ToDateTime(rangeValue.Substring(1), dateFormat);
                        }
                        if (!fromValue.Equals(new DateTime()))
                            column.Attributes[ColumnAttributes.FromValue] = fromValue.ToString();
                        if (!toValue.Equals(new DateTime()))
                            column.Attributes[ColumnAttributes.ToValue] = toValue.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// RangeFields contain from.. to.. values
        /// </summary>
        /// <param name="rangeValue"></param>
        /// <returns></returns>
        private bool IsFromToRange(object rangeValue)
        {
            // 2013-02-13 TTRACKER-572 Needs to work for Excel and Portal reports
            string sRangeValue = rangeValue.ToString();
            return sRangeValue.IndexOf("..").Equals(-1) || sRangeValue.IndexOf('<').Equals(-1) || sRangeValue.IndexOf('>').Equals(-1);
        }

        /// <summary>
        /// 2012-10-25 TTRACKER-350 Drilldown functionality has the following requirements:
        ///     Add a first dummy node labeled "_" to represent a "drilldown" to the original
        /// </summary>
        private void FilterSaveForDrillDown()
        {
            // The base drill-down entry holds the data area plus every range criterion of every
            // data source, each as text.
            List<DataSourceFieldValue> dummyLevel = new List<DataSourceFieldValue>
                {
                    new DataSourceFieldValue(ReportQuery.PrimaryDataSource.Key, AtlasQueryAttributeName.DataAreaId.ToString(), ReportQuery.DataAreaId)
                };

            foreach (DataSource dataSource in ReportQuery.DataSources)
            {
                foreach (FieldString fieldString in dataSource.RangeFields.Values)
                {
                    dummyLevel.Add(new DataSourceFieldValue(dataSource.Key, fieldString.Name, fieldString.Value.ToString()));
                }
            }
            // Dictionary.Add throws on a duplicate key, so this may run only once per instance.
            DrillDownCriteria.Add("_", dummyLevel);
        }

        private void ColumnFormatStringDefaultSet()
        {
            // Columns with no format string take the result's format string for their first field;
            // columns without fields keep theirs.
            foreach (Column column in ReportQuery.Columns)
            {
                if ((column.FormatString == null || column.FormatString.Length.Equals(0)) && !column.Fields.Count.Equals(0))
                {
                    column.FormatString = QueryResult.GetFieldFormatString(column.Fields[0].Key);
                }
            }
        }

        /// <summary>
        /// Order the output columns based on the non-grouping columns
        /// </summary>
        private void OutputColumnNoSet()
        {
            // sort the output columns based on fields which are part of the layout
            int i = 0;
            foreach (Column outputColumn in OutputColumns)
            {
                // the group fields come first so we align the other fields with this calculation
                int outputColumnNo;
                if (ReportQuery.IsCrossTab)
                {
                    // In a crosstab the numbers set by CrosstabPrepare are shifted; otherwise the
                    // list position is used. Without level indent, the shift removes the group
                    // columns and the clamp below folds them all into column 0. With two groups,
                    // positions 0, 1, 2, 3 become 0, 0, 0, 1.
                    outputColumnNo = _levelIndent ? outputColumn.OutputColumnNo : outputColumn.OutputColumnNo - _dataColumn;
                }
                else
                {
                    outputColumnNo = _levelIndent ? i : i - _dataColumn;
                }
                if (outputColumnNo < 0)
                {
                    outputColumnNo = 0;
                }
                outputColumn.OutputColumnNo = outputColumnNo;
                i++;
                // Only plain, non-crosstab output columns count as field data columns;
                // CrossTabDistinct builds its duplicate-record key from them.
                if (outputColumn.OutputColumn && outputColumn.CrossTab == Column.CrossTabColumnType.None)
                {
                    _fieldDataColumns.Add(outputColumn);
                }
            }

            // output column numbers for custom footer column fields
            foreach (Column outputColumn in OutputColumns)
            {
                // Aggregated footer columns of data columns take the grid column of the first
                // AXField output column with the same field, or -1 if there is none.
                if (outputColumn.FooterColumns != null && !outputColumn.Group)
                {
                    foreach (Column footerColumn in outputColumn.FooterColumns)
                    {
                        if (!footerColumn.Aggregation.Equals(Aggregation.None))
                        {
                            footerColumn.OutputColumnNo = OutputColumnNo(footerColumn.Fields[0].Key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns the crosstab definition into real output columns: one for each label value and
        /// value column pair, then one total for each value column that asks for it. It also
        /// rebuilds each group column's footers to fit the widened layout and renumbers every
        /// output column in list order. The label column index and the value column list it stores
        /// are used later by ProcessGroup, ProcessGroupItem and TotalRow.
        /// </summary>
        private DataView CrosstabPrepare(List<Column> groups, DataView validRecords)
        {
            // does the cell have the same Crosstab column and crosstab label value combination
            // -get all the rows for the crosstab label selected
            _iGroupByLabelKey = ReportQuery.ICrossTabFieldKey(Column.CrossTabColumnType.Label);
            if (ReportQuery.Columns[_iGroupByLabelKey].DataRounding != Column.DataRoundingType.None)
            {
                // then when we have a grouping column on the crosstab labels we need
                //  to show missing periods so that all rows are returned with the 
                //  data rounding in the WHERE statement
                //
                if (GroupingHasDataGrouping() && !ReportQuery.Columns[_iGroupByLabelKey].ShowMissingPeriods)
                {
                    ReportQuery.Columns[_iGroupByLabelKey].ShowMissingPeriods = true;
                }
            }

            // get a distinct set of crosstab label/value columns and order them
            CrosstabValueColumns = new List<Column>();
            foreach (Column column in ReportQuery.Columns)
            {
                if (column.CrossTab == Column.CrossTabColumnType.Value)
                {
                    CrosstabValueColumns.Add(column);
                }
            }
            CrosstabValueColumns.Sort(Column.OrderComparison);

            // get the distinct crosstab label values
            CrossTabLabels = new List<object>();
            Column.DataRoundingType dataRoundingGrouping = Column.DataRoundingType.None;

            if (ReportQuery.Columns[_iGroupByLabelKey].ShowMissingPeriods)
            {
                // Searches the group levels from the innermost outward for a rounded group column.
                // Its index becomes _groupingCrosstabLabelChange, the level at which
                // ProcessGroupItem relabels the crosstab columns. This reads
                // ReportQuery.Columns[i], so group columns are expected to lead the query's column
                // list.
                for (int i = _groups.Count - 1; i > -1; i--)
                {
                    if (ReportQuery.Columns[i].DataRounding.Equals(Column.DataRoundingType.None))
                    {
                        continue;
                    }
                    _groupingCrosstabLabelChange = i;
                    dataRoundingGrouping = ReportQuery.Columns[i].DataRounding;
                    break;
                }
            }

            if (!dataRoundingGrouping.Equals(Column.DataRoundingType.None))
            {
                // Labels are generated from the first item of the top group; items at the changing
                // level get their own labels in ProcessGroupItem, which reuses these same columns.
                CrossTabLabels = ClientUtility.AllValues(_groups[0].Items[0].Value, ReportQuery.Columns[_iGroupByLabelKey], dataRoundingGrouping, _periodResult);
            }
            else
            {
                // Otherwise the labels are the distinct label values in record order, with DBNull
                // stored as an empty string, and are sorted afterwards.
                for (int i = 0; i < validRecords.Count; i++)
                {
                    if (!ClientUtility.ListContains(CrossTabLabels, validRecords[i][ReportQuery.Columns[_iGroupByLabelKey].FieldKey]))
                    {
                        if (validRecords[i][ReportQuery.Columns[_iGroupByLabelKey].FieldKey].GetType().ToString().Equals("System.DBNull"))
                        {
                            CrossTabLabels.Add(string.Empty);
                        }
                        else
                        {
                            CrossTabLabels.Add(validRecords[i][ReportQuery.Columns[_iGroupByLabelKey].FieldKey]);
                        }
                    }
                }

                // sort the cross label values so that the columns appear in order
                CrossTabLabels = ClientUtility.ListSort(CrossTabLabels);

                if (ReportQuery.Columns[_iGroupByLabelKey].DataRounding != Column.DataRoundingType.None)
                {
                    // With a from or to bound on the label column, only the two ends are kept and
                    // the periods between them are generated. A missing bound falls back to the
                    // earliest or latest date in the result, then to the first or last label
                    // found.
                    if (ReportQuery.Columns[_iGroupByLabelKey].Attributes.ContainsKey(ColumnAttributes.FromValue)
                        || ReportQuery.Columns[_iGroupByLabelKey].Attributes.ContainsKey(ColumnAttributes.ToValue))
                    {
                        object fromValue = null;
                        object toValue = null;
                        List<DateTime> dateValues = null;

                        if (ReportQuery.Columns[_iGroupByLabelKey].Attributes.ContainsKey(ColumnAttributes.FromValue))
                        {
                            // Bounds are rounded the same way as the data, so they line up with
                            // the rounded label values.
                            fromValue = _dataRounding.RoundValue(Convert.ToDateTime(ReportQuery.Columns[_iGroupByLabelKey].Attributes[ColumnAttributes.FromValue]), ReportQuery.Columns[_iGroupByLabelKey].DataRounding);
                        }
                        else
                        {
                            string fieldKey = ReportQuery.Columns[_iGroupByLabelKey].FieldKey;
                            dateValues = QueryResultDataTable.Rows.Cast<DataRow>().Select(dr => dr.Field<DateTime>(fieldKey)).ToList();
                            fromValue = dateValues.Any() ? (object)dateValues.Min() : null;
                        }
                        if (fromValue == null)
                            fromValue = CrossTabLabels.FirstOrDefault();

                        if (ReportQuery.Columns[_iGroupByLabelKey].Attributes.ContainsKey(ColumnAttributes.ToValue))
                        {
                            toValue = _dataRounding.RoundValue(Convert.ToDateTime(ReportQuery.Columns[_iGroupByLabelKey].Attributes[ColumnAttributes.ToValue]), ReportQuery.Columns[_iGroupByLabelKey].DataRounding);
                        }
                        else
                        {
                            string fieldKey = ReportQuery.Columns[_iGroupByLabelKey].FieldKey;
                            // The date list is read from the table at most once, even when both
                            // bounds come from the data.
                            dateValues = dateValues ?? QueryResultDataTable.Rows.Cast<DataRow>().Select(dr => dr.Field<DateTime>(fieldKey)).ToList();
                            toValue = dateValues.Any() ? (object)dateValues.Max() : null;
                        }
                        if (toValue == null) toValue = CrossTabLabels.LastOrDefault();

                        if (fromValue != null && toValue != null)
                        {
                            var labels = new List<object>(new object[] { fromValue, toValue });
                            CrossTabLabels = ClientUtility.AddMissingValues(labels, ReportQuery.Columns[_iGroupByLabelKey].DataRounding, _periodResult);
                        }
                        else
                        {
                            CrossTabLabels = ClientUtility.AddMissingValues(CrossTabLabels, ReportQuery.Columns[_iGroupByLabelKey].DataRounding, _periodResult);
                        }
                    }
                    else CrossTabLabels = ClientUtility.AddMissingValues(CrossTabLabels, ReportQuery.Columns[_iGroupByLabelKey].DataRounding, _periodResult);
                }
            }

            // get the columns to write to the report below the last group column
            // this will be a set of value columns for each crosstabs label column
            // there could be multiple value columns with different aggregations for
            // each crosstabs label column
            CrosstabLabelColumns = new List<Column>();
            // Columns are made label by label, with the value columns inside each label. With
            // labels East and West and value columns Qty and Amount, the order is East Qty, East
            // Amount, West Qty, West Amount; ProcessGroupItem relabels them in that same order.
            foreach (object crossTabLabel in CrossTabLabels)
            {
                foreach (Column crosstabValueColumn in CrosstabValueColumns)
                {
                    // 2012-07-15 tried to create a new column via ObjectCopier.Clone, but didn't properly copy all necessary properties
                    FieldOutputField fieldOutputField = new FieldOutputField(crosstabValueColumn.Fields[0]);
                    fieldOutputField.Label = CrosstabColumnLabel(crossTabLabel, crosstabValueColumn);
                    Column reportColumn = new Column(fieldOutputField, OutputColumns.Count); 

                    reportColumn.CrossTab = Column.CrossTabColumnType.Output;
                    reportColumn.CrossTabValue = crossTabLabel;

                    reportColumn.ColumnType = ColumnType.AXField;
                    // Order and the constructor argument are both the current column count, so
                    // each generated column follows the existing ones.
                    reportColumn.Order = OutputColumns.Count;
                    reportColumn.Aggregation = crosstabValueColumn.Aggregation;
                    // Each generated column keeps the value column's Key, so OutputColumnNos
                    // returns every column generated from that value column.
                    reportColumn.Key = crosstabValueColumn.Key;

                    reportColumn.FormatString = crosstabValueColumn.FormatString;

                    OutputColumns.Add(reportColumn);
                    CrosstabLabelColumns.Add(reportColumn);
                }
            }

            // add the value column total if requested
            foreach (Column crosstabValueColumn in CrosstabValueColumns)
            {
                // A requested total is added after all label columns. It always sums and shares
                // the value column's footers and key.
                if (crosstabValueColumn.CrossTabTotal)
                {
                    FieldOutputField fieldOutputField = new FieldOutputField(crosstabValueColumn.Fields[0]);
                    fieldOutputField.Label = string.Format("Total - {0}",crosstabValueColumn.Label);
                    Column reportColumn = new Column(fieldOutputField, OutputColumns.Count);

                    reportColumn.CrossTab = Column.CrossTabColumnType.Total;
                    reportColumn.ColumnType = ColumnType.AXField;

                    reportColumn.Order = OutputColumns.Count;
                    // 2012-07-15 this column holds a crosstab total so the next value
                    //   is always the sum _aggregationFunctions["Sum"];
                    reportColumn.Aggregation = Aggregation.Sum;
                    reportColumn.FooterColumns = crosstabValueColumn.FooterColumns;
                    reportColumn.Key = crosstabValueColumn.Key;

                    reportColumn.FormatString = crosstabValueColumn.FormatString;

                    OutputColumns.Add(reportColumn);
                }
            }

            // add output columns for group footers
            foreach (Column groupColumn in groups)
            {
                // Each group column gets one footer per column from the first data column on.
                // Generated Output and Total columns share one cloned footer, found by field key,
                // per field and column kind. Other columns clone the group's existing footer at
                // their output column number. The footers are then numbered 0, 1, 2 and so on in
                // order.
                List<Column> footers = new List<Column>();
                Dictionary<string, Column> tempFooters = new Dictionary<string, Column>();

                foreach (Column outputColumn in OutputColumns)
                {
                    if (outputColumn.Order >= groups.Count)
                    {
                        // add as many footer columns for each data column
                        switch (outputColumn.CrossTab)
                        {
                            case Column.CrossTabColumnType.Output:
                            case Column.CrossTabColumnType.Total:
                                string key = outputColumn.Fields[0].Key + "." + outputColumn.CrossTab;
                                if (!tempFooters.ContainsKey(key))
                                {
                                    tempFooters.Add(key, GroupColumnFooter(groupColumn, outputColumn.Fields[0].Key));
                                }
                                footers.Add(ObjectCopier.Clone(tempFooters[key]));
                                break;
                            case Column.CrossTabColumnType.Value:
                            default: // Column.CrossTabColumnType.None
                                footers.Add(ObjectCopier.Clone(groupColumn.FooterColumns[outputColumn.OutputColumnNo]));
                                break;
                        }
                    }
                }
                for (int i = 0; i < footers.Count; i++)
                {
                    footers[i].Order = footers[i].OutputColumnNo = i;
                }

                groupColumn.FooterColumns = footers;
            }

            // set start output column for every number field to accommodate crosstab totals rows
            int outputColumnNumber = 0;
            foreach (Column outputColumn in OutputColumns)
            {
                // Every column's crosstab totals are reset, with a -1 slot so that TotalRow can
                // roll the level 0 total into groupNo - 1 for the grand total.
                outputColumn.CrossTabColumnTotal = new Dictionary<int, double>();
                outputColumn.CrossTabColumnTotal[-1] = 0;
                // Numbers run in list order here; OutputColumnNoSet later shifts them for the
                // unindented layout.
                outputColumn.OutputColumnNo = outputColumnNumber++;
            }

            return validRecords;
        }

        /// <summary>
        /// Tests if an earlier column is a data range eg: 2013-03-11..2013-10-11
        /// </summary>
        /// <returns></returns>
        private bool GroupingHasDataGrouping()
        {
            // Looks only at the leading run of group columns and stops at the first column that is
            // not grouped; the result is true as soon as one of those columns rounds dates.
            bool hasDateGrouping = false;
            foreach (Column groupColumn in ReportQuery.Columns)
            {
                if (!groupColumn.Group)
                {
                    break;
                }
                else if (groupColumn.DataRounding.Equals(Column.DataRoundingType.None))
                {
                    continue;
                }
                hasDateGrouping = true;
                break;
            }
            return hasDateGrouping;
        }

        /// <summary>
        /// prepare for linked groupings
        /// </summary>
        /// <param name="groupNo">current group recurisve call number</param>
        /// <param name="groups">groups to order in columns</param>
        /// <param name="validRecords">query results</param>
        /// <param name="groupItem">parent grouping</param>
        private void GroupsPrepare(int groupNo, List<Column> groups, DataView validRecords, GroupItem groupItem)
        {
            // Level 0 fills _groups[0]; each deeper level fills the Items of its parent item with
            // the distinct values of its column within the parent's records. The parent's value
            // and rounding type are passed on to ClientUtility.DataRoundingValues.
            System.Diagnostics.Debug.WriteLine(string.Format("Group No -> {0}  Item.Count -> {1}", groupNo, validRecords.Count));

            Column groupColumn = groups[groupNo];
            // get distinct values in this group
            if (groupItem == null)
            {
                Group group = _groups[0];
                group.Label = groupColumn.Label;
                group.Key = groupColumn.FieldKey;
                group.Items = ClientUtility.DataRoundingValues(groupColumn, validRecords, groupColumn.ShowMissingPeriods, null, Column.DataRoundingType.None, _periodResult);
            }
            else
            {
                groupItem.Items = ClientUtility.DataRoundingValues(groupColumn, validRecords, groupColumn.ShowMissingPeriods, groupItem.Value, groups[groupNo - 1].DataRounding, _periodResult);
            }

            // prepare query results for next group level,
            // filter on the distinct values for this group for FindRows for the next groups,
            // when grouping, the orders will be filtered on this distinct value
            // ensure the row filter is pre-ordered before group preparations
            if (groupNo + 1 < groups.Count)
            {
                // Recurses into every item with the records narrowed to that item's value, so the
                // item tree mirrors the grouping; recursion stops at the last group.
                foreach (GroupItem item in groupItem == null ? _groups[0].Items : groupItem.Items)
                {
                    GroupsPrepare(groupNo + 1, groups, FilterView(validRecords, groups[groupNo], item.Value), item);
                }
            }
        }

        private void DataRounding()
        {
            // For each rounding column, adds a DataTable column named by the column's FieldKey and
            // typed like its first field. It fills that column with the rounded value of the first
            // field for every row; grouping, filtering and crosstab labels then read the new
            // column.
            foreach (Column column in ReportQuery.Columns)
            {
                string key = column.Key;
                if (!column.DataRounding.Equals(Column.DataRoundingType.None))
                {
                    // create a new column which contains the date rounded value
                    if (_dataRounding == null) 
                    {
                        _dataRounding = new DataRounding(_periodResult); 
                    }

                    QueryResultDataTable.Columns.Add(new DataColumn(column.FieldKey, QueryResultDataTable.Columns[column.Fields[0].Key].DataType));
                    System.Diagnostics.Debug.WriteLine(string.Format("---> {0}", column.FieldKey));
                    foreach (DataRow dataRow in QueryResultDataTable.Rows)
                    {
                        dataRow[column.FieldKey] = _dataRounding.RoundValue(dataRow[column.Fields[0].Key],
                                                                            column.DataRounding);
                        System.Diagnostics.Debug.Print(string.Format("Rounding '{0}' -> '{1}'",
                                                                     dataRow[column.Fields[0].Key],
                                                                     dataRow[column.FieldKey]));
                    }
                    System.Diagnostics.Debug.WriteLine("---");
                }
            }
        }

        private static Column GroupColumnFooter(Column column, string fieldKey)
        {
            // Returns the first AXField footer of the column whose first field has the given key,
            // or null; every CrossTab kind goes through the same default branch.
            Column footerColumn = null;
            switch (column.CrossTab)
            {
                default:
                    foreach (Column c in column.FooterColumns)
                    {
                        if (c.ColumnType.Equals(ColumnType.AXField) && c.Fields[0].Key.Equals(fieldKey))
                        {
                            footerColumn = c;
                            break;
                        }
                    }
                    break;
            }
            return footerColumn;
        }

        private int OutputColumnNo(string fieldKey)
        {
            // Grid column of the first AXField output column for the field, or -1 if none matches.
            int outputColumnNo = -1;
            foreach (Column column in OutputColumns)
            {
                if (column.ColumnType.Equals(ColumnType.AXField) && column.Fields[0].Key.Equals(fieldKey))
                {
                    outputColumnNo = column.OutputColumnNo;
                    break;
                }
            }
            return outputColumnNo;
        }

        public List<int> OutputColumnNos(string fieldKey)
        {
            // All output columns whose Key matches, including every crosstab column generated from
            // a value column, since those copy its key.
            List<int> outputColumnNos = new List<int>();
            foreach (Column column in OutputColumns)
            {
                if (column.Key.Equals(fieldKey))
                {
                    outputColumnNos.Add(column.OutputColumnNo);
                }
            }
            return outputColumnNos;
        }

        public void DumpData()
        {
            // Writes the grid, list object ranges, styles and drill-down keys to a timestamped
            // tab-separated debug file, and the query result as XML. It reads _data, so it must
            // run before Data is read.
            using (TextWriter writer = new StreamWriter(string.Format(@"e:\Atlas\debug\ReportData.{0}.{1}.{2:yyyyMMddHHmmfff}.txt", ReportQuery.QueryType, _hostAppType, DateTime.Now), false))
            {
                // 2012-10-10 TTRACKER-98 #2 Spaces are inserted in the row label and column headers to make it clear to the user
                // which column has the problem.
                int rowNoLength = _data.Count.ToString().Length;
                int rowNo = 0;
                // Reads _data[0] for the column count, so the grid needs at least one row.
                int colNoLength = (_data[0].Length - 1).ToString().Length;
                int colNo = 0;

                writer.WriteLine(string.Format("---- {0} ----", "Data"));
                writer.Write(string.Format("[{0}]\t", string.Empty.PadLeft(rowNoLength, '_')));
                foreach (object cellValue in _data[0])
                {
                    writer.Write(string.Format("[{0}]\t", colNo++.ToString().PadLeft(colNoLength, '_')));
                }
                writer.WriteLine(string.Empty);
                
                foreach (object[] row in _data)
                {
                    // new row
                    writer.Write(string.Format("[{0}]\t", rowNo++.ToString().PadLeft(rowNoLength, '_')));
                    foreach (object cellValue in row)
                    {
                        writer.Write(string.Format("{0}\t", cellValue));
                    }
                    writer.WriteLine(string.Empty);
                }

                writer.WriteLine(string.Format("---- {0} ----", "LisObjects"));
                writer.WriteLine("StartRow\tEndRow\tGroupNo\tTotalText");
                foreach (ListObjectReport report in ListObjectReports)
                {
                    writer.WriteLine(string.Format("{0}\t{1}\t{2}", report.StartRow, report.EndRow, report.GroupNo, report.TotalText));
                }
                
                writer.WriteLine(string.Format("---- {0} ----", "Styles"));
                writer.WriteLine("LineNo\tStyleName\tTotalRow\t");
                foreach (Style style in Styles)
                {
                    writer.WriteLine(string.Format("{0}\t{1}\t{2}", style.LineNo, style.StyleName, style.TotalRow));
                }
                
                int ix = 0;
                writer.WriteLine(string.Format("---- {0} ----", "DrillDownCriteria.Keys"));
                writer.WriteLine("No\tKey");
                foreach (string key in DrillDownCriteria.Keys)
                {
                    writer.WriteLine(string.Format("{0}\t{1}", ix++, key));
                }
            }

            QueryResult.toXml().Save(string.Format(@"e:\Atlas\debug\QueryResult.{0}.{1}.{2:yyyyMMddHHmmfff}.xml", ReportQuery.QueryType, _hostAppType, DateTime.Now));
        }

        // 2012-06-21 moved from Atlas C# Code
        // whether to level left or right padd the reports columns
        public int ColumnDataStart
        {
            get
                {
                    // With level indent, data columns start after one column per group; otherwise
                    // they start at column 0.
                    return _levelIndent ? _groups.Count : 0;
                }
        }

        /// <summary>
        /// Output the group items of a grouping level, or the list object rows below the last grouping level
        /// </summary>
        /// <param name="groupNo">The group no.</param>
        /// <param name="recordsIn"></param>
        /// <param name="additionalFields"></param>
        /// <param name="grpItem">parent grouping</param>
        /// <returns>number of list object data rows</returns>
        private int ProcessGroup(int groupNo, DataView recordsIn, Dictionary<string, string> additionalFields, GroupItem grpItem)
        {
            // Below the last group level, or at level 0 when there are no groups, it writes one
            // list object: optional column headings, then one row per record, and records the
            // object's row span. Above that, it resets this level's totals and item count, sorts
            // the level's items and processes each one; ProcessGroupItem recurses back here for
            // the next level.
            int rowCount = 0;
            if (groupNo < _groups.Count)
            {
                _groups[groupNo].TotalRows.Clear();
                if (ReportQuery.IsCrossTab)
                {
                    foreach (Column column in OutputColumns)
                    {
                        // Crosstab running totals for this level start at zero for every parent.
                        column.CrossTabColumnTotal[groupNo] = 0;
                    }
                }
                _groupItemCount[groupNo] = 0;

                // Items come from the parent item when it has any; otherwise they come from the
                // level's list in _groups, which is the case at level 0.
                List<GroupItem> items = (grpItem != null && grpItem.Items != null) ? grpItem.Items : _groups[groupNo].Items;
                FieldOutputField groupField = OutputColumns[groupNo].Fields.FirstOrDefault();
                SortOrder sortOrder = SortOrder.Ascending;
                if (groupField != null)
                {
                    sortOrder = groupField.SortOrder;
                }
                // Descending order comes from the group column's first field; without a field the
                // order is ascending.
                items.Sort(sortOrder == SortOrder.Descending
                    ? new Comparison<GroupItem>(GroupItem.GroupItemCompareDesc)
                    : new Comparison<GroupItem>(GroupItem.GroupItemCompare));

                // An empty top level still produces one heading with a null value, so the report
                // keeps its structure.
                if (groupNo.Equals(0) && items.Count.Equals(0))
                {
                    // show the first level even when there are no group items
                    ProcessGroupItem(groupNo, new GroupItem(null), additionalFields, recordsIn);
                }
                else
                {
                    foreach (GroupItem item in items)
                    {
                        ProcessGroupItem(groupNo, item, additionalFields, recordsIn);
                    }
                }
            }
            else
            {
                // The list object starts at the headings row, so its range includes the headings.
                int startRow = CurrentRow;
                object[] row;

                // column headings
                if (_showColumnHeadings || (_hostAppType.Equals(HostAppType.Excel) && !_nude))
                {
                    row = RowNew();
                    for (int i = _dataColumn; i < OutputColumns.Count; i++)
                    {
                        switch (OutputColumns[i].ColumnType)
                        {
                            case ColumnType.AXField:
                            case ColumnType.Expression:
                            case ColumnType.CalculatedField:
                            case ColumnType.Formula:
                                row[OutputColumns[i].OutputColumnNo] = OutputColumns[i].Label;
                                break;
                        }
                    }
                    _data.Add(row);
                }

                // An empty record set still gives one "no data" row, so the list object range has
                // at least that row.
                if (recordsIn.Count.Equals(0))
                {
                    row = RowNew();
                    row[0] = "no data";
                    _data.Add(row);
                }
                else
                {
                    // Records are copied into a new table. For crosstabs, only the first row for
                    // each distinct set of plain field values is kept, so each line carries one
                    // combination and the value columns are filled by aggregation.
                    DataTable records = recordsIn.Table.Clone();
                    if (ReportQuery.IsCrossTab)
                    {
                        records = CrossTabDistinct(recordsIn);
                        foreach (Column column in OutputColumns)
                        {
                            column.CrossTabColumnTotal[groupNo] = 0;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < recordsIn.Count; i++)
                        {
                            DataRow newRow = records.NewRow();
                            foreach (DataColumn dataColumn in records.Columns)
                            {
                                newRow[dataColumn.ColumnName] = recordsIn[i][dataColumn.ColumnName];
                            }
                            records.Rows.Add(newRow);
                        }
                    }
                    // Returned to the caller, which uses it as the row span of the Excel subtotal
                    // formula.
                    rowCount = records.Rows.Count;

                    foreach (DataRow dataRow in records.Rows)
                    {
                        row = RowNew();
                        List<DataSourceFieldValue> drillDown = new List<DataSourceFieldValue>();
                        // Per-row drill-down criteria: a custom report with a RecId column uses
                        // the record id; standard and detail queries use each plain,
                        // non-aggregated, non-numeric field.
                        switch (ReportQuery.QueryType)
                        {
                            case QueryType.CustomReport:
                            case QueryType.Standard:
                            case QueryType.Detail:
                                if (ReportQuery.QueryType == QueryType.CustomReport && dataRow.Table.Columns.Contains(ReportQuery.PrimaryDataSource.RecId))
                                {
                                    drillDown.Add(new DataSourceFieldValue(ReportQuery.PrimaryDataSource.Key, "RecId", dataRow[ReportQuery.PrimaryDataSource.RecId].ToString()));
                                }
                                else
                                {
                                    for (int i = _dataColumn; i < OutputColumns.Count; i++)
                                    {
                                        if (OutputColumns[i].ColumnType.Equals(ColumnType.AXField) && OutputColumns[i].Aggregation.Equals(Aggregation.None) && !OutputColumns[i].Fields[0].isNumeric())
                                        {
                                            drillDown.AddRange(ListDataSourceFieldValue(OutputColumns[i], dataRow[OutputColumns[i].FieldKey]));
                                        }
                                    }
                                }
                                break;
                        }

                        for (int i = _dataColumn; i < OutputColumns.Count; i++)
                        {
                            Column outputColumn = OutputColumns[i];
                            if (!outputColumn.ColumnType.Equals(ColumnType.AXField))
                            {
                                continue;
                            }

                            // Plain columns, and every column of a prompted Excel report, show the
                            // record's own value; crosstab columns are filled by aggregation
                            // below.
                            if (outputColumn.CrossTab.Equals(Column.CrossTabColumnType.None) ||
                                (ReportQuery.QueryType.Equals(QueryType.Prompted) && _hostAppType.Equals(HostAppType.Excel)))
                            {
                                object cellValue = dataRow[outputColumn.FieldKey];
                                if (cellValue != null)
                                {
                                    // Rounded columns shown as a from..to range take precedence
                                    // over the host-specific formatting.
                                    if (outputColumn.FromToDateFormat && !outputColumn.DataRounding.Equals(Column.DataRoundingType.None))
                                    {
                                        row[outputColumn.OutputColumnNo] = FromToDateFormat(outputColumn, cellValue);
                                    }
                                    else if (_hostAppType.Equals(HostAppType.Excel))
                                    {
                                        Type valueType = cellValue.GetType();
                                        if (valueType.Equals(_typeFieldDateTime))
                                        {
                                            if (outputColumn.Fields.Count > 0)
                                            {
                                                // Excel gets dates as text in year/month/day
                                                // hour:minute:second form with zero padding, and
                                                // columns without fields leave the cell empty. A
                                                // DateTime field is treated as UTC and moved to
                                                // local time; a Date field only has its kind set, so
                                                // its clock value is unchanged.
                                                DateTime dateValue = outputColumn.Fields[0].Type == "DateTime"
                                                    ? DateTime.SpecifyKind((DateTime)cellValue, DateTimeKind.Utc).ToLocalTime()
                                                    : DateTime.SpecifyKind((DateTime)cellValue, DateTimeKind.Utc);
                                                row[outputColumn.OutputColumnNo] = string.Format("{0:0000}/{1:00}/{2:00} {3:00}:{4:00}:{5:00}",
                                                    dateValue.Year, dateValue.Month, dateValue.Day, dateValue.Hour, dateValue.Minute, dateValue.Second);
                                            }
                                        }
                                        else if (valueType.Equals(typeof(Time)))
                                        {
                                            row[outputColumn.OutputColumnNo] = ((Time)cellValue).ToString(System.Globalization.CultureInfo.CurrentCulture);
                                        }
                                        else
                                        {
                                            // text is prefixed so that Excel doesn't convert it
                                            row[outputColumn.OutputColumnNo] = valueType.Equals(typeof(string)) ? string.Format("'{0}", cellValue) : cellValue;
                                        }
                                    }
                                    else
                                    {
                                        object value = cellValue;
                                        if (outputColumn.Fields.Count > 0 && outputColumn.Fields[0].Type == "DateTime" && value is DateTime)
                                        {
                                            // Browser output converts DateTime fields from UTC to
                                            // local time the same way before ClientUtility formats
                                            // the value.
                                            value = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc).ToLocalTime();
                                        }
                                        row[outputColumn.OutputColumnNo] = ClientUtility.ToString(outputColumn, value);
                                    }
                                }
                                else
                                {
                                    row[outputColumn.OutputColumnNo] = string.Empty;
                                }
                            }
                            else if (outputColumn.CrossTab.Equals(Column.CrossTabColumnType.Output) || outputColumn.CrossTab.Equals(Column.CrossTabColumnType.Total))
                            {
                                if (outputColumn.CrossTab.Equals(Column.CrossTabColumnType.Total) && _hostAppType.Equals(HostAppType.Excel))
                                {
                                    // In Excel, a crosstab total cell holds a formula summing the
                                    // generated columns on the same row instead of a number.
                                    row[outputColumn.OutputColumnNo] = ExcelCrossTabTotal(outputColumn);
                                }
                                else
                                {
                                    // The drill-down key of a crosstab cell is the list object's
                                    // reference text, then _C, then the column's offset from the
                                    // first data column. It is added once per key, so later rows
                                    // of the same list object reuse the first entry.
                                    string cellReference = new Reference(ListObjectReference(groupNo - 1)) + COL_REF + (i - _dataColumn);
                                    if (outputColumn.CrossTab.Equals(Column.CrossTabColumnType.Output) && !DrillDownCriteria.ContainsKey(cellReference))
                                    {
                                        drillDown = new List<DataSourceFieldValue>();
                                        if (outputColumn.NullColumn)
                                        {
                                            // A null-label column drills down on an empty value of
                                            // the label field.
                                            drillDown.Add(new DataSourceFieldValue(outputColumn.Fields[0].DataSourceKey, ReportQuery.Columns[_iGroupByLabelKey].Fields[0].Name, string.Empty));
                                        }
                                        else
                                        {
                                            drillDown.AddRange(ListDataSourceFieldValue(ReportQuery.Columns[_iGroupByLabelKey], outputColumn.CrossTabValue));
                                        }
                                        DrillDownCriteria.Add(cellReference, drillDown);
                                    }

                                    // Output columns aggregate the matching records. Total columns
                                    // add up the Output values just computed on this row, which
                                    // works because they come after them in OutputColumns.
                                    double aggregate = CrossTabAggregate(dataRow, outputColumn, recordsIn);
                                    if (outputColumn.CrossTab.Equals(Column.CrossTabColumnType.Total))
                                    {
                                        // Totals go to the parent item when there is one,
                                        // otherwise to the column's running total for this level,
                                        // which TotalRow reads later.
                                        if (grpItem != null)
                                        {
                                            grpItem.Total[outputColumn.Fields[0].Key] += aggregate;
                                        }
                                        else
                                        {
                                            outputColumn.CrossTabColumnTotal[groupNo] += aggregate;
                                        }
                                    }

                                    if (_hostAppType.Equals(HostAppType.Excel))
                                    {
                                        // Excel receives the raw number; other hosts get text
                                        // formatted by the column.
                                        row[outputColumn.OutputColumnNo] = aggregate;
                                    }
                                    else
                                    {
                                        row[outputColumn.OutputColumnNo] = ClientUtility.ToString(outputColumn, aggregate);
                                    }
                                }
                            }
                        }
                        _data.Add(row);
                    }
                }
                // Records this list object's span, from the first heading row to the last data
                // row, with the reference of its parent item path.
                _listObjectReports.Add(new ListObjectReport(startRow, CurrentRow - 1, groupNo, ListObjectReference(groupNo - 1)));
            }
            return rowCount;
        }

        /// <summary>
        /// since this is a recursive function extract any processing of one group item
        /// from group, sub-group and crosstab logic
        /// </summary>
        /// <param name="groupNo">The group no.</param>
        /// <param name="item">The item.</param>
        /// <param name="additionalFields"></param>
        /// <param name="recordsIn"></param>
        private void ProcessGroupItem(int groupNo, GroupItem item, Dictionary<string, string> additionalFields, DataView recordsIn)
        {
            if (ReportQuery.IsCrossTab)
            {
                // A crosstab item starts with a zero total for the field of each total column, and
                // the rows below it add to these.
                item.Total = new Dictionary<string, double>();
                foreach (Column column in OutputColumns)
                {
                    if (column.CrossTabTotal && !column.Fields.Count.Equals(0))
                        item.Total[column.Fields[0].Key] = 0;
                }
            }

            Dictionary<string, string> localValues = new Dictionary<string, string>(additionalFields);
            // Narrows the parent's records to this item's value; a null value leaves them as they
            // are.
            DataView groupItemRecords = FilterView(recordsIn, OutputColumns[groupNo], item.Value);
            // 2012-csae-07-09 crosstab label contains group no
            if (groupNo.Equals(_groupingCrosstabLabelChange))
            {
                // At the level named by _groupingCrosstabLabelChange, the label columns take this
                // item's own labels. They are walked label by label and value column by value
                // column, in the order CrosstabPrepare created them. AllValues must yield no more
                // labels than there are generated columns.
                int i = 0;
                foreach (object val in ClientUtility.AllValues(item.Value, ReportQuery.Columns[_iGroupByLabelKey], ReportQuery.Columns[_groupingCrosstabLabelChange].DataRounding, _periodResult))
                {
                    foreach (Column col in CrosstabValueColumns)
                    {
                        CrosstabLabelColumns[i].CrossTabValue = val;
                        CrosstabLabelColumns[i].Label = CrosstabColumnLabel(val, col);
                        i++;
                    }
                }
            }
            // An item with no records is skipped unless its column shows missing periods or it is
            // at level 0.
            if (!groupItemRecords.Count.Equals(0) || OutputColumns[groupNo].ShowMissingPeriods || groupNo.Equals(0))
            {
                // add drilldown for each drilldown column into Dictionary<List<DataSourceFieldValue>>
                _groupItemCount[groupNo]++;
                if (!ReportQuery.QueryType.Equals(QueryType.CustomReport))
                {
                    int[] indices = ListObjectReference(groupNo);
                    Reference reference = new Reference(indices);
                    // Custom reports add no item entries; for other queries the key stays unique
                    // because it includes every parent position.
                    DrillDownCriteria.Add(reference.ToString(), ListDataSourceFieldValue(OutputColumns[groupNo], item.Value));
                }

                // add group item heading
                PreHeader(groupNo);
                object[] heading = RowNew();
                // The first matching record, if any, supplies the values of header columns that
                // show other fields.
                heading[OutputColumns[groupNo].OutputColumnNo] = GroupLabel(OutputColumns[groupNo], groupItemRecords.Count.Equals(0) ? null : groupItemRecords[0], item);
                PostHeader(groupNo);
                // The style is recorded at CurrentRow right before the heading is appended, so it
                // points at the heading's row.
                if (OutputColumns[groupNo].Attributes.ContainsKey(ColumnAttributes.ParaStyleName) &&
                    !OutputColumns[groupNo].Attributes[ColumnAttributes.ParaStyleName].Length.Equals(0) &&
                    ReportStyles.CurrentStyles.Contains(OutputColumns[groupNo].Attributes[ColumnAttributes.ParaStyleName]))
                {
                    _styles.Add(new Style(CurrentRow, OutputColumns[groupNo].Attributes[ColumnAttributes.ParaStyleName]));
                }
                else if (groupNo < ReportStyles.Heading.Count && ReportStyles.Heading[groupNo].Present)
                    _styles.Add(new Style(CurrentRow, ReportStyles.Heading[groupNo].Name));

                _data.Add(heading);

                Dictionary<string, string> childLocalValues = new Dictionary<string, string>(localValues);
                // Processes the child level on the narrowed records with this item as parent;
                // rowCount is that level's data row count.
                int rowCount = ProcessGroup(groupNo + 1, groupItemRecords, childLocalValues, item);

                // add total row
                PreFooter(groupNo);
                // The total row goes between the footer breaks only when the group column asks for
                // a total.
                if (OutputColumns[groupNo].ShowTotal)
                {
                    TotalRow(groupNo, item, groupItemRecords, OutputColumns[groupNo], rowCount);
                }
                PostFooter(groupNo);
            }
        }

        /// <summary>
        /// Construct a rowfilter based on the tags in the grouping column
        /// </summary>
        /// <param name="view"></param>
        /// <param name="column"></param>
        /// <param name="fieldValue"></param>
        /// <returns></returns>
        private DataView FilterView(DataView view, Column column, object fieldValue)
        {
            DataView result;
            // Returns a new view over QueryResultDataTable. Its row filter is the parent's filter
            // joined by AND to an equality test on the column's FieldKey, and its sort extends the
            // parent's sort. Strings are quoted with doubled apostrophes, so it's gives [Note]=
            // 'it''s'. Dates use an invariant #MM/dd/yyyy HH:mm:ss.fffffff# literal and numbers
            // use invariant formatting. default(DateTime), DBNull and any other type become an is
            // null test.
            if (fieldValue == null)
            {
                result = view;
            }
            else
            {
                string valueString;
                switch (fieldValue.GetType().ToString())
                {
                    case "System.String":
                        string value = fieldValue.ToString();
                        value = value.Replace("'", "''");   // protect for ' within string
                        valueString = string.Format("= '{0}'", value);
                        break;
                    case "System.DateTime":
                        if (fieldValue.Equals(new DateTime()))
                            valueString = "is null";
                        else
                        {
                            valueString = string.Format(System.Globalization.CultureInfo.InvariantCulture, "= #{0:MM/dd/yyyy HH:mm:ss.fffffff}#", fieldValue); 
                        }
                        break;
                    case "System.Double":
                    case "System.Int32":
                    case "System.Int64":
                        valueString = string.Format(System.Globalization.CultureInfo.InvariantCulture, "= {0}", fieldValue);
                        break;
                    default : // "System.DBNull"
                        valueString = " is null";
                        break;
                }

                string fieldRefencee = column.FieldKey;
                // A ']' in the field key is escaped for the row filter expression; the sort below
                // uses the key as it stands.
                string fieldRef = fieldRefencee.Replace("]", "\\]");

                result = new DataView(QueryResultDataTable, view.RowFilter + (view.RowFilter.Length.Equals(0) ? string.Empty : " and ") + '[' + fieldRef + ']' + valueString, string.Empty, DataViewRowState.CurrentRows);
                // A column with a sort order is appended after the parent's sort keys, so earlier
                // levels still sort first.
                if (!column.SortOrder.Equals(SortOrder.NoSort))
                {
                    // 21012-08-06 TTRACKER-94 If the DataRounding column has a sort order set to anything
                    // but NoSort then the prior column may be sorted in descending order and because this
                    // column also required sorting it was being added to the end of the rowFilter.
                    // The fix is to insert the current rowFilter at the start of the new rowFilter 
                    result.Sort = view.Sort + (view.Sort.Length.Equals(0) ? string.Empty : ",") + fieldRefencee + (column.SortOrder.Equals(SortOrder.Ascending) ? string.Empty : " Desc");
                }
            }
            return result;
        }

        private void DumpTable(DataTable QueryResultDataTable)
        {
            // Writes every cell of the given table to the debug output, row by row, separated by a
            // comma and a tab.
            System.Diagnostics.Debug.WriteLine(string.Empty);
            for (int x = 0; x < QueryResultDataTable.Rows.Count; x++)
            {
                for (int y = 0; y < QueryResultDataTable.Columns.Count; y++)
                {
                    System.Diagnostics.Debug.Write(QueryResultDataTable.Rows[x][y] + ",\t");
                }
                System.Diagnostics.Debug.WriteLine(string.Empty);
            }
            System.Diagnostics.Debug.WriteLine(string.Empty);
        }

        /// <summary>
        /// get a DataSourceFieldValue list for a column value
        /// </summary>
        /// <param name="column"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private List<DataSourceFieldValue> ListDataSourceFieldValue(Column column, object value)
        {
            DataRounding rounding = _dataRounding;
            if (rounding == null)
            {
                _dataRounding = new DataRounding(_periodResult);
            }
            // Wraps the single drill-down criterion for the column value in a list.
            return new List<DataSourceFieldValue> { GenerateDataSourceFieldValue(value, column, rounding) };
        }

        public static DataSourceFieldValue GenerateDataSourceFieldValue(object value, Column column, DataRounding rounding)
        {
            // Builds the drill-down criterion for a value of the column's first field, and null or
            // DBNull gives an empty value. Without rounding, dates become short date text; an
            // unparsable string becomes default(DateTime) and an int is read as ticks. Other
            // values use ToString. With rounding, the value becomes a range up to just before the
            // next rounded value. For dates the end is that next value minus one millisecond, both
            // printed with the d format, so the range covers the whole period.
            string fieldValue = string.Empty;
            string fieldType = column.Fields[0].Type;
            if (value != null && value != DBNull.Value)
            {
                if (column.DataRounding.Equals(Column.DataRoundingType.None))
                {
                    switch (fieldType)
                    {
                        case "Date":
                        case "System.DateTime":
                            DateTime newValue;
                            if (value is string)
                            {
                                if (!DateTime.TryParse(value as string, out newValue))
                                {
                                    newValue = new DateTime();
                                }
                            }
                            else
                            {
                                newValue = (value is int) ? new DateTime((int)value) : (DateTime)value;
                            }
                            fieldValue = newValue.ToShortDateString();
                            break;
                        default:
                            fieldValue = value.ToString();
                            break;
                    }
                }
                else
                {
                    switch (fieldType)
                    {
                        case "Date":
                        case "System.DateTime":
                            DateTime newValue = (value is string) ? DateTime.Parse(value as string) : ((value is int) ? new DateTime((int)value) : (DateTime)value);
                            fieldValue = string.Format("{0:d}..{1:d}", newValue, ((DateTime)rounding.NextValue(newValue, column.DataRounding)).AddMilliseconds(-1));
                            break;
                        default:
                            fieldValue = string.Format("{0}..{1}", value, rounding.NextValue(value, column.DataRounding));
                            break;
                    }
                }
            }

            return new DataSourceFieldValue(column.Fields[0].DataSourceKey, column.Fields[0].Name, fieldValue);
        }

        #endregion

        # region Private Methods

        private int[] ListObjectReference(int groupNo)
        {
            int[] groupIndex;
            // Position path of the current item at levels 0 to groupNo, taken from
            // _groupItemCount; the third item under the second top item gives {2, 3}. Without
            // groups the path is {1}, which also covers ProcessGroup's call with groupNo - 1 = -1.
            if (_groups.Count.Equals(0))
            {
                groupIndex = new[] {1};
            }
            else
            {
                groupIndex = new int[groupNo + 1];
                for (int i = 0; i <= groupNo; i++)
                {
                    groupIndex[i] = _groupItemCount[i];
                }
            }
            return groupIndex;
        }

        /// <summary>
        /// Get output heading for a crosstabs group output column
        /// </summary>
        /// <param name="item"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        private string CrosstabColumnLabel(object item, Column column)
        {
            string headingText;
            // The heading of a generated crosstab column is the label value formatted by the label
            // column, or as a from..to range when that is set, and N/A when empty. The value
            // column's label is appended when there are several value columns. In Excel an
            // apostrophe is put in front, for example 'East - Qty.
            if (ReportQuery.Columns[_iGroupByLabelKey].FromToDateFormat)
            {
                headingText = FromToDateFormat(ReportQuery.Columns[_iGroupByLabelKey], item);
            }
            else
            {
                headingText = ClientUtility.ToString(ReportQuery.Columns[_iGroupByLabelKey], item);
            }

            if (headingText.Equals(string.Empty))
            {
                headingText = _nullLabel;
            }

            if (CrosstabValueColumns.Count > 1)
            {
                headingText = string.Format("{0}{1} - {2}", LabelPrefix(), headingText, column.Label);
            }
            else
            {
                headingText = string.Format("{0}{1}", LabelPrefix(), headingText);
            }

            return headingText;
        }

        private string LabelPrefix()
        {
            string result = string.Empty;

            // Excel gets a leading apostrophe so the label is kept as text; other hosts get no
            // prefix.
            switch (_hostAppType)
            {
                case HostAppType.Excel:
                    result = "'";
                    break;
                default:
                    break;
            }
            return result;
        }

        private string GroupLabel(Column column, DataRowView dataRow, GroupItem item)
        {
            // Builds the heading text of a group item from its header columns. Browser output ends
            // each part with a space and drops the final character. Excel output is a formula: it
            // opens with =", each part ends with "&char(32)&", and cutting 11 characters leaves
            // only that closing quote, so parts A and B give ="A"&char(32)&"B".
            string tmplSpace = "{0} ";
            int cutLength = 1;
            StringBuilder groupLabel = new StringBuilder();

            switch (_hostAppType)
            {
                case HostAppType.Excel:
                    groupLabel.Append("=\"");
                    tmplSpace = "{0}\"&char(32)&\"";
                    cutLength = 11;
                    break;
                default:
                    break;
            }

            // Numbered headings get the item's position path in Excel, for example 1.2. followed
            // by two spaces, and the auto-numbering field code in the browser.
            if (column.HeadingNumbering)
            {
                switch (_hostAppType)
                {
                    case HostAppType.Excel:
                        int[] indices = ListObjectReference(column.Order);
                        for (int x = 0; x < indices.Length; x++)
                        {
                            groupLabel.Append(indices[x] + ".");
                        }
                        groupLabel.Append("  ");
                        break;
                    case HostAppType.Browser:
                        groupLabel.Append(FIELDCODE_AUTONUMLGL + "  ");
                        break;
                    default:
                        break;
                }
            }

            foreach (Column headerColumn in column.HeaderColumns)
            {
                // A header column on the group's own field shows the item's value, as a range when
                // the group rounds dates and the header asks for it. That value is stored as the
                // item's label, which TotalRow uses for the total text. Other header columns read
                // from the first matching record, when there is one.
                if (column.ColumnType.Equals(ColumnType.AXField) && headerColumn.ColumnType.Equals(ColumnType.AXField) && column.Fields[0].Key.Equals(headerColumn.Fields[0].Key))
                {
                    if (!column.DataRounding.Equals(Column.DataRoundingType.None) && headerColumn.FromToDateFormat)
                    {
                        item.Label = FromToDateFormat(column, item.Value);
                    }
                    else
                    {
                        item.Label = ClientUtility.ToString(headerColumn.FormatString, item.Value);
                    }

                    groupLabel.Append(string.Format(tmplSpace, _hostAppType.Equals(HostAppType.Excel) ? XLString.XLLabel(item.Label) : item.Label));
                }
                else
                {
                    if (dataRow != null)
                    {
                        string dataValue = dataRow[headerColumn.OutputColumnNo] == null ? string.Empty : ClientUtility.ToString(headerColumn, dataRow[headerColumn.FieldKey]);
                        groupLabel.Append(string.Format(tmplSpace, _hostAppType.Equals(HostAppType.Excel) ? XLString.XLLabel(dataValue) : dataValue));
                    }
                }
            }

            return groupLabel.ToString().Substring(0, groupLabel.ToString().Length - cutLength);
        }

        private string FromToDateFormat(Column column, object value)
        {
            // Formats a rounded value as start..end, where end is the next rounded value minus one
            // day and both are formatted by the column; NextValue must return a DateTime for the
            // cast to hold.
            string[] range = new string[] { string.Empty, "..", string.Empty };

            DataRounding rounding = new DataRounding(_periodResult);
            range[0] = ClientUtility.ToString(column, value);
            range[2] = ClientUtility.ToString(column, ((DateTime)rounding.NextValue(value, column.DataRounding)).AddDays(-1));
            return string.Concat(range);
        }

        private DataTable CrossTabDistinct(DataView records)
        {
            // Keeps only the first record for each combination of plain field values, using those
            // values joined with dots as the key and leaving calculated fields out. A record whose
            // key has no parts at all is not kept.
            DataTable cleansedRecords = records.Table.Clone();
            List<string> recordKeys = new List<string>();

            for (int i = 0; i < records.Count; i++)
            {
                StringBuilder record = new StringBuilder();
                foreach (Column column in _fieldDataColumns)
                {
                    if (!column.ColumnType.Equals(ColumnType.CalculatedField))
                        record.Append(records[i][column.FieldKey] + ".");
                }

                if (!record.Length.Equals(0) && !recordKeys.Contains(record.ToString()))
                {
                    DataRow dataRow = cleansedRecords.NewRow();
                    foreach (DataColumn dataColumn in cleansedRecords.Columns)
                    {
                        dataRow[dataColumn.ColumnName] = records[i][dataColumn.ColumnName];
                    }
                    cleansedRecords.Rows.Add(dataRow);
                    recordKeys.Add(record.ToString());
                }
            }
            return cleansedRecords;
        }

        private string ExcelCrossTabTotal(Column column)
        {
            // Formulas are cached by field key, so every total column of the same field reuses the
            // first one built.
            if (!_excelCrossTabTotalFormulas.ContainsKey(column.Fields[0].Key))
            {
                _excelCrossTabTotalFormulas.Add(column.Fields[0].Key, ExcelCrossTabTotalFormula(column));
            }
            return _excelCrossTabTotalFormulas[column.Fields[0].Key];
        }

        private string ExcelCrossTabTotalFormula(Column totalColumn)
        {
            // Sums the generated columns of the same field on the current row with R1C1 relative
            // references; with outputs at Order 3 and 4 and the total at 5, the formula is
            // =RC[-2]+RC[-1]. The trailing plus is cut off at the end.
            StringBuilder formula = new StringBuilder("=");

            foreach (Column column in OutputColumns)
            {
                if (column.CrossTab.Equals(Column.CrossTabColumnType.Output) && column.Fields[0].Key.Equals(totalColumn.Fields[0].Key))
                {
                    formula.Append(string.Format("RC[{0}]+", column.Order - totalColumn.Order));
                }
            }
            return formula.ToString().Substring(0, formula.ToString().Length - 1);
        }

        private void PreHeader(int groupNo)
        {
            // Breaks before a heading are skipped while nothing has been written, so the report
            // does not open with a page break or blank line.
            if (!CurrentRow.Equals(0))
            {
                switch (OutputColumns[groupNo].HeaderPageBreak)
                {
                    case Column.BreakPosition.Before:
                    case Column.BreakPosition.Both:
                        _pageBreaks.Add(CurrentRow);
                        break;
                }
                switch (OutputColumns[groupNo].HeaderLineBreak)
                {
                    case Column.BreakPosition.Before:
                    case Column.BreakPosition.Both:
                        _data.Add(RowNew());
                        break;
                }
            }
        }

        private void PostHeader(int groupNo)
        {
            // Page break and blank line after a heading, according to the group column's header
            // break settings.
            switch (OutputColumns[groupNo].HeaderPageBreak)
            {
                case Column.BreakPosition.After:
                case Column.BreakPosition.Both:
                    _pageBreaks.Add(CurrentRow);
                    break;
            }
            switch (OutputColumns[groupNo].HeaderLineBreak)
            {
                case Column.BreakPosition.After:
                case Column.BreakPosition.Both:
                    _data.Add(RowNew());
                    break;
            }
        }

        private void PreFooter(int groupNo)
        {
            // Page break and blank line before a group's total, according to its footer break
            // settings.
            switch (OutputColumns[groupNo].FooterPageBreak)
            {
                case Column.BreakPosition.Before:
                case Column.BreakPosition.Both:
                    _pageBreaks.Add(CurrentRow);
                    break;
            }
            switch (OutputColumns[groupNo].FooterLineBreak)
            {
                case Column.BreakPosition.Before:
                case Column.BreakPosition.Both:
                    _data.Add(RowNew());
                    break;
            }
        }

        private void PostFooter(int groupNo)
        {
            // Page break and blank line after a group's total, according to its footer break
            // settings.
            switch (OutputColumns[groupNo].FooterPageBreak)
            {
                case Column.BreakPosition.After:
                case Column.BreakPosition.Both:
                    _pageBreaks.Add(CurrentRow);
                    break;
            }
            switch (OutputColumns[groupNo].FooterLineBreak)
            {
                case Column.BreakPosition.After:
                case Column.BreakPosition.Both:
                    _data.Add(RowNew());
                    break;
            }
        }

        private double CrossTabAggregate(DataRow dataRow, Column column, DataView records)
        {
            // An Output cell sums the value field, ignoring nulls, over the records that have this
            // column's label value and the same plain field values as the row, and keeps the sum
            // on the column. A Total cell adds up the stored sums of the Output columns with the
            // same field, so it must be computed after them on the same row.
            switch (column.CrossTab)
            {
                case Column.CrossTabColumnType.Output:
                    DataView groupView = CrossTabAggregateFilter(0, dataRow, column, FilterView(records, ReportQuery.Columns[_iGroupByLabelKey], column.CrossTabValue));
                    List<double> values = new List<double>();
                    for (int i = 0; i < groupView.Count; i++)
                    {
                        if (groupView[i][column.FieldKey] != null && groupView[i][column.FieldKey] != DBNull.Value)
                        {
                            values.Add(Convert.ToDouble(groupView[i][column.FieldKey]));
                        }
                    }
                    double accumulated = 0;
                    if (values.Count > 0)
                        accumulated = values.Sum();
                    column.AggregateValue = accumulated;

                    break;
                case Column.CrossTabColumnType.Total:
                    column.AggregateValue = 0;
                    foreach (Column col in OutputColumns)
                    {
                        if (col.CrossTab.Equals(Column.CrossTabColumnType.Output) && col.Fields[0].Key.Equals(column.Fields[0].Key))
                        {
                            column.AggregateValue += col.AggregateValue;
                        }
                    }
                    break;
            }
            return column.AggregateValue;
        }

        private DataView CrossTabAggregateFilter(int columnNo, DataRow record, Column column, DataView recordsIn)
        {
            // Narrows the records by the row's value in every plain AXField output column.
            DataView result = recordsIn;
            foreach (Column outputColumn in OutputColumns)
            {
                if (outputColumn.CrossTab.Equals(Column.CrossTabColumnType.None) && outputColumn.ColumnType.Equals(ColumnType.AXField))
                {
                    result = FilterView(result, outputColumn, record[outputColumn.FieldKey]);
                }
            }

            return result;
        }

        private void TotalRow(int groupNo, GroupItem item, DataView itemRecords, Column column, int outputRows)
        {
            // Writes one total row for a group item, or the grand total when column is null.
            object[] totalRow = RowNew();

            bool isCurrentItemFinal = column == null;
            bool addEmptyRow = false;
            string totalLabel = string.Format("{0} Total", item == null ? string.Empty : item.Label).Trim();

            // This add named references for "crosstab styles"
            if (!_nude && _hostAppType.Equals(HostAppType.Excel) && !(Groups != 0 && ((groupNo + 1 != Groups) || isCurrentItemFinal)))
            {
                _listObjectTotalRows++;
                if (!_groups.Count.Equals(0))
                {
                    _groups[groupNo].TotalRows.Add(new TotalRow(TotalType.ListObject, _data.Count, ListObjectReference(groupNo)));
                }
                // add total text to final List Object Report record
                _listObjectReports[_listObjectReports.Count - 1].TotalText = totalLabel;
                
                // add the crosstabs labels to the last list object total - for future Excel style creation
                if (!_groupingCrosstabLabelChange.Equals(-1))
                {
                    // When crosstab labels change per group item, the current column labels are
                    // saved with this total, so later structured references use the labels in
                    // force for it.
                    _groups[groupNo].TotalRows[_groups[groupNo].TotalRows.Count-1].ColumnLabels = new Dictionary<Column, string>();
                     foreach (Column crosstabLabelColumn in CrosstabLabelColumns)
                     {
                         _groups[groupNo].TotalRows[_groups[groupNo].TotalRows.Count - 1].ColumnLabels.Add(crosstabLabelColumn, crosstabLabelColumn.Label);
                     }
                }
            }
            else
            {
                totalRow[OutputColumns[groupNo].OutputColumnNo] = totalLabel;

                // Columns without aggregation only get their total label attribute; aggregated
                // columns collect values according to their crosstab kind.
                foreach (Column outputColumn in OutputColumns)
                {
                    if (outputColumn.Aggregation.Equals(Aggregation.None))
                    {
                        // 2012-07-02 Added test for TotalLabel
                        if (outputColumn.Attributes.ContainsKey(ColumnAttributes.TotalLabel))
                        {
                            totalRow[OutputColumns[outputColumn.Order].OutputColumnNo] = outputColumn.Attributes[ColumnAttributes.TotalLabel];
                        }
                    }
                    else
                    {
                        List<double> values = new List<double>();

                        switch (outputColumn.CrossTab)
                        {
                            case Column.CrossTabColumnType.None:
                                if (outputColumn.Aggregation.Equals(Aggregation.Count))
                                {
                                    for (int i = 0; i < itemRecords.Count; i++)
                                    {
                                        values.Add(i);
                                    }
                                }
                                else
                                {
                                    if (!outputColumn.ColumnType.Equals(ColumnType.CalculatedField))
                                    {
                                        for (int i = 0; i < itemRecords.Count; i++)
                                        {
                                            if (itemRecords[i][outputColumn.FieldKey] != DBNull.Value)
                                                values.Add(Convert.ToDouble(itemRecords[i][outputColumn.FieldKey]));
                                        }
                                    }
                                }
                                break;

                            // A Total column takes the item's own total when it has no child
                            // items, otherwise the sum of its children's totals, and adds it to
                            // this level's running total. The grand total, with a null item, reads
                            // that running total and passes it up to groupNo - 1, the -1 slot for
                            // level 0.
                            case Column.CrossTabColumnType.Total:
                                if (item != null)
                                {
                                    if (item.Items == null)
                                    {
                                        values.Add(item.Total[outputColumn.Fields[0].Key]);
                                        outputColumn.CrossTabColumnTotal[groupNo] += item.Total[outputColumn.Fields[0].Key];
                                    }
                                    else
                                    {
                                        values.Add(item.ItemsTotal(outputColumn.Fields[0].Key));
                                        outputColumn.CrossTabColumnTotal[groupNo] += item.ItemsTotal(outputColumn.Fields[0].Key);
                                    }
                                }
                                else
                                {
                                    values.Add(outputColumn.CrossTabColumnTotal[groupNo]);
                                    outputColumn.CrossTabColumnTotal[groupNo - 1] += outputColumn.CrossTabColumnTotal[groupNo];
                                }
                                break;

                            // An Output column totals the records whose label value equals the
                            // column's label, or whose label is null for the null column.
                            case Column.CrossTabColumnType.Output:
                                if (outputColumn.NullColumn)
                                {
                                    for (int i = 0; i < itemRecords.Count; i++)
                                    {
                                        // null value is null, empty is empty string
                                        if (itemRecords[i][ReportQuery.Columns[_iGroupByLabelKey].FieldKey] == null && itemRecords[i][outputColumn.FieldKey] != DBNull.Value)
                                        {
                                            values.Add(Convert.ToDouble(itemRecords[i][outputColumn.FieldKey]));
                                        }
                                    }
                                }
                                else
                                {
                                    for (int i = 0; i < itemRecords.Count; i++)
                                    {
                                        int d =
                                            ((IComparable)itemRecords[i][ReportQuery.Columns[_iGroupByLabelKey].FieldKey]).CompareTo(outputColumn.CrossTabValue);
                                        if (d.Equals(0) && itemRecords[i][outputColumn.FieldKey] != DBNull.Value)
                                        {
                                            values.Add(Convert.ToDouble(itemRecords[i][outputColumn.FieldKey]));
                                        }
                                    }
                                }
                                break;

                        }

                        switch (_hostAppType)
                        {
                            case HostAppType.Excel:
                                // Excel gets a formula instead of a computed value; when the
                                // formula starts with the marker, its position is recorded in
                                // Formulas. Every non-final Excel total is followed by a blank
                                // row.
                                string aggregateTotalExcel = ExcelAggregate(groupNo, outputColumn, outputRows, isCurrentItemFinal);
                                totalRow[OutputColumns[outputColumn.Order].OutputColumnNo] = aggregateTotalExcel;
                                if (aggregateTotalExcel.StartsWith(ATLAS_FORMULA))
                                {
                                    _formulas.Add(new Formula(CurrentRow, OutputColumns[outputColumn.Order].OutputColumnNo));
                                }

                                addEmptyRow = !isCurrentItemFinal;
                                break;
                            default:
                                totalRow[OutputColumns[outputColumn.Order].OutputColumnNo] = ClientUtility.ToString(outputColumn, ClientUtility.Aggregate(outputColumn.Aggregation, values));
                                break;
                        }
                    }
                }

                // Total styles apply to every total except a non-final one at the innermost level.
                if (!Groups.Equals(0) && (groupNo + 1 != Groups || (isCurrentItemFinal)))
                {
                    string changeStyleName = string.Empty;

                    if (OutputColumns[groupNo].Attributes.ContainsKey(ColumnAttributes.ParaTotalStyleName) && 
                        !OutputColumns[groupNo].Attributes[ColumnAttributes.ParaTotalStyleName].Length.Equals(0)
                        && ReportStyles.CurrentStyles.Contains(OutputColumns[groupNo].Attributes[ColumnAttributes.ParaTotalStyleName]))
                    {
                        changeStyleName = OutputColumns[groupNo].Attributes[ColumnAttributes.ParaTotalStyleName];
                    }
                    else if (ReportStyles.Total.Present)
                        changeStyleName = ReportStyles.Total.Name;

                    if (!changeStyleName.Length.Equals(0))
                    {
                        _styles.Add(new Style(CurrentRow, changeStyleName, true));
                    }
                }
                // add the singular parent summary row
                if (!_groups.Count.Equals(0))
                {
                    // Records this row as a Formula total so the level above can sum it by
                    // relative row reference; the reference is the item path at level 0.
                    _groups[groupNo].TotalRows.Add(new TotalRow(TotalType.Formula, _data.Count, ListObjectReference(0)));
                }

                // Outside Excel, an innermost-level total is counted into the list object it
                // follows by extending that object's end row.
                if (!_hostAppType.Equals(HostAppType.Excel) && !(Groups != 0 && (groupNo + 1 != Groups || isCurrentItemFinal))) // normal update
                {
                    _listObjectReports[_listObjectReports.Count - 1].EndRow += 1; // add the current total row in
                }
            }
            // The row is appended in both branches; in the Excel list object case it stays empty.
            _data.Add(totalRow);
            if (addEmptyRow)
            {
                _data.Add(RowNew());
            }
        }

        private string ExcelAggregate(int groupNo, Column column, int rowCount, bool final)
        {
            // Builds the Excel total formula for a column. At the innermost level, or without
            // groups, it sums the rows directly above: 3 data rows give =Sum(r[-1]c:r[-3]c), and 0
            // rows give r[-1]c:r[-1]c. Higher levels and the grand total sum the total rows
            // recorded for the level below, using relative references for Formula rows and table
            // totals references for ListObject rows.
            StringBuilder formula = new StringBuilder();

            // attend to any conditional null or empty display
            List<TotalRow> groupTotalRows = new List<TotalRow>();
            if (!_groups.Count.Equals(0))
            {
                // The grand total reads level 0's totals; other levels read the level below them.
                if (final)
                {
                    groupTotalRows = _groups[0].TotalRows;
                }
                else if (_groups.Count > groupNo + 1)
                {
                    groupTotalRows = _groups[groupNo + 1].TotalRows;
                }
            }

            // A formula that refers to a table totals row starts with the marker instead of '='.
            if (HasListObjectReferences(groupTotalRows))
            {
                formula.Append(ATLAS_FORMULA);
            }
            else
            {
                formula.Append("=");
            }

            // Only Average, Count and Sum map to a function name; other aggregations add no name.
            switch (column.Aggregation)
            {
                case Aggregation.Average:
                    formula.Append("Average");
                    break;
                case Aggregation.Count:
                    formula.Append("Count");
                    break;
                case Aggregation.Sum:
                    formula.Append("Sum");
                    break;
            }
            formula.Append("(");

            if (groupNo + 1 >= _groups.Count && (!final || _groups.Count.Equals(0) ||
                _groups[0].TotalRows.Count.Equals(0)))
            {
                formula.Append(string.Format("r[-1]c:r[-{0}]c)",(rowCount.Equals(0) ? 1 : rowCount)));
            }
            else
            {
                // With no recorded totals below, there is no formula and the result is an empty
                // string.
                if (groupTotalRows.Count.Equals(0))
                {
                    formula = new StringBuilder();
                }
                else
                {
                    StringBuilder sumRanges = new StringBuilder();
                    foreach (TotalRow row in groupTotalRows)
                    {
                        switch (row.TotalType)
                        {
                            case TotalType.Formula:
                                // A Formula row's LineNo is the _data index it was written at, and
                                // _data.Count is the index this total row will get, so the
                                // difference is the distance up; 10 and 25 give r[-15]c.
                                sumRanges.Append(string.Format("r[-{0}]c{1}", _data.Count - row.LineNo, ApplicationInternational[Locale.xlListSeparator]));
                                break;
                            case TotalType.ListObject:
                                // A ListObject row becomes AtlasReport_(n)_Table plus the row's
                                // reference, followed by [[#Totals],[label]] with the list
                                // separator. The label is the one saved with that total for this
                                // column, when there is one.
                                sumRanges.Append(string.Format("{0}{1}{2}{3}[[#Totals]{4}[{5}]]{4}",
                                    ATLAS_REPORT_PREFIX,
                                    ATLAS_REPORT_PLACEHOLDER,
                                    ATLAS_TABLE,
                                    row.Reference,
                                    ApplicationInternational[Locale.xlListSeparator],
                                    (row.ColumnLabels != null && row.ColumnLabels.ContainsKey(column)
                                         ? row.ColumnLabels[column]
                                         : column.Label)));
                                _listObjectCellReference = true;
                                break;
                        }
                    }

                    // Drops the last separator, which is a single character for the seeded comma.
                    formula.Append(string.Format("{0})",sumRanges.ToString().Substring(0, sumRanges.ToString().Length - 1)));
                }
            }

            return (formula.ToString().Length < MaxFormulaLength) ? formula.ToString() : string.Empty;
        }

        public bool HasListObjectReferences()
        {
            // True if any level recorded an Excel table totals row.
            bool result = false;
            foreach (Group group in _groups)
            {
                if (HasListObjectReferences(group.TotalRows))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        private static bool HasListObjectReferences(List<TotalRow> totalRows)
        {
            bool result = false;
            foreach (TotalRow totalRow in totalRows)
            {
                if (totalRow.TotalType.Equals(TotalType.ListObject))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        private object[] RowNew()
        {
            // Every new row has the current row width, with each cell an empty string so that
            // unset cells print as blanks.
            object[] row = new object[RowLength()];
            for (int i = 0; i < row.Length; i++)
            {
                row[i] = string.Empty;
            }

            return row;
        }

        /// <summary>
        /// Row length depends if level indentation selected or not
        /// </summary>
        /// <returns></returns>
        private int RowLength()
        {
            // With two groups and six output columns, a row is 6 cells wide with level indent and
            // 4 without.
            return _levelIndent ? OutputColumns.Count : OutputColumns.Count - _dataColumn;
        }

        /// <summary>
        /// Query attributes for report formatting
        /// </summary>
        private void ExtractReportProperties()
        {
            // Transpose, CSI mode and level indent come from the query attributes as booleans and
            // default to false; bool.Parse throws on any other text.
            _transpose = ReportQuery.Attributes.ContainsKey(AtlasQueryAttributeName.TransposeSelected)
                ? bool.Parse(ReportQuery.Attributes[AtlasQueryAttributeName.TransposeSelected]) : false;

            _showColumnHeadings = ReportQuery.ColumnHeadings;

            _nude = ReportQuery.Attributes.ContainsKey(AtlasQueryAttributeName.CSIMode)
                ? bool.Parse(ReportQuery.Attributes[AtlasQueryAttributeName.CSIMode]) : false;

            _levelIndent = ReportQuery.Attributes.ContainsKey(AtlasQueryAttributeName.LevelIndent)
                ? bool.Parse(ReportQuery.Attributes[AtlasQueryAttributeName.LevelIndent]) : false;
        }

        private int CurrentRow
        {
            get
            {
                // Row number in the rendered sheet: rows in _data plus Excel table total rows that
                // have no entry in _data. Styles, page breaks and formulas are recorded in this
                // numbering.
                return _data.Count + _listObjectTotalRows;
            }
        }
        #endregion

        #region Public properties

        public object[,] Data
        {
            get
            {
                // Copies the rows into a rectangular array of the current row width, then drops
                // _data. After this, any member that reads _data fails, including Data itself,
                // Rows, OutputObjects, DataToString and Paragraph, so read it last.
                int columns = RowLength();
                object[,] result = new object[_data.Count, columns];
                for (int i = 0; i < _data.Count; i++)
                {
                    for (int j = 0; j < columns; j++)
                    {
                        result[i, j] = _data[i][j];
                    }
                }

                // 2012-08-20 TTRACKER-99 #3 the srcData memory is never released to the GL due to a memory block memory allocation leak
                _data = null;

                return result;
            }
        }

        public IEnumerable OutputObjects()
        {
            List<OutputObject> outputObjects = new List<OutputObject>();
            int style = 0;
            int listObject = 0;
            int pageBreak = 0;
            // Walks the rows in order. A row with the next recorded style becomes a paragraph or
            // group total, the first row of the next list object becomes that list object and
            // skips to its end row, and any other row is a blank line. Style, list object and page
            // break entries hold their index into Styles, ListObjectReports or PageBreaks, and
            // each list is consumed in ascending row order.
            for (int lineno = 0; lineno < _data.Count; lineno++)
            {
                if (style < _styles.Count && _styles[style].LineNo.Equals(lineno))
                {
                    if (_styles[style].TotalRow)
                    {
                        outputObjects.Add(new OutputObject(OutputObject.OutputObjectType.GroupTotal, style++));
                    }
                    else
                    {
                        outputObjects.Add(new OutputObject(OutputObject.OutputObjectType.Paragraph, style++));
                    }
                }
                else if (listObject < _listObjectReports.Count && _listObjectReports[listObject].StartRow.Equals(lineno))
                {
                    outputObjects.Add(new OutputObject(OutputObject.OutputObjectType.ListObject, listObject));
                    lineno = _listObjectReports[listObject++].EndRow;
                }
                else
                {
                    // 2012-07-11 TTRACKER-88 Publish to Excel the heading rows will either be blank or contain report style text.
                    // However the styles referring to group total rows are contained in the Styles class.
                    outputObjects.Add(new OutputObject(OutputObject.OutputObjectType.BlankLine, 0));
                }

                // A page break is recorded at the row it comes before, so it follows the line above.
                while (pageBreak < _pageBreaks.Count && _pageBreaks[pageBreak] <= lineno + 1)
                {
                    outputObjects.Add(new OutputObject(OutputObject.OutputObjectType.PageBreak, pageBreak++));
                }
            }

            // The whole list is built before the first item is yielded.
            foreach (object outputObject in outputObjects)
            {
                yield return outputObject;
            }
        }

        public List<Style> Styles
        {
            get
            {
                return _styles;
            }
        }

        public List<Formula> Formulas
        {
            get
            {
                return _formulas;
            }
        }

        public List<ListObjectReport> ListObjectReports
        {
            get
            {
                return _listObjectReports;
            }
        }

        public object[,] TransposedData
        {
            get
            {
                // Reads Data, so it releases _data too; the result has rows and columns swapped.
                object[,] dataIn = Data;
                object[,] dataOut = new object[dataIn.GetLength(1), dataIn.GetLength(0)];
                for (int i = 0; i < dataIn.GetLength(0); i++)
                {
                    for (int j = 0; j < dataIn.GetLength(1); j++)
                    {
                        dataOut[j, i] = dataIn[i, j];
                    }
                }
                return dataOut;
            }
        }

        public string DataToString()
        {
            StringBuilder dataBuilder = new StringBuilder();
            foreach (object[] dataRow in _data)
            {
                foreach (object dataCell in dataRow)
                {
                    dataBuilder.Append(dataCell + Seperator);
                }
            }
            // All cells of all rows joined by the separator, with the trailing one cut off; rows
            // [a, b] and [c, d] give a|b|c|d.
            return dataBuilder.ToString().Substring(0, dataBuilder.ToString().Length - 1);
        }

        /// <summary>
        /// Number of data rows
        /// </summary>
        public int Rows
        {
            get
            {
                // With transpose, the row and column counts swap.
                return _transpose ? RowLength() : _data.Count;
            }
        }

        /// <summary>
        /// Number of report columns
        /// </summary>
        public int Columns
        {
            get
            {
                return _transpose ? _data.Count : RowLength();
            }
        }

        /// <summary>
        /// Number of groups
        /// </summary>
        public int Groups
        {
            get
            {
                return _groups.Count;
            }
        }

        /// <summary>
        /// Should the data source headings be shown.
        /// </summary>
        public bool ShowColumnHeadings
        {
            get
            {
                return _showColumnHeadings;
            }
        }

        /// <summary>
        /// Should the rows and columns be transposed.
        /// </summary>
        public bool Transpose
        {
            get
            {
                return _transpose;
            }
        }

        public string Seperator
        {
            get
            {
                return _seperator;
            }
        }

        /// <summary>
        /// Query result was zero
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return _isEmpty;
            }
        }

        public List<int> PageBreaks
        {
            get
            {
                return _pageBreaks;
            }
        }

        public List<Column> OutputColumns
        {
            get
            {
                return _outputColumns;
            }
        }

        public bool ListObjectCellReference
        {
            get
            {
                return _listObjectCellReference;
            }
        }

        public List<object> CrossTabLabels
        {
            get
            {
                return _crossTabLabels;
            }
            set
            {
                _crossTabLabels = value;
            }
        }

        public IQueryResult QueryResult
        {
            get
            {
                return _queryResult;
            }
        }

        private List<Column> CrosstabLabelColumns
        {
            get
            {
                return _crosstabLabelColumns;
            }
            set
            {
                _crosstabLabelColumns = value;
            }
        }

        private List<Column> CrosstabValueColumns
        {
            get
            {
                return _crosstabValueColumns;
            }
            set
            {
                _crosstabValueColumns = value;
            }
        }

        /// <summary>
        /// Field value criteria
        /// Key = reporting address, possibly a heading
        /// _listItemCriteria = one column report data criteria used to help create alerts
        /// </summary>
        public Dictionary<string, List<DataSourceFieldValue>> DrillDownCriteria
        {
            get
            {
                return _drillDownCriteria;
            }
        }

        private DataTable QueryResultDataTable
        {
            get
            {
                return _queryResultDataTable;
            }
        }

        #endregion

        # region Alternative Client Report Engines
        /// <summary>
        /// Return the cell contents for the current style name and line no
        /// </summary>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        public string Paragraph(int itemNo)
        {
            StringBuilder paragraph = new StringBuilder();
            
            object cell;
            // Uses the style's LineNo as an index into _data and joins that row's cells without a
            // separator.
            object[] record = _data[Styles[itemNo].LineNo];
            for (int y = 0; y < record.Length; y++)
            {
                cell = record[y];
                paragraph.Append((cell == null ? string.Empty : cell.ToString()));
            }
            return paragraph.ToString();
        }

        /// <summary>
        /// Return the cell contents for the list object
        /// </summary>
        /// <param name="iListObject"></param>
        /// <returns></returns>
        public string ListObjectToString(int iListObject)
        {
            StringBuilder listObjectText = new StringBuilder();

            object cell;
            // Covers StartRow through EndRow inclusive, joining every cell with the separator.
            for (int rowNo = _listObjectReports[iListObject].StartRow; rowNo <= _listObjectReports[iListObject].EndRow; rowNo++)
            {
                object[] record = _data[rowNo];
                for (int y = 0; y < record.Length; y++)
                {
                    cell = record[y];
                    listObjectText.Append(cell + Seperator);
                }
            }
            return listObjectText.ToString().Substring(0, listObjectText.ToString().Length - 1);
        }

        /// <summary>
        /// Get the data for the group total line
        /// </summary>
        /// <param name="iGroupTotal"></param>
        public string GroupTotalToString(int iGroupTotal)
        {
            StringBuilder groupTotalText = new StringBuilder();
            
            object cell;
            // The argument is used directly as an index into _data.
            object[] record = _data[iGroupTotal];
            for (int y = 0; y < record.Length; y++)
            {
                cell = record[y];
                groupTotalText.Append(cell + Seperator);
            }
            return groupTotalText.ToString().Substring(0, groupTotalText.ToString().Length - 1);
        }
        #endregion

        /// <summary>
        /// Styles are specific to Client reporting engine. This setter may be
        /// overridden from ExcelClient class.
        /// </summary>
        public ReportStyles ReportStyles
        {
            get { return _reportStyles; }
            set { _reportStyles = value; }
        }

        public Dictionary<Locale, string> ApplicationInternational
        {
            get
            {
                return _localeSetting;
            }
        }
    }
}
