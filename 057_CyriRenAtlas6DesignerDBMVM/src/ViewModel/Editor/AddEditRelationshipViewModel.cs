/*
 * Backs a dialog that creates a new entity relationship or edits an existing one, with commands
 * for picking a label, target table and the start and end fields that pair up. Pickers are opened
 * by sending Messenger requests whose callbacks write the chosen label, table name or field back
 * into the EntityRelationshipViewModel. RelationsContainerViewModel must be set before use, since
 * it supplies the start entity name and, on OK for a new relationship, receives the result.
 * BeginEdit snapshots the underlying relationship so that CancelEdit can restore it.
 */
using System;
using System.ComponentModel;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.ManagementStudio.Shared;
using static CyriRen.Atlas6.Designer.DB.MVM.Constants;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;
using CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Editor
{
    public class AddEditRelationshipViewModel : ViewModelBase, IEditableObject
    {
        ///<summary>
        /// The <see cref="EntityRelationshipViewModel" /> property's name.
        ///</summary>
        public const string EntityRelationshipViewModelPropertyName = "EntityRelationshipViewModel";

        private EntityRelationshipViewModel _entityRelationshipViewModel;
        private RelationsContainerViewModel _relationsContainerViewModel;
        /// <summary>
        /// Deep copy of the relationship taken by BeginEdit and written back by CancelEdit.
        /// </summary>
        private EntityRelationship _entityRelationshipCopy;

        public AddEditRelationshipViewModel()
        {
            _entityRelationshipViewModel = new EntityRelationshipViewModel(new EntityRelationship())
            {
            };

            SelectLabelCommand = new RelayCommand( () =>
            {
                // The selector receives null for both payloads and hands the chosen label back
                // through the callback, which assigns it straight onto the relationship.
                Messenger.Default.Send(new AtlasNotificationMessageAction<object, Label>(null, null, label => { EntityRelationshipViewModel.Label = label;}), MessageToken.SelectLabel);
            });

            ClearLabelCommand = new RelayCommand(() =>
            {
                EntityRelationshipViewModel.Label = null;
            }, () => EntityRelationshipViewModel.Label != null);

            OkCommand =new RelayCommand(() =>
            {
                // Only a new relationship is added to the container; an existing one is already
                // there and has been edited in place.
                if (!EditExistingRelationship)
                {
                    RelationsContainerViewModel.Add(EntityRelationshipViewModel);
                }            

                // Save is how the dialog's opener can tell OK from Cancel after the window closes,
                // since both paths send the same close token.
                Save = true;
                Messenger.Default.Send(true,MessageToken.CloseEditRelationshipWindow);
            } , () => IsValid);

            CancelCommand = new RelayCommand(() =>
            {
                Messenger.Default.Send(false,MessageToken.CloseEditRelationshipWindow);
            });

            SelectTableCommand = new RelayCommand(() =>
            {
                // Only the picked table's name is kept, as the relationship's End.
                Messenger.Default.Send(new AtlasNotificationMessageAction<object, EntityDefinitionViewModel>(
                    null, null, (entityDef) => EntityRelationshipViewModel.End = entityDef.Name),
                    MessageToken.ShowTableSelector);                
            });

            SelectFromFieldCommand = new RelayCommand<object>((row) =>
            {
                // The field picker is scoped to the Start entity, and the row argument decides
                // whether the pick fills an existing row or appends a new one.
                Messenger.Default.Send(new AtlasNotificationMessageAction<string, FieldViewModel>(
                    EntityRelationshipViewModel.Start, null, (field) => OnSetFieldSelected(field, row)),
                    MessageToken.ShowFieldSelector);                
             }, (row) => !string.IsNullOrEmpty(EntityRelationshipViewModel.Start));

            SelectToFieldCommand = new RelayCommand<object>((row) =>
            {
                Messenger.Default.Send(new AtlasNotificationMessageAction<string, FieldViewModel>(
                    EntityRelationshipViewModel.End, null, (field) => OnSetFieldSelected(field,row)),
                    MessageToken.ShowFieldSelector);                
            }, (row) => !string.IsNullOrEmpty(EntityRelationshipViewModel.End));

            ClearPkFieldCommand = new RelayCommand<object>((obj) =>
            {
                // The command parameter must be a FieldRelationshipViewModel; any other value
                // makes the cast throw.
                var fieldRelationshipVm = (FieldRelationshipViewModel)obj;
                fieldRelationshipVm.PkField = null;                
            });

            ClearFkFieldCommand = new RelayCommand<object>((obj) =>
            {
                var fieldRelationshipVm = (FieldRelationshipViewModel)obj;
                fieldRelationshipVm.FkField = null;
            });

        }

        private void OnSetFieldSelected(FieldViewModel fieldVm, object row)
        {
            if (row != null)
            {
                // The side is decided by the picked field's entity name, not by which command
                // opened the picker. For example, with Start "Order" and End "Customer", a field
                // of Customer fills FkField, and when Start and End name the same entity every
                // pick fills PkField.
                bool startSelector = fieldVm.EntityDefViewModel.Name.Equals(_entityRelationshipViewModel.Start);

                // An exact type match is needed, so a subclass of FieldRelationshipViewModel is
                // treated as no row and triggers an append.
                if (row.GetType() == typeof (FieldRelationshipViewModel))
                {
                    var p = row as FieldRelationshipViewModel;

                    if (startSelector)
                    {
                        p.PkField = fieldVm.Name;
                    }
                    else
                    {
                        p.FkField = fieldVm.Name;
                    }
                }
                else
                {
                    var list = _entityRelationshipViewModel.FieldRelationshipList;
                    // The new row gets only one side filled; the other is set by a later pick on
                    // that row.
                    list.Add( !startSelector ? new FieldRelationshipViewModel() { FkField = fieldVm.Name } : new FieldRelationshipViewModel() { PkField = fieldVm.Name });
                }
            }
        }

        #region Commands

        public RelayCommand ClearLabelCommand { get; private set; }

        public bool EditExistingRelationship { get; set; }

        public EntityRelationshipViewModel EntityRelationshipViewModel
        {
            get
            {
                return _entityRelationshipViewModel;
            }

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

        public RelayCommand<object> SelectToFieldCommand { get; private set; }       

        public RelayCommand<object> SelectFromFieldCommand { get; private set; }

        public RelayCommand<object> ClearPkFieldCommand { get; private set; }

        public RelayCommand<object> ClearFkFieldCommand { get; private set; }

        public bool Save { get; set; }

        #endregion Commands

        public RelationsContainerViewModel RelationsContainerViewModel
        {
            get
            {
                return _relationsContainerViewModel;
            }
            set
            {
                _relationsContainerViewModel = value;
                // Start is written onto the current EntityRelationshipViewModel only, so an
                // instance assigned to that property afterwards does not receive it.
                EntityRelationshipViewModel.Start = _relationsContainerViewModel.EntityDefinitionViewModel.Name;
            }
        }

        public override bool IsValid
        {
            get
            {
                // Requires both zero UI validation errors and a valid relationship; OkCommand uses
                // this as its can-execute test.
                return UIValidationErrorCount == 0 && EntityRelationshipViewModel.IsValid;
            }
        }

        public void BeginEdit()
        {
            // CancelEdit can restore only what this snapshot captured, so BeginEdit has to run
            // first.
            _entityRelationshipCopy = ObjectCopier.Clone(EntityRelationshipViewModel.EntityRel);
        }

        public void EndEdit()
        {
            _entityRelationshipCopy = null;
        }

        public void CancelEdit()
        {
            EntityRelationshipViewModel.EntityRel = _entityRelationshipCopy;
        }
    }
}
