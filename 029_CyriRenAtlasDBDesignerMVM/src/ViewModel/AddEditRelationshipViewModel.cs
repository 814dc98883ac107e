/*
 * Backs the modal dialog that creates or edits a relationship between two entities and the field
 * pairs that link them. The start entity comes from RelationsContainerViewModel, the end entity
 * from the table selector, and single fields from the field selector. Each selector is opened by a
 * message and answers on SendActiveEntity or SendActiveField, whose handlers fill in the
 * relationship, with SelectedRow deciding where an arriving field goes. OK adds a new relationship
 * straight to the container's list, then sets Save and closes, while BeginEdit, EndEdit and
 * CancelEdit snapshot and restore the EntityRelationship.
 */
using System;
using System.ComponentModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas.DBDesigner.MVM.Model;
using CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel
{
    public class AddEditRelationshipViewModel : ViewModelBase, IEditableObject
    {
        public const string EntityRelationshipViewModelPropertyName = "EntityRelationshipViewModel";
        private EntityRelationshipViewModel _entityRelationshipViewModel;
        /// <summary>
        /// Owner of the relationship: its list receives new relationships, and its entity supplies
        /// Start.
        /// </summary>
        private RelationsContainerViewModel _relationsContainerViewModel;
        /// <summary>
        /// Snapshot from BeginEdit; null outside an edit.
        /// </summary>
        private EntityRelationship _entityRelationshipCopy;

        public AddEditRelationshipViewModel()
        {
            // Assigned to the field, so no change notification is raised.
            // RelationsContainerViewModel writes Start into whichever instance is current, so
            // replacing EntityRelationshipViewModel after that leaves the new instance without
            // Start.
            _entityRelationshipViewModel = new EntityRelationshipViewModel(new EntityRelationship());

            // Sends this dialog's type on CreateLabelSelectorView to open the label selector.
            SelectLabelCommand = new RelayCommand(() =>
                                                      {
                                                          Messenger.Default.Send(GetType(),
                                                                                 Constants.MessageToken
                                                                                     .CreateLabelSelectorView);
                                                      });
            // Every label arriving on SendSelectedLabelItem goes to the relationship's Label.
            Messenger.Default.Register<Label>(this, Constants.MessageToken.SendSelectedLabelItem,
                                              label =>
                                                  {
                                                      EntityRelationshipViewModel.Label = label;
                                                  });

            // Clears the label directly, without opening the selector.
            ClearLabelCommand = new RelayCommand(() => { EntityRelationshipViewModel.Label = null; });

            OkCommand = new RelayCommand(() =>
                                             {
                                                 // A new relationship is added directly to the
                                                 // container's list, so RelationsContainerViewModel
                                                 // has to be set before OK; an edit adds nothing.
                                                 if (!EditExistingRelationship)
                                                 {
                                                     RelationsContainerViewModel.EntityRelationshipViewModelList.Add(
                                                         EntityRelationshipViewModel);
                                                 }
                                                 // Save marks that the dialog closed through OK;
                                                 // Cancel leaves it unchanged.
                                                 Save = true;
                                                 Messenger.Default.Send(string.Empty,
                                                                        Constants.MessageToken.CloseModalWindow);
                                             }, () => IsValid);

            CancelCommand = new RelayCommand(
                () => { Messenger.Default.Send(string.Empty, Constants.MessageToken.CloseModalWindow); });

            // Sends the dialog itself, not its type, on CreateTableSelectorView; the chosen entity
            // returns on SendActiveEntity.
            SelectTableCommand = new RelayCommand(() =>
                                                      {
                                                          Messenger.Default.Send(this,
                                                                                 Constants.MessageToken
                                                                                     .CreateTableSelectorView);
                                                      });

            // The chosen entity's name becomes End, which is what SelectToFieldCommand's
            // canExecute checks.
            Messenger.Default.Register<EntityDefinitionViewModel>(this, Constants.MessageToken.SendActiveEntity,
                                                                  entityDefinitionViewModel =>
                                                                      {
                                                                          EntityRelationshipViewModel.End =
                                                                              entityDefinitionViewModel.Name;
                                                                      });

            // Opens the field selector for the End entity by sending its name and can run only
            // once End is non-empty; SelectFromFieldCommand does the same for Start.
            SelectToFieldCommand = new RelayCommand(
                () =>
                    {
                        Messenger.Default.Send(EntityRelationshipViewModel.End,
                                               Constants.MessageToken.CreateFieldSelectorView);
                    }, () => (!string.IsNullOrEmpty(EntityRelationshipViewModel.End)));

            SelectFromFieldCommand = new RelayCommand(
                () =>
                    {
                        Messenger.Default.Send(EntityRelationshipViewModel.Start,
                                               Constants.MessageToken.CreateFieldSelectorView);
                    }, () => (!string.IsNullOrEmpty(EntityRelationshipViewModel.Start)));

            // Both clear commands act only when the selected row is exactly a
            // FieldRelationshipViewModel; any other row, or none, is ignored.
            ClearPkFieldCommand = new RelayCommand(() =>
                                                       {
                                                           if ((SelectedRow != null) &&
                                                               (SelectedRow.GetType().Equals(
                                                                   typeof (FieldRelationshipViewModel))))
                                                           {
                                                               ((FieldRelationshipViewModel) SelectedRow).PkField = null;
                                                           }
                                                       });

            ClearFkFieldCommand = new RelayCommand(() =>
                                                       {
                                                           if ((SelectedRow != null) &&
                                                               (SelectedRow.GetType().Equals(
                                                                   typeof (FieldRelationshipViewModel))))
                                                           {
                                                               ((FieldRelationshipViewModel) SelectedRow).FkField = null;
                                                           }
                                                       });

            // Handles a field picked in the field selector, and does nothing without a selected
            // row. A field whose entity name equals Start, by case-sensitive string comparison,
            // counts as the primary key side; any other field counts as the foreign key side.
            Messenger.Default.Register<FieldViewModel>(this, Constants.MessageToken.SendActiveField,
                                                       fieldViewModel =>
                                                           {
                                                               if (SelectedRow != null)
                                                               {
                                                                   // isPkTable stays false when Start is null or names
                                                                   // another entity.
                                                                   var isPkTable = false;
                                                                   if (
                                                                       fieldViewModel.EntityDefViewModel.Name.Equals(
                                                                           _entityRelationshipViewModel.Start))
                                                                   {
                                                                       isPkTable = true;
                                                                   }

                                                                   // A selected FieldRelationshipViewModel has the
                                                                   // matching side overwritten; any other selected row
                                                                   // causes a new pair to be appended with only that
                                                                   // side filled. Example: with Start set to Order,
                                                                   // picking field Id of entity Order on a non-pair row
                                                                   // appends a pair with PkField Id and FkField unset.
                                                                   if (SelectedRow.GetType().Equals(
                                                                       typeof (FieldRelationshipViewModel)))
                                                                   {
                                                                       if (isPkTable)
                                                                       {
                                                                           ((FieldRelationshipViewModel) SelectedRow)
                                                                               .PkField = fieldViewModel.Name;
                                                                       }
                                                                       else
                                                                       {
                                                                           ((FieldRelationshipViewModel) SelectedRow)
                                                                               .FkField = fieldViewModel.Name;
                                                                       }
                                                                   }
                                                                   else
                                                                   {
                                                                       EntityRelationshipViewModel.FieldRelationshipList
                                                                           .Add(
                                                                               isPkTable
                                                                                   ? new FieldRelationshipViewModel
                                                                                         {
                                                                                             PkField =
                                                                                                 fieldViewModel.Name
                                                                                         }
                                                                                   : new FieldRelationshipViewModel
                                                                                         {
                                                                                             FkField =
                                                                                                 fieldViewModel.Name
                                                                                         });
                                                                   }
                                                               }
                                                           });
        }

        public RelayCommand ClearLabelCommand { get; private set; }

        public bool EditExistingRelationship { get; set; }

        /// <summary>
        /// Current field pair row, held as an object; the clear commands and the SendActiveField
        /// handler test its exact runtime type, and null makes them do nothing.
        /// </summary>
        public object SelectedRow { get; set; }

        public EntityRelationshipViewModel EntityRelationshipViewModel
        {
            get { return _entityRelationshipViewModel; }
            set
            {
                _entityRelationshipViewModel = value;
                RaisePropertyChanged(EntityRelationshipViewModelPropertyName);
            }
        }

        public RelayCommand SelectLabelCommand { get; private set; }

        public RelayCommand OkCommand { get; private set; }

        public RelayCommand CancelCommand { get; private set; }

        public RelayCommand SelectTableCommand { get; private set; }

        public RelayCommand SelectToFieldCommand { get; private set; }

        public RelayCommand SelectFromFieldCommand { get; private set; }

        public RelayCommand ClearPkFieldCommand { get; private set; }

        public RelayCommand ClearFkFieldCommand { get; private set; }

        public bool Save { get; set; }

        /// <summary>
        /// Setting the container copies its entity's name into Start of the current
        /// EntityRelationshipViewModel. A null value throws a NullReferenceException here, because
        /// its entity is read without a check.
        /// </summary>
        public RelationsContainerViewModel RelationsContainerViewModel
        {
            get { return _relationsContainerViewModel; }
            set
            {
                _relationsContainerViewModel = value;

                EntityRelationshipViewModel.Start = _relationsContainerViewModel.EntityDefinitionViewModel.Name;
            }
        }

        /// <summary>
        /// Valid only with no UI validation errors and a valid relationship; OK's canExecute uses
        /// this.
        /// </summary>
        public override bool IsValid
        {
            get { return ((base.UIValidationErrorCount == 0) && (EntityRelationshipViewModel.IsValid)); }
        }

        #region IEditableObject

        public void BeginEdit()
        {
            // Snapshot of the EntityRelationship; only its DataMember content is copied.
            _entityRelationshipCopy = Util.DeepClone(EntityRelationshipViewModel.EntityRel) as EntityRelationship;
        }

        public void EndEdit()
        {
            _entityRelationshipCopy = null;
        }

        public void CancelEdit()
        {
            // Restores the snapshot, or assigns null if BeginEdit was not called or EndEdit
            // already ran.
            EntityRelationshipViewModel.EntityRel = _entityRelationshipCopy;
        }

        #endregion
    }
}
