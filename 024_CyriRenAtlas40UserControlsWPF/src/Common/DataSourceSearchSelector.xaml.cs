/*
 * A WPF control for finding data sources on a connection and ticking the ones to use. Pressing
 * Return in the search box clears the shared result list and starts a BackgroundWorker, which runs
 * the client service's table search off the UI thread. On completion, each returned Aot entry
 * becomes a TableSearchResults row in that list, and the list is bound to the grid. The checkbox
 * handler keeps IsNothingSelected and, in single-select mode, the one current selection in step,
 * and raises DataSourceSelectionChanged for each addition or removal it reports. Activating a grid
 * row shows that row's developer documentation text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommonClient;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

namespace CyriRen.Atlas40.UserControlsWPF.Common
{
    public partial class DataSourceSearchSelector
    {
        /// <summary>
        /// Starts false and is written only by the checkbox handler, through the private setter of
        /// the CLR property below.
        /// </summary>
        public static readonly DependencyProperty IsNothingSelectedProperty = DependencyProperty.Register(
            "IsNothingSelected", typeof (bool), typeof (DataSourceSearchSelector),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// When true, ticking a result unticks the previous one, and unticking the current one is
        /// reverted.
        /// </summary>
        public static readonly DependencyProperty IsSingleSelectProperty = DependencyProperty.Register(
            "IsSingleSelect", typeof (bool), typeof (DataSourceSearchSelector),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Registered without a change callback, so the documentation panel's visibility follows
        /// only values set through the CLR property, not ones set with SetValue or a binding.
        /// </summary>
        public static readonly DependencyProperty IsShowDocumentationProperty = DependencyProperty.Register("IsShowDocumentation", typeof(bool), typeof(DataSourceSearchSelector), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Holds the latest search's rows and is the grid's DataSource; it is cleared when a search
        /// starts and filled when it completes, and both selection queries and removals go through
        /// it.
        /// </summary>
        private readonly BindingList<TableSearchResults> _searchDataSourceResult = new BindingList<TableSearchResults>();
        /// <summary>
        /// Last ticked row in single-select mode; it is unticked when another row is ticked and
        /// cannot itself be unticked.
        /// </summary>
        private TableSearchResults _currentSelection;
        /// <summary>
        /// Re-entrancy guard: setting IsSelected on a row from inside the checkbox handler may
        /// re-enter it, and the nested call then does nothing.
        /// </summary>
        private bool _isProcessingCheck;

        public DataSourceSearchSelector()
        {
            // Must come before IsShowDocumentation is set, because that setter uses
            // grdDocumentation, which is created by the XAML.
            InitializeComponent();

            IsShowDocumentation = true;
        }

        /// <summary>
        /// Passed to the service search on the worker thread, so it is read when the search runs,
        /// not when the control is built.
        /// </summary>
        public string ConnectionName { get; set; }

        public bool IsSingleSelect
        {
            get { return (bool) GetValue(IsSingleSelectProperty); }
            set { SetValue(IsSingleSelectProperty, value); }
        }

        public bool IsNothingSelected
        {
            get { return (bool) GetValue(IsNothingSelectedProperty); }
            private set
            {
                if (IsNothingSelected != value)
                {
                    SetValue(IsNothingSelectedProperty, value);
                }
            }
        }

        public bool IsShowDocumentation
        {
            get { return (bool) GetValue(IsShowDocumentationProperty); }
            set
            {
                SetValue(IsShowDocumentationProperty, value);
                // Collapsed, unlike Hidden, also frees the panel's layout space.
                if (value)
                {
                    grdDocumentation.Visibility = Visibility.Visible;
                }
                else
                {
                    grdDocumentation.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// If there is no active record, or its item is not a TableSearchResults, the documentation
        /// text keeps its previous content.
        /// </summary>
        private void AotTableList_SelectedItemsChanging(object sender, SelectedItemsChangingEventArgs e)
        {
             // The active record's own data item is used, so grid sorting does not change which
             // result is shown.
             var activeRecord = gridSelectedDataSources.ActiveRecord as DataRecord;
             TableSearchResults _activeTable = activeRecord == null ? null : activeRecord.DataItem as TableSearchResults;
             if (_activeTable == null)
             {
                 return;
             }
             this.DevDocText.Text = _activeTable._devDoc;
             this.DevDocText.TextWrapping = TextWrapping.Wrap;
        }
        private void txtTableSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return starts a search, and each press starts a new one with the current text.
            if (e.Key == Key.Return)
            {
                SearchDataSources(txtTableSearch.Text);
            }
        }

        /// <summary>
        /// Shows the wait cursor and progress bar on the UI thread; AsyncTableSearchComplete
        /// restores both when the worker finishes.
        /// </summary>
        private void SearchDataSources(string searchString)
        {
            Cursor = Cursors.Wait;
            progressBarLoading.Visibility = Visibility.Visible;
            progressBarLoading.Height = 25;
            _searchDataSourceResult.Clear();

            var searchBackgroundWorker = new BackgroundWorker();
            searchBackgroundWorker.DoWork += AsyncTableSearchBegin;
            searchBackgroundWorker.RunWorkerCompleted += AsyncTableSearchComplete;
            searchBackgroundWorker.RunWorkerAsync(searchString);
        }

        /// <summary>
        /// Runs on a worker thread and touches no controls; its only output is the List&lt;Aot&gt;
        /// placed in e.Result for the completion handler.
        /// </summary>
        private void AsyncTableSearchBegin(object sender, DoWorkEventArgs e)
        {
            try
            {
                var searchString = (string)e.Argument;

                var aotArray = new List<Aot>(ClientService.Client(true).AotTableSearch(ConnectionName, searchString));
                e.Result = aotArray;
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.ToString());
                // On failure the error is logged and shown, and an empty list is returned, so
                // completion still restores the cursor and progress bar with no rows added.
                e.Result = new List<Aot>();
            }
        }

        /// <summary>
        /// Runs on the UI thread, because the worker was started from it, so it can update the
        /// bound list and controls directly.
        /// </summary>
        private void AsyncTableSearchComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            var aotArray = (List<Aot>)e.Result;

            foreach (Aot tbl in aotArray)
            {
                var tableEntry = new TableSearchResults();

                // The Label attribute goes into tableId, and Equals compares tableId, so two rows
                // with the same label count as equal.
                tableEntry.tableName = tbl.Attributes["Name"];
                tableEntry.tableId = tbl.Attributes["Label"];

                tableEntry._dataSource = new DataSourceEntry(tbl.Attributes["Name"], tbl.Attributes["Label"],
                    tbl.DsType.ToString(), tbl.Id);

                string devDoc;
                // The documentation attribute is optional; when it is present and non-empty, its
                // value is resolved through AtlasLabelResource, and a failed lookup is logged and
                // replaced with an empty string.
                if (tbl.Attributes.TryGetValue("DeveloperDocumentation", out devDoc) && !string.IsNullOrEmpty(devDoc))
                {
                    try
                    {
                        devDoc = AtlasLabelResource.GetLabel(devDoc);
                    }
                    catch (Exception ex)
                    {
                        AtlasEventLog.Write(string.Format("DataSourceSearchSelector failed to get developer documentation for '{0}'", devDoc), ex);
                        devDoc = string.Empty;
                    }
                }

                // Keeps _devDoc non-null, so the documentation text box never gets null from these
                // rows.
                tableEntry._devDoc = devDoc ?? string.Empty;

                _searchDataSourceResult.Add(tableEntry);
            }

            var searchResult = gridSelectedDataSources;
            
            searchResult.DataSource = _searchDataSourceResult;

            // Hidden, unlike Collapsed, keeps the bar's layout space.
            progressBarLoading.Visibility = Visibility.Hidden;
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Example in single-select mode: ticking A sets _currentSelection to A and reports (A,
        /// true). Ticking B then sets A.IsSelected to false, moves _currentSelection to B and
        /// reports (B, true); the nested call for A is absorbed by the guard, so no (A, false) is
        /// reported. Unticking B re-ticks it and reports nothing.
        /// </summary>
        private void DataSourceResultCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (!_isProcessingCheck)
            {
                _isProcessingCheck = true;
                // The checkbox's DataContext is the grid's DataRecord, and its DataItem is the row
                // model.
                var item = (TableSearchResults)((DataRecord)((FrameworkElement)sender).DataContext).DataItem;

                // Nullable .Value is read directly, so the checkbox must not be in the
                // indeterminate (null) state here.
                if (((CheckBox)sender).IsChecked.Value)
                {
                    if (IsSingleSelect)
                    {
                        // The reference comparison ignores the Equals override, so a different
                        // instance with the same tableId still counts as a new row.
                        if (_currentSelection != null && _currentSelection != item)
                        {
                            _currentSelection.IsSelected = false;
                        }
                        _currentSelection = item;
                    }

                    IsNothingSelected = false;

                    // Add table to list of selected tables
                    NotifyDataSourceSelectionChanged(item, true);
                }
                else
                {
                    // Recomputed by scanning every row rather than kept as a count.
                    bool nothingSelected = true;
                    foreach (TableSearchResults result in _searchDataSourceResult)
                    {
                        if (result.IsSelected)
                        {
                            nothingSelected = false;
                            break;
                        }
                    }
                    IsNothingSelected = nothingSelected;

                    if (IsSingleSelect)
                    {
                        // Prevent unselect
                        if (_currentSelection == item)
                        {
                            // Re-ticks the row without raising the event, so listeners keep it in
                            // their selection.
                            _currentSelection.IsSelected = true;
                            IsNothingSelected = false;
                        }
                    }
                    else
                    {
                        // Remove table from list of selected tables
                        NotifyDataSourceSelectionChanged(item, false);
                    }
                }

                _isProcessingCheck = false;
            }
        }

        /// <summary>
        /// Returns a new list of ticked rows in list order; it is empty when nothing is ticked.
        /// </summary>
        public List<TableSearchResults> GetAllSelectedDataSources()
        {
            var returnItems = new List<TableSearchResults>();
            foreach (TableSearchResults result in _searchDataSourceResult)
            {
                if (result.IsSelected)
                {
                    returnItems.Add(result);
                }
            }

            return returnItems;
        }

        /// <summary>
        /// BindingList.Remove matches with the overridden Equals, so the first row with the same
        /// tableId is removed, even if it is a different instance; rows not in the list are
        /// ignored.
        /// </summary>
        public void RemoveSelectedDataSources(List<TableSearchResults> toRemove)
        {
            foreach (TableSearchResults result in toRemove)
            {
                _searchDataSourceResult.Remove(result);
            }
        }

        /// <summary>
        /// Raised with (row, true) on each reported tick and (row, false) on an untick in
        /// multi-select mode.
        /// </summary>
        public event DataSourceSelectionChangedDelegate DataSourceSelectionChanged;

        private void NotifyDataSourceSelectionChanged(TableSearchResults item, bool selection)
        {
            // Copied to a local first, so a handler unsubscribing between the null check and the
            // call cannot cause a null invocation.
            DataSourceSelectionChangedDelegate handler = DataSourceSelectionChanged;
            if (handler != null)
            {
                handler(item, selection);
            }
        }
    }

    /// <summary>
    /// Grid row model. IsSelected, tableId and tableName raise PropertyChanged, so a row ticked or
    /// unticked from code updates its bound checkbox; the public fields do not notify.
    /// </summary>
    public class TableSearchResults : INotifyPropertyChanged
    {
        private bool _isSelected;
        private string _tableName;
        private string _tableId;
        public DataSourceEntry _dataSource;
        public string _devDoc;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public string tableId
        {
            get { return _tableId; }
            set
            {
                _tableId = value;
                OnPropertyChanged("tableId");
            }
        }

        public string tableName
        {
            get { return _tableName; }
            set
            {
                _tableName = value;
                OnPropertyChanged("tableName");
            }
        }

        /// <summary>
        /// Any object that is not a TableSearchResults is unequal; otherwise only tableId is
        /// compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            var eq = false;
            if (obj is TableSearchResults)
            {
                eq = ((TableSearchResults) obj).tableId.Equals(tableId);
            }
            return eq;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        public void OnPropertyChanged(String prop)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
    }
}
