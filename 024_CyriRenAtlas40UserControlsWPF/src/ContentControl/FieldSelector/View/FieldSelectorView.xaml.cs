/*
 * Code-behind for a tree that lists data sources, their relations and their fields. The view model
 * given to the constructor becomes the DataContext, and the search box, the add-main-table
 * command, space-key checking and tree selection are all forwarded to it. The static factories
 * gather the existing columns or fields, flatten a data-source hierarchy with ExtractDataSources
 * where needed, pick a ColumnSelectorViewModel or a FilterSelectorViewModel, and call Load before
 * returning the view. The event handlers log failures and show them in a message box rather than
 * letting them propagate.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.FieldSelector.ViewModel;
using DataSource = CyriRen.Atlas40.AtlasCommon.Type.DataSource;
using CyriRen.Atlas40.AtlasCommon;

#endregion

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.FieldSelector.View
{
    /// <summary>
    /// Interaction logic for FieldSelectorView.xaml
    /// </summary>
    public partial class FieldSelectorView
    {
        public FieldSelectorView(FieldSelectorViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;
            // CanExecute is asked of the view model's command, so controls bound to the routed
            // command enable and disable with it. The static AddMainTableCommand field is
            // initialized before any instance exists, so it is not null here.
            CommandBindings.Add(new CommandBinding(AddMainTableCommand,
                                                   (sender, e) => ViewModel.AddMainTableCommand.Execute(e.Parameter),
                                                   (sender, e) =>
                                                   e.CanExecute = ViewModel.AddMainTableCommand.CanExecute(e.Parameter)));
            
            // Every keystroke pushes the whole search text into FilterText.
            txtSearch.TextChanged += (c, d) => ViewModel.FilterText = txtSearch.Text;
        }

        /// <summary>
        /// The cast throws if DataContext is later replaced by something that is not a
        /// FieldSelectorViewModel.
        /// </summary>
        public FieldSelectorViewModel ViewModel { get { return (FieldSelectorViewModel)DataContext; } }

        #region Events Handlers

        private void OnTreeItemKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Space flips IsChecked on the item's data context when it implements ICheckable;
                // other keys and other contexts pass through untouched.
                if (e.Key == Key.Space)
                {
                    var viewModel = ((FrameworkElement)sender).DataContext as ICheckable;

                    if (viewModel != null)
                        viewModel.IsChecked = !viewModel.IsChecked;
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(string.Format("Field selector TreeViewItem key down event failed: {0}", ex.Message), ex);
                ShowErrorMessage(ex);
            }
        }

        private void OnTreeViewItemSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                var item = e.NewValue as NodeViewModel;
                // dataSource starts as the node itself when the node is a data source, and stays
                // null for node types not tested below.
                var dataSource = item as DataSourceViewModel;

                if (item == null)
                    return;

                // Selecting a field leaves SelectedDataSource as it was; selecting any other node
                // replaces SelectedDataSource, with null for unrecognized node types.
                if (item is FieldViewModel)
                    ViewModel.SelectedField = (FieldViewModel)item;
                else
                {
                    if (item is RelationViewModel)
                        dataSource = ((RelationViewModel)item).DataSource;

                    if (item is RelationsGroupViewModel)
                        dataSource = ((RelationsGroupViewModel)item).DataSource;

                    if (item is AvailableFieldsViewModel)
                        dataSource = ((AvailableFieldsViewModel)item).DataSource;

                    ViewModel.SelectedDataSource = dataSource;
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(string.Format("Field selector TreeViewItem selection event failed: {0}", ex.Message), ex);
                ShowErrorMessage(ex);
            }
        }

        private static void ShowErrorMessage(Exception ex)
        {
            MessageBox.Show(ex.Message, "CyriRen - Atlas 5.0", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        #endregion


        public static RoutedCommand AddMainTableCommand = new RoutedCommand();

        public static FieldSelectorView CreateReport(string connectionName, ReportTreeViewItem reportDetailNode)
        {
            // Every item under the node must be a ReportTreeViewItem, or Cast throws when ToList
            // runs.
            var columns = reportDetailNode.Items.Cast<ReportTreeViewItem>().Select(item => item.ReportColumn).ToList();

            var dataSources = ExtractDataSources(reportDetailNode.Ds);

            var viewModel = new ColumnSelectorViewModel(connectionName);
            var view = new FieldSelectorView(viewModel);

            view.ViewModel.Load(dataSources, columns);

            return view;
        }

        /// <summary>
        /// Differs from CreateReport only in building a FilterSelectorViewModel.
        /// </summary>
        public static FieldSelectorView CreateFilter(string connectionName, ReportTreeViewItem reportDetailNode)
        {
            var columns = reportDetailNode.Items.Cast<ReportTreeViewItem>().Select(item => item.ReportColumn).ToList();

            var dataSources = ExtractDataSources(reportDetailNode.Ds);

            var viewModel = new FilterSelectorViewModel(connectionName);
            var view = new FieldSelectorView(viewModel);

            view.ViewModel.Load(dataSources, columns);

            return view;
        }

        /// <summary>
        /// The data sources are passed to Load as given, without flattening, and the output fields
        /// are upcast to Field.
        /// </summary>
        public static FieldSelectorView CreateField(string connectionName, List<DataSource> dataSources, List<FieldOutputField> fields)
        {
            FieldSelectorViewModel viewModel = new ColumnSelectorViewModel(connectionName);
            var view = new FieldSelectorView(viewModel);

            view.ViewModel.Load(dataSources, fields.Cast<Field>().ToList());

            return view;
        }



        /// <summary>
        /// Breadth-first walk with childDs as a queue: each pass queues the current source's
        /// children, appends the source to the result, removes it from the front and takes the
        /// next. For A with children B and C, and B with child D, the result is A, B, C, D; when
        /// the queue empties, FirstOrDefault yields null and the loop stops. A null argument throws
        /// on ChildDataSources.
        /// </summary>
        private static List<DataSource> ExtractDataSources(DataSource ds)
        {
            var childDs = new List<DataSource>();
            var dataSources = new List<DataSource>();

            childDs.Add(ds);

            while (childDs.Count > 0)
            {
                foreach (var item in ds.ChildDataSources)
                {
                    childDs.Add(item.Value);
                }

                dataSources.Add(ds);
                childDs.Remove(ds);

                ds = childDs.FirstOrDefault();
            }

            return dataSources;
        }
    }
}
