/*
 * Drives a wizard step where the user picks a field of the source table, a target table and one of
 * its fields, plus a join mode and a fetch mode, and passes them to the callback to perform a
 * join. The constructor builds sorted field nodes for the source table and subscribes to the
 * shared application state, so the shown lists are re-sorted whenever that state changes.
 * Initialize must be awaited to fill Entities on a background thread. Choosing a TargetTable then
 * loads that table's fields on demand. Once IsError is set, state-driven refreshes, further entity
 * loads and the join command are all turned off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.CommonClient.WPF;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.Metadata;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.AddMoreFields.ManualJoin
{
    public class ManualJoinViewModel : ViewModelBase, IHelpSource
    {
        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { Set(() => IsBusy, ref _isBusy, value); }
        }

        private bool _isEntityListLoaded;
        private EntityNode _targetTable;
        private bool _isError;
        private DataSourceJoinModeViewModel _joinMode;
        private DataSourceFetchModeViewModel _fetchMode;
        private FieldNode _sourceField;
        private FieldNode _targetField;

        /// <summary>
        /// Created only by the constructor when the callback, its Atlas and the source entity all
        /// exist. It becomes the CustomSort of every list here, and it carries the application
        /// state, so a list's order can change with that state.
        /// </summary>
        private NameLabelComparer Comparer { get; set; }
        private readonly ObservableCollection<EntityNode> _entities = new ObservableCollection<EntityNode>();

        public ManualJoinViewModel(IManualJoinCallback callback, TableInfo sourceTable)
        {
            Callback = callback;
            SourceTable = sourceTable;
            // When any of these is null, as in Sample, nothing is set up: Comparer, Help and
            // SourceFields all stay null and no state handler is attached.
            if (Callback != null && sourceTable != null && Callback.Atlas != null && SourceTable.Entity != null)
            {
                Comparer = new NameLabelComparer()
                {
                    State = Callback.Atlas.State
                };

                Help = HelpViewModel.CreateFeatureHelp(callback.Atlas, HelpFeatureCodes.AddMore.Manual);
                SourceFields = sourceTable.Entity.Fields.Values.Select(field=>new FieldNode(field)
                {
                    State = Callback.Atlas.State 
                }).ToList();
                ApplySort(SourceFields);
                // PropertyChangedEventManager holds the handler weakly, so the state object does
                // not keep this view model alive. The empty property name subscribes to every
                // property change. Refreshing a view re-runs its CustomSort with the comparer,
                // which reads the current state.
                PropertyChangedEventManager.AddHandler(Callback.Atlas.State, (sender, args) =>
                {
                    if (IsError == false)
                    {
                        UpdateCollection(SourceFields);
                        // Entities is refreshed only after Initialize has finished, and a target
                        // table's fields only once LoadEntity has marked it loaded.
                        if (IsEntityListLoaded && Entities != null)
                        {
                            UpdateCollection(Entities);
                        }
                        if(TargetTable != null && TargetTable.IsEntityLoaded)
                            UpdateCollection(TargetTable.Fields);
                    }
                }, string.Empty);
            }
        }

        /// <summary>
        /// Set in Initialize's finally block, so it becomes true even when loading failed.
        /// </summary>
        private bool IsEntityListLoaded
        {
            get { return _isEntityListLoaded; }
            set { Set(() => IsEntityListLoaded, ref _isEntityListLoaded, value); }
        }

        public async Task Initialize()
        {
            using (new BusyCursor())
            {
                IsBusy = true;
                try
                {
                    // The entity list is fetched on the thread pool. When this method is awaited
                    // from the UI thread, the loop below adds to the bound collection back on that
                    // thread.
                    var list = await Task.Run(() => Callback.Atlas.EntityList(Callback.Connection));
                    foreach (var entity in list)
                    {
                        var viewModel = new EntityNode(entity)
                        {
                            State = Callback.Atlas.State
                        };
                        Entities.Add(viewModel);
                    }
                    // Sorting is set once after all entities are added. The view then keeps new
                    // items in comparer order.
                    ApplySort(Entities);
                }
                catch (Exception ex)
                {
                    Callback.Atlas.ShowErrorMessage("Failed to retrieve entities", ex);
                    Error = ex.Message;
                    IsError = true;
                }
                finally
                {
                    IsBusy = false;
                    IsEntityListLoaded = true;
                }
            }
        }

        /// <summary>
        /// For a list, the default view is a ListCollectionView. Refresh re-sorts it through the
        /// CustomSort set in ApplySort. The same default view is shared by every binding to that
        /// collection.
        /// </summary>
        private static void UpdateCollection(IEnumerable collection)
        {
            var view = (ListCollectionView)CollectionViewSource.GetDefaultView(collection);
            view.Refresh();
        }

        /// <summary>
        /// Replaces any sort descriptions on the shared default view with the comparer. If Comparer
        /// is null, the view is left unsorted.
        /// </summary>
        private void ApplySort(IEnumerable collection)
        {
            var view = (ListCollectionView)CollectionViewSource.GetDefaultView(collection);
            view.SortDescriptions.Clear();
            view.CustomSort = Comparer;
        }

        public RelayCommand BackCommand { get; set; }

        #region Target Fields & Table

        /// <summary>
        /// Changing the table clears TargetField, because the old field belonged to the previous
        /// table. Fields are loaded only the first time a table is picked, and the load is started
        /// without waiting for it.
        /// </summary>
        public EntityNode TargetTable
        {
            get { return _targetTable; }
            set
            {
                Set(() => TargetTable, ref _targetTable, value);
                TargetField = null;

                if(value != null && !value.IsEntityLoaded)
                    LoadEntity(value).ConfigureAwait(false);

                ClearErrorMessages();
            }
        }

        /// <summary>
        /// Fetches the full entity by name and gives the node sorted field nodes; the list is
        /// sorted before it is assigned, so bindings see it in order. IsEntityLoaded is set in
        /// finally, so a failed load is not retried for that node.
        /// </summary>
        private async Task LoadEntity(EntityNode entityNode)
        {
            if (!IsError)
            {
                using (new BusyCursor())
                {
                    entityNode.IsBusy = true;
                    try
                    {
                        var entity = await Task.Run(() => Callback.Atlas.EntityByName(Callback.Connection, entityNode.Name));
                        if (entity != null)
                        {
                            var fields = entity.Fields.Values.Select(f => new FieldNode(f)
                            {
                                State = Callback.Atlas.State 
                            }).ToList();
                            ApplySort(fields);
                            entityNode.Fields = fields;
                        }
                        // Entity may be null here. JoinCommand then reports that the target table
                        // must be set.
                        entityNode.Entity = entity;
                    }
                    catch (Exception ex)
                    {
                        Error = ex.Message;
                        IsError = true;
                    }
                    finally
                    {
                        entityNode.IsEntityLoaded = true;
                        entityNode.IsBusy = false;
                    }
                }
            }
        }

        public bool IsError
        {
            get { return _isError; }
            set { Set(() => IsError, ref _isError, value); }
        }


        public ObservableCollection<EntityNode> Entities
        {
            get { return _entities; }
        }

        public List<FieldNode> SourceFields { get; set; }

        #endregion Target Fields & Table
        private TableInfo SourceTable { get; set; }

        public IManualJoinCallback Callback { get; set; }

        public DataSourceJoinModeViewModel JoinMode
        {
            // Falls back to Inner when nothing was chosen, so JoinCommand always has a mode to
            // pass.
            get { return _joinMode ?? DataSourceJoinModeViewModel.Inner; }
            set { Set(() => JoinMode, ref _joinMode, value);}
        }

        public DataSourceFetchModeViewModel FetchMode
        {
            // Falls back to OneToOne when nothing was chosen.
            get { return _fetchMode ?? DataSourceFetchModeViewModel.OneToOne; }
            set { Set(() => FetchMode, ref _fetchMode, value); }
        }

        public FieldNode SourceField
        {
            get { return _sourceField; }
            set
            {
                Set(() => SourceField, ref _sourceField, value);
                ClearErrorMessages();
            }
        }

        /// <summary>
        /// A new command is built on each read. It checks, in order, the source field, the target
        /// table with a loaded entity, and the target field. The first missing one sets Error and
        /// its flag and stops the join. Exceptions from JoinTable are shown through Atlas and not
        /// rethrown. The command can execute only while IsError is false.
        /// </summary>
        public RelayCommand JoinCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        Error = string.Empty;

                        if (SourceField == null)
                        {
                            Error = "Source field must be set";
                            IsSourceFieldError = true;
                            return;
                        }

                        if (TargetTable == null || TargetTable.Entity == null)
                        {
                            Error = "Target table must be set";
                            IsTargetTableError = true;
                            return;
                        }

                        if (TargetField == null)
                        {
                            Error = "Target field must be set";
                            IsTargetFieldError = true;
                            return;
                        }

                        Callback.JoinTable(SourceTable, SourceField.Name, TargetTable.Entity, TargetField.Name, JoinMode.Value, FetchMode.Value);
                    }
                    catch (Exception ex)
                    {
                        Callback.Atlas.ShowErrorMessage("Unexpected error when attempting to perform join", ex);
                    }
                }, () => IsError == false);
            }
        }

        private bool _isTargetFieldError;
        public bool IsTargetFieldError
        {
            get { return _isTargetFieldError; }
            set { Set(() => IsTargetFieldError, ref _isTargetFieldError, value); }
        }

        private bool _isTargetTableError;
        public bool IsTargetTableError
        {
            get { return _isTargetTableError; }
            set { Set(() => IsTargetTableError, ref _isTargetTableError, value); }
        }

        private bool _isSourceFieldError;
        public bool IsSourceFieldError
        {
            get { return _isSourceFieldError; }
            set { Set(() => IsSourceFieldError, ref _isSourceFieldError, value); }
        }

        private string _error;
        public string Error
        {
            get { return _error; }
            set { Set(() => Error, ref _error, value); }
        }

        public FieldNode TargetField
        {
            get { return _targetField; }
            set
            {
                Set(() => TargetField, ref _targetField, value);
                ClearErrorMessages();
            }
        }

        /// <summary>
        /// Clears only the message text. The per-field error flags keep their values.
        /// </summary>
        private void ClearErrorMessages()
        {
            Error = string.Empty;
        }

        /// <summary>
        /// Built without a callback or table, so only BackCommand is set.
        /// </summary>
        public static ManualJoinViewModel Sample
        {
            get { return new ManualJoinViewModel(null, null){BackCommand = new RelayCommand(() => { }),}; }
        }

        #region Implementation of IHelpSource

        public HelpViewModel Help { get; set; }

        #endregion
    }

    /// <summary>
    /// Shared base for list nodes: a name, a display label, a busy flag and the application state.
    /// </summary>
    public abstract class NameLabelBase : ViewModelBase
    {
        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { Set(() => IsBusy, ref _isBusy, value); }
        }

        private string _label;

        public string Name { get; set; }
        public string Label
        {
            // An empty label falls back to the name in parentheses, for example Name "CustTable"
            // with no label gives "(CustTable)".
            get { return string.IsNullOrEmpty(_label) == false ? _label : string.Format("({0})", Name); }
            set { _label = value; }
        }

        public ApplicationState State { get; set; }
    }

    public class FieldNode : NameLabelBase
    {
        public FieldNode(EntityField entityField)
        {
            Name = entityField.GetName();
            Label = entityField.GetLabel();
            Type = entityField.GetFieldType();
        }

        public string Type { get; set; }
    }

    public class EntityNode : NameLabelBase
    {
        private List<FieldNode> _fields;

        public EntityNode(Entity tempEntity)
        {
            TempEntity = tempEntity;
            Name = TempEntity.GetName();
            Label = TempEntity.GetLabel();
        }

        /// <summary>
        /// TempEntity is the entry from the entity list and supplies the name and label. Entity is
        /// filled only by LoadEntity.
        /// </summary>
        public Entity TempEntity { get; set; }
        public bool IsEntityLoaded { get; set; }
        public Entity Entity { get; set; }
        public List<FieldNode> Fields
        {
            // Created empty on first read, so bindings never get null before the fields are
            // loaded.
            get{return _fields ?? (_fields = new List<FieldNode>());}
            set { Set(()=>Fields, ref _fields, value); }
        }
    }

}
