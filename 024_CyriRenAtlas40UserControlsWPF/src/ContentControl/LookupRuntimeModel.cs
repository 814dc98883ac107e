using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient.WPF;
using CyriRen.Atlas40.UserControlsWPF.Common;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    /// <summary>
    /// The lookup pane's model: runs the lookup query, shows its rows, filters them and puts the
    /// chosen value of the first column into the query as its return value.
    /// </summary>
    public class LookupRuntimeModel
    {
        private readonly ClientServiceResilientProxy _client;
        private readonly LookupRuntimeGridBuilder _gridBuilder;
        private readonly LookupSingleSelection _singleSelection;
        private readonly LookupMultiSelection _multiSelection;
        private DataTable _table;

        public LookupRuntimeModel(ClientServiceResilientProxy client, LookupRuntimeGridBuilder gridBuilder,
                                  LookupSingleSelection singleSelection, LookupMultiSelection multiSelection)
        {
            _client = client;
            _gridBuilder = gridBuilder;
            _singleSelection = singleSelection;
            _multiSelection = multiSelection;
            _gridBuilder.SelectionChanged += (sender, e) =>
                                             {
                                                 if (!IsMultiSelect) _singleSelection.Select(_gridBuilder.SelectedValues().FirstOrDefault());
                                             };
            _singleSelection.UpdateQuery += (sender, e) => SetReturnValue(_singleSelection.Value);
            _multiSelection.UpdateQuery += (sender, e) => SetReturnValue(string.Join(",", _gridBuilder.SelectedValues()));
        }

        /// <summary>
        /// Raised when the query holds a newly chosen return value.
        /// </summary>
        public event EventHandler UpdateQuery;

        public Query Query { get; private set; }

        /// <summary>
        /// Whether several rows are chosen and applied together.
        /// </summary>
        public bool IsMultiSelect
        {
            get { return _gridBuilder.IsMultiSelect; }
            set { _gridBuilder.IsMultiSelect = value; }
        }

        public void QueryUpdated(Query query)
        {
            Query = query;
            RefreshData();
        }

        /// <summary>
        /// Runs the query again and shows its rows.
        /// </summary>
        public void RefreshData()
        {
            if (Query == null)
            {
                return;
            }
            _table = new DataTable();
            QueryResult result = _client.QueryGet(Query);
            foreach (string key in result.FieldKeys)
            {
                _table.Columns.Add(key, typeof(string)).Caption = result.GetField(key).Label;
            }
            result.InitReader();
            while (result.Read())
            {
                DataRow row = _table.NewRow();
                foreach (string key in result.FieldKeys)
                {
                    row[key] = result.GetStringValue(key);
                }
                _table.Rows.Add(row);
            }
            _gridBuilder.Build(_table);
        }

        /// <summary>
        /// Shows only the rows with a value that contains the text.
        /// </summary>
        public void SetFilter(string text)
        {
            if (_table == null)
            {
                return;
            }
            string escaped = text.Replace("'", "''").Replace("[", "[[]").Replace("*", "[*]").Replace("%", "[%]");
            _table.DefaultView.RowFilter = string.Join(" OR ",
                _table.Columns.Cast<DataColumn>().Select(c => string.Format("[{0}] LIKE '%{1}%'", c.ColumnName.Replace("]", "\\]"), escaped)));
        }

        public void RemoveFilter()
        {
            if (_table != null)
            {
                _table.DefaultView.RowFilter = string.Empty;
            }
        }

        /// <summary>
        /// An empty return value: no restriction, every value.
        /// </summary>
        public void InsertSelectAll()
        {
            SetReturnValue(string.Empty);
        }

        private void SetReturnValue(string value)
        {
            if (Query == null || value == null)
            {
                return;
            }
            Query.SetLookupReturnValue(value);
            if (UpdateQuery != null)
            {
                UpdateQuery(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Shows the lookup rows in the grid and gives the first-column values of the chosen rows.
    /// </summary>
    public class LookupRuntimeGridBuilder
    {
        private readonly XamDataGridEx _grid;

        public LookupRuntimeGridBuilder(XamDataGridEx grid)
        {
            _grid = grid;
            _grid.IsReadOnly = true;
            _grid.SelectionMode = System.Windows.Controls.DataGridSelectionMode.Single;
            _grid.SelectionChanged += (sender, e) =>
                                      {
                                          if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
                                      };
        }

        public event EventHandler SelectionChanged;

        public bool IsMultiSelect
        {
            get { return _grid.SelectionMode == System.Windows.Controls.DataGridSelectionMode.Extended; }
            set
            {
                _grid.SelectionMode = value ? System.Windows.Controls.DataGridSelectionMode.Extended
                                            : System.Windows.Controls.DataGridSelectionMode.Single;
            }
        }

        /// <summary>
        /// One field per column of the table, headed by its caption.
        /// </summary>
        public void Build(DataTable table)
        {
            _grid.DataSource = null;
            _grid.DefaultFieldLayout.Fields.Clear();
            foreach (DataColumn column in table.Columns)
            {
                _grid.DefaultFieldLayout.Fields.Add(new Infragistics.Windows.DataPresenter.Field { Name = column.ColumnName, Label = column.Caption });
            }
            _grid.DataSource = table.DefaultView;
        }

        public List<string> SelectedValues()
        {
            return _grid.SelectedItems.OfType<DataRowView>().Select(row => Convert.ToString(row[0])).ToList();
        }
    }

    /// <summary>
    /// A single chosen row: applied as soon as it is chosen.
    /// </summary>
    public class LookupSingleSelection
    {
        public event EventHandler UpdateQuery;

        public string Value { get; private set; }

        public void Select(string value)
        {
            Value = value;
            if (value != null && UpdateQuery != null)
            {
                UpdateQuery(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Several chosen rows: applied when the user applies them.
    /// </summary>
    public class LookupMultiSelection
    {
        public event EventHandler UpdateQuery;

        public void OnUpdateQuery()
        {
            if (UpdateQuery != null)
            {
                UpdateQuery(this, EventArgs.Empty);
            }
        }
    }
}
