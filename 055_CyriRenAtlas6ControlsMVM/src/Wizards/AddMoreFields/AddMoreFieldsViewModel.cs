/*
 * Lets the user browse a tree of data sources and pick their fields, with one
 * DataSourceFieldSelectorViewModel per table. The constructor turns a flat, parent-first list of
 * tables into linked selectors and opens a Navigation on the first one. Join requests from
 * selectors either reuse the selector whose computed child key already exists or create a new data
 * source. For a new one it tells the callback, hangs a selector under the requesting one, and then
 * navigates there. Navigating replaces the page list with the path from the root to the target,
 * and static helpers rebuild TableInfo trees from saved data sources and check manual-join
 * support.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.CommonClient.WPF;
using CyriRen.Atlas6.Contracts;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.AddMoreFields
{
    public class AddMoreFieldsViewModel : ViewModelBase, IHelpSource, IDataSourceFieldSelectorCallback
    {
        #region Constructors and Properties

        /// <summary>
        /// Flat list of every selector; the tree shape lives separately in each selector's Parent
        /// and ChildSelectors, and index 0 is treated as the root.
        /// </summary>
        private ObservableCollection<DataSourceFieldSelectorViewModel> DataSourceFieldSelectors { get; } = new ObservableCollection<DataSourceFieldSelectorViewModel>();

        /// <summary>
        /// Callback is read while building the help, so it must be non-null here. Each table's
        /// parent must come earlier in the list than the table itself.
        /// </summary>
        public AddMoreFieldsViewModel(string connection, DataPlatform dataPlatform, IAddMoreFieldsCallback callback, List<TableInfo> tables)
        {
            // The busy cursor stays up until the whole construction, including the navigation
            // setup, has finished.
            using (new BusyCursor())
            {
                Callback = callback;
                Connection = connection;
                DataPlatform = dataPlatform;
                Help = HelpViewModel.CreateFeatureHelp(Callback.Atlas, HelpFeatureCodes.AddMore.Fields);

                foreach (var table in tables)
                {
                    var tableSelector = new DataSourceFieldSelectorViewModel(table, this);
                    DataSourceFieldSelectors.Add(tableSelector);
                    if (!(table.ParentDataSource is null))
                    {
                        // The parent is searched only among selectors already added, so order
                        // matters: [A, B with parent A] links B under A, while [B, A] throws
                        // below.
                        var parent = DataSourceFieldSelectors.FirstOrDefault(selector => selector.Table.Key.Equals(table.ParentDataSource.Key));
                        if (parent is null)
                        {
                            throw new Exception($"Parent data source not found. {table.Key}, {table.ParentDataSource.Key}");
                        }

                        // Links are kept in both directions so that NavigateSelector can walk up
                        // through Parent and DeleteTable can walk down through ChildSelectors.
                        parent.ChildSelectors.Add(tableSelector);
                        tableSelector.Parent = parent;
                    }
                }

            Navigation = new Navigation();
            // Re-raise the PropertyChanged event so we can update the Active selector's appearance.
            CollectionChangedEventManager.AddHandler(Navigation.Pages, (a, b) => RaisePropertyChanged(string.Empty));
            // The empty property name subscribes to every Navigation change; each change
            // re-announces all properties of this model and re-marks which selector is active.
            PropertyChangedEventManager.AddHandler(Navigation, (a, b) =>
            {
                RaisePropertyChanged(string.Empty);
                UpdateActiveSelector(ActiveDataSourceFieldSelector);
            }, string.Empty);
            // When the table list is empty, nothing is pushed and the navigation starts with no
            // pages.
            var first = DataSourceFieldSelectors.FirstOrDefault();
            if (!(first is null))
            {
                Navigation.Push(first);
                Navigation.SetActive(first, false);
            }
            }
        }

        private IAddMoreFieldsCallback Callback { get; set; }
        /// <summary>
        /// Builds a new one-element array on each read, holding the root selector for the tree
        /// view; it needs at least one selector to exist.
        /// </summary>
        public IList<DataSourceFieldSelectorViewModel> TreeNavigationSource => new[] {DataSourceFieldSelectors[0]};

        #region IDataSourceFieldSelectorCallback

        public IAtlasController Atlas => Callback.Atlas;
        public string Connection { get; set; }
        public DataPlatform DataPlatform { get; set; }

        /// <summary>
        /// If no selector has the key, the null selector yields an empty path, so the pages are
        /// cleared and Active becomes null.
        /// </summary>
        public void NavigateTable(TableInfo table)
        {
            var selector = DataSourceFieldSelectors.FirstOrDefault(ds => ds.Table.Key.Equals(table.Key));
            NavigateSelector(selector);
        }

        /// <summary>
        /// Walks the Parent links upward and inserts each node at the front, so the path comes out
        /// root-first. For C under B under A, the pages become [A, B, C] with C active.
        /// </summary>
        private void NavigateSelector(DataSourceFieldSelectorViewModel selector)
        {
            var path = new List<DataSourceFieldSelectorViewModel>();
            for (var node = selector; !(node is null); node = node.Parent)
            {
                path.Insert(0, node);
            }
            Navigation.Pages.Clear();
            Navigation.Pages.AddRange(path);
            Navigation.Active = selector;
        }

        /// <summary>
        /// Clears the flag on every selector before setting it on one, so at most one selector
        /// shows as active; null leaves none active.
        /// </summary>
        private void UpdateActiveSelector(DataSourceFieldSelectorViewModel selector)
        {
            foreach(var item in DataSourceFieldSelectors)
            {
                item.IsActive = false;
            }

            if (!(selector is null))
            {
                selector.IsActive = true;
            }
        }

        #endregion

        /// <summary>
        /// Null when the active page is not a field selector.
        /// </summary>
        public DataSourceFieldSelectorViewModel ActiveDataSourceFieldSelector => Navigation.Active as DataSourceFieldSelectorViewModel;

        #endregion

        public Navigation Navigation { get; set; }

        /// <summary>
        /// Passes the callback's root navigation through unchanged.
        /// </summary>
        Navigation IDataSourceFieldSelectorCallback.RootNavigation => Callback.RootNavigation;
        #region Sample

        /// <summary>
        /// Design-time instance with three hand-built selectors, CustTrans as root and two
        /// children. Only Parent links and the TableInfo child lists are set here; ChildSelectors
        /// stays empty.
        /// </summary>
        public static AddMoreFieldsViewModel Sample
        {
            get
            {
                try
                {
                    var model = new AddMoreFieldsViewModel("localhost", DataPlatform.MsSql, null, new List<TableInfo>());
                    foreach (var sample in new[] { new[] { "CustTrans", "Customer Transactions" }, new[] { "CustTable", "Customers" }, new[] { "CustGroup", "Customer Groups" } })
                    {
                        var tableSelector = DataSourceFieldSelectorViewModel.CreateSample(sample[0], sample[1]);
                        model.DataSourceFieldSelectors.Add(tableSelector);
                    }
                    model.DataSourceFieldSelectors[0].Table.ChildDataSources.Add(model.DataSourceFieldSelectors[1].Table);
                    model.DataSourceFieldSelectors[0].Table.ChildDataSources.Add(model.DataSourceFieldSelectors[2].Table);
                    model.DataSourceFieldSelectors[1].Parent = model.DataSourceFieldSelectors[0];
                    model.DataSourceFieldSelectors[2].Parent = model.DataSourceFieldSelectors[0];

                    model.Navigation.Push(model.DataSourceFieldSelectors[0]);
                    model.Navigation.Push(model.DataSourceFieldSelectors[1]);
                    model.Navigation.Active = model.DataSourceFieldSelectors[1];

                    return model;
                }
                catch (Exception e)
                {
                    // Rethrows with the full text of the inner exception, stack included, as the
                    // message.
                    throw new Exception(e.ToString());
                }
            }
        }

        #endregion
        #region Commands

        /// <summary>
        /// A new command object is built on every read. It can run only for a non-null selector,
        /// and a navigation error is shown to the user instead of being thrown.
        /// </summary>
        public RelayCommand<DataSourceFieldSelectorViewModel> NavigateCommand => new RelayCommand<DataSourceFieldSelectorViewModel>(
            selector =>
            {
                try
                {
                    NavigateSelector(selector);
                }
                catch (Exception e)
                {
                    Atlas.View.ShowErrorMessage("Failed to navigate to table", e);
                }
            },
            selector => !(selector is null));

        #endregion

        #region Query Parser

        /// <summary>
        /// Lazy iterator: lookups run only as the result is enumerated, and one TableInfo is
        /// yielded per data source in input order. Each parent must appear earlier in the list, or
        /// the cache lookup throws KeyNotFoundException.
        /// </summary>
        public static IEnumerable<TableInfo> BuildOutputFields(IAtlasController atlas, string connection, IList<NewDataSource> dataSources)
        {
            var cache = new Dictionary<NewDataSource, TableInfo>();

            foreach (var dataSource in dataSources)
            {
                var source = atlas.EntityByName(connection, dataSource.Name);
                // IsMissing marks a data source whose entity is not found on the connection; its
                // fields still come through as placeholders.
                var info = new TableInfo(source, dataSource)
                {
                    IsMissing = source is null
                };
                var fields = new List<FieldInfo>();

                foreach (var field in dataSource.Fields)
                {
                    FieldInfo fieldInfo = null;
                    if (!(source is null))
                    {
                        // The result of TryGetValue is ignored; a field the entity lacks leaves
                        // entityField null and falls through to the placeholder.
                        source.Fields.TryGetValue(field.Name, out var entityField);
                        if (!(entityField is null))
                        {
                            fieldInfo = new FieldInfo(info, entityField)
                            {
                                IsInUse = field.IsInUse
                            };
                        }
                    }
                    // Placeholder built from the stored name and label, so saved fields survive
                    // even when metadata no longer has them; IsInUse is kept in both branches.
                    if (fieldInfo is null)
                    {
                        fieldInfo = new FieldInfo(info, null)
                        {
                            Name = field.Name,
                            Label = field.DisplayLabel,
                            IsInUse = field.IsInUse
                        };
                    }
                    fields.Add(fieldInfo);
                }
                info.Fields.AddRange(fields);

                if (!(dataSource.ParentDataSource is null))
                {
                    // The parent's TableInfo is looked up by the NewDataSource object itself. The
                    // cache entry is added only after linking, so a data source that appears twice
                    // makes Add throw.
                    var parent = cache[dataSource.ParentDataSource];
                    info.ParentDataSource = parent;
                    parent.ChildDataSources.Add(info);
                }
                cache.Add(dataSource, info);
                yield return info;
            }
        }

        /// <summary>
        /// Same shape as BuildOutputFields, but it walks each data source's Filters, and the
        /// matched fields carry no IsInUse value.
        /// </summary>
        public static IEnumerable<TableInfo> BuildFilters(IAtlasController atlas, string connection, IList<NewDataSource> dataSources)
        {
            var cache = new Dictionary<NewDataSource, TableInfo>();

            foreach (var dataSource in dataSources)
            {
                var source = atlas.EntityByName(connection, dataSource.Name);
                var info = new TableInfo(source, dataSource)
                {
                    IsMissing = source is null
                };
                var fields = new List<FieldInfo>();

                foreach (var filter in dataSource.Filters)
                {
                    FieldInfo fieldInfo = null;
                    if (!(source is null))
                    {
                        source.Fields.TryGetValue(filter.Name, out var entityField);
                        if (!(entityField is null))
                        {
                            fieldInfo = new FieldInfo(info, entityField);
                        }
                    }

                    if (fieldInfo is null)
                    {
                        fieldInfo = new FieldInfo(info, null)
                        {
                            Name = filter.Name,
                            Label = filter.Label
                        };
                    }

                    fields.Add(fieldInfo);
                }

                info.Fields.AddRange(fields);

                if (!(dataSource.ParentDataSource is null))
                {
                    var parent = cache[dataSource.ParentDataSource];
                    info.ParentDataSource = parent;
                    parent.ChildDataSources.Add(info);
                }
                cache.Add(dataSource, info);
                yield return info;
            }
        }
        #endregion

        /// <summary>
        /// Opens as a wide modal pane at the shared 500 height, and Escape does not close it.
        /// </summary>
        public static ShowDialogParameter GetDialogParameter(object viewmodel)
        {
            return ShowDialogParameter.CreateWidePaneModal(viewmodel).SetHeight(ShowDialogParameter.Height500).CloseOnEscape(false);
        }

        public HelpViewModel Help { get; set; }

        /// <summary>
        /// Both flags are read live from the callback on each access.
        /// </summary>
        public bool IsNumericOnly => Callback.IsNumericOnly;
        bool IDataSourceFieldSelectorCallback.IsManualJoinEnabled => Callback.IsManualJoinEnabled;

        #region IDataSourceFieldSelectorCallback Implementation

        /// <summary>
        /// Field adds and removes are only forwarded; this class keeps no field state of its own.
        /// </summary>
        public void OnFieldRemoved(FieldInfo fieldInfo, TableInfo table)
        {
            Callback.OnFieldRemoved(fieldInfo, table);
        }

        void IDataSourceFieldSelectorCallback.OnFieldAdded(FieldInfo fieldInfo, TableInfo table)
        {
            Callback.OnFieldAdded(fieldInfo, table);
        }

        /// <summary>
        /// The child key is built from the source table key, the target's type and the target's
        /// name. If a selector already has that key, it is reused, so repeating a join only
        /// navigates to it.
        /// </summary>
        void IDataSourceFieldSelectorCallback.JoinTable(DataSourceFieldSelectorViewModel selector, TableInfo sourceTable, string sourceField, Entity targetTable, string targetField, DataSourceJoinMode joinMode, DataSourceFetchMode fetch)
        {
            var parentKey = sourceTable.Key;
            var targetName = targetTable.GetName();
            var targetLabel = targetTable.GetLabel();
            var targetType = targetTable.DsType;
            var parent = sourceTable.Info;
            var parentField = sourceField;
            var relatedField = targetField;

            var mainDsKey = Constants.CreateChildDataSourceKey(parentKey, targetTable.DsType, targetName);
            var subdatasource = DataSourceFieldSelectors.FirstOrDefault(ds => ds.Table.Key.Equals(mainDsKey));
            if (subdatasource is null)
            {
                // The new data source carries the join columns and join mode, with the source
                // table's stored data source as its parent.
                var child = new NewDataSource
                {
                    Name = targetName,
                    SystemLabel = targetLabel,
                    DsType = targetType,
                    ParentDataSource = parent,
                    ParentFieldName = parentField,
                    RelatedFieldName = relatedField,
                    JoinMode = joinMode
                };
                var info = new TableInfo(targetTable, child)
                {
                    ParentDataSource = sourceTable
                };
                // The callback is told before the selector is added; a plain table join is
                // reported through OnJoinMainTable as well.
                Callback.OnJoinMainTable(info);

                subdatasource = AddNewDataSourceFieldSelector(selector, sourceTable, info);
            }
            PushPage(subdatasource);
        }

        /// <summary>
        /// The callback is told first. Then the selector and all its descendants are gathered
        /// depth-first with an explicit stack, and each is detached from its parent and dropped
        /// from the flat list.
        /// </summary>
        void IDataSourceFieldSelectorCallback.DeleteTable(DataSourceFieldSelectorViewModel selector)
        {
            Callback.OnDeleteTable(selector.Table);

            // remove children
            var stack = new Stack<DataSourceFieldSelectorViewModel>();
            stack.Push(selector);
            var toBeDeleted = new List<DataSourceFieldSelectorViewModel>();
            while (stack.Any())
            {
                var item = stack.Pop();
                toBeDeleted.Add(item);
                foreach (var child in item.ChildSelectors)
                {
                    stack.Push(child);
                }
            }

            foreach (var item in toBeDeleted)
            {
                var parent = item.Parent;
                if (!(parent is null))
                {
                    parent.ChildSelectors.Remove(item);
                }
                DataSourceFieldSelectors.Remove(item);
            }

            // When the active selector was removed, or none was active, this jumps to the first
            // remaining selector. If none remain, the navigation is left as it is.
            if (!DataSourceFieldSelectors.Contains(ActiveDataSourceFieldSelector))
            {
                var firstItem = DataSourceFieldSelectors.FirstOrDefault();
                if (!(firstItem is null))
                {
                    NavigateSelector(firstItem);
                }
            }
        }

        /// <summary>
        /// Links the new table into the TableInfo tree and the new selector into the selector tree,
        /// under the requesting selector, so both trees stay in step.
        /// </summary>
        private DataSourceFieldSelectorViewModel AddNewDataSourceFieldSelector(DataSourceFieldSelectorViewModel parent, TableInfo sourceTable, TableInfo newTable)
        {
            sourceTable.ChildDataSources.Add(newTable);
            var tableSelector = new DataSourceFieldSelectorViewModel(newTable, this);
            DataSourceFieldSelectors.Add(tableSelector);
            tableSelector.Parent = parent;
            parent.ChildSelectors.Add(tableSelector);
            return tableSelector;
        }

        /// <summary>
        /// The key includes the source field name, so the same main entity reached through two
        /// different fields gets two separate selectors.
        /// </summary>
        void IDataSourceFieldSelectorCallback.JoinMainTable(DataSourceFieldSelectorViewModel selector, TableInfo sourceTable, FieldInfo fieldInfo, Entity mainEntity)
        {
            var mainEntityName = mainEntity.GetName();
            var mainEntityDsType = mainEntity.DsType;
            var mainEntityLabel = mainEntity.GetLabel();

            var mainDsKey = Constants.CreateChildDataSourceKey(Constants.CreateFieldKey(sourceTable.Key, fieldInfo.Name), mainEntityDsType, mainEntityName);
            var subdatasource = DataSourceFieldSelectors.FirstOrDefault(ds => ds.Table.Key.Equals(mainDsKey));
            if (subdatasource is null)
            {
                // The related field name is taken from the entity's RelatedField attribute.
                var child = sourceTable.Info.CreateMainTableChild(mainEntityName, mainEntityLabel, mainEntityDsType, fieldInfo.Name, mainEntity.Attributes["RelatedField"]);
                var info = new TableInfo(mainEntity, child)
                {
                    ParentDataSource = sourceTable
                };
                Callback.OnJoinMainTable(info);

                subdatasource = AddNewDataSourceFieldSelector(selector, sourceTable, info);
            }
            PushPage(subdatasource);
        }

        /// <summary>
        /// The target entity is resolved by name on this model's connection. The relation name goes
        /// into the key, so each relation gets its own selector.
        /// </summary>
        void IDataSourceFieldSelectorCallback.JoinRelation(DataSourceFieldSelectorViewModel selector, TableInfo sourceTable, string relationName, string targetTable)
        {
            var targetEntity = Atlas.EntityByName(Connection, targetTable);
            var entityName = targetEntity.GetName();
            var dsType = targetEntity.DsType;
            var label = targetEntity.GetLabel();
            var dsKey = Constants.CreateChildDataSourceKey(Constants.CreateFieldKey(sourceTable.Key, relationName), dsType, entityName);
            var relationSelector = DataSourceFieldSelectors.FirstOrDefault(ds => ds.Table.Key.Equals(dsKey));
            if (relationSelector is null)
            {
                var child = sourceTable.Info.CreateRelationChild(entityName, label, dsType, relationName);
                var info = new TableInfo(targetEntity, child)
                {
                    ParentDataSource = sourceTable
                };
                // Relation joins are reported through OnJoinRelation rather than OnJoinMainTable.
                Callback.OnJoinRelation(info);

                relationSelector = AddNewDataSourceFieldSelector(selector, sourceTable, info);
            }

            PushPage(relationSelector);
        }
        #endregion

        /// <summary>
        /// An unknown key gives a null selector, which clears the pages (see NavigateTable).
        /// </summary>
        public void NavigateTo(string dskey)
        {
            var tableSelector = DataSourceFieldSelectors.FirstOrDefault(ds => ds.Table.Key.Equals(dskey));
            PushPage(tableSelector);
        }

        /// <summary>
        /// Despite the name, nothing is stacked: the pages are replaced by the full root-to-target
        /// path.
        /// </summary>
        private void PushPage(DataSourceFieldSelectorViewModel tableSelector)
        {
            NavigateSelector(tableSelector);
        }

        #region Support

        /// <summary>
        /// Checks the service's CanManualJoin flag; CanManualJoinUpload below differs only in
        /// checking CanUploadManualJoin.
        /// </summary>
        public static bool CanManualJoinForQuery(IAtlasController atlas, NewQuery query)
        {
            return CanServiceManualJoinForQuery(atlas, query, service => service.CanManualJoin);
        }

        public static bool CanManualJoinUpload(IAtlasController atlas, NewQuery query)
        {
            return CanServiceManualJoinForQuery(atlas, query, service => service.CanUploadManualJoin);
        }

        /// <summary>
        /// Returns false when the primary data source is a relation, when the connection name is
        /// null or empty, or when no service matches that connection. Otherwise it returns the
        /// given flag of the matched service.
        /// </summary>
        private static bool CanServiceManualJoinForQuery(IAtlasController atlas, NewQuery query, Predicate<Service> canServiceManualJoin)
        {
            try
            {
                var isQueryFromRelationType = !(query.PrimaryDataSource is null) && query.PrimaryDataSource.DsType == DataSourceType.Relation;
                if (isQueryFromRelationType)
                {
                    return false;
                }

                if (string.IsNullOrEmpty(query.ConnectionName))
                {
                    return false;
                }

                var service = atlas.Services.FirstOrDefault(serviceItem => serviceItem.EqualsConnection(query.ConnectionName))?.Service;
                if (!(service is null))
                {
                    return canServiceManualJoin(service);
                }
                return false;
            }
            catch (Exception exception)
            {
                AtlasEventLog.Write("Unexpected error when checking service for manual join support", exception, System.Diagnostics.EventLogEntryType.Error);
            }

            return false;
        }

        #endregion
    }
}
