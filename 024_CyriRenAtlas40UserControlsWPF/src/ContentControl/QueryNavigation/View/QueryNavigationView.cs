/*
 * Code-behind for a document-content tree that binds to a QueryNavigationViewModel and passes user
 * actions to the host control. Double-clicking a content node asks the host to select that node's
 * address. Pressing Delete on a query node asks for confirmation and then asks the host to delete
 * it. Typing in the search box updates the view model's filter. Each handler logs and swallows its
 * exceptions, so errors do not propagate out of the WPF event.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.QueryNavigation.ViewModel;
using CyriRen.Atlas40.UserControlsWPF.Common;
using System.Windows.Controls;
using System.Windows.Input;
using LibUserCon = CyriRen.Atlas40.UserControlsWPF;
using AtlasASLIB = CyriRen.Atlas40.AtlasCommon;
using System.Windows;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.QueryNavigation.View
{
    /// <summary>
    /// Interaction logic for QueryNavigationView.xaml
    /// </summary>
    public partial class QueryNavigationView
    {
        private const string StrFieldId = "@LBL16";
        private const string StrSearchId = "@LBL207";
        private const string StrConfirmDeleteId = "@LBL335";

        private readonly AtlasUserControlBase _host;
        private readonly QueryNavigationViewModel _viewModel;

        #region Labels
        public static string StrField;
        public static string StrSearch;
        public static string StrConfirmDelete;

        /// <summary>
        /// Runs once, before the type is first used. A key missing from the returned labels throws
        /// and fails type initialization.
        /// </summary>
        static QueryNavigationView()
        {
            var list = new List<string> { StrFieldId, StrSearchId, StrConfirmDeleteId };
            Dictionary<string, string> labels = AtlasLabelResource.GetLabels(list);
            StrField = labels[StrFieldId];
            StrSearch = labels[StrSearchId];
            StrConfirmDelete = labels[StrConfirmDeleteId];
        }
        #endregion

        public QueryNavigationView(AtlasUserControlBase host, QueryNavigationViewModel viewModel)
        {
            _host = host;
            _viewModel = viewModel;

            InitializeComponent();

            DataContext = _viewModel;
        }

        private void OnTreeDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The cast expects the handler to sit on a TreeViewItem; any other sender throws
                // and is logged below.
                var treeViewItem = (TreeViewItem)sender;
                // Only DocumentContentNodeViewModel nodes react; other node types are ignored.
                var node = treeViewItem.DataContext as DocumentContentNodeViewModel;
                if(node != null)
                    _host.SelectControl(node.Content.SelectAddress);
            }
            catch (Exception ex)
            {
                AtlasASLIB.AtlasEventLog.Write("Error in QueryNavigation: " + ex.Message, ex);
            }
        }

        private void OnTreeKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Delete)
                {
                    var treeViewItem = (TreeViewItem)sender;
                    // Only query nodes can be deleted; Delete on any other node does nothing.
                    var node = treeViewItem.DataContext as QueryNodeViewModel;
                    if(node != null)
                    {
                        // The label's %1 is replaced by the content name. Deletion runs only on
                        // Yes and passes both the name and the query type.
                        if(MessageBox.Show(StrConfirmDelete.Replace("%1", node.Content.Name), "CyriRen - Atlas 5.0", MessageBoxButton.YesNo, MessageBoxImage.Question) 
                            == MessageBoxResult.Yes)
                        _host.DeleteContent(node.Content.Name, node.Content.Query.QueryType);
                    }
                }
            }
            catch (Exception ex)
            {
                AtlasASLIB.AtlasEventLog.Write("Error in QueryNavigation: " + ex.Message, ex);
            }
        }

        private void OnFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Copies every text change straight into FilterText.
                _viewModel.FilterText = txtSearch.Text;
            }
            catch (Exception ex)
            {
                AtlasASLIB.AtlasEventLog.Write("Error in QueryNavigation: " + ex.Message, ex);
            }
        }

    }
}
