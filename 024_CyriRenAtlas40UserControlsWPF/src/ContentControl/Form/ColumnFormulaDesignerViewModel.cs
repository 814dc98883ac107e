using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    /// <summary>
    /// View model behind the column formula designer. It holds the server's table list, the binding
    /// source for the table combo box, and the calculation query being edited.
    /// </summary>
    public class ColumnFormulaDesignerViewModel : ViewModelBase
    {
        private bool _isBusy;
        private readonly string _connectionName;
        private readonly IUploadDesignerView _view;
        private readonly ObservableCollection<UploadAotViewModel> _tablesBindingSource = new ObservableCollection<UploadAotViewModel>();
        private readonly List<UploadAotViewModel> _tables = new List<UploadAotViewModel>();
        private readonly CalculationQueryViewModel _calculationQuery = new CalculationQueryViewModel();

        public ColumnFormulaDesignerViewModel(string connectionName, IUploadDesignerView view)
        {
            _connectionName = connectionName;
            _view = view;
            AddFilterCommand = new RelayCommand(
                () =>
                    {
                        // A field whose name is already in the filter list is not added a second
                        // time. Clearing SelectedFilterField afterwards makes CanExecute false
                        // until another field is picked.
                        var fieldName = SelectedFilterField.Name;
                        // do not want to create new UploadFilterViewModel if it is already on the list
                        if (!CalculationQuery.Filters.Any(field => field.Field.Name.Equals(fieldName)))
                        {
                            CalculationQuery.Filters.Add(new UploadFilterViewModel(SelectedFilterField));
                        }
                        // ReSharper disable ExplicitCallerInfoArgument
                        SelectedFilterField = null;
                        // ReSharper restore ExplicitCallerInfoArgument
                    }
                ,
                () => SelectedFilterField != null);

            RemoveFilterCommand = new RelayCommand(
                () =>
                    {
                        CalculationQuery.Filters.Remove((UploadFilterViewModel)CalculationQuery.FiltersBindingSource.CurrentItem); 
                    }, 
                () => CalculationQuery.FiltersBindingSource.CurrentItem != null && CalculationQuery.FiltersBindingSource.CurrentItem is UploadFilterViewModel);

            RefreshTableListCommand = new RelayCommand(RefreshTableList, () => !IsBusy);

            PickFilterReferenceCommand = new RelayCommand(
                () =>
                    {
                        var currentFilter = (UploadFilterViewModel)CalculationQuery.FiltersBindingSource.CurrentItem;

                        // The picker's result replaces the current criteria.
                        currentFilter.Criteria = _view.PickReference();
                    },
                () => CalculationQuery.FiltersBindingSource.CurrentItem != null && CalculationQuery.FiltersBindingSource.CurrentItem is UploadFilterViewModel);

            LookupFilterReferenceCommand = new RelayCommand(
                () =>
                    {
                        var currentFilter = (UploadFilterViewModel) CalculationQuery.FiltersBindingSource.CurrentItem;

                        // Passing false keeps filters whose criteria are still empty, so the field
                        // being looked up is present in the query even before the user has typed
                        // anything.
                        var query = BuildQuery(false);

                        string fieldName = currentFilter.Field.Name;
                        var searchText = currentFilter.Criteria;

                        FieldString currentField;

                        // DataAreaId never becomes a range field in BuildQuery; it is stored on
                        // the query itself. So its FieldString is built here against the primary
                        // data source, while every other field is taken from the query's range
                        // fields.
                        currentField = fieldName.Equals("DataAreaId")
                                           ? new FieldString(searchText, query.PrimaryDataSource, fieldName)
                                           : query.GetRangeFields().Find(f => f.Name.Equals(fieldName));
                        
                        //Lookup
                        currentFilter.Criteria = _view.LookupReference(query, currentField, searchText);
                    },
                () => CalculationQuery.FiltersBindingSource.CurrentItem != null && CalculationQuery.FiltersBindingSource.CurrentItem is UploadFilterViewModel);
        }

        /// <summary>
        /// Checks if an operation is running.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Gets the AX connection name.
        /// </summary>
        public string ConnectionName
        {
            get
            {
                return _connectionName;
            }
        }

        /// <summary>
        /// Gets the tables binding source.
        /// </summary>
        public ObservableCollection<UploadAotViewModel> TablesBindingSource
        {
            get
            {
                return _tablesBindingSource;
            }
        }

        /// <summary>
        /// Gets all available tables.
        /// </summary>
        public List<UploadAotViewModel> Tables
        {
            get
            {
                return _tables;
            }
        }

        /// <summary>
        /// Gets the calculation query.
        /// </summary>
        public CalculationQueryViewModel CalculationQuery
        {
            get
            {
                return _calculationQuery;
            }
        }

        /// <summary>
        /// Asynchronously refreshes all available tables.
        /// </summary>
        public void RefreshTableList()
        {
            // The binding source is rebuilt only when the background call completes, so the
            // visible table list stays unchanged until then. IsBusy disables
            // RefreshTableListCommand while the call is running.
            Tables.Clear();

            IsBusy = true;

            CommonHelper.RunAsync(
                (sender, e) =>
                    {
                        try
                        {
                            // On failure the error is logged and an empty list is returned
                            // instead. The completion callback therefore still runs and IsBusy is
                            // reset to false.
                            e.Result = ClientService.Client(true).AotTableList(ConnectionName);
                        }
                        catch (Exception ex)
                        {
                            AtlasEventLog.Write(ex);
                            e.Result = new List<Aot>();
                        }
                    },
                (sender, e) =>
                    {
                        var aots = (List<Aot>)e.Result;
                        var aotViewModels = aots.Select(
                            aot =>
                            {
                                // Reuses the currently selected instance when the server returns
                                // the same table name, so its fields and any chosen output field
                                // survive the refresh. If the selected table is no longer
                                // returned, BuildBindingSource below throws.
                                var selectedTable = CalculationQuery.SelectedTable;
                                if (selectedTable != null && CommonHelper.GetAotName(aot).Equals(selectedTable.Name))
                                {
                                    return selectedTable;
                                }
                                return new UploadAotViewModel(CommonHelper.GetAotName(aot), ConnectionName);
                            });
                        Tables.AddRange(aotViewModels);

                        try
                        {
                            BuildBindingSource();
                        }
                        finally
                        {
                            IsBusy = false;
                        }
                    });
        }

        /// <summary>
        /// Load parts of the specified Query to this UploadDesigner.
        /// </summary>
        /// <param name="query">
        /// A query from which it gets some parts.
        /// </param>
        public void LoadQuery(Query query)
        {
            // State is cleared first, so a null query leaves the designer empty.
            CalculationQuery.SelectedTable = null;
            CalculationQuery.SelectedOutputField = null;
            CalculationQuery.Filters.Clear();

            if (query == null)
            {
                return;
            }

            // 1. Setup Selected Table
            var tableName = query.PrimaryDataSource.Name;

            var aot = CommonHelper.GetAot(ConnectionName, tableName);
            if (aot == null)
            {
                // we fail fast here, otherwise we end up confusing user
                // (remember that user might be prompted to login, etc.)
                throw new NullReferenceException(
                    string.Format("Aot '{0}' was not found in connection '{1}'.", tableName, ConnectionName));
            }

            var table = FindTable(tableName);
            // we need to create this aot if it is not available in the table list
            if (table == null)
            {
                // The table is selected before it is added to Tables; BuildBindingSource at the
                // end finds it by name in that list.
                table = new UploadAotViewModel(aot, ConnectionName);
                CalculationQuery.SelectedTable = table;
                Tables.Add(table);
            }
            else //if we already loaded this aot from the server, we just need to refresh from its Aot
            {
                table.RefreshFromAot();
                CalculationQuery.SelectedTable = table;
            }
            
            // 2. Setup Selected Field
            // let's find output column then extract the raw value as output field
            var outputColumn =
                query.Columns.Find(col => col.ColumnType == ColumnType.MetaData);
            // A MetaData column with no fields leaves the output field unset.
            if (outputColumn != null && outputColumn.Fields.Count > 0)
            {
                var outputFieldName = outputColumn.Fields[0].Name;
                // we expected the field to already exist in the table, since ColumnFormulaDesigner use it to show fields list
                // and UploadDesigner only change the filters
                var outputField = CalculationQuery.SelectedTable.FindField(outputFieldName);
                if (outputField != null)
                {
                    CalculationQuery.SelectedOutputField = outputField;
                }
                else
                {
                    AxField axOutputField;
                    if (aot.Fields.TryGetValue(outputFieldName, out axOutputField))
                    {
                        CalculationQuery.SelectedOutputField = new UploadFieldViewModel(axOutputField);    
                        // Adding the field to the table's list lets the FindField calls in
                        // BuildBindingSource resolve the same instance.
                        CalculationQuery.SelectedTable.Fields.Add(CalculationQuery.SelectedOutputField);
                    }
                    else
                    {
                        throw new KeyNotFoundException(
                            string.Format(
                                "Output field {0} not found in aot {1}", outputFieldName, tableName));    
                    }
                }
            }
            
            // 3. Setup filters
            var filterViewModels =
                query.GetRangeFields().Select(
                    field =>
                        {
                            //field is the range field in XML
                            //outputField is the selected field in the Aot
                            var outputField = CalculationQuery.SelectedTable.FindField(field.Name);
                            if (outputField != null)
                            {
                                // A null range value becomes an empty criteria.
                                return new UploadFilterViewModel(outputField) { Criteria = (field.Value ?? string.Empty).ToString() };
                            }
                            throw new KeyNotFoundException(
                                string.Format(
                                    "Filter field {0} not found in aot {1}", field.Name, tableName));  
                        }).ToList();

            // add combobox dataarea
            if (!string.IsNullOrEmpty(query.DataAreaId))
            {
                var searchText = query.DataAreaId;

                // ReSharper disable CoVariantArrayConversion - this is our trusted code
                filterViewModels.Insert(0, new UploadFilterViewModel(CalculationQuery.SelectedTable.FindField("DataAreaId")) { Criteria = searchText});
                // ReSharper restore CoVariantArrayConversion
            }
            
            CommonHelper.AddRange(CalculationQuery.Filters, filterViewModels);

            BuildBindingSource();
        }

        /// <summary>
        /// Building binding source to the ItemsSource combo box.
        /// </summary>
        public void BuildBindingSource()
        {
            // temporarily remove all selected items
            var selectedTable = CalculationQuery.SelectedTable;
            var selectedOutputField = CalculationQuery.SelectedOutputField;
            // Selections are captured here and then resolved again by name against the rebuilt
            // list. This way the restored table is the instance held in Tables.
            var selectedFilters = CalculationQuery.Filters.ToList(); 
            CalculationQuery.SelectedTable = null;
            CalculationQuery.SelectedOutputField = null;
            CalculationQuery.Filters.Clear();

            // reset all bindings
            TablesBindingSource.Clear();
            CommonHelper.AddRange(TablesBindingSource, _tables);

            if (selectedTable != null)
            {
                var tableName = selectedTable.Name;
                selectedTable = FindTable(tableName);
                if (selectedTable == null)
                {
                    // Thrown when the selected table name is missing from Tables, for example
                    // after a refresh that did not return it.
                    throw new NullReferenceException(string.Format("Calculation query's table '{0}' not found", tableName));
                }
                CalculationQuery.SelectedTable = selectedTable;

                if (selectedOutputField != null && !string.IsNullOrEmpty(selectedOutputField.Name))
                {
                    var outputFieldName = selectedOutputField.Name;
                    // Becomes null if the table has no field with that name.
                    var outputField = CalculationQuery.SelectedTable.FindField(outputFieldName);
                    CalculationQuery.SelectedOutputField = outputField;
                }
                // Filters are restored only when a table is selected; otherwise they are dropped.
                if (selectedFilters.Count > 0)
                {
                    CommonHelper.AddRange(CalculationQuery.Filters, selectedFilters);
                }
            }
        }

        /// <summary>
        /// Finds the AOT with the specified name.
        /// </summary>
        /// <param name="tableName">
        /// The name of the table.
        /// </param>
        /// <returns>
        /// The corresponding UploadAotViewModel object if found, or null if not found.
        /// </returns>
        private UploadAotViewModel FindTable(string tableName)
        {
            // Exact, case-sensitive name match; the first match wins.
            return Tables.Find(aot => aot.Name.Equals(tableName));
        }

        private UploadFieldViewModel _selectedFilterField;
        /// <summary>
        /// Gets or sets the selected filter field.
        /// </summary>
        public UploadFieldViewModel SelectedFilterField
        {
            get
            {
                return _selectedFilterField;
            }
            set
            {
                _selectedFilterField = value;
                RaisePropertyChanged("SelectedFilterField");
            }
        }

        /// <summary>
        /// Gets or sets a RelayCommand that adds a new blank filter to the list of filters.
        /// </summary>
        public RelayCommand AddFilterCommand { get; set; }

        /// <summary>
        /// Gets or sets a RelayCommand that removes the specified filter from the list of filters.
        /// </summary>
        public RelayCommand RemoveFilterCommand { get; set; }

        /// <summary>
        /// Gets or sets a RelayCommand that asynchronously refreshes the list of available tables.
        /// </summary>
        public RelayCommand RefreshTableListCommand { get; set; }

        /// <summary>
        /// Gets or sets a RelayCommand that open a Reference Picker dialog.
        /// </summary>
        public RelayCommand PickFilterReferenceCommand { get; set; }

        /// <summary>
        /// Gets or sets a RelayCommand that looks up the corresponding value for the criteria.
        /// </summary>
        public RelayCommand LookupFilterReferenceCommand { get; set; }

        /// <summary>
        /// Builds a Query based on the designer's current state.
        /// </summary>
        /// <param name="isRemoveEmptyFilters">
        /// A flag that tells whether or not to remove empty filters (i.e. filters with empty criteria)
        /// </param>
        /// <returns>
        /// A Query object.
        /// </returns>
        public Query BuildQuery(bool isRemoveEmptyFilters = true)
        {
            // Returns null with no table selected, because a data source cannot be built without
            // one.
            if (CalculationQuery.SelectedTable == null)
            {
                return null;
            }

            var query = new QueryImpl { QueryType = QueryType.SYS }; 
            query.DataConnection.Name = ConnectionName;

            var ds = CalculationQuery.SelectedTable.BuildDataSource();
            query.AddDataSource(ds);

            // With the default true, filters with empty or null criteria are skipped entirely.
            var filters = CalculationQuery.Filters
                .Where(filter => isRemoveEmptyFilters ? !string.IsNullOrEmpty(filter.Criteria) : true)
                .Select(f => new FieldString(f.Criteria, ds, f.Field.Name));
            foreach (var field in filters)
            {
                // Customer Filter: "Datawarea Id"
                var value = (field.Value ?? string.Empty).ToString();
                if (field.Name.Equals("DataAreaId"))
                {
                    // Only one DataAreaId is kept; AddFilterCommand and LoadQuery each allow at
                    // most one such filter.
                    query.DataAreaId = value;

                    // Allow calculations in certain fields: "Datawarea Id" filter
                    if (value.StartsWith("="))
                    {
                        query.Attributes[AtlasQueryAttributeName.contextField] = value;
                    }
                }
                else
                {
                    // Keyed by field.Key, so a later filter with the same key replaces an earlier
                    // one.
                    query.PrimaryDataSource.RangeFields[field.Key] = field;
                    // Allow calculations in certain fields: In any filter
                    if (value.StartsWith("="))
                    {
                        field.Attributes["RefersTo"] = value;
                    }
                }
            }

            // Calculation Output Field

            if (CalculationQuery.SelectedOutputField != null)
            {
                var outputField = CalculationQuery.SelectedOutputField.BuildField(ds);
                // For an output field named "ItemId" this gives Calculation "%ItemId". The
                // MetaData column type is what LoadQuery searches for when it reads the output
                // field back.
                var column = new Column(outputField, 0)
                {
                    Calculation = "%" + outputField.Name,
                    ColumnType = ColumnType.MetaData
                };

                // Replaces any existing columns with this single column. With no output field
                // selected, Columns is left as QueryImpl creates it.
                query.Columns = new List<Column> { column };
            }

            return query;
        }
    }
}
