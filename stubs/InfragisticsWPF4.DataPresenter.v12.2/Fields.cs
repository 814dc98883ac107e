// Stand-in for Infragistics WPF 12.2 (InfragisticsWPF4.DataPresenter.v12.2): the fields of a field
// layout, their settings, sorting, the cell presenters and the cell area of a record.
// Fields and settings notify their changes so the grid's columns follow them.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>
    /// One column of a grid: the property of the record it shows and its header.
    /// </summary>
    public class Field : INotifyPropertyChanged
    {
        private FieldSettings _settings = new FieldSettings();
        private string _label;
        private Visibility _visibility = Visibility.Visible;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }

        public string Label
        {
            get { return _label; }
            set { _label = value; Changed("Label"); }
        }

        public FieldSettings Settings { get { return _settings; } set { _settings = value; } }

        /// <summary>
        /// Whether the field's column is shown.
        /// </summary>
        public Visibility Visibility
        {
            get { return _visibility; }
            set { _visibility = value; Changed("Visibility"); }
        }

        public object Tag { get; set; }

        /// <summary>
        /// The layout holding the field.
        /// </summary>
        public FieldLayout Owner { get; internal set; }

        /// <summary>
        /// The position of the field in its layout.
        /// </summary>
        public int Index
        {
            get { return Owner == null ? -1 : Owner.Fields.IndexOf(this); }
        }

        /// <summary>
        /// Whether the records are grouped by this field (a group-by entry in its layout's sorted fields).
        /// </summary>
        public bool IsGroupBy
        {
            get
            {
                FieldSortDescription sort = Owner == null ? null : Owner.SortedFields[this];
                return sort != null && sort.IsGroupBy;
            }
        }

        /// <summary>
        /// How the records are sorted by this field, from its layout's sorted fields.
        /// </summary>
        public Infragistics.Windows.Controls.SortStatus SortStatus
        {
            get
            {
                FieldSortDescription sort = Owner == null ? null : Owner.SortedFields[this];
                if (sort == null)
                    return Infragistics.Windows.Controls.SortStatus.NotSorted;
                return sort.Direction == ListSortDirection.Descending
                           ? Infragistics.Windows.Controls.SortStatus.Descending
                           : Infragistics.Windows.Controls.SortStatus.Ascending;
            }
        }

        /// <summary>
        /// The formats of the summaries shown for this field in group rows.
        /// </summary>
        public string SummaryStringFormats { get; set; }

        private void Changed(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }

    /// <summary>
    /// The fields of a layout, found by position or by name.
    /// </summary>
    public class FieldCollection : ObservableCollection<Field>
    {
        private readonly FieldLayout _owner;

        public FieldCollection()
        {
        }

        internal FieldCollection(FieldLayout owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, Field item)
        {
            item.Owner = _owner;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, Field item)
        {
            item.Owner = _owner;
            base.SetItem(index, item);
        }

        public Field this[string name]
        {
            get { return this.FirstOrDefault(f => f.Name == name); }
        }
    }

    public class FieldSettings : DependencyObject
    {
        public bool? AllowEdit { get; set; }

        public bool? AllowGroupBy { get; set; }

        public bool? AllowResize { get; set; }

        public bool? AllowSummaries { get; set; }

        public SummaryUIType SummaryUIType { get; set; }

        public SummaryDisplayAreas? SummaryDisplayArea { get; set; }

        /// <summary>
        /// The widest a cell (and so the field's column) may grow.
        /// </summary>
        public double CellMaxWidth { get; set; }

        public double LabelMaxWidth { get; set; }

        public double LabelWidth { get; set; }

        public TextAlignment? LabelTextAlignment { get; set; }

        public Style LabelPresenterStyle { get; set; }

        /// <summary>
        /// The editor that edits the field's cells, and its style.
        /// </summary>
        public Type EditorType { get; set; }

        public Style EditorStyle { get; set; }

        public Style CellValuePresenterStyle { get; set; }

        public Type EditAsType { get; set; }

        public LabelClickAction LabelClickAction { get; set; }

        public CellClickAction CellClickAction { get; set; }
    }

    public class FieldLayoutSettings : DependencyObject
    {
        public FieldLayoutSettings()
        {
            AutoGenerateFields = true;
        }

        /// <summary>
        /// Whether the layout takes one field per property of the records.
        /// </summary>
        public bool AutoGenerateFields { get; set; }

        public RecordSelectorLocation RecordSelectorLocation { get; set; }

        /// <summary>
        /// Whether the grid shows a row for adding records.
        /// </summary>
        public bool? AllowAddNew { get; set; }

        public AllowClipboardOperations? AllowClipboardOperations { get; set; }

        /// <summary>
        /// Whether the user may move fields (reorder columns).
        /// </summary>
        public AllowFieldMoving? AllowFieldMoving { get; set; }

        /// <summary>
        /// Whether every other record is shown in another colour.
        /// </summary>
        public bool? HighlightAlternateRecords { get; set; }
    }

    [Flags]
    public enum AllowClipboardOperations
    {
        None = 0,
        Copy = 1,
        Cut = 2,
        Paste = 4,
        ClearContents = 8,
        All = Copy | Cut | Paste | ClearContents
    }

    public enum AllowFieldMoving
    {
        Default,
        No,
        Yes,
        WithinLogicalRow
    }

    public enum GroupByAreaLocation
    {
        Default,
        AboveDataArea,
        None
    }

    public enum RecordLoadMode
    {
        Default,
        PreloadRecords,
        LoadOnDemand
    }

    public class FieldSortDescription
    {
        private Field _field;
        private string _fieldName;

        public FieldSortDescription()
        {
        }

        public FieldSortDescription(string fieldName, ListSortDirection direction, bool isGroupBy)
        {
            FieldName = fieldName;
            Direction = direction;
            IsGroupBy = isGroupBy;
        }

        /// <summary>
        /// The field sorted by; setting it sets the field name.
        /// </summary>
        public Field Field
        {
            get { return _field; }
            set
            {
                _field = value;
                if (value != null) _fieldName = value.Name;
            }
        }

        public string FieldName
        {
            get { return _fieldName; }
            set { _fieldName = value; }
        }

        public ListSortDirection Direction { get; set; }

        public bool IsGroupBy { get; set; }
    }

    /// <summary>
    /// The sorted and grouped-by fields of a layout, found by field.
    /// </summary>
    public class FieldSortDescriptionCollection : ObservableCollection<FieldSortDescription>
    {
        public FieldSortDescription this[Field field]
        {
            get { return this.FirstOrDefault(s => s.Field == field || (s.Field == null && field != null && s.FieldName == field.Name)); }
        }

        public bool Contains(Field field)
        {
            return this[field] != null;
        }

        /// <summary>
        /// Drops the sort entries that are not group-by entries.
        /// </summary>
        public void ClearNonGroupByFields()
        {
            foreach (FieldSortDescription sort in this.Where(s => !s.IsGroupBy).ToList())
            {
                Remove(sort);
            }
        }
    }

    public enum LabelClickAction
    {
        Default,
        Nothing,
        SortByOneFieldOnly,
        ToggleRecordSelection
    }

    public enum CellClickAction
    {
        Default,
        EnterEditModeIfAllowed,
        SelectCell,
        SelectRecord,
        ToggleRecordSelection
    }

    public enum RecordSelectorLocation
    {
        Default,
        None,
        LeftOfCellArea
    }

    /// <summary>
    /// The presenter of one cell's value.
    /// </summary>
    public class CellValuePresenter : ContentControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(CellValuePresenter));

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }

    /// <summary>
    /// The area of a record's cells; its data context is the record's item.
    /// </summary>
    public class DataRecordCellArea : ContentControl
    {
        public DataRecord Record
        {
            get
            {
                XamDataGrid grid = (XamDataGrid)Utilities.GetAncestorFromType(this, typeof(XamDataGrid), false);
                return grid == null ? new DataRecord { DataItem = DataContext } : ((DataPresenterBase)grid).RecordFor(DataContext);
            }
        }
    }
}

namespace Infragistics.Windows.DataPresenter.Events
{
    public class FieldLayoutInitializedEventArgs : EventArgs
    {
        public FieldLayoutInitializedEventArgs(FieldLayout fieldLayout)
        {
            FieldLayout = fieldLayout;
        }

        public FieldLayout FieldLayout { get; private set; }
    }
}
