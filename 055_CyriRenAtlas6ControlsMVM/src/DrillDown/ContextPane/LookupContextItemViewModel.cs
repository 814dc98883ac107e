/*
 * Shows the rows of a lookup query in a checkbox grid, filters them by search text and writes the
 * chosen values back into the document. Run resolves and executes the query, and Load turns the
 * result into a DataTable. Load puts an IsSelected flag column at ordinal 0 and pre-checks rows
 * that match the current value. Row edits pass through OnRowsChanged, which in single-select mode
 * keeps one row checked and applies it at once. Applied values go out through InsertAction
 * objects, either to named return locations or to the active selection. _dataColumnsLookup, filled
 * while building the table, links each query column to its grid column for both the initial
 * matching and the write-back.
 */
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Client.Shared;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using CyriRen.Atlas6.Contracts;

namespace CyriRen.Atlas6.Controls.MVM.DrillDown.ContextPane
{
    /// <summary>
    /// Holds the grid DataTable and a filtered DataView over it; every other member reads or edits
    /// these two.
    /// </summary>
    public sealed class LookupContextItemViewModel : ContextItemViewModelBase
    {
        private readonly IAtlasController _atlas;
        /// <summary>
        /// Returns the current comma-separated lookup value; Load consults it only when no lookup
        /// column defines a return location.
        /// </summary>
        private readonly System.Func<string> _getSelectionValueCallback;

        private readonly ClientQuery _query;

        /// <summary>
        /// Builds a self-contained instance with a two-field table source and six fixed rows,
        /// without running any query or holding a controller.
        /// </summary>
        public static LookupContextItemViewModel Sample
        {
            get
            {
                try
                {
                    ServerQuery server = new ServerQuery();
                    ClientQuery query;

                    DataSource source = DataSource.Create(DataSourceType.Table, "CustTrans","", -1);

                    FieldOutputField fieldOutputField1 = FieldOutputField.Create(null, "AccountNum", "Customer account", source, "String");
                    FieldOutputField fieldOutputField2 = FieldOutputField.Create(null, "AmountMST", "amount", source, "Real");

                    source.OutputFields.Add(fieldOutputField1.Key, fieldOutputField1);
                    source.OutputFields.Add(fieldOutputField2.Key, fieldOutputField2);
                    server.AddDataSource(source);

                    MasterQuery master = new MasterQuery(false);
                    master.AddServerQuery(server);
                    UnionQuery union = new UnionQuery();
                    union.AddMasterQuery(master);

                    query = ClientQuery.CreateLookup();
                    query.UnionQuery = union;

                    // Each field becomes one FieldColumn, added to both the master and the union
                    // so the union column list matches the field order.
                    server.Fields.Select((f, i) => Column.CreateFieldColumn(server, f, i)).ToList().ForEach((FieldColumn c) =>
                    {
                        master.Columns.Add(c);
                        union.Columns.Add(c);
                    });

                    // Result columns are keyed "0", "1", …, which is the same key BuildColumnEntry
                    // derives from each column's union index, so PopulateDataTable can find the
                    // values.
                    QueryResult queryResult = QueryResult.CreateUnionResult(union, union.Columns.Select((c, i) => i.ToString()).ToList(), new[]
                    {
                        new object[]{ "1001" , 100 },
                        new object[]{ "1002" , 200 },
                        new object[]{ "1003" , 300 },
                        new object[]{ "1004" , 400 },
                        new object[]{ "1005" , 500 },
                        new object[]{ "1006" , 600 },
                    });

                    // The private constructor leaves the controller and the selection callback
                    // unset.
                    LookupContextItemViewModel lookupContextItem = new LookupContextItemViewModel(query);
                    lookupContextItem.Load(queryResult);
                    return lookupContextItem;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        public LookupContextItemViewModel(ClientQuery query, IAtlasController atlas, Func<string> getSelectionValueCallback)
        {
            _getSelectionValueCallback = getSelectionValueCallback;
            _atlas = atlas;
            _query = query;
        }
        /// <summary>
        /// Leaves the controller and callback null, so only paths that never touch them may run on
        /// such an instance.
        /// </summary>
        private LookupContextItemViewModel(ClientQuery query)
        {
            _query = query;
        }

        private DataTable _data;
        /// <summary>
        /// Set raises a property change only when a new table is assigned; it raises nothing for
        /// edits to the rows.
        /// </summary>
        private DataTable Data
        {
            get { return _data; }
            set
            {
                Set(() => Data, ref _data, value);
            }
        }
        public override string Title
        {
            get
            {
                return _query.ContentControlTitle;
            }
            set
            {
                _query.ContentControlTitle = value;
                RaisePropertyChanged(() => Title);
            }
        }

        private bool _isMultiSelect;

        public bool IsMultiSelect
        {
            get { return _isMultiSelect; }
            set
            {
                Set(() => IsMultiSelect, ref _isMultiSelect, value);
            }
        }

        /// <summary>
        /// Applies every row whose IsSelected flag is true; in multi-select mode this is the only
        /// path that writes values out.
        /// </summary>
        public RelayCommand ApplySelectionLookupValueCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        UpdateLookupValue(Data);
                    }
                    catch (Exception ex)
                    {
                        _atlas.ShowErrorMessage("Unexpected error when applying lookup selection", ex);
                    }
                });
            }
        }

        /// <summary>
        /// Receives a single grid row and flips its checkbox.
        /// </summary>
        public RelayCommand<DataRowView> ToggleSelectedRowsCommand
        {
            get
            {
                return new RelayCommand<DataRowView>(items =>
                {
                    ToggleRowSelection(items);
                });
            }
        }

        /// <summary>
        /// Resolves the query's references first; a resolution error is kept in a string rather
        /// than thrown, so the query still runs.
        /// </summary>
        public override void Run(IAtlasController atlas)
        {
            try
            {
                string error = atlas.Core.GetReferenceResolver().ResolveQuery(_query, true).GetError();

                RunQueryBase.UpdateColumnLabels(_query, atlas);

                UnionQuery unionQuery = _query.UnionQuery;

                var result = atlas.RunUnionQuery(unionQuery);

                Load(result);

                // Applied after Load because LoadResult resets ErrorMessage to empty, which would
                // otherwise erase the resolution error.
                if (!string.IsNullOrEmpty(error))
                    ErrorMessage = error;
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
            }
        }


        /// <summary>
        /// Picks a label in order: the given label, else the field name for a field column, else
        /// "Column".
        /// </summary>
        static ColumnEntry BuildColumnEntry(ClientQuery query, string label, Column unionColumn)
        {
            if (string.IsNullOrEmpty(label))
                if (unionColumn is FieldColumn fieldColumn)
                    label = fieldColumn.Field.Name;
                else
                    label = "Column";
            // Position in the union's column list; this index, as text, is the key the result uses
            // for the column's values.
            var i = query.UnionQuery.Columns.IndexOf(unionColumn);
            var dataType = TypeUtil.DataType(unionColumn.GetComputedType());
            return new ColumnEntry(i, label, dataType) { Column = unionColumn };
        }
        private DataTable BuildDataTable(ClientQuery query, IQueryResult result)
        {
            var columns = ExtractLookupColumns(query);

            var data = BuildDataTable(columns);

            PopulateDataTable(data, result, columns);

            return data;
        }

        /// <summary>
        /// Columns explicitly configured on the lookup take precedence and keep their own label and
        /// visibility; otherwise every union column is shown with its union label.
        /// </summary>
        private static List<ColumnEntry> ExtractLookupColumns(ClientQuery query)
        {
            List<ColumnEntry> columns;
            if (query.Lookup.Columns.Any())
            {
                columns = query.Lookup.Columns.Select((ReportColumn column) =>
                {
                    var unionColumn = column.Column;
                    var label = column.Label;
                    var entry = BuildColumnEntry(query, label, unionColumn);
                    entry.IsVisible = column.IsVisible;
                    return entry;
                }).ToList();
            }
            else
            {
                columns = query.UnionQuery.Columns.Select((unionColumn) =>
                {
                    var label = unionColumn.Label;
                    return BuildColumnEntry(query, label, unionColumn);
                }).ToList();
            }

            return columns;
        }

        private void PopulateDataTable(DataTable dataTable, IQueryResult queryResult, List<ColumnEntry> columns)
        {   
            var rows = queryResult.AsEnumerable().Select((record) =>
            {
                // One object array per result record, in column-entry order; values are read
                // through the result's current position using each entry's key.
                return columns.Select((col) => queryResult.GetValue(col.ColumnKey)).ToArray();
            });           

            foreach (var row in rows)
            {
                var dataRow = dataTable.NewRow();
                dataRow.ItemArray = row;
                dataTable.Rows.Add(dataRow);
            }
        }
        

        /// <summary>
        /// Grid column i is the i-th lookup column, with the label stored as Caption rather than as
        /// the column name.
        /// </summary>
        private DataTable BuildDataTable(List<ColumnEntry> columns)
        {
            var dataTable = new DataTable();

            // Cleared so the map only refers to columns of the table being built.
            _dataColumnsLookup.Clear();

            for (int i = 0; i < columns.Count; i++)
            {
                var column = columns[i];
                var dataIndex = DataTableHelper.GenerateDataColumnName(i);
                var label = column.Label;
                var dataColumn = new DataColumn(dataIndex, column.DataType) { Caption = label };
                dataTable.Columns.Add(dataColumn);

                // Visibility goes into ExtendedProperties under "Visible" so a view can hide a
                // column without removing it from the table.
                dataColumn.ExtendedProperties[VisiblePropertyKey] = column.IsVisible;

                // Dictionary.Add throws if two entries share the same query column.
                _dataColumnsLookup.Add(column.Column, dataColumn);
            }
            return dataTable;
        }

        /// <summary>
        /// Key of the visibility flag in each grid column's ExtendedProperties.
        /// </summary>
        public static string VisiblePropertyKey = "Visible";
        /// <summary>
        /// Name of the checkbox column that Load inserts at ordinal 0.
        /// </summary>
        public static string IsSelectedPropertyName = "IsSelected";

        /// <summary>
        /// Maps each query column to its grid DataColumn; it holds column objects, so their
        /// ordinals remain correct after the flag column is inserted.
        /// </summary>
        private readonly Dictionary<Column, DataColumn> _dataColumnsLookup = new Dictionary<Column, DataColumn>();

        private void Load(IQueryResult result)
        {
            var data = BuildDataTable(_query, result);
            var selectedColumn = data.Columns.Add(IsSelectedPropertyName, typeof(bool));
            // Moving the flag to ordinal 0 shifts every data column right by one, which is why
            // other code reads row[0] as the flag and row[1] as the first value.
            selectedColumn.SetOrdinal(0);
            
            // Only the first column with a return location drives the pre-selection; the value
            // there is read from the document.
            var selectedColumns = _query.Lookup.Columns.Where(loc => !string.IsNullOrEmpty(loc.LookupReturnLocation)).ToList();

            string currentSelection = string.Empty;
            DataColumn lookupValueColumn = null; // the column from which to find the text value to compare with variable above.
            if (selectedColumns.Any())
            {
                // Column defined lookup value, use it.
                var selectedColumn_ = selectedColumns.First();
                if (_dataColumnsLookup.TryGetValue(selectedColumn_.Column, out lookupValueColumn))
                {
                    var location = selectedColumn_.LookupReturnLocation;
                    ReferenceResolverBase resolver = _atlas.Core.GetReferenceResolver();
                    ResolveControlParameter p = new ResolveControlParameter(location, true, false);
                    currentSelection = resolver.GetControlValues(p).GetTextValues();
                }
            }
            else
            {
                currentSelection = _getSelectionValueCallback ?.Invoke();
                if (data.Columns.Count >= 1)
                    lookupValueColumn = data.Columns[1];
            }

            // Matching compares the whole text between commas with no trimming. For example,
            // "1001,1003" checks rows 1001 and 1003, but "1001, 1003" yields " 1003" and checks
            // only 1001.
            string[] selectedValues = (currentSelection ?? string.Empty).Split(',');

            // Case-insensitive comparison against the cell's text; the flag is written for every
            // row, so rows that do not match are set to false.
            if (lookupValueColumn != null)
                foreach (DataRow row in data.Rows)
                    row[selectedColumn] = selectedValues.Contains((row[lookupValueColumn] ?? "").ToString(), StringComparer.InvariantCultureIgnoreCase);

            // More than one distinct value switches to multi-select; an empty selection splits to
            // one empty string, which gives single-select.
            IsMultiSelect = selectedValues.Distinct().Count() > 1;
            // Subscribed after the initial flags are written, so pre-selection does not trigger
            // the write-back.
            data.RowChanging += OnRowsChanged;
            LoadResult(data);

            ApplySearch();
        }

        void LoadResult(DataTable data)
        {
            Data = data;
            ErrorMessage = string.Empty;
        }

        /// <summary>
        /// Collects rows whose flag is true, regardless of the current search filter.
        /// </summary>
        private void UpdateLookupValue(DataTable data )
        {
            var selectedRows = data.Rows.OfType<DataRow>().Where(r => r.Field<bool>(IsSelectedPropertyName)).ToList();
            InsertLookupValues(selectedRows);
        }

        /// <summary>
        /// With return locations, each such column receives its own comma-joined list of the
        /// selected values. For example, rows 1001 and 1003 give "1001,1003" at that column's
        /// location.
        /// </summary>
        void InsertLookupValues(List<DataRow> selectedRows)
        {
            var multipleRows = _query.Lookup.Columns.Any(c => !string.IsNullOrEmpty(c.LookupReturnLocation));

            List<InsertAction> inserts = new List<InsertAction>();

            if (multipleRows)
            {
                foreach (var column in _query.Lookup.Columns)
                {
                    var location = column.LookupReturnLocation;
                    if(!string.IsNullOrEmpty(location))
                        if (_dataColumnsLookup.TryGetValue(column.Column, out var dataColumn) && dataColumn != null)
                        {
                            try
                            {
                                // Reads by the DataColumn's current ordinal, which already
                                // accounts for the flag column at position 0.
                                string values = string.Join(",", selectedRows.Select(row => row[dataColumn.Ordinal])); 
                                var insert = InsertAction.AtLocation(location, values);
                                inserts.Add(insert);
                            }
                            catch (Exception ex)
                            {
                                // A failure here only sets ErrorMessage; the loop goes on with the
                                // other columns and the actions collected so far still run.
                                ErrorMessage = ex.Message;
                            }
                        }
                }
            }
            else
            {
                // Without return locations, only the first data column (ordinal 1) is joined and
                // inserted at the active selection.
                var values = string.Join(",", selectedRows.Select(r => r[1]));
                var insert = InsertAction.AtSelection(_query, values);
                inserts.Add(insert);
            }

            RunLookupInsertActions(inserts);
        }

        void RunLookupInsertActions(IList< InsertAction > insertActions)
        {
            foreach (var insertAction in insertActions)
                insertAction.Run(_atlas);
        }
        /// <summary>
        /// Defers each write until all values are computed, then runs the actions in the order they
        /// were added.
        /// </summary>
        internal abstract class InsertAction
        {
            public static InsertAction AtSelection(ClientQuery lookupQuery, string text)
            {
                return new InsertActionAtSelection() {LookupValue = text, LookupQuery = lookupQuery};
            }

            public static InsertAction AtLocation(string location, string text)
            {
                return new InsertActionAtLocation() { LookupValue = text, Location = location};
            }

            internal class InsertActionAtSelection : InsertAction
            {
                public ClientQuery LookupQuery { get; set; }

                public override void Run(IAtlasController atlas)
                {
                    // Hands the lookup query, the active selection and the joined text to the
                    // add-in.
                    atlas.AtlasAddIn.InsertLookupValue(LookupQuery, atlas.Core.GetActiveSelection(), LookupValue);
                }
            }

            internal class InsertActionAtLocation : InsertAction
            {
                public string Location { get; set; }

                public override void Run(IAtlasController atlas)
                {
                    // Writes the joined text as the text content at the named location.
                    atlas.Core.SetTextContent(Location, LookupValue, true);
                }
            }

            public string LookupValue { get; set; }
            public abstract void Run(IAtlasController atlas);
        }

        /// <summary>
        /// Column 0 is the flag; a false or DBNull value becomes true, and only a true value
        /// becomes false.
        /// </summary>
        void ToggleRowSelection(DataRowView row)
        {
            if (row.Row[0] is bool selected && selected)
                row.Row[0] = false;
            else
                row.Row[0] = true;
        }
    
        /// <summary>
        /// Runs on every row change, including flag changes made from code.
        /// </summary>
        void OnRowsChanged(object sender, DataRowChangeEventArgs e)
        {
            DataTable dataTable = (DataTable)sender;

            // Unsubscribed while other rows are cleared, because each SetField raises RowChanging
            // again and would re-enter this handler.
            dataTable.RowChanging -= OnRowsChanged;

            try
            {
                if (!IsMultiSelect)
                {
                    // single select mode, ensure that only one row is selected.
                    if (e.Row.Field<bool>(IsSelectedPropertyName))
                    {
                        // Clearing the other rows keeps at most one row checked in single-select
                        // mode.
                        foreach (var row in dataTable.Rows.OfType<DataRow>().Where(r => r != e.Row))
                            row.SetField(IsSelectedPropertyName, false);
                    }

                    // In single-select mode, a click applies the value immediately; no separate
                    // apply step is needed.
                    UpdateLookupValue(dataTable);
                }
            }
            catch (Exception ex)
            {
                _atlas.ShowErrorMessage("Unexpected error when updating lookup value", ex);
            }

            dataTable.RowChanging += OnRowsChanged;

            // Written to the backing field so the setter's clearing logic does not run; the flag
            // is true when any row is checked.
            _isGlobalSelected = Data.AsEnumerable().Any(r => r.Field<bool>(0));
            RaisePropertyChanged(() => IsGlobalSelected);
        }

        private string _searchText;
        public string SearchText
        {
            get { return _searchText ?? string.Empty; }
            set
            {
                Set(() => SearchText, ref _searchText, value);
                ApplySearch();
            }
        }

        /// <summary>
        /// Rebuilds the visible rows from the full table each time; both the SearchText setter and
        /// Load call it.
        /// </summary>
        private void ApplySearch()
        {
            if (Data != null)
            {
                try
                {
                    // filter if have search text, other wise set view to show all rows of data
                    if (!string.IsNullOrEmpty(SearchText))
                    {
                        var view = Data.AsEnumerable()
                            // keep selected rows and rows where any data cell contains the search text
                            .Where(row =>
                            {
                                var cells = row.ItemArray;
                                // Skip(1) excludes the flag column, so the search only looks at
                                // data cells, compared in lower case.
                                var searchCells = cells.Skip(1).Select(cell => (cell ?? "").ToString().ToLower());
                                // Checked rows always stay visible. For example, searching "10"
                                // keeps "1001" and also the amount 100, whose text contains "10".
                                return (bool)cells[0] || searchCells.Any(cell => cell.Contains(SearchText.ToLower()));
                            }).AsDataView();

                        DataView = view;
                    }
                    else
                        DataView = Data.DefaultView;
                }
                catch (Exception ex)
                {
                    // On any filtering error, the view falls back to showing all rows.
                    AtlasEventLog.Write("Exception while trying to filter lookup results", ex, EventLogEntryType.Error);
                    DataView = Data.DefaultView;
                }
            }
            else
                DataView = null;
        }

        private DataView _dataView;
        public DataView DataView
        {
            get { return _dataView; }
            set
            {
                Set(() => DataView, ref _dataView, value);
            }
        }

        public RelayCommand InsertAsteriskCommand
        {
            get
            {
                return new RelayCommand(() => OnInsertLookupValue("*"));
            }
        }
        public RelayCommand InsertBlankCommand
        {
            get
            {
                return new RelayCommand(() => OnInsertLookupValue(string.Empty));
            }
        }

        private bool _isGlobalSelected;
        public bool IsGlobalSelected 
        {
            get
            {
                return _isGlobalSelected;
            }
            set
            {
                // Only a change from true to false does anything: it unchecks the rows currently
                // in DataView, so rows hidden by the search keep their flags.
                if (_isGlobalSelected && !value)
                {
                    foreach (DataRowView r in DataView)
                        r.Row[0] = false;
                }

                RaisePropertyChanged(() => IsGlobalSelected);
            }
        }


        /// <summary>
        /// Used by the asterisk and blank commands to write a fixed value without selecting any
        /// grid row.
        /// </summary>
        void OnInsertLookupValue(string value)
        {
            try
            {
                // The row is built on an untyped copy of the table's columns and never added to
                // the table, so inserting "*" or a blank leaves the grid and its selection untouched.
                var lookupTable = new DataTable();
                foreach (DataColumn dataColumn in _data.Columns)
                    lookupTable.Columns.Add(dataColumn.ColumnName, typeof(object));
                var row = lookupTable.NewRow();
                var columsCount = _data.Columns.Count;
                // The count includes the flag column, so one is subtracted. For example, three
                // data columns plus the flag give ["true","*","*","*"], and every target receives
                // "*".
                var values = Enumerable.Repeat(value, columsCount - 1);

                row.ItemArray = new object[]{ true}.Concat(values).ToArray();

                InsertLookupValues(new List<DataRow>() { row });
            }
            catch (Exception ex)
            {
                _atlas.ShowErrorMessage("Failed to insert lookup value", ex);
            }
        }
    }

    /// <summary>
    /// Describes one lookup column before the grid column for it is created.
    /// </summary>
    internal class ColumnEntry
    {
        public ColumnEntry(int dataIndex, string label, Type dataType)
        {
            // Stored as text because the query result addresses its columns by string keys such as
            // "0" and "1".
            ColumnKey = dataIndex.ToString();
            Label = label;
            DataType = dataType;
        }
        
        public string ColumnKey { get; private set; }

        public Type DataType { get; set; }

        public string Label { get; set; }

        public Column Column { get; set; }

        public bool IsVisible { get; set; }
    }
}
