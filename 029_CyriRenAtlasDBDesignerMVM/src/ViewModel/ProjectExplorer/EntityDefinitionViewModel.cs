/*
 * Wraps one model entity definition as a tree node with three child containers, filled from the
 * model when the node is built: fields, relations and default report fields. The typed container
 * properties find each child by its position in EntityChildren. Selecting the node broadcasts it
 * through the messenger. Reading EntDef writes view model state back into the model before
 * returning it. Relationships and default report fields are rebuilt from their view models, while
 * existing model fields only get their enum and inherited type names updated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Messaging;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer
{
    public class EntityDefinitionViewModel : BaseTreeNodeViewModel
    {
        #region Constants

        public const String LabelPropertyName = "Label";

        #endregion

        #region Data Properties

        private readonly Model.EntityDefinition _entityDefinition;
        private bool _isSelected;
        /// <summary>
        /// Children are added in the order fields (0), relations (1), default report fields (2),
        /// and the casting accessors below rely on that order.
        /// </summary>
        private readonly ObservableCollection<GenericContainerViewModel> _entityChildren =
            new ObservableCollection<GenericContainerViewModel>();

        #endregion

        #region Constructors

        public EntityDefinitionViewModel(Model.EntityDefinition entityDefinition)
        {
            _entityDefinition = entityDefinition;

            EntityChildren.Add(new FieldsContainerViewModel());
            EntityChildren.Add(new RelationsContainerViewModel(this));
            EntityChildren.Add(new DefaultReportFieldsContainerViewModel(this));

            // Fields is enumerated without a null check, so the model must supply a list. Field
            // view models are added in model order, and SyncModelWithViewModel depends on that
            // order.
            foreach (Model.Field field in _entityDefinition.Fields)
            {
                FieldsContainerViewModel.FieldViewModelList.Add(new FieldViewModel(this, field));
            }

            // Relationships and default report fields may be null on the model; in that case their
            // containers stay empty.
            if (_entityDefinition.EntityRelationships != null)
            {
                foreach (Model.EntityRelationship entityRelationShip in _entityDefinition.EntityRelationships)
                {
                    RelationsContainerViewModel.EntityRelationshipViewModelList.Add(new EntityRelationshipViewModel(entityRelationShip));
                }
            }

            if (_entityDefinition.DefaultReportFields != null)
            {
                foreach (Model.Field field in _entityDefinition.DefaultReportFields)
                {
                    DefaultReportFieldsContainerViewModel.FieldViewModelList.Add(new FieldViewModel(this, field));
                }
            }
        }

        #endregion

        #region Helper Properties

        public override bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Only a real change raises the notification and sends the message, so setting the
                // same value twice sends one message.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    RaisePropertyChanged(IsSelectedPropertyName);
                    // Sends this view model under the LoadEntityDefinitionProperties token, and
                    // any recipient registered for this type and token receives it.
                    Messenger.Default.Send(this, Constants.MessageToken.LoadEntityDefinitionProperties);
                }
            }
        }

        public String Name { get { return _entityDefinition.Name; } }

        public ObservableCollection<GenericContainerViewModel> EntityChildren { get { return _entityChildren; } }

        public Model.Label Label
        {
            get { return _entityDefinition.Label; }
            set
            {
                // There is no equality check, so every assignment updates the model object and
                // raises PropertyChanged.
                _entityDefinition.Label = value;
                RaisePropertyChanged(LabelPropertyName);
            }
        }

        public Model.EntityDefinition EntDef
        {
            get
            {
                // Each read changes the model to match the view model, so this getter has side
                // effects and repeats the whole sync on every call.
                SyncModelWithViewModel(this, _entityDefinition);
                return _entityDefinition;
            }
        }

        public FieldsContainerViewModel FieldsContainerViewModel
        {
            // Throws InvalidCastException or ArgumentOutOfRangeException if EntityChildren no
            // longer holds the expected container at this index.
            get { return (FieldsContainerViewModel)EntityChildren[0]; }
        }

        public RelationsContainerViewModel RelationsContainerViewModel
        {
            get { return (RelationsContainerViewModel)EntityChildren[1]; }
        }

        public DefaultReportFieldsContainerViewModel DefaultReportFieldsContainerViewModel
        {
            get { return (DefaultReportFieldsContainerViewModel)EntityChildren[2]; }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Relationships and default report fields are rebuilt from scratch: an existing list is
        /// cleared and refilled, and a null list is replaced with a new one.
        /// </summary>
        private static void SyncModelWithViewModel(EntityDefinitionViewModel entityDefinitionViewModel,
            Model.EntityDefinition entityDefinition)
        {
            if (entityDefinition.EntityRelationships == null)
            {
                entityDefinition.EntityRelationships = new List<Model.EntityRelationship>();
            }
            else
            {
                entityDefinition.EntityRelationships.Clear();
            }

            foreach (
                EntityRelationshipViewModel entityRelationshipViewModel in
                    entityDefinitionViewModel.RelationsContainerViewModel.EntityRelationshipViewModelList)
            {
                entityDefinition.EntityRelationships.Add(entityRelationshipViewModel.EntityRel);
            }

            // count pairs the nth field view model with Fields[n], which relies on both having
            // matching order and length, as the constructor builds them. Only a non-null EnumType
            // or InheritedType overwrites the model's name, and a null leaves the previous value.
            // Example: if the view model at position 2 has an EnumType named Status,
            // Fields[2].EnumType becomes Status.
            int count = 0;
            foreach (
                FieldViewModel fieldViewModel in
                    entityDefinitionViewModel.FieldsContainerViewModel.FieldViewModelList)
            {
                if(fieldViewModel.EnumType != null)
                {
                    entityDefinition.Fields[count].EnumType = fieldViewModel.EnumType.Name;
                }
                if (fieldViewModel.InheritedType != null)
                {
                    entityDefinition.Fields[count].InheritedType = fieldViewModel.InheritedType.Name;
                }
                count++;
            }

            if (entityDefinition.DefaultReportFields == null)
            {
                entityDefinition.DefaultReportFields = new List<Model.Field>();
            }
            else
            {
                entityDefinition.DefaultReportFields.Clear();
            }

            foreach (
                FieldViewModel fieldViewModel in
                    entityDefinitionViewModel.DefaultReportFieldsContainerViewModel.FieldViewModelList)
            {
                // The model list receives each view model's Field object itself, so it reflects
                // the container's current membership and order.
                entityDefinition.DefaultReportFields.Add(fieldViewModel.Field);
            }
        }

        #endregion
    }
}
