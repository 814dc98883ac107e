/*
 * Code-behind for a designer view that lists a data source's saved queries in a tree and previews
 * the selected one. The constructor places a SavedQueryPropertiesControl inside cntPreview; if
 * building it fails, the error is logged and the preview stays null, which turns off previewing.
 * SetViewModel supplies the DataContext. Selecting a saved query node loads the full query through
 * the connection given at construction and passes it to the preview.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl.DataSourceDesigner.ViewModel;
using DataConnection = CyriRen.Atlas40.AtlasCommon.Client.DataConnection;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl.DataSourceDesigner.View
{
    /// <summary>
    /// Interaction logic for DataSourceDefaultDesignerView.xaml
    /// </summary>
    public partial class DataSourceDefaultDesignerView
    {
        private readonly DataConnection _connection;
        private readonly SavedQueryPropertiesControl _previewContent;

        public DataSourceDefaultDesignerView(DataConnection connection)
        {
            _connection = connection;
            InitializeComponent();
            // A failure here is logged instead of thrown, so the view still opens without a
            // preview.
            try
            {
                var nullPreview = new ReportingQueryPropertiesPreview();
                _previewContent = new SavedQueryPropertiesControl(ClientService.Client(true), AtlasUserSettings.Load(), false, nullPreview);
                cntPreview.Children.Add(_previewContent);
            }
            catch (Exception e)
            {
                AtlasEventLog.Write("Failed to initialise query preview: " + e.Message);
            }
            // Empties the tree so it starts without entries until a view model is bound.
            trv.Items.Clear();
        }

        private void OnTreeSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> args)
        {
            // Only SavedQueryViewModel nodes are previewed; other node types, and a view whose
            // preview failed to build, are ignored.
            if (_previewContent != null && trv.SelectedItem is SavedQueryViewModel)
            {
                var head = (SavedQueryViewModel)trv.SelectedItem;
                AtlasSavedQuery meta = head.GetSavedQuery();
                Query query = AtlasUserControlIO.LoadQuery(meta.QueryName, meta.IsShared, _connection);
                _previewContent.SetQuery(query);
            }
        }

        /// <summary>
        /// A null entry leaves the current DataContext unchanged. Otherwise the view model is
        /// assigned as DataContext before BuildBindingSource runs.
        /// </summary>
        public void SetViewModel(DataSourceEntry entry, string connectionName)
        {
            if (entry != null)
            {
                var viewModel = new DataSourceDefaultDesignerViewModel(connectionName, entry);
                DataContext = viewModel;
                viewModel.BuildBindingSource();
            }
        }
    }
}
