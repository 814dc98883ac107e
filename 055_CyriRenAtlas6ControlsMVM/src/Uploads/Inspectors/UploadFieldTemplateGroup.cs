/*
 * Shows an upload template's fields as two bindable lists: ordinary fields and, for update uploads
 * only, fields flagged unique. Both lists are rebuilt from Template.UploadFields whenever that
 * collection changes or a field's IsUnique flag changes, and existing node objects are reused
 * where they can be found. The drag-and-drop commands never edit the lists themselves; they call
 * MoveField or SetUniqueField on the template, and the resulting change events trigger the
 * rebuild. The class also answers the add-more-fields dialog and the field nodes, passing most
 * actions on to the IFieldTemplateGroupCallback given at construction.
 */
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common;
using CyriRen.Atlas6.Controls.MVM.Uploads.NewWizard;
using CyriRen.Atlas6.Controls.MVM.Wizards.AddMoreFields;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.Inspectors
{
    public class UploadFieldTemplateGroup : 
        GalaSoft.MvvmLight.ViewModelBase,
        IAddMoreFieldsCallback,
        IUploadFieldNodeCallback
    {
        /// <summary>
        /// Drag channel of the unique list; DropChannel joins it with the group's own channel so
        /// each list accepts drops from both.
        /// </summary>
        public const string UNIQUE_DRAGCHANNEL = "Unique";

        NewDataSource _dataSource;
        public ObservableCollection2<UploadFieldNode> UniqueFields { get; } = new ObservableCollection2<UploadFieldNode>();
        public ObservableCollection2<UploadFieldNode> Fields { get; } = new ObservableCollection2<UploadFieldNode>();


        /// <summary>
        /// Assignment order matters: TemplateQuery is taken only from a non-null template, and
        /// DataSource only from a non-null TemplateQuery. BuildFields runs last, so both lists stay
        /// empty when Callback or TemplateQuery is null.
        /// </summary>
        public UploadFieldTemplateGroup(string dragChannel, NewUploadQuery uploadQuery, UploadQueryTemplate uploadTemplate, IFieldTemplateGroupCallback callback)
        {
            DragChannel = dragChannel;
            UploadQuery = uploadQuery;
            Callback = callback;
            Template = uploadTemplate;

            if (Template != null)
            {
                TemplateQuery = Template.Query;
                // The weak event manager does not let the template keep this view model alive;
                // Cleanup removes this handler.
                System.Collections.Specialized.CollectionChangedEventManager.AddHandler(Template.UploadFields, OnFieldsChanged);
            }

            if (TemplateQuery != null)
            {
                DataSource = TemplateQuery.PrimaryDataSource;                
            }

            BuildFields();
        }
        public bool ShowTitle { get; set; }
        IFieldTemplateGroupCallback Callback { get; set; }
        NewQuery TemplateQuery { get; set; }
        public UploadQueryTemplate Template { get; set; }

        public NewDataSource DataSource
        {
            get
            {
                return _dataSource;
            }
            set
            {
                // Set raises PropertyChanged only when the value actually changes;
                // AddMoreCommand's can-execute check reads this property.
                Set(() => DataSource, ref _dataSource, value);
            }
        }

        public string Title { get; set; }
        NewUploadQuery UploadQuery { get; set; }

        /// <summary>
        /// Removes only the collection handler added in the constructor.
        /// </summary>
        public override void Cleanup()
        {
            if (Template != null)
            {
                System.Collections.Specialized.CollectionChangedEventManager.RemoveHandler(Template.UploadFields, OnFieldsChanged);
            }
        }

        private void OnFieldsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            BuildFields();
        }

        /// <summary>
        /// Handlers are detached from the current nodes first, because the lists are about to be
        /// replaced. When Callback or TemplateQuery is null, the handlers are still detached but
        /// the lists are left as they were.
        /// </summary>
        void BuildFields()
        {
            // detach change handlers
            foreach (var node in GetAllFields())
            {
                var properties = node.Info.UploadProperties;

                System.ComponentModel.PropertyChangedEventManager.RemoveHandler(
                    properties,
                    OnFieldPropertiesChanged,
                    GetPropertyName(() => properties.IsUnique));
            }

            if (Callback != null && TemplateQuery != null)
            {
                List<UploadFieldNode> fields = new List<UploadFieldNode>();
                List<UploadFieldNode> uniqueFields = new List<UploadFieldNode>();

                // The lists follow the order of Template.UploadFields, so a reorder in the
                // template shows up as a reorder here.
                foreach (var fieldInfo in Template.UploadFields)
                {
                    // find existing view model of this field
                    var field = Fields.FirstOrDefault(node => node.Info == fieldInfo);
                    // The lookup searches Fields only, so a node that currently sits in
                    // UniqueFields is created again.
                    if (field == null)
                    {
                        // inspect this field against template
                        EntityField ef = null;
                        // A missing field skips the entity lookup and its node gets a null
                        // EntityField.
                        if (!fieldInfo.IsMissing)
                        {
                            Entity entity = Atlas.EntityByName(TemplateQuery.ConnectionName, fieldInfo.DataSource.Name);
                            if (entity != null)
                            {
                                ef = entity.Fields[fieldInfo.Name];
                            }
                        }

                        // Newly created nodes start out selected.
                        field = new UploadFieldNode(ef, this, fieldInfo) { IsSelected = true };
                    }

                    // Only update uploads split by IsUnique. For example, an insert upload whose
                    // field has IsUnique true still lands in Fields.
                    if (Template.UploadType == UploadQueryType.Update)
                    {
                        if (field.Info.UploadProperties.IsUnique)
                        {
                            uniqueFields.Add(field);
                        }
                        else
                        {
                            fields.Add(field);
                        }
                    }
                    else
                    {
                        fields.Add(field);
                    }
                }

                // add fields to the open set
                Fields.Clear();
                // Both lists are cleared and refilled in one pass rather than patched item by
                // item.
                Fields.AddRange(fields);

                // add unique fields 
                UniqueFields.Clear();
                UniqueFields.AddRange(uniqueFields);

                // attach property change handler
                foreach (var node in GetAllFields())
                {
                    var properties = node.Info.UploadProperties;
                    // The handler is filtered to the IsUnique property, so other property changes
                    // do not trigger a rebuild.
                    string propertyName = GetPropertyName(() => properties.IsUnique);

                    // Removing before adding means each properties object has exactly one
                    // subscription, even if the same object was already handled in this pass.
                    System.ComponentModel.PropertyChangedEventManager.RemoveHandler(
                        properties,
                        OnFieldPropertiesChanged,
                        propertyName);

                    // add back
                    System.ComponentModel.PropertyChangedEventManager.AddHandler(
                        properties,
                        OnFieldPropertiesChanged,
                        propertyName);
                }
            }
        }
        
        /// <summary>
        /// Concat is lazy: it enumerates Fields, then UniqueFields, at the moment the result is
        /// iterated.
        /// </summary>
        IEnumerable<UploadFieldNode> GetAllFields()
        {
            return Fields.Concat(UniqueFields);
        }

        /// <summary>
        /// Flipping IsUnique moves the field between the two lists by rebuilding both.
        /// </summary>
        void OnFieldPropertiesChanged(object sender, PropertyChangedEventArgs e)
        {
            BuildFields();
        }

        /// <summary>
        /// Does nothing when the client is not logged on. Otherwise it builds the table list from
        /// the query's data sources and opens the dialog at tableKey. It then resets the shared
        /// navigation stack so this dialog is its only page before showing the popup.
        /// </summary>
        private void ShowAddFields(string tableKey)
        {
            if (Atlas.Client.IsLoggedOn())
            {
                List<TableInfo> tables = AddMoreFieldsViewModel.BuildOutputFields(Atlas, TemplateQuery.ConnectionName, TemplateQuery.DataSources).ToList();
                AddMoreFieldsViewModel vm = new AddMoreFieldsViewModel(TemplateQuery.Connection.Name, TemplateQuery.Connection.DataPlatform, this, tables);

                vm.NavigateTo(tableKey);

                Callback.AddMoreNavigation.Clear();
                Callback.AddMoreNavigation.Push(vm);
                Callback.AddMoreNavigation.Active = vm;
                Callback.ShowPopup(AddMoreFieldsViewModel.GetDialogParameter(Callback.AddMoreNavigation).SetTitle("Add Fields"));
            }
        }

        /// <summary>
        /// Every read of this property returns a new command. It can run only when DataSource is
        /// set and not missing, and failures are shown as an error instead of being thrown.
        /// </summary>
        public RelayCommand AddMoreCommand
        {
            get
            {
                return new RelayCommand(()=>
                {
                    try
                    {
                        // show add more fields dialog
                        var ds = TemplateQuery.PrimaryDataSource;
                        ShowAddFields(ds.Key);                        
                    }
                    catch (Exception ex)
                    {
                        Callback.Atlas.ShowErrorMessage("Failed to add more fields for upload", ex);
                    }
                },()=>DataSource != null && !DataSource.IsMissing);
            }   
        }

        public string DragChannel { get; set; }
        /// <summary>
        /// For example, a DragChannel of "Fields" gives "Fields,Unique".
        /// </summary>
        public string DropChannel
        {
            get
            {
                return $"{DragChannel},{UNIQUE_DRAGCHANNEL}";
            }
        }


        /// <summary>
        /// A negative To means the item was dropped past the end: the last field becomes the
        /// reference, or null when the list is empty. A drop from the same channel reorders through
        /// MoveField. A drop from the unique list only clears the unique flag and ignores the drop
        /// position.
        /// </summary>
        public RelayCommand<DragMoveParameter2> FieldDropCommand
        {
            get
            {
                return new RelayCommand<DragMoveParameter2>(move =>
                {
                    try
                    {
                        NewField before = null;

                        var toIndex = move.To;

                        if (toIndex < 0 && Fields.Any())
                        {
                            before = Fields.Last().Info;
                        }
                        else if (toIndex >= 0)
                        {
                            before = Fields[toIndex].Info;
                        }

                        // The channels are compared exactly. A channel that matches neither branch
                        // is ignored.
                        if (move.DragChannel.Equals(DragChannel))
                        {
                            var from = Fields[move.From];
                            Template.MoveField(from.Info, before);
                        }
                        else if (move.DragChannel.Equals(UNIQUE_DRAGCHANNEL))
                        {
                            var from = UniqueFields[move.From];
                            Template.SetUniqueField(from.Info, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Failed to move upload field", ex);
                    }
                });
            }
        }

        /// <summary>
        /// Mirrors FieldDropCommand with the roles of the two lists swapped.
        /// </summary>
        public RelayCommand<DragMoveParameter2> UniqueFieldDropCommand
        {
            get
            {
                return new RelayCommand<DragMoveParameter2>(move =>
                {
                    try
                    {
                        var dragchannel = move.DragChannel;

                        NewField before = null;

                        var toIndex = move.To;

                        if (toIndex < 0 && UniqueFields.Any())
                        {
                            before = UniqueFields.Last().Info;
                        }
                        else if (toIndex >= 0)
                        {
                            before = UniqueFields[toIndex].Info;
                        }

                        if (dragchannel.Equals(UNIQUE_DRAGCHANNEL))
                        {
                            var from = UniqueFields[move.From];
                            Template.MoveField(from.Info, before);
                        }
                        else if (dragchannel.Equals(DragChannel))
                        {
                            var from = Fields[move.From];
                            // Setting the flag fires the IsUnique handler, and the rebuild then
                            // moves the node into UniqueFields.
                            Template.SetUniqueField(from.Info, true);
                        }
                    }
                    catch(Exception ex)
                    {
                        Atlas.ShowErrorMessage("Failed to move field in unique fields", ex);
                    }
                });
            }
        }     

        /// <summary>
        /// Acts on every template field, including the ones shown in the unique list.
        /// </summary>
        public RelayCommand HideAllFieldsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    foreach (var f in Template.UploadFields)
                    {
                        f.StyleProperties.IsVisible = false;
                    }
                });
            }
        }

        public RelayCommand ShowAllFieldsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    foreach (var f in Template.UploadFields)
                    {
                        f.StyleProperties.IsVisible = true;
                    }
                });
            }
        }

        /// <summary>
        /// This is the same navigation stack that ShowAddFields clears and fills.
        /// </summary>
        public Navigation RootNavigation
        {
            get
            {
                return Callback.AddMoreNavigation;
            }
        }

        #region AddMore Callback implementations
        
        /// <summary>
        /// Finds the node by data source key and field name. First throws when there is no match,
        /// and the removal itself is left to Callback.
        /// </summary>
        void IAddMoreFieldsCallback.OnFieldRemoved(FieldInfo fieldInfo, TableInfo table)
        {
            string dsKey = table.Key;
            string fieldName = fieldInfo.Name;

            var uploadField = GetAllFields()
                .First(node => node.Info.IsEqual(dsKey, fieldName));

            Callback.RemoveField(this, uploadField.Info);
        }

        void IAddMoreFieldsCallback.OnFieldAdded(FieldInfo fieldInfo, TableInfo table)
        {
            string dsKey = table.Key;

            // The new field is bound to the query's data source with the table's key, then handed
            // to Callback to add.
            NewField newFieldProperties = new NewField(TemplateQuery.GetDataSource(dsKey), fieldInfo.EntityField);
            Callback.AddFieldFromAddMore(this, newFieldProperties);
        }

        /// <summary>
        /// Registers the joined table with the query, then attaches it as a child of its parent,
        /// which is looked up by key.
        /// </summary>
        void IAddMoreFieldsCallback.OnJoinMainTable(TableInfo mainTable)
        {
            var parentDataSourceKey = mainTable.ParentDataSource.Key;

            var parentDataSource = TemplateQuery.GetDataSource(parentDataSourceKey);

            var thisNewDataSource = mainTable.Info;
            TemplateQuery.AddDataSource(thisNewDataSource); // has to add before set parent
            parentDataSource.ChildDataSources.Add(thisNewDataSource);
        }

        /// <summary>
        /// Follows the same steps as OnJoinMainTable.
        /// </summary>
        void IAddMoreFieldsCallback.OnJoinRelation(TableInfo table)
        {
            var parentDataSourceKey = table.ParentDataSource.Key;

            var parentDataSource = TemplateQuery.GetDataSource(parentDataSourceKey);

            var thisNewDataSource = table.Info;
            TemplateQuery.AddDataSource(thisNewDataSource); // has to add before set parent
            parentDataSource.ChildDataSources.Add(thisNewDataSource);
        }

        /// <summary>
        /// False, so the dialog is not limited to numeric fields.
        /// </summary>
        bool IAddMoreFieldsCallback.IsNumericOnly
        {
            get
            {
                return false;
            }
        }

        bool IAddMoreFieldsCallback.IsManualJoinEnabled
        {
            get
            {
                // Worked out anew on every read from the current session and query.
                return AddMoreFieldsViewModel.CanManualJoinUpload(Atlas, TemplateQuery);
            }
        }

        /// <summary>
        /// Resolved through Callback, so Callback must be set before this or any command that shows
        /// an error is used.
        /// </summary>
        public IAtlasController Atlas
        {
            get
            {
                return Callback.Atlas;
            }
        }

        /// <summary>
        /// Deletion goes through the upload query for this template. Failures are shown as an error
        /// instead of being thrown.
        /// </summary>
        void IAddMoreFieldsCallback.OnDeleteTable(TableInfo table)
        {
            try
            {
                UploadQuery.DeleteDataSource(Template, table.Info);
            }
            catch(Exception ex)
            {
                Callback.Atlas.ShowErrorMessage("Failed to delete table", ex);
            }
        }

        /// <summary>
        /// Read through Atlas, which depends on Callback.
        /// </summary>
        public ApplicationState State
        {
            get
            {
                return Atlas.State;
            }
        }

        #endregion

        #region UploadFieldNodeCallback impementations

        public void OnAddField(UploadFieldNode field)
        {
            
        }

        /// <summary>
        /// Removal is handed to Callback. The list updates only when the template's collection
        /// changes.
        /// </summary>
        public void OnRemoveField(UploadFieldNode field)
        {
            Callback.RemoveField(this, field.Info);
        }

        /// <summary>
        /// Passes only the field's template entry, not the node.
        /// </summary>
        public void OnBrowseMainTable(UploadFieldNode field)
        {
            Callback.OnBrowseMainTable(field.Info);
        }

        /// <summary>
        /// Passes both this group and the node, so Callback knows which group the edit came from.
        /// </summary>
        public void OnEditProperties(UploadFieldNode field)
        {
            Callback.OnEditProperties(this, field);
        }

        #endregion
    }
}
