/*
 * Builds and fills Infragistics XamDataGridEx grids from a QueryResult, or with a one-column list
 * of error messages when any are given. Populate clears the grid's data source and makes sure it
 * has a default field layout. It then either calls GenerateErrorGrid or pairs
 * GenerateQueryResultDataTable with GenerateQueryResultGridViewFields. Both name their columns
 * col0, col1 and so on by query-column position, and that shared naming is what binds each grid
 * field to its DataTable column. Summaries added to the layout get their display format from
 * SummaryDefinition_Changed, using AggregationLabels filled once by the static constructor, and
 * OnInitializeRecord expands group-by rows as they are created.
 */
using Infragistics.Windows.DataPresenter;
using System.Data;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommonClient.WPF;
using CyriRen.Atlas40.AtlasCommon.Type;
using System.Xml;
using Field = Infragistics.Windows.DataPresenter.Field;
namespace CyriRen.Atlas40.UserControlsWPF.Common
{
    /// <summary>
    /// I tried to incapsulate how the grid look controlled inside this class;
    /// Now it's configured with default values (styling) which can be used through
    /// the method DataViewGrid.Populate which takes QueryResult from the server
    /// as its parameter.
    /// 
    /// You can also customized the look of the grid by changing the properties of
    /// of the object after Populate is run.
    /// </summary>
    public static class DataViewGrid
    {
        /// <summary>
        /// Label resource IDs that the static constructor resolves into AggregationLabels; they are
        /// used only as lookup keys.
        /// </summary>
        private static string SUM_ID = "@LBL156";
        private static string COUNT_ID = "@LBL211";
        private static string MAX_ID = "@LBL64";
        private static string MIN_ID = "@LBL107";
        private static string AVERAGE_ID = "@LBL352";
        /// <summary>
        /// Maps each summary calculator to its display label; SummaryDefinition_Changed reads it
        /// whenever a summary is added to a layout.
        /// </summary>
        private static readonly Dictionary<SummaryCalculator, string> AggregationLabels = new Dictionary<SummaryCalculator, string>();
        static DataViewGrid()
        {
            // All five labels are fetched in one call, and indexing the returned dictionary below
            // needs every ID to be present: a missing one throws and the class cannot be
            // initialized.
            var labels = AtlasLabelResource.GetLabels(new List<string>{SUM_ID,COUNT_ID,MAX_ID,MIN_ID,AVERAGE_ID});
            AggregationLabels.Add(SummaryCalculator.Sum, labels[SUM_ID]);
            AggregationLabels.Add(SummaryCalculator.Average, labels[AVERAGE_ID]);
            AggregationLabels.Add(SummaryCalculator.Maximum, labels[MAX_ID]);
            AggregationLabels.Add(SummaryCalculator.Minimum, labels[MIN_ID]);
            AggregationLabels.Add(SummaryCalculator.Count, labels[COUNT_ID]);
        }
        /// <summary>
        /// Convenience entry that populates a freshly built grid from DataGridNew.
        /// </summary>
        internal static XamDataGridEx DataGrid(QueryResult _queryResult, List<string> error)
        {
            return Populate(_queryResult, DataGridNew, error);
        }

        /// <summary>
        /// Use DataGridNew to create a grid first so that the created grid
        /// has the initial look that we want.
        /// </summary>
        public static XamDataGridEx DataGridNew
        {
            // Every read returns a new, separate grid with alternate-row highlighting on, adding
            // rows and record selectors off, and columns auto-fitting.
            get
            {
                XamDataGridEx grid = new XamDataGridEx();
                grid.FieldLayoutSettings.HighlightAlternateRecords = true;
                grid.FieldLayoutSettings.AllowAddNew = false;
                grid.FieldLayoutSettings.RecordSelectorLocation = RecordSelectorLocation.None;
                grid.AutoFit = true;
                // Places the grid in the first row when it is hosted in a WPF Grid panel.
                System.Windows.Controls.Grid.SetRow(grid, 0);


                return grid;
            }
        }

        /// <summary>
        /// This method is used to populate the grid with a QueryResult
        /// </summary>
        /// <param name="queryResult">The source of the data that you wis to show in the grid</param>
        /// <param name="grid">The grid you wish to populate (ususally one created by DataViewGrid.DataGridNew)</param>
        public static XamDataGridEx Populate(QueryResult queryResult, XamDataGridEx grid,List<string> errorMessages)
        {
            grid.DataSource = null;
            // This overload always starts from an empty layout set, so fields from any previous
            // populate are discarded and built again.
            grid.FieldLayouts.Clear();
            FieldLayout defaultLayout = new FieldLayout();
            grid.FieldLayouts.Add(defaultLayout);
            grid.DefaultFieldLayout = defaultLayout;
            // A non-empty error list takes precedence: the query result is ignored and only the
            // messages are shown.
            if (errorMessages != null && errorMessages.Count > 0)
            {
                GenerateErrorGrid(grid, errorMessages);
            }
            else
            {
                DataTable table = GenerateQueryResultDataTable(queryResult);
                // The table and the fields are generated from the same column order, so field colN
                // shows table column colN.
                GenerateQueryResultGridViewFields(grid, queryResult);

                // The grid binds to the table's DefaultView only after every row has been read
                // into the table.
                grid.DataSource = table.DefaultView;
            }

            // From here on, group-by rows created in this grid are expanded by OnInitializeRecord.
            grid.InitializeRecord += OnInitializeRecord;

            counter = 0;
            return grid;
        }

        /// <param name="additionalColumns">These extra columns are added on the left</param>
        public static XamDataGridEx Populate(QueryResult queryResult, XamDataGridEx grid, List<string> errorMessages, params DataColumn[] additionalColumns)
        {
            grid.DataSource = null;
            // Unlike the other overload, an existing default layout and its fields are kept, so
            // GenerateQueryResultGridViewFields reuses any field whose colN name already exists.
            if (grid.DefaultFieldLayout == null)
            {
                FieldLayout defaultLayout = new FieldLayout();
                grid.FieldLayouts.Add(defaultLayout);
                grid.DefaultFieldLayout = defaultLayout;
            }
            
            if (errorMessages != null && errorMessages.Count > 0)
            {
                GenerateErrorGrid(grid, errorMessages);
            }
            else
            {
                DataTable table = GenerateQueryResultDataTable(queryResult);
                // The extra columns are appended to the table after the colN query columns.
                foreach(var c in additionalColumns)
                {
                    table.Columns.Add(c);
                }   
                GenerateQueryResultGridViewFields(grid, queryResult);
               
                grid.DataSource = table.DefaultView;
            }

            grid.InitializeRecord += OnInitializeRecord;
            
            counter = 0;
            return grid;
        }

        /// <summary>
        /// Shows one read-only column whose field name RefError matches the table column, with one
        /// row per message in list order.
        /// </summary>
        private static void GenerateErrorGrid(XamDataGridEx grid, List<string> errorMessages)
        {
            DataTable table = new DataTable();

            grid.DefaultFieldLayout.Fields.Clear();

            Field column = new Field();
            column.Name = "RefError";
            column.Label="#Reference Errors";
            column.Settings.AllowEdit = false;
            column.Visibility = Visibility.Visible;
            grid.FieldLayouts[0].Fields.Add(column);

            
            table.Columns.Add("RefError");
            foreach (string str in errorMessages)
            {
                DataRow r = table.NewRow();
                r[0] = str;
                table.Rows.Add(r);
            }
            grid.DataSource = table.DefaultView;
        }
        /// <summary>
        /// For each query column, finds or creates the grid field colN, N being the zero-based
        /// position, then applies grouping or sorting, read-only editing, the column key and
        /// type-specific settings. Example: the third query column gets field col2, and if col2
        /// already exists its existing label is kept.
        /// </summary>
        public static void GenerateQueryResultGridViewFields(XamDataGridEx grid, QueryResult queryResult)
        {
            int index = 0;
            foreach (Column column in queryResult.Query.Columns)
            {
                string name = string.Format("col{0}",index++);
                string label = column.Label;
                
                Field gridColumn = null;
                bool isExist = false;
                // Linear search by name, so an existing field is reused rather than added a second
                // time.
                foreach(Field f in grid.DefaultFieldLayout.Fields)
                {
                    if(f.Name.Equals(name))
                    {
                        isExist = true;
                        gridColumn = f;
                        break;
                    }
                }
                if (!isExist)
                {
                    gridColumn = new Field();
                    gridColumn.Name = name;
                    gridColumn.Label = label;
                    grid.DefaultFieldLayout.Fields.Add(gridColumn);
                }

                // Summaries are offered only on numeric fields and are shown fixed at the bottom
                // of the grid.
                grid.FieldSettings.AllowSummaries = true;
                grid.FieldSettings.SummaryUIType = SummaryUIType.MultiSelectForNumericsOnly;
                grid.FieldSettings.SummaryDisplayArea = SummaryDisplayAreas.BottomFixed;
                grid.DefaultFieldLayout.SummaryDefinitions.CollectionChanged
                    += SummaryDefinition_Changed;
                // A grouped column becomes a group-by sort entry. Otherwise its SortOrder adds an
                // ascending or descending sort, and any other value leaves it unsorted.
                if (column.Group)
                {
                    grid.DefaultFieldLayout.SortedFields.Add(new FieldSortDescription { FieldName = gridColumn.Name, IsGroupBy = true });
                }
                else
                {
                    switch (column.SortOrder)
                    {
                        case SortOrder.Increasing: grid.DefaultFieldLayout.SortedFields.Add(new FieldSortDescription { FieldName = gridColumn.Name, Direction = System.ComponentModel.ListSortDirection.Ascending }); break;
                        case SortOrder.Decreasing: grid.DefaultFieldLayout.SortedFields.Add(new FieldSortDescription { FieldName = gridColumn.Name, Direction = System.ComponentModel.ListSortDirection.Descending }); break;
                        default: break;
                    }
                }

                gridColumn.Settings.AllowEdit = false;
                gridColumn.Visibility = Visibility.Visible;
                // The Tag carries Column.Key so that GetFieldKey can map a field back to its query
                // column.
                SetFieldKey(gridColumn, column);
                switch (column.ColumnType)
                {
                    // Aggregate columns edit as double whatever their source field type is.
                    case ColumnType.Aggregate: gridColumn.Settings.EditAsType = typeof(double); break;
                    case ColumnType.AXField:
                        // Only the first underlying field's type decides these settings; type
                        // names other than the numeric and date ones listed keep the defaults.
                        switch (column.Fields[0].Type)
                        {
                            case "Int64":
                            case "Integer":
                            case "Real":
                                gridColumn.Settings.EditAsType = TypeUtil.DataType(column.Fields[0].Type);
                                gridColumn.Settings.LabelTextAlignment = TextAlignment.Right;
                                // Numeric columns with any aggregation other than None get a Sum
                                // summary, and adding it fires SummaryDefinition_Changed.
                                if (column.Aggregation != Aggregation.None)
                                {
                                    SummaryDefinition def = new SummaryDefinition();
                                    def.SourceFieldName = gridColumn.Name;
                                    def.Calculator = SummaryCalculator.Sum;
                                    grid.DefaultFieldLayout.SummaryDefinitions.Add(def);
                                    def.StringFormat = "Balance = {0:C02}";
                                }
                                gridColumn.Settings.LabelTextAlignment = TextAlignment.Right;
                                break;
                               
                            case "Date":
                            case "DateTime":
                                gridColumn.Settings.EditAsType = TypeUtil.DataType(column.Fields[0].Type);
                                break;
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Creates one typed column per query column, named colN and captioned with the column
        /// label, then reads every record from the result. Each cell looks up its column's first
        /// field key in the current record.
        /// </summary>
        public static DataTable GenerateQueryResultDataTable(QueryResult queryResult)
        {
            DataTable table = new DataTable();
            int index = 0;
            foreach (Column column in queryResult.Query.Columns)
            {
                string name = string.Format("col{0}", index++);
                table.Columns.Add(new DataColumn(name) { DataType = TypeUtil.DataType(column.Fields[0].Type), Caption = column.Label });
            }

            // The reader is initialized before the first Read, and the loop runs until Read
            // returns false.
            queryResult.InitReader();
            while (queryResult.Read())
            {
                int idx = 0;
                object value;
                DataRow row = table.NewRow();
                foreach (Column column in queryResult.Query.Columns)
                {
                    value = table.Columns[idx].DataType == typeof(string) ? (object)string.Empty : System.DBNull.Value;
                    // If a key is missing from FieldKeys, a string-typed cell gets an empty string
                    // and a cell of any other type gets DBNull.
                    if (queryResult.FieldKeys.Contains(column.Fields[0].Key))
                    {
                        value = queryResult.GetValue(column.Fields[0].Key);
                    }
                    // A null value is stored as DBNull, because a DataRow cell cannot be assigned
                    // null.
                    row[idx++] = value ?? System.DBNull.Value;
                }
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// Field.Tag holds Column.Key; GetFieldKey reads it back and gives null when the tag is not
        /// a string.
        /// </summary>
        public static void SetFieldKey(Field field, Column column)
        {
            field.Tag = column.Key;
        }

        public static string GetFieldKey(Field field)
        {
            return field.Tag as string;
        }

        private static int counter = 0;
        /// <summary>
        /// Handles additions to a layout's summary list by taking the last entry as the new one and
        /// formatting it as label, colon, value. Example: adding a Count summary gives the Count
        /// label followed by ": {0}".
        /// </summary>
        private static void SummaryDefinition_Changed(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            counter++;
            SummaryDefinitionCollection col = sender as SummaryDefinitionCollection;
            if (col != null && e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                SummaryDefinition summary = col[col.Count - 1];
                string label = "AGGREGATION LABEL";
                AggregationLabels.TryGetValue(summary.Calculator, out label);
                summary.StringFormat = string.Format("{0}{1}", label, ": {0}");
            }
        }

        /// <summary>
        /// Expands each group-by record as it is initialized, so grouped data opens fully expanded;
        /// ordinary data records are left alone.
        /// </summary>
        private static void OnInitializeRecord(object sender, Infragistics.Windows.DataPresenter.Events.InitializeRecordEventArgs e)
        {
            GroupByRecord record = e.Record as GroupByRecord;
            if (record != null)
            {
                record.IsExpanded = true;
            }
        }


        /// <summary>
        /// Builds an XML document with a Records root and one Record per message, each holding a
        /// ReferenceError element that contains the message text.
        /// </summary>
        private static XmlDocument ErrorMessages(List<string> errorMessages)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement xmlRecs = doc.CreateElement("Records");
            doc.AppendChild(xmlRecs);
            foreach (string msg in errorMessages)
            {
                XmlElement xmlRec = doc.CreateElement("Record");
                XmlElement xmlElementErrorMsg = doc.CreateElement("ReferenceError");
                xmlElementErrorMsg.InnerText = msg;
                xmlRec.AppendChild(xmlElementErrorMsg);
                xmlRecs.AppendChild(xmlRec);
            }
            return doc;
        }
    }
}
