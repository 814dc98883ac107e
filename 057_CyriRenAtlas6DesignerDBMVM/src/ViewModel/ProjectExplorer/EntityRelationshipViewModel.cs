/*
 * Presents one entity relationship for editing and validation, keeping a
 * FieldRelationshipViewModel for each of its field relationships. The setter of EntityRel loads
 * the model and builds those child view models. The getter writes the children's models back into
 * the relationship before returning it, so reads carry the current field relationships. Name,
 * Start, End and Label pass straight through to the model, and messages from the IDataErrorInfo
 * indexer are stored in Errors and feed IsValid. Edit and remove requests are sent through the
 * messenger with this instance as payload.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using static CyriRen.Atlas6.Designer.DB.MVM.Constants;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;


namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer
{
    public class EntityRelationshipViewModel : EntityBaseViewModel, IDataErrorInfo
    {
        #region Fields
        public const string NamePropertyName = "Name";
        public const string StartPropertyName = "Start";
        public const string EndPropertyName = "End";
        public const string LabelPropertyName = "Label";

        private EntityRelationship _entityRelationship;
        private ObservableCollection<FieldRelationshipViewModel> _fieldRelationshipList = new ObservableCollection<FieldRelationshipViewModel>();
        #endregion

        #region Constructor
        public EntityRelationshipViewModel(EntityRelationship entityRelationship)
        {
            // Goes through the property setter, which builds the field relationship view models
            // and raises Name.
            this.EntityRel = entityRelationship;

            this.SelectLabelCommand = new RelayCommand(
                () =>
                {
#pragma warning disable 618
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new AtlasNotificationMessageAction<object, Label>(null, null, label =>
#pragma warning restore 618
                     {
                         this.Label = label;
                     }), MessageToken.SelectLabel);
                });

            this.ClearLabelCommand = new RelayCommand(
                () => { this.Label = null; },
                () => this.Label != null
            );

            // The view model itself is the message, so the receiver for EditEntityRelationship
            // works on this very instance.
            this.EditRelationshipCommand = new RelayCommand(
                () => { Messenger.Default.Send(this, MessageToken.EditEntityRelationship); }
                );
            this.RemoveRelationshipCommand = new RelayCommand(
                () => { GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(this, MessageToken.EntityDef_Delete_Relationship_Requested); }
                );
        }
        #endregion

        #region Public Properties
        public EntityRelationship EntityRel
        {
            get
            {
                // Rebuilt on every read: existing entries are cleared and replaced by each child's
                // FieldRel, in the order of FieldRelationshipList.
                if (_entityRelationship.FieldRelationships != null)
                {
                    _entityRelationship.FieldRelationships.Clear();
                }
                else
                {
                    _entityRelationship.FieldRelationships = new System.Collections.Generic.List<FieldRelationship>();
                }

                foreach (var fr in _fieldRelationshipList)
                {
                    _entityRelationship.FieldRelationships.Add(fr.FieldRel);
                }
                return _entityRelationship;
            }
            set
            {
                _entityRelationship = value;

                // Old children are discarded before loading, and a relationship with null
                // FieldRelationships yields an empty list.
                _fieldRelationshipList.Clear();
                if (_entityRelationship.FieldRelationships != null)
                {
                    foreach (var fr in _entityRelationship.FieldRelationships)
                    {
                        _fieldRelationshipList.Add(new FieldRelationshipViewModel(fr));
                    }
                }
                // Only Name is announced here, not Start, End or Label.
                this.RaisePropertyChanged(NamePropertyName);
            }
        }

        public ObservableCollection<FieldRelationshipViewModel> FieldRelationshipList
        {
            get
            {
                return _fieldRelationshipList;
            }
            set
            {
                // Replacing the collection also changes what the EntityRel getter writes back,
                // since that getter reads this field.
                _fieldRelationshipList = value;
            }
        }

        public override string Name
        {
            get
            {
                return _entityRelationship.Name;
            }
            set
            {
                // Notification is raised only on an actual change, so setting the same name again
                // does nothing.
                if (_entityRelationship.Name != value)
                {
                    _entityRelationship.Name = value;
                    this.RaisePropertyChanged(NamePropertyName);
                }
            }
        }

        public string Start
        {
            get
            {
                return _entityRelationship.Start;
            }
            set
            {
                if (_entityRelationship.Start != value)
                {
                    _entityRelationship.Start = value;
                    this.RaisePropertyChanged(StartPropertyName);
                }
            }
        }

        public string End
        {
            get
            {
                return _entityRelationship.End;
            }
            set
            {
                if (_entityRelationship.End != value)
                {
                    _entityRelationship.End = value;
                    this.RaisePropertyChanged(EndPropertyName);
                }
            }
        }

        public override Label Label
        {
            get
            {
                return _entityRelationship.Label;
            }
            set
            {
                _entityRelationship.Label = value;
                this.RaisePropertyChanged(LabelPropertyName);
            }
        }

        #region IDataErrorInfo Members

        public string this[string columnName]
        {
            get
            {
                string errMsg = string.Empty;

                // The old error for this column is dropped first so that a corrected value clears
                // it. As a result, Errors holds at most one message per column.
                this.Errors.Remove(columnName);
                // Only Name and End are checked; Start, Label and any other column always return
                // an empty string.
                switch (columnName)
                {
                    case NamePropertyName:
                        if (string.IsNullOrEmpty(Name))
                        {
                            errMsg = "Relationship name is required.";
                        }
                        break;
                    case EndPropertyName:
                        if (string.IsNullOrEmpty(End))
                        {
                            errMsg = "Related table is required.";
                        }
                        break;
                }

                // Save/Remove error messages.
                if (!string.IsNullOrEmpty(errMsg))
                {
                    this.Errors.Add(columnName, errMsg);
                }
                return errMsg;
            }

        }

        public string Error
        {
            // There is no object-level error; per-property messages come from the indexer.
            get { return null; }
        }
        #endregion IDataErrorInfo Members

        public override bool IsValid
        {
            get
            {
                var isValid = true;
                // TakeWhile assigns each child's result to isValid and stops at the first false,
                // so isValid ends false if any child is invalid. For example, children [true,
                // false, true] set isValid to true, then false, and enumeration stops. With no
                // children isValid stays true, but the Count check below still fails.
                foreach (var result in FieldRelationshipList.Select(frvm => frvm.IsValid)
                    .TakeWhile(result => isValid = result))
                {
                    isValid = result;
                }

                // Being valid needs at least one field relationship, no binding errors counted in
                // UIValidationErrorCount, and no stored indexer errors.
                return isValid && FieldRelationshipList.Count > 0 && this.UIValidationErrorCount == 0
                    && this.Errors.Values.Count == 0;
            }
        }
        #endregion

        #region Commands
        public RelayCommand ClearLabelCommand { get; private set; }
        public RelayCommand SelectLabelCommand { get; private set; }
        public RelayCommand EditRelationshipCommand { get; private set; }
        public RelayCommand RemoveRelationshipCommand { get; private set; }
        #endregion
    }
}
