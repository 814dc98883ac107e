/*
 * Base view model for one query's group of data sources in an inspector, exposing commands that
 * act on the query and passing duplicate, delete and data-source removal to an
 * IServerGroupCallback. As an IAddMoreFieldsCallback it receives tables picked in the
 * add-more-fields flow and attaches them under their parent data source in the query. Subclasses
 * supply field add and remove handling, the add-more command and IsNumericOnly.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards;
using CyriRen.Atlas6.Controls.MVM.Wizards.AddMoreFields;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors
{
    public abstract class ServerGroup : ViewModelBase, IAddMoreFieldsCallback
    {
        protected ServerGroup(NewQuery query, IServerGroupCallback callback)
        {
            Query = query;
            Callback = callback;
        }

        protected IServerGroupCallback Callback { get; }

        /// <summary>
        /// Returns null when no callback was given.
        /// </summary>
        public IAtlasController Atlas {
            get {
                if (Callback == null) return null;
                return Callback.Atlas;
            }
        }

        public NewDataSource DataSource => Query.PrimaryDataSource;

        public NewQuery Query { get; set; }

        /// <summary>
        /// An empty string stands for no connection, so a service is compared against "" in that
        /// case.
        /// </summary>
        protected string ConnectionName {
            get {
                if (Query.Connection == null)
                    return string.Empty;
                return Query.Connection.Name;
            }
        }

        public List<ServiceViewModel> Services
        {
            get { return Atlas.Services; }
        }

        /// <summary>
        /// Each read builds a new command; it is disabled for a null service, and a service already
        /// matching the current connection name leaves the query unchanged. Errors from
        /// ChangeConnection are shown to the user instead of escaping the command.
        /// </summary>
        public RelayCommand<ServiceViewModel> ChangeServiceCommand
        {
            get {
                var command = new RelayCommand<ServiceViewModel>(service => {
                    try {
                        // change only if connection is different
                        if (!service.EqualsConnection(ConnectionName)) {
                            Query.ChangeConnection(Atlas, service);
                        }
                    }
                    catch (Exception e) {
                        Atlas.View.ShowErrorMessage("Error when changing connection: " + e.Message, new []{e});
                    }

                }, service => service != null);
                return command;
            }
        }

        public RelayCommand DuplicateCommand
        {
            get
            {
                return new RelayCommand(() => Callback.OnDuplicateQuery(Query));
            }
        }

        public RelayCommand DeleteCommand
        {
            get
            {
                return new RelayCommand(() => Callback.OnDeleteQuery(Query));
            }
        }

        public ApplicationState State
        {
            get { return Callback.Atlas.State; }
        }

        /// <summary>
        /// The parent is found by key within this query, and the child is registered both in the
        /// query's data sources and in the parent's ChildDataSources, so the query knows the source
        /// and the parent lists it as a child.
        /// </summary>
        protected void AddChildTable(TableInfo table)
        {
            var parentKey = table.ParentDataSource.Key;
            var parentDs = Query.GetDataSource(parentKey);

            var child = table.Info;
            Query.AddDataSource(child);
            parentDs.ChildDataSources.Add(child);
        }

        protected void OnDeleteDataSource(TableInfo table)
        {
            Callback.OnDeleteDataSource(Query, table.Info);
        }

        public RelayCommand RenameLabelCommand
        {
            get
            {
                return new RelayCommand(() => IsRenameDataSourceLabel = true);
            }
        }

        private bool _isRenameDataSourceLabel;

        /// <summary>
        /// Set raises PropertyChanged only when the value actually changes, so a bound view is
        /// notified of the switch.
        /// </summary>
        public bool IsRenameDataSourceLabel
        {
            get { return _isRenameDataSourceLabel; }
            set {
                Set(() => IsRenameDataSourceLabel, ref _isRenameDataSourceLabel, value);
            }
        }

        /// <summary>
        /// Writes the text as given, including null or empty, to the Label of the query's primary
        /// data source.
        /// </summary>
        public RelayCommand<string> RenameDataSourceLabelCommand
        {
            get
            {
                return new RelayCommand<string>(label => DataSource.Label = label);
            }
        }

        Common.Navigation IAddMoreFieldsCallback.RootNavigation => Callback.AddMoreNavigation;

        /// <summary>
        /// Joining a main table and joining a relation both go through AddChildTable.
        /// </summary>
        void IAddMoreFieldsCallback.OnJoinMainTable(TableInfo mainTable)
        {
            AddChildTable(mainTable);
        }

        void IAddMoreFieldsCallback.OnJoinRelation(TableInfo table)
        {
            AddChildTable(table);
        }

        void IAddMoreFieldsCallback.OnDeleteTable(TableInfo table)
        {
            OnDeleteDataSource(table);
        }

        public abstract void OnFieldRemoved(FieldInfo fieldInfo, TableInfo table);
        public abstract void OnFieldAdded(FieldInfo fieldInfo, TableInfo table);

        /// <summary>
        /// Recomputed on every read from the controller and query; nothing is cached.
        /// </summary>
        public bool IsManualJoinEnabled
        {
            get { return AddMoreFieldsViewModel.CanManualJoinForQuery(Atlas, Query); }
        }

        public abstract RelayCommand AddMoreCommand { get; }
        public abstract bool IsNumericOnly { get; }
    }
}
