/*
 * Holds a table page element: a DataTable of results, its column view models split into output and
 * group columns, the selected rows and column, and a table style. ToModel and FromModel convert to
 * and from TableContent, storing the table as DataContractSerializer XML text. Column and group
 * edits first send a ContainerContentChanged message describing the change, then change the lists,
 * then raise TableUpdated so views can redraw. Row selection changes are reported through
 * ContentSelectionChangedMessage, but only for instances made with the three-argument constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents
{
    public class TableContentViewModel : ContentViewModelBase
    {
        public ReportPresentationBase ReportBinding { get; set; }
        public const string GRAND_TOTAL_LABEL = "Grand total";
        private List<TableColumnViewModel> _outputColumns = new List<TableColumnViewModel>();
        private List<TableColumnViewModel> _groupColumns;
        private DataTable _dataTable;
        private readonly ObservableCollection2<DataRowView> _selectedRows = new ObservableCollection2<DataRowView>();
        private TableColumnViewModel _selectedColumn;
        private TableContentStyleViewModel _style;

        public TableContentViewModel()
        {
        }

        /// <summary>
        /// The selection handler is attached before DataTable is set, so the first-row selection
        /// made by the DataTable setter already sends a selection message. Each output column gets
        /// this view model as its logical parent; group columns do not.
        /// </summary>
        public TableContentViewModel(DataTable dataTable, List<TableColumnViewModel> outputColumns, List<TableColumnViewModel> groupColumns)
        {
            SelectedRows.CollectionChanged += (sender, e) => Handle(new ContentSelectionChangedMessage(this));
            DataTable = dataTable;
            OutputColumns = outputColumns;
            GroupColumns = groupColumns;
            foreach (var c in OutputColumns)
            {
                c.LinkLogicalParent(this);
            }
        }

        /// <summary>
        /// Both lists are created on first read when null, so callers never see null. Setting them
        /// raises property change.
        /// </summary>
        public List<TableColumnViewModel> GroupColumns { get { return _groupColumns ?? (_groupColumns = new List<TableColumnViewModel>()); } set { Set(() => GroupColumns, ref _groupColumns, value); } }
        public List<TableColumnViewModel> OutputColumns { get { return _outputColumns ?? (_outputColumns = new List<TableColumnViewModel>()); } set { Set(() => OutputColumns, ref _outputColumns, value); } }

        public DataTable DataTable
        {
            get { return _dataTable; }
            // After the table is stored, the first row of its default view is added to
            // SelectedRows when there is one; rows selected earlier are not removed here.
            // TableUpdated is raised even when the value is null.
            set
            {
                Set(() => DataTable, ref _dataTable, value);
                if (DataTable != null)
                {
                    var dataView = DataTable.DefaultView;
                    if (dataView != null && dataView.Count > 0)
                        SelectedRows.Add(DataTable.DefaultView[0]);
                }
                RaiseTableUpdated();
            }
        }

        public event EventHandler TableUpdated;
        public static string TableUpdatedEventName { get { return "TableUpdated"; } }
        public ObservableCollection<DataRowView> SelectedRows { get { return _selectedRows; } }
        /// <summary>
        /// Keeps the columns' IsSelected flags in step: only when the value really changes is the
        /// old column cleared and the new one marked.
        /// </summary>
        public TableColumnViewModel SelectedColumn
        {
            get { return _selectedColumn; }
            set
            {
                var oldValue = _selectedColumn;
                if (Set(() => SelectedColumn, ref _selectedColumn, value))
                {
                    if (oldValue != null)
                        oldValue.IsSelected = false;
                    if (_selectedColumn != null)
                        _selectedColumn.IsSelected = true;
                }
            }
        }

        public TableContentStyleViewModel TableStyle { get { return _style ?? (_style = new TableContentStyleViewModel()); } set { _style = value; } }
        public bool HasSparklines
        {
            get { return OutputColumns.Any(c => c.IsSparklineData); }
        }

        public TableContent ToModel()
        {
            var stringBuilder = new StringBuilder();
            if (DataTable != null)
            {
                // DataTable serialization needs a non-empty TableName, so a fresh GUID is assigned
                // on each save, which also renames the live table. With no table, the stored text
                // is empty.
                DataTable.TableName = Guid.NewGuid().ToString();
                var serializer = new DataContractSerializer(typeof (DataTable));
                using (var writer = XmlWriter.Create(stringBuilder, new XmlWriterSettings { Indent = true}))
                {
                    serializer.WriteObject(writer, DataTable);
                }
            }
            var model = new TableContent
            {
                ReportBinding = ReportBinding,
                Title = Id,
                DataTable = stringBuilder.ToString(),
                TableStyle = TableStyle.ToModel(),
                OutputColumns = OutputColumns.Select(c => c.ToModel()).ToList(),
                GroupColumns = GroupColumns.Select(c => c.ToModel()).ToList(),
            };
            return model;
        }

        /// <summary>
        /// An empty DataTable string gives a null table, and null column lists become empty ones.
        /// Id, ReportBinding and TableStyle are set after the constructor has already run the
        /// DataTable setter.
        /// </summary>
        public static TableContentViewModel FromModel(TableContent content)
        {
            DataTable dataTable = null;
            if (!string.IsNullOrEmpty(content.DataTable))
            {
                var serializer = new DataContractSerializer(typeof (DataTable));
                using (var reader = XmlReader.Create(new StringReader(content.DataTable)))
                {
                    dataTable = serializer.ReadObject(reader) as DataTable;
                }
            }
            var outputColumns = content.OutputColumns ?? new List<TableColumn>();
            var groupColumns = content.GroupColumns ?? new List<TableColumn>();
            return new TableContentViewModel(dataTable, outputColumns.Select(c => TableColumnViewModel.FromModel(c)).ToList(), groupColumns.Select(c => TableColumnViewModel.FromModel(c)).ToList())
            {
                Id = content.Title,
                ReportBinding = content.ReportBinding,
                TableStyle = TableContentStyleViewModel.FromModel(content.TableStyle)
            };
        }

        /// <summary>
        /// Copies this table's look onto target. The style is round-tripped through its model so
        /// target gets its own copy, while target keeps its own IsInteractive. Columns are matched
        /// by Name, and duplicate names in this table make ToDictionary throw. For a match, the
        /// column style is cloned, and the format string is copied only when the source column has
        /// no ColumnBinding. Unmatched target columns are left alone.
        /// </summary>
        public void ApplyStyle(TableContentViewModel target)
        {
            if (target != null)
            {
                var previousStyle = target.TableStyle;
                target.TableStyle = TableContentStyleViewModel.FromModel(TableStyle.ToModel());
                target.TableStyle.IsInteractive = previousStyle.IsInteractive;

                var dictionary = OutputColumns.ToDictionary(c => c.Name);
                foreach (var column in target.OutputColumns)
                {
                    TableColumnViewModel sourceColumn;
                    if (dictionary.TryGetValue(column.Name, out sourceColumn))
                    {
                        if (sourceColumn.ColumnBinding == null)
                        {
                            column.FormatString = sourceColumn.FormatString;
                        }
                        column.ColumnStyle = sourceColumn.ColumnStyle.Clone();
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when any column holds sparkline data or when either index is outside
        /// 0..Count-1. For example, with three columns, MoveColumn(0, 3) is ignored.
        /// </summary>
        public void MoveColumn(int fromIndex, int toIndex)
        {
            if (!HasSparklines && fromIndex >= 0 && toIndex >= 0 && fromIndex < OutputColumns.Count && toIndex < OutputColumns.Count)
            {
                Handle(new ContainerContentChanged(new TableColumnMoved(fromIndex, toIndex)));
                OutputColumns.Move(fromIndex, toIndex);
                RaiseTableUpdated();
            }
        }

        /// <summary>
        /// There is no bounds check: an insertIndex above the current group count makes Insert
        /// throw, after the message has already been sent.
        /// </summary>
        public void AddGroup(int insertIndex, TableColumnViewModel column)
        {
            Handle(new ContainerContentChanged(new TableGroupAdded(insertIndex, column)));
            OutputColumns.Remove(column);
            GroupColumns.Insert(insertIndex, column);
            RaiseTableUpdated();
        }

        /// <summary>
        /// The message carries the index the column had before removal. The column goes back to the
        /// end of the output columns, not to its earlier place.
        /// </summary>
        public void RemoveGroup(TableColumnViewModel column)
        {
            if (GroupColumns.Contains(column))
            {
                var index = GroupColumns.IndexOf(column);
                Handle(new ContainerContentChanged(new TableGroupRemoved(index)));
                GroupColumns.Remove(column);
                OutputColumns.Add(column);
                RaiseTableUpdated();
            }
        }

        /// <summary>
        /// Ignores columns that are not group columns. The message carries the old index and the
        /// target index.
        /// </summary>
        public void MoveGroup(TableColumnViewModel column, int moveTo)
        {
            if (GroupColumns.Contains(column))
            {
                var index = GroupColumns.IndexOf(column);
                Handle(new ContainerContentChanged(new TableGroupMoved(index, moveTo)));
                GroupColumns.Move(index, moveTo);
                RaiseTableUpdated();
            }
        }

        private void RaiseTableUpdated() { if (TableUpdated != null) TableUpdated.Invoke(this, new EventArgs()); }
    }

    /// <summary>
    /// Style for a table element: background color, border flag and whether the table is
    /// interactive. It converts to and from TableContentStyle, with the color stored in its string
    /// form.
    /// </summary>
    public class TableContentStyleViewModel : ViewModelBase
    {
        private Color _background;
        private bool _isShowBorder;
        private bool _isInteractive;

        public Color Background { get { return _background; } set { Set(() => Background, ref _background, value); } }
        public bool IsShowBorder { get { return _isShowBorder; } set { Set(() => IsShowBorder, ref _isShowBorder, value); } }

        public TableContentStyle ToModel()
        {
            return new TableContentStyle
            {
                Background = Background.ToString(),
                IsInteractive = IsInteractive,
                IsShowBorder = IsShowBorder
            };
        }

        /// <summary>
        /// A null model gives a default style. An empty background string becomes Transparent, and
        /// other strings are parsed by ColorConverter.
        /// </summary>
        public static TableContentStyleViewModel FromModel(TableContentStyle tableStyle)
        {
            if (tableStyle == null)
                return new TableContentStyleViewModel();
            var background = String.IsNullOrEmpty(tableStyle.Background) ? Colors.Transparent : ((Color) ColorConverter.ConvertFromString(tableStyle.Background));
            return new TableContentStyleViewModel
            {
                Background = background,
                IsInteractive = tableStyle.IsInteractive, 
                IsShowBorder = tableStyle.IsShowBorder
            };
        }

        public bool IsInteractive
        {
            get { return _isInteractive; }
            set { Set(() => IsInteractive, ref _isInteractive, value); }
        }

        private bool _canReorderColumns = true;
    }
}
