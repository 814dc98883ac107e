/*
 * Lets the user inspect and save a cache built from a local table. Loading a query takes its first
 * data source, turns its FieldColumn columns into FieldViewModel rows and records the cache name,
 * label and table. SelectTableCommand relinks the data source to another table and rebuilds the
 * columns before reloading. Field edits and EditPropertiesCommand open pane-modal popups through
 * the ShowPopup delegate. SaveCommand copies the edited name, labels and types into a clone of the
 * query and passes it to the save callback. Cache-name validation is exposed through
 * IDataErrorInfo and also gates saving.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonClient.AddIn;
using CyriRen.Atlas6.CommonClient.AddIn.Common;

#endregion

namespace CyriRen.Atlas6.Controls.MVM.Inspectors.Cache
{
    public class LocalTableCacheInspectorViewModel : ViewModelBase, IDataErrorInfo
    {
        private string _localTableName;
        private bool _isTableValid;
        private string _cacheLabel;
        private readonly ObservableCollection<FieldViewModel> _fields = new ObservableCollection<FieldViewModel>();
        private string _originalCacheName;
        private string _cacheName;
        /// <summary>
        /// Names of the caches the controller reports. LoadQuery appends to it, and
        /// GetCacheNameError checks it case-insensitively for duplicates.
        /// </summary>
        private List<String> AvailableCacheNames { get; } = new List<string>();

        public LocalTableCacheInspectorViewModel(IAtlasController atlas, Action<ShowDialogParameter> showPopup, ClientQuery query, Action<RunQueryParameter> saveCallback)
        {
            OriginalQuery = query;

            Atlas = atlas;
            ShowPopup = showPopup;
            SaveCallback = saveCallback;

            // A null query skips loading, which leaves Fields empty and Query unset; Sample relies
            // on this.
            if (query != null)
            {
                LoadQuery(query);
            }
        }

        private void LoadQuery(ClientQuery query)
        {
            if (query == null)
            {
                throw new NullReferenceException("Cannot inspect null query");
            }

            Query = query;
            // Only the first data source is inspected.
            var dataSource = query.GetDataSources().FirstOrDefault();
            if (dataSource == null)
            {
                throw new NullReferenceException("No data source in query");
            }

            var table = dataSource.GetLocalTable();
            // A null entity from the cache behaviour marks the table invalid, which keeps
            // SaveCommand disabled.
            Entity entity = LocalTableCacheBehaviour.GetLocalTableEntity(table).CreateLocalCacheEntity(query);
            IsTableValid = entity != null;

            // Only FieldColumn columns become rows, kept in column order. SaveCommand later pairs
            // rows with union columns by this same index.
            IEnumerable<FieldViewModel> fields = Query.UnionQuery.Columns.OfType<FieldColumn>().Select(column => column.Field).Select(
                outputField => new FieldViewModel(this.Atlas, this.OnEditField)
                {
                    Name = outputField.Name,
                    Label = outputField.Label,
                    Type = outputField.Type,
                });

            _fields.Clear();
            _fields.AddRange(fields);


            // The original name lets validation accept an existing cache that keeps its own name.
            _originalCacheName = _cacheName = dataSource.Name;
            // Falls back to the name when the data source has no label.
            CacheLabel = dataSource.Label ?? dataSource.Name;

            LocalTableName = dataSource.GetLocalTable();

            AvailableCacheNames.AddRange(Atlas.GetAvailableCaches().Select(item => item.CacheName));
        }

        private ICacheFromLocalTable LocalTableCacheBehaviour
        {
            // Throws when the add-in offers no local-table cache behaviour. SelectTableCommand's
            // can-execute check uses null-conditional access, so it never reaches this throw.
            get
            {
                var cacheBehaviour = Atlas.AtlasAddIn.LocalTableCacheBehaviour;
                if (cacheBehaviour == null)
                {
                    throw new Exception("Local-table-based caches not supported");
                }

                return cacheBehaviour;
            }
        }

        private void OnEditField(FieldViewModel field)
        {
            try
            {
                // The editor gets the same field objects, so the editing flags it sets appear on
                // these rows.
                var popupShowDialogParameter = ShowDialogParameter.CreatePaneModal(new EditFieldViewModel(Fields, field)).SetTitle("EDIT FIELD");
                popupShowDialogParameter.OnClose(() =>
                {
                    // EditFieldViewModel leaves its active field marked, so every flag is cleared
                    // once the popup closes.
                    foreach (var item in Fields)
                    {
                        item.IsEditing = false;
                    }
                });
                this.ShowPopup(popupShowDialogParameter);
            }
            catch (Exception e)
            {
                this.Atlas.ShowErrorMessage("Failed to edit field", e);
            }
        }

        public RelayCommand SelectTableCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {

                        var query = Query;
                        var unionQuery = query.UnionQuery;
                        var first = unionQuery.PrimaryMasterQuery.ServerQueries.First();
                        var dataSource = query.GetDataSources().First();

                        // A null result leaves the query unchanged.
                        var tableQuery = this.LocalTableCacheBehaviour.CreateCacheQueryFromLocalTable();
                        if (tableQuery != null)
                        {
                            var tableQueryColumns = tableQuery.UnionQuery.Columns.OfType<FieldColumn>().ToList();
                            var queryColumns = query.UnionQuery.Columns.OfType<FieldColumn>().ToList();

                            // Link to new table
                            dataSource.SetLocalTable(tableQuery.GetDataSources().First().GetLocalTable());

                            var fieldColumns = new List<FieldColumn>();

                            foreach (FieldColumn tableField in tableQueryColumns)
                            {
                                var tableColumn = tableField.Field;
                                var fieldName = tableColumn.Name;
                                var fieldLabel = tableColumn.Label;

                                // Each table column is matched against the existing columns in
                                // four tries: name to name, label to name, name to label, then
                                // label to label. Example: a table column named Amt with the label
                                // Amount matches an existing column labelled Amount on the last
                                // try, and that existing column object is kept.
                                var field = queryColumns.Find(f => f.Name.Equals(fieldName)) ??
                                            queryColumns.Find(f => f.Label.Equals(fieldName)) ??
                                            queryColumns.Find(f => f.Name.Equals(fieldLabel)) ??
                                            queryColumns.Find(f => f.Label.Equals(fieldLabel));

                                // An unmatched table column gets a new output field on the data
                                // source and a new column on the first server query of the primary
                                // master query.
                                if (field == null)
                                {
                                    var outputField = FieldOutputField.Create(dataSource, fieldName, fieldLabel, tableField.Field.Type);

                                    dataSource.AddField(outputField);
                                    field = FieldColumn.CreateFieldColumn(first, outputField);
                                }

                                fieldColumns.Add(field);
                            }

                            // Remove old columns
                            unionQuery.Columns.Clear();
                            // Both column lists and the output fields are emptied and then
                            // refilled in table order. Existing columns with no match in the table
                            // are dropped, and the new order follows the table.
                            unionQuery.PrimaryMasterQuery.Columns.Clear();
                            dataSource.OutputFields.Clear();

                            foreach (var fieldColumn in fieldColumns)
                            {
                                dataSource.AddField(fieldColumn.Field);

                                unionQuery.PrimaryMasterQuery.Columns.Add(fieldColumn);
                                unionQuery.Columns.Add(fieldColumn);
                            }

                            // Reloading rebuilds Fields, the name, the label and the validity from
                            // the changed query.
                            LoadQuery(query);
                        }

                    }
                    catch (Exception e)
                    {
                        Atlas.ShowErrorMessage("Failed to create cache from table", e);
                    }
                }, () =>
                {
                    return Atlas?.AtlasAddIn?.LocalTableCacheBehaviour != null;
                });
            }
        }

        public ObservableCollection<FieldViewModel> Fields
        {
            get { return _fields; }
        }

        public RelayCommand SaveCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        if (!CanInsertCacheAtSelection())
                        {
                            Atlas.ShowErrorMessage("Unable to insert cache at selection");
                            return;
                        }

                        // Edits go into a clone, so Query and OriginalQuery stay as they were; the
                        // callback receives both the new and the previous query.
                        var query = ObjectCopier.Clone(Query);
                        CacheOperationsBase.SetCacheName(query, CacheName);

                        var dataSource = query.GetServerQueries().Select(server => server.PrimaryDataSource).First();

                        // An unset label falls back to the cache name.
                        dataSource.Label = CacheLabel ?? CacheName;

                        if (!dataSource.Name.Equals(CacheName))
                        {
                            dataSource.Rename(dataSource.Name, CacheName);
                        }

                        // Index i pairs each row with union column i. The cast expects every union
                        // column to be a FieldColumn, since LoadQuery built the rows from those
                        // columns only.
                        for (var i = 0; i < Fields.Count; i++)
                        {
                            var viewModel = Fields[i];
                            var field = ((FieldColumn)query.UnionQuery.Columns[i]).Field;
                            field.Label = viewModel.Label;
                            field.Type = viewModel.Type;
                        }

                        SaveCallback(new RunQueryParameter(query).SetPreviousQuery(OriginalQuery).SetInsert());
                    }
                    catch (Exception e)
                    {
                        Atlas.ShowErrorMessage("Failed to save inspected cache query", e);
                    }
                }, () =>
                {
                    // Saving requires a valid table and no cache name error.
                    return IsTableValid && String.IsNullOrWhiteSpace(this.GetCacheNameError());
                });
            }
        }

        private bool CanInsertCacheAtSelection()
        {
            // Only a new cache is checked. It is refused where a query at the active selection
            // already has a cache presentation.
            if (IsNew)
            {
                var queriesAtSelection = Atlas.AtlasAddIn.GetQueriesAtSelection(Atlas.Core.GetActiveSelection());
                return !queriesAtSelection.Any(query => query.Presentation is CachePresentation);
            }

            return true;
        }

        public string LocalTableName
        {
            get { return _localTableName; }
            set { Set(() => LocalTableName, ref _localTableName, value); }
        }

        public bool IsTableValid
        {
            get { return _isTableValid; }
            set { Set(() => IsTableValid, ref _isTableValid, value); }
        }

        public string CacheLabel
        {
            get { return _cacheLabel; }
            set { Set(() => CacheLabel, ref _cacheLabel, value); }
        }

        private ClientQuery OriginalQuery { get; }

        public string CacheName
        {
            get { return _cacheName; }
            set { Set(() => CacheName, ref _cacheName, value); }
        }

        private IAtlasController Atlas { get; set; }

        private Action<ShowDialogParameter> ShowPopup { get; set; }

        private ClientQuery Query { get; set; }

        private Action<RunQueryParameter> SaveCallback { get; set; }

        public static LocalTableCacheInspectorViewModel Sample
        {
            get
            {
                try
                {
                    // With a null controller and query the constructor skips LoadQuery, so this
                    // builds a populated instance from fixed values alone.
                    return new LocalTableCacheInspectorViewModel(null, null, null, null)
                    {
                        CacheName = "Table1_Cache",
                        CacheLabel = "Table 1 Label",
                        LocalTableName = "ListObject1",
                        Fields =
                        {
                            new FieldViewModel(null, null)
                            {
                                Name = "AccountNum",
                                Label = "Customer account",
                                Type = "String"
                            },
                            new FieldViewModel(null, null)
                            {
                                Name = "TransDate",
                                Label = "Transaction date",
                                Type = "DateTime"
                            },
                            new FieldViewModel(null, null)
                            {
                                Name = "AmountMST",
                                Label = "Amount",
                                Type = "Real"
                            }
                        }
                    };
                }
                catch (Exception e)
                {
                    // Any exception is rethrown with its full text, including the stack trace, as
                    // the message.
                    throw new Exception(e.ToString());
                }
            }
        }

        public RelayCommand EditPropertiesCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // The properties view wraps Query itself, so its changes are carried into
                        // the clone made on save.
                        var query = new CacheQueryProperties(this.Query);
                        this.ShowPopup(ShowDialogParameter.CreatePaneModal(query).SetTitle("PROPERTIES"));
                    }
                    catch (Exception e)
                    {
                        Atlas.ShowErrorMessage("Failed to edit cache properties", e);
                    }
                });
            }
        }

        public RelayCommand BackCommand { get; set; }
        public bool IsNew { get; set; }

        public Visibility CacheNameTextBoxVisibility
        {
            // The name box is shown only for new caches.
            get { return IsNew ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string this[string columnName]
        {
            get
            {
                // Only CacheName is validated; any other property name returns null.
                var cacheName = GetPropertyName(() => CacheName);
                if (cacheName.Equals(columnName))
                {
                    return this.GetCacheNameError();
                }

                return null;
            }
        }

        private string GetCacheNameError()
        {
            if (String.IsNullOrWhiteSpace(CacheName))
            {
                return "Cache name cannot be empty";
            }

            // Rejects a name whose first character is not a word character, such as -Sales.
            if (Regex.IsMatch(CacheName, @"^[^\w]"))
            {
                return "Cache name must start with a letter";
            }

            // An existing cache that keeps its original name passes without the duplicate check.
            // This comparison is case-sensitive, so changing only the case falls through to the
            // duplicate check.
            if (IsNew == false && String.Equals(CacheName, _originalCacheName))
            {
                return null;
            }

            // The duplicate check ignores case: entering sales when Sales exists returns the
            // error.
            if (AvailableCacheNames.Any(item => String.Equals(item, CacheName, StringComparison.InvariantCultureIgnoreCase)))
            {
                return "Cache already exists";
            }

            return null;
        }

        public string Error { get; private set; }
    }

    public class CacheQueryProperties : ViewModelBase
    {
        public CacheQueryProperties(ClientQuery query)
        {
            this.Query = query;
        }

        public ClientQuery Query { get; set; }

        /// <summary>
        /// Reads and writes go straight to the wrapped query, and each write raises a change
        /// notification.
        /// </summary>
        public bool IsRefreshOnOpen
        {
            get { return this.Query.IsRefreshOnOpen; }
            set
            {
                this.Query.IsRefreshOnOpen = value;
                this.RaisePropertyChanged(() => IsRefreshOnOpen);
            }
        }

        public bool IsManualRefresh
        {
            get { return this.Query.IsManualRefresh; }
            set
            {
                this.Query.IsManualRefresh = value;
                RaisePropertyChanged(() => IsManualRefresh);
            }
        }
    }
}
