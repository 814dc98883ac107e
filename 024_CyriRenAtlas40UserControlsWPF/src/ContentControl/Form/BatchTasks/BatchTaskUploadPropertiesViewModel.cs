/*
 * Builds a checkable tree of the upload template's output columns so the user can pick one column
 * to split a batch upload by, then writes that choice back to the upload task. The constructor
 * adds a DataAreaId column node first, then one node per data source holding its columns, and
 * checks the node matching the task's current split column. Data source labels are resolved
 * through the client service when it can be reached. All column nodes share one
 * CheckSelectionManager, which is built before any node. Nothing reaches the upload task until
 * ApplyChanges is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.BatchTasks;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasClientServiceAppShared;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form.BatchTasks
{
    /// <summary>
    /// ViewModel for Batch Task upload properties. 
    /// </summary>
    public class BatchTaskUploadPropertiesViewModel : INotifyPropertyChanged
    {
        private readonly UploadTaskViewModel _uploadTask;
        /// <summary>
        /// Hidden parent node; only its children are shown, through TreeChildren.
        /// </summary>
        private readonly TreeNodeViewModel _root;
        private readonly CheckSelectionManager _checkManager;
        private readonly Query _query;

        private ColumnViewModel _splitByColumn;
        public ColumnViewModel SplitByColumn
        {
            get { return _splitByColumn; }
            set
            {
                _splitByColumn = value;
                NotifyPropertyChanged("SplitByColumn");
            }
        }

        public BatchTaskUploadPropertiesViewModel(UploadTaskViewModel uploadTask)
        {
            _uploadTask = uploadTask;
            _root = new TreeNodeViewModel();
            // Must exist before any node is built, because each ColumnViewModel subscribes this
            // manager to its CheckedChanged event in its constructor.
            _checkManager = new CheckSelectionManager(this);

            _query = uploadTask.UploadTask.Template;
            // Called before BuildColumnNodes so the DataAreaId node is always the root's first
            // child.
            BuildCompanyNode(_query);
            BuildColumnNodes(_query);
            // Restores the saved selection; setting IsChecked raises CheckedChanged, so the shared
            // manager sees the preselected column just as it would a user click.
            var matcheedColumns = _root.Find(uploadTask.SplitByColumn);
            if (matcheedColumns.Count > 0 && matcheedColumns.First() is ColumnViewModel)
            {
                ((ColumnViewModel) matcheedColumns.First()).IsChecked = true;                
            }
        }

        #region build tree's nodes
        private void BuildCompanyNode(Query query)
        {
            // A DataAreaId output field bound to the primary data source, so the company can be
            // chosen as a split column even though it is not one of the template's columns.
            FieldOutputField field = new FieldOutputField(null, "DataAreaId", "DataAreaId", query.PrimaryDataSource, "String");
            Column column = new Column(field, 0);
            ColumnViewModel child = new ColumnViewModel(column, _checkManager);
            _root.AddChild(child);
        }

        private void BuildColumnNodes(Query query)
        {
            if (query != null)
            {
                var resultColumns = new List<Column>();
                // Header columns go in first, so when a header column and a query column share a
                // field key, the header one is kept.
                AddUniqueColumnToList(query.JournalHeaderColumns, resultColumns);
                AddUniqueColumnToList(query.Columns, resultColumns);
                resultColumns.RemoveAll(item => !ColumnHelper.HasOutputField(item));

                // A null data source key becomes the empty string, since Dictionary keys cannot be
                // null.
                var groups = resultColumns.GroupBy(item => ColumnHelper.GetOutputField(item).DataSourceKey ?? string.Empty);
                var dataSourceNodes = new Dictionary<string, DataSourceNode>();
                // use client service to convert AOT label to meaningful string
                ClientServiceResilientProxy client = GetClient();
                foreach (var group in groups)
                {
                    var dataSourceKey = group.Key;
                    DataSourceNode dataSourceNode;
                    if (!dataSourceNodes.TryGetValue(dataSourceKey, out dataSourceNode))
                    {
                        // create node for data source
                        var dataSource = GetDataSource(query, dataSourceKey, client);
                        if (dataSource != null)
                        {
                            dataSourceNode = new DataSourceNode(dataSource);
                            dataSourceNodes.Add(dataSourceKey, dataSourceNode);
                            _root.AddChild(dataSourceNode);
                        }
                    }

                    // If no data source was found for the key, every column in this group is left
                    // out of the tree.
                    if (dataSourceNode != null)
                    {
                        // add all column nodes to the output node
                        foreach (var column in group)
                        {
                            var columnNode = new ColumnViewModel(column, _checkManager);
                            dataSourceNode.AddChild(columnNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends columns whose output field key is not yet in the list. Null columns and columns
        /// with no output field are skipped. Given keys A, B, A, only the first A and B are added,
        /// and later duplicates are dropped.
        /// </summary>
        private static void AddUniqueColumnToList(IEnumerable<Column> columns, List<Column> resultColumns)
        {
            if (columns != null)
            {
                foreach (Column column in columns)
                {
                    if (column != null && ColumnHelper.HasOutputField(column))
                    {
                        string columnKey = ColumnHelper.GetOutputField(column).Key;
                        // A linear scan for each added column, so the cost grows with the square
                        // of the column count.
                        bool exist = resultColumns.Find(item => ColumnHelper.HasOutputField(item) && 
                            ColumnHelper.GetOutputField(item).Key.Equals(columnKey)) != null;
                        if (!exist)
                        {
                            resultColumns.Add(column);
                        }
                    }
                }
            }
        }

        private ClientServiceResilientProxy GetClient()
        {
            // Any failure to get a client is swallowed so the tree can still be built without
            // labels.
            try
            {
                return ClientService.Client(true);
            }
            catch
            {
                return null; // AOT label to string conversion will not work
            }
        }

        // use client service to convert AOT label to meaningful string
        private static DataSource GetDataSource(Query query, string dataSourceKey, ClientServiceResilientProxy client)
        {
            DataSource dataSource = null;
            if (query != null)
            {
                // The journal header data source is checked first because query.GetDataSource is
                // not used for it here.
                if (query.JournalHeaderDataSource != null && query.JournalHeaderDataSource.Key.Equals(dataSourceKey))
                {
                    dataSource = query.JournalHeaderDataSource;
                }
                else
                {
                    dataSource = query.GetDataSource(dataSourceKey);                    
                }

                if (dataSource != null && client != null)
                {
                    Aot aot;
                    try
                    {
                        // Looks up the AOT entry by connection name and data source name; a
                        // failure is logged and the label is left unchanged.
                        aot = client.AotByName(query.DataConnection.Name, dataSource.Name);
                    }
                    catch (Exception e)
                    {
                        AtlasEventLog.Write(e);
                        aot = null;
                    }
                    if (aot != null)
                    {
                        string label;
                        // When there is no Label attribute, TryGetValue leaves label null and that
                        // null replaces the data source's label.
                        aot.Attributes.TryGetValue("Label", out label);
                        dataSource.Label = label;
                    }
                }
            }
            return dataSource;
        }
        #endregion

        public ObservableCollection<TreeNodeViewModel> TreeChildren
        {
            // The root's children are the bound top level: the DataAreaId node followed by the
            // data source nodes.
            get { return _root.Children; }
        }

        #region INotifyPropertyChanged implementing
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        public void ApplyChanges()
        {
            // Stores the field key of the chosen column, or null when none is chosen.
            _uploadTask.SplitByColumn = SplitByColumn != null ? SplitByColumn.FieldKey : null;
        }
    }
}
