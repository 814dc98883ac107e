/*
 * Hosts a field selector view inside a dialog and turns the user's Apply or OK into events for the
 * caller. The first constructor edits the child fields of a report tree node. On apply it maps the
 * selection back to tree items, reusing original nodes, and raises FieldsUpdated. The second
 * constructor tracks plain output fields and data sources and replaces them on each apply before
 * raising FieldsChanged. Both wire the buttons through InitCommands, which needs FieldSelectorView
 * already built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.FieldSelector.View;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.FieldSelector.ViewModel;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    /// <summary>
    /// Interaction logic for AddRemoveField.xaml
    /// </summary>
    public partial class AddRemoveField : frmBase
    {
        public static string STR_APPLY = "Apply";
        public static string STR_OK = "OK";

        private FieldSelectorView FieldSelectorView { get; set; }

        private readonly ReportTreeViewItem _reportDetailNode;
        /// <summary>
        /// Snapshot of the node's children taken at construction. Later changes to the node's Items
        /// do not alter this list, so every apply matches against the original nodes.
        /// </summary>
        private readonly List<ReportTreeViewItem> _originalFields;
        public event FrmAddRemoveFieldApply FieldsUpdated;

        public AddRemoveField(string connectionName, ReportTreeViewItem reportDetailNode, AtlasUserControlBase host, bool isFilter = false, bool isAllowMainTable = true, List<string> acceptedTypes = null)
            : base(host)
        {
            InitializeComponent();
            // A null node is rejected up front because the snapshot and both factory calls below
            // read from it.
            if (null == reportDetailNode)
                throw new NullReferenceException("ReportDetailNode expected.");
            _reportDetailNode = reportDetailNode;
            _originalFields = reportDetailNode.Items.Cast<ReportTreeViewItem>().ToList();
            // isFilter picks the filter or the report flavour of the selector. Both are built from
            // the same connection and node.
            FieldSelectorView = isFilter
                ? FieldSelectorView.CreateFilter(connectionName, reportDetailNode)
                : FieldSelectorView.CreateReport(connectionName, reportDetailNode);
            // Must run after FieldSelectorView is assigned, since it reads the view model's apply
            // command.
            InitCommands();
            FieldSelectorView.ViewModel.IsShowFieldMainTables = isAllowMainTable;
            // Apply in the selector calls back into OnApplyFieldChanges, which raises
            // FieldsUpdated.
            FieldSelectorView.ViewModel.ApplyCallbackAction = OnApplyFieldChanges;
            if (acceptedTypes != null)
            {
                FieldSelectorView.ViewModel.SetAcceptedTypes(acceptedTypes);
            }
            gridMain.Children.Add(FieldSelectorView);
            Location();
            ResizeMode = System.Windows.ResizeMode.CanResize;
        }

        private void OnApplyFieldChanges(List<FieldViewModel> selected, List<DataSource> dataSources)
        {
            var selectedTreeItems = SelectedTreeItems(selected, _originalFields);
            if (null != FieldsUpdated)
                FieldsUpdated(selectedTreeItems, _reportDetailNode);
        }

        /// <summary>
        /// Maps each selected field to a tree item in selection order. It reuses the original node
        /// whose ReportColumn equals the field's column and builds a new leaf otherwise. For
        /// originals [A, B] and selection [B, C], the result is the existing B node followed by a
        /// new C node, and A is left out.
        /// </summary>
        internal static List<ReportTreeViewItem> SelectedTreeItems(List<FieldViewModel> selected, List<ReportTreeViewItem> originalFields)
        {
            var selectedTreeItems = new List<ReportTreeViewItem>();
            foreach (var fieldViewModel in selected)
            {
                var outputField = fieldViewModel.GetReportColumn();
                var treeItem = originalFields.Find(tvi => tvi.ReportColumn == outputField);
                if (null == treeItem)
                {
                    treeItem = new ReportTreeViewItem(outputField.Icon, fieldViewModel.Label, NodeType.LeafNode);
                    treeItem.ReportColumn = outputField;
                    treeItem.Ds = fieldViewModel.DataSource.DataSource;
                }
                selectedTreeItems.Add(treeItem);
            }
            return selectedTreeItems;
        }

        public string FormTitle
        {
            get { return Title; }
            set { Title = value; }
        }

        public string FormTitleImage
        {
            set { imgFormTitle.Source = ClientUtility.ImageGet(value); }
        }

        public string FormDescription
        {
            get { return txtFrmDescription.Text; }
            set { txtFrmDescription.Text = value; }
        }

        /// <summary>
        /// Last applied fields and data sources for the second constructor. Each apply compares
        /// against them and then replaces them.
        /// </summary>
        private readonly List<FieldOutputField> _lastOutputFields = new List<FieldOutputField>();
        private readonly List<DataSource> _lastDataSources = new List<DataSource>();

        public AddRemoveField(string connectionName, AtlasUserControlBase host, List<DataSource> dataSources, List<FieldOutputField> outputFields)
            :base(host)
        {
            InitializeComponent();
            _lastOutputFields.AddRange(outputFields);
            _lastDataSources.AddRange(dataSources);
            FieldSelectorView = FieldSelectorView.CreateField(connectionName, dataSources, outputFields);
            InitCommands();
            FieldSelectorView.ViewModel.IsShowFieldMainTables = false;
            // With last fields {X, Y} and result {Y, Z}, Z counts as added and X as removed; data
            // sources are compared the same way.
            FieldSelectorView.ViewModel.ApplyCallbackAction = (selectedFields, resultDataSources) =>
            {
                //changes detection

                var resultFields = selectedFields.Select(f => f.GetOutputField()).Distinct().ToList();
                
                // added DSs = result DSs - last known DSes;
                var addedDataSources = new List<DataSource>();
                // removed DSs = last known DSes - result DSs;
                var removedDataSources = new List<DataSource>();
                // added fields = result fields - last known fields
                var addedFields = new List<FieldOutputField>();
                // removed fields = last known fields - result fields
                var removedFields = new List<FieldOutputField>();

                addedDataSources.AddRange(resultDataSources.Where(ds => !_lastDataSources.Contains(ds)));
                removedDataSources.AddRange(_lastDataSources.Where(ds => !resultDataSources.Contains(ds)));
                addedFields.AddRange(resultFields.Where(field => !_lastOutputFields.Contains(field)));
                removedFields.AddRange(_lastOutputFields.Where(field => !resultFields.Contains(field)));
                // The stored lists are swapped for the results so the next apply compares against
                // this one.
                _lastOutputFields.Clear();
                _lastOutputFields.AddRange(resultFields);
                _lastDataSources.Clear();
                _lastDataSources.AddRange(resultDataSources);
                // Listeners receive the full result lists, not the differences.
                if (FieldsChanged != null)
                    FieldsChanged(resultDataSources, resultFields);
            };
            gridMain.Children.Add(FieldSelectorView);
            Location();
            ResizeMode = System.Windows.ResizeMode.CanResize;
        }

        /// <summary>
        /// Public delegate field set by the caller; the apply lambda checks it for null before
        /// calling it.
        /// </summary>
        public Action<List<DataSource>, List<FieldOutputField>> FieldsChanged;

        private void InitCommands()
        {
            btnApply.Command = FieldSelectorView.ViewModel.ApplyChangesCommand;
            // OK runs the same apply command as the Apply button and then closes the dialog. It is
            // enabled only while that apply command can execute.
            btnOk.Command = new RelayCommand(() => { FieldSelectorView.ViewModel.ApplyChangesCommand.Execute(null); Close(); }, () => FieldSelectorView.ViewModel.ApplyChangesCommand.CanExecute(null));
        }
    }
}
