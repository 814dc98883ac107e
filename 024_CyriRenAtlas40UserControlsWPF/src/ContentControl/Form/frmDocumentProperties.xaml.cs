/*
 * Shows a dialog with a grid of checkbox entries and hands the checked entries to a caller's
 * callback when OK is pressed. The constructor is private, so one of three static factories builds
 * each form: each fills a SelectableList and picks the grid columns as name/label pairs, and two
 * of them cap selection at one entry. The columns are added when the grid's field layout
 * initializes, and static helpers turn the returned list into a formula string or into the first
 * entry's method name, field key or column name. SelectableEntryBase reports each IsSelected
 * change to a list callback and to data binding.
 */
#pragma warning disable 1591

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using CyriRen.Atlas40.AtlasCommonClient.WPF;
    using Infragistics.Windows.DataPresenter;
    using Infragistics.Windows.DataPresenter.Events;
    using System.Text;
    using CyriRen.Atlas40.AtlasCommon;
    using AtlasCommon.AxType;
    using System.Collections.Generic;
    using System.ComponentModel;
    /// <summary>
    /// Interaction logic for frmDocumentProperties.xaml
    /// </summary>
    public partial class frmDocumentProperties : frmBase {

        #region Delegates

        public delegate void ApplySelectedItemsDelegate(List<SelectableEntryBase> selectedItems);

        #endregion

        private ApplySelectedItemsDelegate applySelectedItems;
        readonly List<NameLabelClass> _propertyNames = new List<NameLabelClass>();
        SelectableList _dataList;

        /// <summary>
        /// Fills the column list before the grid gets its data source, since the field-layout
        /// handler reads it when building columns.
        /// </summary>
        private frmDocumentProperties(AtlasUserControlBase host, SelectableList dataList, string title, List<NameLabelClass> propertyNames,ApplySelectedItemsDelegate inApplySelectedItems) : base(host) {
            _propertyNames.Clear();
            _propertyNames.AddRange(propertyNames);
            InitializeComponent();

            Title = title;
            Location();
            DataList = dataList;
            xdgSelectionGrid.DataSource = DataList.Items;

            applySelectedItems = inApplySelectedItems;
        }

        /// <summary>
        /// Guards the checkbox handler against re-entry while it is setting IsSelected.
        /// </summary>
        bool isChanging = false;

        public SelectableList DataList {
            get {
                return _dataList;
            }
            set {
                _dataList = value;
            }
        }

        private void RecordCheckBox_ValueChanged(object sender, RoutedEventArgs e) {
            if (!isChanging) {
                isChanging = true;
                // Walks up from the clicked checkbox to its record's cell area to find which data
                // item it belongs to; a click outside a record changes nothing.
                DataRecordCellArea cell = Infragistics.Windows.Utilities.GetAncestorFromType(e.OriginalSource as DependencyObject, typeof(DataRecordCellArea), true) as DataRecordCellArea;
                if (cell != null) {
                    SelectableEntryBase item = (SelectableEntryBase)cell.Record.DataItem;
                    item.IsSelected = ((CheckBox)sender).IsChecked.Value;
                }
                isChanging = false;
            }
            // Marked handled whether or not the guard let the change through.
            e.Handled = true;
            return;
        }

        private void cmdOK_Click(object sender, RoutedEventArgs e) {
            List<SelectableEntryBase> selectedItems = new List<SelectableEntryBase>();
            // Copies the list's selected entries so the callback gets a plain List; the form
            // closes after the callback returns.
            foreach (SelectableEntryBase entry in DataList.GetSelectedEntries()) {
                selectedItems.Add(entry);
                
            }
            applySelectedItems(selectedItems);
            Close();
        }

        private void cmdClose_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void xdgSelectionGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e) {
            Field field;
            // Each name/label pair becomes one read-only grid column bound by name to a property
            // of the entries; clicking its label or a cell toggles the record's selection.
            foreach (NameLabelClass nlc in _propertyNames) {
                field = new Field();
                field.Settings.LabelClickAction = LabelClickAction.ToggleRecordSelection;
                field.Name = nlc.Name;
                field.Label = nlc.Label;

                field.Settings.AllowEdit = false;
                field.Settings.CellClickAction = CellClickAction.ToggleRecordSelection;

                xdgSelectionGrid.DefaultFieldLayout.Fields.Add(field);

                // Only the first column added becomes the ascending sort, and only if no sort
                // exists yet.
                if (xdgSelectionGrid.DefaultFieldLayout.SortedFields.Count == 0) {
                    xdgSelectionGrid.DefaultFieldLayout.SortedFields.Add(new FieldSortDescription(nlc.Name, ListSortDirection.Ascending,false));
                }
            }
        }

        public static string GetDocumentProperties(List<SelectableEntryBase> selectedItems) {
            StringBuilder sb = new StringBuilder();
            foreach (SelectableEntryBase entry in selectedItems) {
                // Each entry must be a SelectableDocPropertyEntry or the cast throws.
                sb.AppendFormat(",Document.{0}",((SelectableDocPropertyEntry)entry).Property);
            }
            // Drops the leading comma and prefixes an equals sign, e.g. properties Author and
            // Title give "=Document.Author,Document.Title"; no entries give an empty string.
            string result = sb.Length > 0 ? sb.ToString().Substring(1) : string.Empty;
            if (!result.Equals(string.Empty)) {
                result = "="+result;
            }
            return result;
        }

        public static string GetAOTMethodName(List<SelectableEntryBase> selectedItems) {
            // Only the first entry is read, matching the one-entry cap set by
            // CreateAOTMethodNameForm; an empty selection gives an empty string.
            if (selectedItems.Count <= 0) {
                return string.Empty;
            }
            return ((SelectableAOTMethodName)selectedItems[0]).MethodName;
            
        }

        public static string GetUploadFieldKey(List<SelectableEntryBase> selectedItems) {
            if (selectedItems.Count <= 0) {
                return string.Empty;
            }
            // Casts the first entry, so the list must come from CreateUploadNodeSelectionForm.
            return ((SelectableUploadColumnNode)selectedItems[0]).FieldKey;
        }

        public static string GetUploadFieldName(List<SelectableEntryBase> selectedItems) {
            if (selectedItems.Count <= 0) {
                return string.Empty;
            }
            return ((SelectableUploadColumnNode)selectedItems[0]).ColumnName;
        }

        public static frmDocumentProperties CreateCustomDocumentPropertiesForm(AtlasUserControlBase host, ApplySelectedItemsDelegate inApplySelectedItems) {
            List<NameLabelClass> propertyNames = new List<NameLabelClass>(new[]{
                new NameLabelClass("Property","Property"),
                new NameLabelClass("Value","Value")
            });
            SelectableList dataList = new SelectableList();
            // One entry per property the host reports, with no selection cap, so several
            // properties can be checked.
            foreach (KeyValuePair<string,string> entry in host.GetDocumentProperties()) {
                dataList.AddEntry(new SelectableDocPropertyEntry {Property=entry.Key,Value=entry.Value});
            }

            return new frmDocumentProperties(host, dataList, "Custom Document Properties", propertyNames, inApplySelectedItems);
        }

        public static frmDocumentProperties CreateAOTMethodNameForm(Aot aot, string existingFieldCriteria, AtlasUserControlBase host,ApplySelectedItemsDelegate inApplySelectedItems) {
            SelectableList dataList = new SelectableList();
            // At most one entry can be checked; what the list does to the earlier choice when
            // another is checked is set by the DeselectLast behaviour.
            dataList.MaxSelectable = 1;
            dataList.MaxSelectionBehaviour = SelectableList.MaxSelectionBehaviours.DeselectLast;

            foreach (string entry in aot.Methods) {
                SelectableAOTMethodName sEntry = new SelectableAOTMethodName(entry);
                dataList.AddEntry(sEntry);
            }

            return new frmDocumentProperties(host, dataList, AtlasLabelResource.GetLabel("@LBL304"), new List<NameLabelClass>(new[]{
                new NameLabelClass("MethodName",AtlasLabelResource.GetLabel("@LBL121"))
            }),inApplySelectedItems);
        }

        public static frmDocumentProperties CreateUploadNodeSelectionForm(List<UploadColumnNode> uploadColumns,bool isParentFieldList, AtlasUserControlBase host,ApplySelectedItemsDelegate inApplySelectedItems) {
            SelectableList dataList = new SelectableList();
            dataList.MaxSelectable = 1;
            dataList.MaxSelectionBehaviour = SelectableList.MaxSelectionBehaviours.DeselectLast;

            foreach (UploadColumnNode entry in uploadColumns) {
                SelectableUploadColumnNode sEntry = new SelectableUploadColumnNode(entry);
                dataList.AddEntry(sEntry);
            }
            // Title and column labels are looked up by key in the label resource; the parent field
            // list uses a different title and omits the Relation column.
            string title = isParentFieldList ? "@LBL312" : "@LBL311";

            List<NameLabelClass> columnNames = new List<NameLabelClass>(new[]{
                new NameLabelClass("ColumnName",AtlasLabelResource.GetLabel("@LBL358")),
                new NameLabelClass("Label",AtlasLabelResource.GetLabel("@LBL325"))
            });
            if (!isParentFieldList) {
                columnNames.Add(new NameLabelClass("Relation", AtlasLabelResource.GetLabel("@LBL323")));
            }

            return new frmDocumentProperties(host, dataList, AtlasLabelResource.GetLabel(title), columnNames, inApplySelectedItems);
        }
    }

    public abstract class SelectableEntryBase : INotifyPropertyChanged {
        private SelectableList.EntrySelectedDelegate _entrySelected;
        bool _isSelected;


        public bool IsSelected {
            get {
                return _isSelected;
            }
            set {
                // Sets the value, then tells the owning list through EntrySelected before raising
                // PropertyChanged; both run even when the value does not change.
                _isSelected = value;
                if (EntrySelected != null) {
                    EntrySelected.Invoke(this);
                }
                NotifyPropertyChanged("IsSelected");
            }
        }

        public SelectableList.EntrySelectedDelegate EntrySelected {
            get {
                return _entrySelected;
            }
            set {
                _entrySelected = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String info) {
            if(PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}

#pragma warning restore 1591
