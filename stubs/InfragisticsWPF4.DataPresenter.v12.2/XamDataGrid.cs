// Stand-in for Infragistics WPF 12.2 (InfragisticsWPF4.DataPresenter.v12.2): the data grid, the
// plain WPF DataGrid. The fields of the default layout become its columns; its items are its
// records, its current item the active record, its selected rows and cells the selected items.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>
    /// Imitates the Infragistics XamDataGrid on top of the plain WPF DataGrid: the default layout's
    /// fields become text columns, each item becomes one cached record, the current item stands for
    /// the active record, and the DataGrid's own events are raised again as the presenter's record,
    /// cell and selection events. In Infragistics, XamDataGrid is itself a DataPresenterBase; here
    /// it only casts to one explicitly, and the cast returns an inner adapter.
    /// </summary>
    public class XamDataGrid : DataGrid
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(IEnumerable), typeof(XamDataGrid),
            new PropertyMetadata(null, (d, e) => ((XamDataGrid)d).ItemsSource = (IEnumerable)e.NewValue));

        private FieldLayoutSettings _fieldLayoutSettings = new FieldLayoutSettings();
        private readonly Dictionary<DataGridColumn, Field> _columnFields = new Dictionary<DataGridColumn, Field>();
        private FieldCollection _watchedFields;
        private object _activeItem;
        private readonly ObservableCollection<FieldLayout> _fieldLayouts = new ObservableCollection<FieldLayout>();
        private readonly FieldSettings _fieldSettings = new FieldSettings();
        private readonly ConditionalWeakTable<object, DataRecord> _records = new ConditionalWeakTable<object, DataRecord>();
        private readonly GridPresenter _presenter;
        private readonly DataPresenterBase.SelectedItemHolder _selectedItems;
        private bool? _autoFit;
        private Infragistics.Windows.Controls.ItemContainerGenerationMode _recordContainerGenerationMode;

        public XamDataGrid()
        {
            AutoGenerateColumns = false;
            _presenter = new GridPresenter(this);
            _selectedItems = new DataPresenterBase.SelectedItemHolder(_presenter);
            ColumnReordered += (sender, e) => Raise(FieldPositionChanged, new Events.FieldPositionChangedEventArgs());
            Loaded += (sender, e) => BuildColumns();
            // The columns follow the fields of the default layout.
            FieldLayouts.CollectionChanged += (sender, e) => WatchFields();
            // The grid's own events, raised as the data presenter's record events.
            LoadingRow += (sender, e) =>
            {
                if (e.Row.Item != System.Windows.Data.CollectionView.NewItemPlaceholder)
                    Raise(InitializeRecord, new Events.InitializeRecordEventArgs { Record = RecordFor(e.Row.Item) });
            };
            InitializingNewItem += (sender, e) =>
            {
                DataRecord record = RecordFor(e.NewItem);
                record.IsAddRecord = true;
                Raise(RecordAdded, new Events.RecordAddedEventArgs { Record = record });
            };
            // Both selection events come after the DataGrid has already changed its selection, so
            // SelectedItemsChanging can't stop or see the change in advance, unlike Infragistics,
            // where it is raised before the selection changes.
            SelectionChanged += (sender, e) =>
            {
                Raise(SelectedItemsChanging, new Events.SelectedItemsChangingEventArgs());
                Raise(SelectedItemsChanged, new Events.SelectedItemsChangedEventArgs());
            };
            // The active record is the current item: activated when the current item moves.
            CurrentCellChanged += (sender, e) =>
            {
                if (CurrentItem == _activeItem)
                    return;
                _activeItem = CurrentItem;
                if (ActiveRecord != null)
                    Raise(RecordActivated, new Events.RecordActivatedEventArgs { Record = ActiveRecord });
            };
            CellEditEnding += (sender, e) =>
            {
                DataRecord record = RecordFor(e.Row.Item);
                Events.EditModeEndingEventArgs ending = new Events.EditModeEndingEventArgs();
                Raise(EditModeEnding, ending);
                Events.CellUpdatingEventArgs updating = new Events.CellUpdatingEventArgs { Record = record };
                Raise(CellUpdating, updating);
                if (ending.Cancel || updating.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
                Raise(EditModeEnded, new Events.EditModeEndedEventArgs());
                Raise(CellUpdated, new Events.CellUpdatedEventArgs { Record = record });
            };
            RowEditEnding += (sender, e) =>
            {
                DataRecord record = RecordFor(e.Row.Item);
                Events.RecordUpdatingEventArgs updating = new Events.RecordUpdatingEventArgs { Record = record };
                Raise(RecordUpdating, updating);
                e.Cancel = updating.Cancel || updating.Action != Events.RecordUpdatingAction.AcceptChanges;
                if (!e.Cancel)
                    record.IsAddRecord = false;
                else if (updating.Action == Events.RecordUpdatingAction.CancelUpdateDiscardChanges)
                    Dispatcher.BeginInvoke(new System.Action(() => CancelEdit(DataGridEditingUnit.Row)));
            };
            AddHandler(System.Windows.Controls.ScrollViewer.ScrollChangedEvent, new System.Windows.Controls.ScrollChangedEventHandler((sender, e) =>
                Raise(RecordsInViewChanged, new Events.RecordsInViewChangedEventArgs())));
            PreviewKeyDown += (sender, e) =>
            {
                if (e.Key != System.Windows.Input.Key.Delete || base.SelectedItems.Count == 0)
                    return;
                Events.RecordsDeletingEventArgs deleting = new Events.RecordsDeletingEventArgs();
                foreach (object item in base.SelectedItems)
                    deleting.Records.Add(RecordFor(item));
                Raise(RecordsDeleting, deleting);
                e.Handled = deleting.Cancel;
            };
        }

        public event System.EventHandler<Events.RecordActivatedEventArgs> RecordActivated;

        public event System.EventHandler<Events.InitializeRecordEventArgs> InitializeRecord;

        public event System.EventHandler<Events.RecordAddedEventArgs> RecordAdded;

        public event System.EventHandler<Events.RecordUpdatingEventArgs> RecordUpdating;

        public event System.EventHandler<Events.RecordsDeletingEventArgs> RecordsDeleting;

        public event System.EventHandler<Events.CellUpdatingEventArgs> CellUpdating;

        public event System.EventHandler<Events.CellUpdatedEventArgs> CellUpdated;

        public event System.EventHandler<Events.EditModeEndingEventArgs> EditModeEnding;

        public event System.EventHandler<Events.EditModeEndedEventArgs> EditModeEnded;

        public event System.EventHandler<Events.SelectedItemsChangingEventArgs> SelectedItemsChanging;

        public event System.EventHandler<Events.SelectedItemsChangedEventArgs> SelectedItemsChanged;

        public event System.EventHandler<Events.RecordsInViewChangedEventArgs> RecordsInViewChanged;

        private void Raise<T>(System.EventHandler<T> handler, T args) where T : System.EventArgs
        {
            if (handler != null)
                handler(this, args);
        }

        /// <summary>
        /// Raised once the layout of the records is made, before its fields become columns.
        /// </summary>
        public event System.EventHandler<Events.FieldLayoutInitializedEventArgs> FieldLayoutInitialized;

        public FieldLayoutSettings FieldLayoutSettings
        {
            get { return _fieldLayoutSettings; }
            set { _fieldLayoutSettings = value; }
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            if (newValue == null)
            {
                return;
            }
            FieldLayout layout = DefaultFieldLayout;
            if (FieldLayoutSettings.AutoGenerateFields && layout.Fields.Count == 0)
            {
                System.ComponentModel.PropertyDescriptorCollection properties =
                    newValue is System.ComponentModel.ITypedList
                        ? ((System.ComponentModel.ITypedList)newValue).GetItemProperties(null)
                        : FirstItemProperties(newValue);
                foreach (System.ComponentModel.PropertyDescriptor property in properties)
                {
                    layout.Fields.Add(new Field { Name = property.Name });
                }
            }
            if (FieldLayoutInitialized != null)
            {
                FieldLayoutInitialized(this, new Events.FieldLayoutInitializedEventArgs(layout));
            }
            BuildColumns();
        }

        private static System.ComponentModel.PropertyDescriptorCollection FirstItemProperties(IEnumerable items)
        {
            foreach (object item in items)
            {
                return System.ComponentModel.TypeDescriptor.GetProperties(item);
            }
            return System.ComponentModel.PropertyDescriptorCollection.Empty;
        }

        /// <summary>
        /// Rebuilds the columns when fields of the default layout are added, moved or removed.
        /// </summary>
        private void WatchFields()
        {
            if (_watchedFields != null)
                _watchedFields.CollectionChanged -= OnFieldsChanged;
            _watchedFields = FieldLayouts.Count == 0 ? null : FieldLayouts[0].Fields;
            if (_watchedFields != null)
                _watchedFields.CollectionChanged += OnFieldsChanged;
            OnFieldsChanged(this, null);
        }

        private void OnFieldsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (IsLoaded)
                BuildColumns();
        }

        /// <summary>
        /// One column per field of the layout, headed by its label and shown as the field is; the
        /// field's settings, else the layout's, else the grid's, say whether it is editable and
        /// resizable; the layout settings say whether rows may be added and columns moved.
        /// </summary>
        private void BuildColumns()
        {
            Columns.Clear();
            _columnFields.Clear();
            FieldLayout layout = DefaultFieldLayout;
            foreach (Field field in layout.Fields)
            {
                // Every field becomes a text column whatever its data type, unlike Infragistics,
                // which picks an editor for a field from its type, such as a check box for
                // booleans.
                DataGridTextColumn column = new DataGridTextColumn
                                                {
                                                    Binding = new System.Windows.Data.Binding(field.Name),
                                                    IsReadOnly = Setting(field, s => s.AllowEdit) == false,
                                                    CanUserResize = Setting(field, s => s.AllowResize) != false
                                                };
                System.Windows.Data.BindingOperations.SetBinding(column, DataGridColumn.HeaderProperty,
                    new System.Windows.Data.Binding("Label") { Source = field, TargetNullValue = field.Name });
                System.Windows.Data.BindingOperations.SetBinding(column, DataGridColumn.VisibilityProperty,
                    new System.Windows.Data.Binding("Visibility") { Source = field });
                if (field.Settings.CellMaxWidth > 0)
                    column.MaxWidth = field.Settings.CellMaxWidth;
                _columnFields.Add(column, field);
                Columns.Add(column);
            }
            bool? allowAddNew = layout.Settings.AllowAddNew ?? FieldLayoutSettings.AllowAddNew;
            if (allowAddNew.HasValue)
                CanUserAddRows = allowAddNew.Value;
            AllowFieldMoving? allowFieldMoving = layout.Settings.AllowFieldMoving ?? FieldLayoutSettings.AllowFieldMoving;
            if (allowFieldMoving.HasValue)
                CanUserReorderColumns = allowFieldMoving.Value != AllowFieldMoving.No;
        }

        private bool? Setting(Field field, System.Func<FieldSettings, bool?> setting)
        {
            return setting(field.Settings) ?? setting(DefaultFieldLayout.FieldSettings) ?? setting(FieldSettings);
        }

        private Field FieldOf(DataGridColumn column)
        {
            Field field;
            return column != null && _columnFields.TryGetValue(column, out field) ? field : null;
        }

        private DataGridColumn ColumnOf(Field field)
        {
            foreach (KeyValuePair<DataGridColumn, Field> pair in _columnFields)
            {
                if (pair.Value == field)
                    return pair.Key;
            }
            return null;
        }

        /// <summary>
        /// Raised when the user moves a field (column) to another position.
        /// </summary>
        public event System.EventHandler<Events.FieldPositionChangedEventArgs> FieldPositionChanged;

        public ObservableCollection<FieldLayout> FieldLayouts { get { return _fieldLayouts; } }

        /// <summary>
        /// The layout of the records: the first layout, made when there is none; setting it replaces
        /// the first layout.
        /// </summary>
        public FieldLayout DefaultFieldLayout
        {
            get
            {
                if (_fieldLayouts.Count == 0)
                {
                    _fieldLayouts.Add(new FieldLayout());
                }
                return _fieldLayouts[0];
            }
            set
            {
                if (_fieldLayouts.Count == 0)
                    _fieldLayouts.Add(value);
                else
                    _fieldLayouts[0] = value;
            }
        }

        /// <summary>
        /// The settings every field of the grid starts from.
        /// </summary>
        public FieldSettings FieldSettings { get { return _fieldSettings; } }

        /// <summary>
        /// The selected records and cells (the grid's selected rows and cells).
        /// </summary>
        public new DataPresenterBase.SelectedItemHolder SelectedItems { get { return _selectedItems; } }

        /// <summary>
        /// One record per item shown, in the grid's order.
        /// </summary>
        public RecordCollection Records
        {
            get { return new RecordCollection(Items.Cast<object>().Where(item => item != CollectionView.NewItemPlaceholder).Select(item => (Record)RecordFor(item)).ToList()); }
        }

        /// <summary>
        /// The records the grid's view shows (after its filter), in its order.
        /// </summary>
        public RecordCollection ViewableRecords
        {
            get { return Records; }
        }

        /// <summary>
        /// The record of the grid's current item; setting it moves the current item.
        /// </summary>
        public Record ActiveRecord
        {
            get { return CurrentItem == null || CurrentItem == CollectionView.NewItemPlaceholder ? null : RecordFor(CurrentItem); }
            set
            {
                DataRecord record = value as DataRecord;
                CurrentItem = record == null ? null : record.DataItem;
            }
        }

        /// <summary>
        /// The cell of the grid's current cell.
        /// </summary>
        public Cell ActiveCell
        {
            get
            {
                if (!CurrentCell.IsValid || CurrentCell.Item == CollectionView.NewItemPlaceholder)
                    return null;
                Field field = FieldOf(CurrentCell.Column);
                return field == null ? null : RecordFor(CurrentCell.Item).Cells[field];
            }
        }

        /// <summary>
        /// Whether the columns share out the grid's width.
        /// </summary>
        public bool? AutoFit
        {
            get { return _autoFit; }
            set
            {
                _autoFit = value;
                ColumnWidth = value == true ? new DataGridLength(1, DataGridLengthUnitType.Star) : DataGridLength.Auto;
            }
        }

        /// <summary>
        /// Stored only and never read, so the grid shows no group-by area anywhere; in Infragistics
        /// this value places the group-by area or hides it.
        /// </summary>
        public GroupByAreaLocation GroupByAreaLocation { get; set; }

        /// <summary>
        /// Stored only and has no effect, since every item is turned into a record as the DataGrid
        /// asks for it; in Infragistics this value chooses between preloading all records and
        /// loading them on demand.
        /// </summary>
        public RecordLoadMode RecordLoadMode { get; set; }

        /// <summary>
        /// How row containers are made: recycled, or made for each record.
        /// </summary>
        public Infragistics.Windows.Controls.ItemContainerGenerationMode RecordContainerGenerationMode
        {
            get { return _recordContainerGenerationMode; }
            set
            {
                _recordContainerGenerationMode = value;
                VirtualizingPanel.SetVirtualizationMode(this, value == Infragistics.Windows.Controls.ItemContainerGenerationMode.Recycle
                                                                  ? VirtualizationMode.Recycling
                                                                  : VirtualizationMode.Standard);
            }
        }

        public void BringRecordIntoView(Record record)
        {
            DataRecord dataRecord = record as DataRecord;
            if (dataRecord != null)
                ScrollIntoView(dataRecord.DataItem);
        }

        /// <summary>
        /// The one record of an item: the same record every time, so its state (tag, expansion)
        /// stays with the item.
        /// </summary>
        private DataRecord RecordFor(object item)
        {
            DataRecord record = _records.GetValue(item, key => new DataRecord { DataItem = key });
            record.Presenter = _presenter;
            record.FieldLayout = DefaultFieldLayout;
            return record;
        }

        /// <summary>
        /// Whether the cell of the field in the record's row is being edited.
        /// </summary>
        private bool IsInEditMode(Cell cell)
        {
            DataGridColumn column = ColumnOf(cell.Field);
            System.Windows.FrameworkElement content = column == null ? null : column.GetCellContent(cell.Record.DataItem);
            DataGridCell gridCell = content == null ? null : content.Parent as DataGridCell;
            return gridCell != null && gridCell.IsEditing;
        }

        /// <summary>
        /// The grid as a data presenter, as the grid is cast to one.
        /// </summary>
        public static explicit operator DataPresenterBase(XamDataGrid grid)
        {
            return grid == null ? null : grid._presenter;
        }

        /// <summary>
        /// The data presenter of a grid: its layout, records and selection.
        /// </summary>
        private sealed class GridPresenter : DataPresenterBase
        {
            private readonly XamDataGrid _grid;

            public GridPresenter(XamDataGrid grid)
            {
                _grid = grid;
            }

            public override FieldLayout DefaultFieldLayout
            {
                get { return _grid.DefaultFieldLayout; }
                set { _grid.DefaultFieldLayout = value; }
            }

            internal override DataRecord RecordFor(object item)
            {
                return _grid.RecordFor(item);
            }

            internal override Record ActiveRecord
            {
                get { return _grid.ActiveRecord; }
                set { _grid.ActiveRecord = value; }
            }

            internal override RecordCollection Records { get { return _grid.Records; } }

            internal override bool IsInEditMode(Cell cell)
            {
                return _grid.IsInEditMode(cell);
            }

            internal override IEnumerable SelectedDataItems { get { return _grid.GridSelectedItems; } }

            internal override void SelectDataItem(object item)
            {
                if (_grid.SelectionMode == DataGridSelectionMode.Single)
                    _grid.SelectedItem = item;
                else
                    _grid.GridSelectedItems.Add(item);
            }

            internal override void UnselectDataItem(object item)
            {
                if (_grid.SelectionMode != DataGridSelectionMode.Single)
                    _grid.GridSelectedItems.Remove(item);
                else if (_grid.SelectedItem == item)
                    _grid.SelectedItem = null;
            }

            internal override void UnselectAllRecords()
            {
                _grid.UnselectAll();
            }

            internal override IEnumerable<Cell> SelectedCells
            {
                get
                {
                    if (_grid.SelectionUnit == DataGridSelectionUnit.FullRow)
                        return Enumerable.Empty<Cell>();
                    return _grid.SelectedCells
                                .Where(info => info.Item != CollectionView.NewItemPlaceholder && _grid.FieldOf(info.Column) != null)
                                .Select(info => _grid.RecordFor(info.Item).Cells[_grid.FieldOf(info.Column)])
                                .ToList();
                }
            }

            internal override void UnselectAllCells()
            {
                if (_grid.SelectionUnit != DataGridSelectionUnit.FullRow)
                    _grid.UnselectAllCells();
            }
        }

        private IList GridSelectedItems { get { return base.SelectedItems; } }

        /// <summary>
        /// The records shown: the grid's items source.
        /// </summary>
        public IEnumerable DataSource
        {
            get { return (IEnumerable)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }
    }
}
