/*
 * View model for a single field entry in the upload wizard. It wraps the field's NewField Info,
 * and its commands hand add, remove, browse-table and edit-properties actions to
 * IUploadFieldNodeCallback. Renaming, clearing values and setting a name reference change Info
 * directly and use Callback.Atlas for labels, control names and error messages. Each command
 * property returns a new RelayCommand on every read. The callback-only constructor leaves Name and
 * Info unset until LoadInfo is called.
 */
namespace CyriRen.Atlas6.Controls.MVM.Uploads.NewWizard
{
    using CyriRen.Atlas6.Common.Metadata;
    using CyriRen.Atlas6.Common.PCL;
    using CyriRen.Atlas6.Common.PCL.Query;
    using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
    using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class UploadFieldNode : ViewModelBase, IEditField
    {
        private EntityField EntityField { get; set; }
        private NewField _info;
        private bool _isActive;
        private bool _isEditing;
        private bool _isRenamingLabel;
        private bool _isSelected;

        /// <summary>
        /// A null entityField leaves Name unset. Info is still loaded from the info argument.
        /// </summary>
        public UploadFieldNode(EntityField entityField, IUploadFieldNodeCallback callback, NewField info)
        {
            EntityField = entityField;
            Callback = callback;
            if (EntityField != null)
            {
                Name = EntityField.GetName();
            }

            LoadInfo(info);
        }

        /// <summary>
        /// Info stays null until LoadInfo is called, so the value commands below have nothing to
        /// act on until then.
        /// </summary>
        public UploadFieldNode(IUploadFieldNodeCallback callback)
        {
            Callback = callback;
        }

        public IUploadFieldNodeCallback Callback { get; set; }

        public Entity MainTable { get; set; }

        public bool HasMainTable
        {
            get { return MainTable != null; }
        }

        public string Name { get; set; }

        public bool IsAutoReport { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            // Raises PropertyChanged on every assignment, even when the value does not change.
            set
            {
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public NewField Info
        {
            get { return _info; }
            private set { Set(() => Info, ref _info, value); }
        }

        public RelayCommand ToggleCommand
        {
            get
            {
                // The current IsSelected state decides whether the callback adds or removes this
                // node. The command does not change IsSelected itself.
                return new RelayCommand(() =>
                {
                    if (!IsSelected)
                    {
                        Callback.OnAddField(this);
                    }
                    else
                    {
                        Callback.OnRemoveField(this);
                    }
                });
            }
        }

        public RelayCommand RemoveCommand
        {
            get
            {
                return new RelayCommand(() => { Callback.OnRemoveField(this); });
            }
        }

        public RelayCommand BrowseMainTableCommand
        {
            get
            {
                return new RelayCommand(
                    () => { Callback.OnBrowseMainTable(this); },
                    () => HasMainTable);
            }
        }


        public RelayCommand EditPropertiesCommand
        {
            get
            {
                return new RelayCommand(() => Callback.OnEditProperties(this));
            }
        }


        public bool IsActive
        {
            get { return _isActive; }
            set { Set(() => IsActive, ref _isActive, value); }
        }




        public RelayCommand ToggleRenameCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    IsRenamingLabel = true;
                });
            }
        }

        public bool IsRenamingLabel
        {
            get { return _isRenamingLabel; }
            set { Set(() => IsRenamingLabel, ref _isRenamingLabel, value); }
        }

        public RelayCommand<string> RenameCommand
        {
            get
            {
                return new RelayCommand<string>(customLabel =>
                {
                    // Without Info the rename is ignored. Otherwise the label is set using the
                    // field's connection name and the controller's column-label lookup.
                    if (Info != null)
                    {
                        var connectionName = Info.DataSource.Query.ConnectionName;
                        NewQueryHelper.SetCustomLabel(Info, customLabel, connectionName,
                                            Callback.Atlas.GetColumnLabel);
                    }
                });
            }
        }

        public bool IsEditing
        {
            get { return _isEditing; }
            set { Set(() => IsEditing, ref _isEditing, value); }
        }


        public RelayCommand ClearValuesCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Clears the parent and child fields and empties every value entry. Any
                    // exception, for example from a null Info, is shown to the user instead of
                    // being thrown.
                    try
                    {
                        Info.UploadProperties.ParentField = null;
                        Info.UploadProperties.ChildField = null;
                        foreach (var uploadValueViewModel in Info.UploadProperties.Values)
                        {
                            uploadValueViewModel.Value = string.Empty;
                        }
                    }
                    catch (Exception ex)
                    {
                        Callback.Atlas.ShowErrorMessage("Unexpected error when clearing field's value", ex);
                    }
                });
            }
        }

        public List<string> NamesInDocument
        {
            get
            {
                // If the control names cannot be read, the list is empty and no exception is
                // thrown.
                try
                {
                    return Callback.Atlas.Core.GetControlNames().ToList();
                }
                catch (Exception)
                {
                    return new List<string>();
                }
            }
        }

        public RelayCommand<string> SetNameReferenceCommand
        {
            get
            {
                return new RelayCommand<string>(name =>
                {
                    try
                    {
                        // The "=" prefix marks the value as a reference. NewUploadQueryBuilder
                        // treats values that start with "=" as refers-to criteria for unique
                        // update columns.
                        Info.UploadProperties.Value.Value = "=" + name;
                    }
                    catch (Exception ex)
                    {
                        Callback.Atlas.ShowErrorMessage("Failed to set name as reference", ex);
                    }
                });
            }
        }

        public void LoadInfo(NewField field)
        {
            Info = field;
        }

        public override string ToString()
        {
            // Formats the node as "Name (Info)", using Info's own string form.
            return string.Format("{0} ({1})", Name, Info);
        }
    }
}
