/*
 * Wraps an entity definition as a project-explorer tree node with three fixed container children:
 * fields, relations and default report fields. The constructor fills those containers from the
 * model. Edits happen on the child view models, and reading EntDef copies relationships, enum and
 * inherited type names and default report fields back into the same model object before returning
 * it. Label is read and written straight through to the model. The commands select or clear the
 * label through the messenger, or expand the node and all three containers.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using static CyriRen.Atlas6.Designer.DB.MVM.Constants;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;


namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer
{
    public class EntityDefinitionViewModel : BaseTreeNodeViewModel
    {
        #region Private Fields
        /// <summary>
        /// Holds the three container nodes in a fixed order: index 0 is fields, 1 is relations and
        /// 2 is default report fields. The typed accessors below cast by these positions.
        /// </summary>
        private readonly ObservableCollection<GenericContainerViewModel> _entityChildren = new ObservableCollection<GenericContainerViewModel>();
        private readonly EntityDefinition _entityDefinition;

        /// <summary>
        /// The <see cref="Label" /> property's name.
        /// </summary>
        public const string LabelPropertyName = "Label";
        #endregion

        #region Constructor
        public EntityDefinitionViewModel(EntityDefinition entityDefinition)
        {
            _entityDefinition = entityDefinition;

            // Container nodes
            var fieldsContainerViewModel = new FieldsContainerViewModel();
            // The adding order matters because FieldsContainerViewModel,
            // RelationsContainerViewModel and DefaultReportFieldsContainerViewModel read
            // EntityChildren[0], [1] and [2]. Inserting another child before these would make
            // those casts fail.
            this.EntityChildren.Add(fieldsContainerViewModel);
            var relationsContainerViewModel = new RelationsContainerViewModel(this);
            this.EntityChildren.Add(relationsContainerViewModel);
            var defaultReportFieldsContainerViewModel = new DefaultReportFieldsContainerViewModel(this);
            this.EntityChildren.Add(defaultReportFieldsContainerViewModel);

            // Child nodes
            foreach (var field in _entityDefinition.Fields)
            {
                // Fields is enumerated without a null check, so the constructor expects it to be
                // non-null. Each field gets a FieldViewModel in model order, which
                // SyncModelWithViewModel relies on when it matches them back by index.
                fieldsContainerViewModel.Add(new FieldViewModel(this, field));
            }

            // Relationships and default report fields may be null in the model, in which case
            // their containers just stay empty.
            if (_entityDefinition.EntityRelationships != null)
            {
                foreach (var er in _entityDefinition.EntityRelationships)
                {
                    relationsContainerViewModel.Add(new EntityRelationshipViewModel(er));
                }
            }

            if (_entityDefinition.DefaultReportFields != null)
            {
                foreach (var field in _entityDefinition.DefaultReportFields)
                {
                    defaultReportFieldsContainerViewModel.Add(new FieldViewModel(this, field));
                }
            }

            this.SelectLabelCommand = new RelayCommand(
                () =>
                {
#pragma warning disable 618
                    // Sends a SelectLabel request carrying a callback. Whoever handles it passes
                    // the chosen label back, and the callback assigns it to Label, which writes it
                    // into the model.
                    Messenger.Default.Send(new AtlasNotificationMessageAction<object, Label>(null, null, label =>
#pragma warning restore 618
                    {
                        Label = label;
                    }), MessageToken.SelectLabel);
                });

            // Clearing is only enabled while a label is set.
            this.ClearLabelCommand = new RelayCommand(
                () => { Label = null; },
                () => Label != null);

            this.ExpandNodesCommand = new RelayCommand(() =>
            {
                this.IsExpanded = true;
                this.FieldsContainerViewModel.IsExpanded = true;
                this.RelationsContainerViewModel.IsExpanded = true;
                this.DefaultReportFieldsContainerViewModel.IsExpanded = true;
            });
        }
        #endregion

        #region Public Properties
        public string Name
        {
            get
            {
                return _entityDefinition.Name;
            }
        }

        public ObservableCollection<GenericContainerViewModel> EntityChildren
        {
            get
            {
                return _entityChildren;
            }
        }

        public Label Label
        {
            get
            {
                return _entityDefinition.Label;
            }
            set
            {
                _entityDefinition.Label = value;
                this.RaisePropertyChanged(LabelPropertyName);
            }
        }

        public EntityDefinition EntDef
        {
            get
            {
                // Each read first pushes the view-model state back into the same model object, so
                // the returned definition reflects current edits. The object is changed in place,
                // not copied.
                SyncModelWithViewModel(this, _entityDefinition);
                return _entityDefinition;
            }
        }

        public FieldsContainerViewModel FieldsContainerViewModel
        {
            get
            {
                return (FieldsContainerViewModel)this.EntityChildren[0];
            }
        }

        public RelationsContainerViewModel RelationsContainerViewModel
        {
            get
            {
                return (RelationsContainerViewModel)this.EntityChildren[1];
            }
        }

        public DefaultReportFieldsContainerViewModel DefaultReportFieldsContainerViewModel
        {
            get
            {
                return (DefaultReportFieldsContainerViewModel)this.EntityChildren[2];
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Creates a new list of EntityRelationships if it is null and adds all the entity relationships
        /// stored in the view model, copies the enum and inherited type names of the fields, then
        /// rebuilds the default report fields of the entity definition.
        /// </summary>
        private static void SyncModelWithViewModel(EntityDefinitionViewModel entityDefinitionViewModel, EntityDefinition entityDefinition)
        {
            if (entityDefinition.EntityRelationships == null)
            {
                entityDefinition.EntityRelationships = new List<EntityRelationship>();
            }
            else
            {
                // The list is cleared rather than replaced, so the model's relationships are
                // rebuilt wholly from the relation view models. Removed relationships vanish, and
                // each EntityRel read also refreshes that relationship's field relationships.
                entityDefinition.EntityRelationships.Clear();
            }

            foreach (var er in entityDefinitionViewModel.RelationsContainerViewModel.EntityRelationshipViewModelList)
            {
                entityDefinition.EntityRelationships.Add(er.EntityRel);
            }

            // Fields are matched by position: the n-th FieldViewModel updates Fields[n], so both
            // lists must keep the same length and order. For example, if the second field view
            // model has an EnumType named Color, Fields[1].EnumType becomes "Color". A null
            // EnumType or InheritedType leaves the model's existing value untouched.
            var fieldIndex = 0;
            foreach (var field in entityDefinitionViewModel.FieldsContainerViewModel.FieldViewModelList)
            {
                if (field.EnumType != null)
                {
                    entityDefinition.Fields[fieldIndex].EnumType = field.EnumType.Name;
                }
                if (field.InheritedType != null)
                {
                    entityDefinition.Fields[fieldIndex].InheritedType = field.InheritedType.Name;
                }
                fieldIndex++;
            }

            if (entityDefinition.DefaultReportFields == null)
            {
                entityDefinition.DefaultReportFields = new List<Field>();
            }
            else
            {
                // Rebuilt from the container in its current order, replacing whatever the model
                // held before.
                entityDefinition.DefaultReportFields.Clear();
            }
            foreach (var field in entityDefinitionViewModel.DefaultReportFieldsContainerViewModel.FieldViewModelList)
            {
                entityDefinition.DefaultReportFields.Add(field.Field);
            }
        }
        #endregion

        public RelayCommand SelectLabelCommand { get; private set; }

        public RelayCommand ClearLabelCommand { get; private set; }

        public RelayCommand ExpandNodesCommand { get; private set; }
    }
}
