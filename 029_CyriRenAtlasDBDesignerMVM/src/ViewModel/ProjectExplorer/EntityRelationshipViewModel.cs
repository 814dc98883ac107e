/*
 * Wraps one EntityRelationship model for the project explorer tree, exposing its name, start, end
 * and label for binding. It also keeps a list of FieldRelationshipViewModel children built from
 * the model's field relationships. That child list is the working copy: reading EntityRel writes
 * the children's models back into the relationship before returning it. Edit, remove and selection
 * changes go out through the default messenger with this instance as payload. Validation combines
 * per-column IDataErrorInfo checks with the children's IsValid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas.DBDesigner.MVM.Model;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer
{
    public class EntityRelationshipViewModel : BaseTreeNodeViewModel, IDataErrorInfo
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the EntityRelationshipViewModel class.
        /// </summary>
        public EntityRelationshipViewModel (EntityRelationship entityRelationship)
        {
            // Goes through the EntityRel setter so the child list is built during construction. A
            // null argument throws there, because the setter reads its FieldRelationships.
            EntityRel = entityRelationship;

            #region EditRelationshipCommand Definition
            EditRelationshipCommand = new RelayCommand (
                () =>
                {
                    // The relationship itself is the payload. RelationsContainerViewModel sends
                    // the same token with itself as payload for adding, so the payload type
                    // separates an edit from an add.
                    Messenger.Default.Send (this, Constants.MessageToken.CreateAddEditRelationshipView);

                });

            #endregion

            #region RemoveRelationshipCommand Definition
            RemoveRelationshipCommand = new RelayCommand (
                () =>
                {
                    // Received by each RelationsContainerViewModel registered for this token; only
                    // the one whose list holds this instance removes it.
                    Messenger.Default.Send (this, Constants.MessageToken.RemoveRelationship);
                });
            #endregion
        }

        #endregion

        /// <summary>
        /// The entityRelationship used by this view model.
        /// </summary>
        private EntityRelationship _entityRelationship;
        private bool _isSelected;
        /// <summary>
        /// Child view models, one per FieldRelationship. Edits, additions and removals land in this
        /// list, not in the model's list, until EntityRel is read.
        /// </summary>
        private ObservableCollection<FieldRelationshipViewModel> _fieldRelationshipList = new ObservableCollection<FieldRelationshipViewModel>();

        #region Public properties

        /// <summary>
        /// The entityRelationship used by this view model.
        /// </summary>
        public EntityRelationship EntityRel
        {
            // Rebuilds the model's FieldRelationships from the child list on every read, so
            // changes made through FieldRelationshipList reach the model. For example, with two
            // children the model list ends with exactly their two FieldRel objects, in list order.
            // A null model list is replaced with a new one first.
            get
            {
                if (_entityRelationship.FieldRelationships != null)
                {
                    _entityRelationship.FieldRelationships.Clear();
                }
                else
                {
                    _entityRelationship.FieldRelationships = new List<FieldRelationship>();
                }
                foreach (FieldRelationshipViewModel fieldRelationshipViewModel in _fieldRelationshipList)
                {
                    _entityRelationship.FieldRelationships.Add(fieldRelationshipViewModel.FieldRel);
                }
                
                return _entityRelationship;
            }
            set
            {
                // Replaces the children with fresh view models wrapping the new model's field
                // relationships; a null FieldRelationships leaves the list empty. The same
                // ObservableCollection instance is cleared and refilled, so bindings to it stay
                // attached.
                _entityRelationship = value;

                _fieldRelationshipList.Clear();
                if (_entityRelationship.FieldRelationships != null)
                {
                    foreach (var fieldRelationship in _entityRelationship.FieldRelationships)
                    {
                        _fieldRelationshipList.Add(new FieldRelationshipViewModel(fieldRelationship));
                    }
                }
                // Only Name is announced here; Start, End and Label get no notification from this
                // setter.
                RaisePropertyChanged(NamePropertyName);
            }
        }

        public ObservableCollection<FieldRelationshipViewModel> FieldRelationshipList
        {
            get { return _fieldRelationshipList; }
            // A replacement collection becomes what the EntityRel getter copies into the model and
            // what IsValid checks.
            set { _fieldRelationshipList = value; }
        }

        public string Name
        {
            get { return _entityRelationship.Name; }
            set 
            {
                // Name, Start and End skip the notification when the assigned value equals the
                // current one.
                if (_entityRelationship.Name != value)
                {
                    _entityRelationship.Name = value;
                    RaisePropertyChanged(NamePropertyName);
                }
            }
        }

        public string Start
        {
            get { return _entityRelationship.Start; }
            set
            {
                if (_entityRelationship.Start != value)
                {
                    _entityRelationship.Start = value;
                    RaisePropertyChanged(StartPropertyName);
                }
            }
        }

        public string End
        {
            get { return _entityRelationship.End; }
            set
            {
                if (_entityRelationship.End != value)
                {
                    _entityRelationship.End = value;
                    RaisePropertyChanged(EndPropertyName);
                }
            }
        }

        public Label Label
        {
            get { return _entityRelationship.Label; }
            set 
            { 
                // Unlike Name, Start and End, this setter writes and notifies even when the value
                // is unchanged.
                _entityRelationship.Label = value;
                RaisePropertyChanged(LabelPropertyName);
            }
        }

        #region IsSelected

        public override bool IsSelected
        {
            get { return this._isSelected; }
            set
            {
                // Only an actual change raises the notification and sends
                // LoadEntityRelationshipProperties. Setting true on a node that is already
                // selected sends nothing, while deselecting does send.
                if (value != this._isSelected)
                {
                    this._isSelected = value;
                    this.RaisePropertyChanged(IsSelectedPropertyName);

                    Messenger.Default.Send(this, Constants.MessageToken.LoadEntityRelationshipProperties);
                }
            }
        }

        #endregion

        #region EditRelationshipCommand

        /// <summary>
        /// Gets the EditRelationshipCommand.
        /// </summary>
        public RelayCommand EditRelationshipCommand
        {
            get;
            private set;
        }

        #endregion

        #region RemoveRelationshipCommand

        /// <summary>
        /// Gets the RemoveRelationshipCommand.
        /// </summary>
        public RelayCommand RemoveRelationshipCommand
        {
            get;
            private set;
        }

        #endregion

        /// <summary>
        /// IDataErrorInfo column check: only Name and End are validated, and each must be
        /// non-empty. Start, Label and any other column yield an empty string. The column's entry
        /// in Errors is cleared first and re-added only on failure, so Errors holds the latest
        /// result for each column that has been queried.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                String result = String.Empty;
                this.Errors.Remove (columnName);
                switch (columnName)
                {
                    case NamePropertyName:

                        if ( string.IsNullOrEmpty (Name))
                        {
                            result = "Relationship name is required.";
                        }
                        break;
                    case EndPropertyName:
                        if (string.IsNullOrEmpty(End))
                        {
                            result = "Related table is required.";
                        }
                        break;
                }

                if (!String.IsNullOrEmpty (result))
                {
                    this.Errors.Add (columnName, result);
                }

                return result;
            }
        }

        /// <summary>
        /// Null signals that there is no object-level error; all messages come per column from the
        /// indexer.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Valid only when there is at least one field relationship, every child is valid, and no
        /// UI or column errors are recorded. The loop stops at the first invalid child: with
        /// children valid, invalid, valid it returns false after two checks. An empty list is
        /// invalid even when no errors are recorded.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                bool isValid = true;
                foreach (FieldRelationshipViewModel fieldRelationshipViewModel in FieldRelationshipList)
                {
                    isValid = fieldRelationshipViewModel.IsValid;
                    if (!isValid)
                    {
                        break;
                    }
                }
                return (isValid && FieldRelationshipList.Count > 0
                    && this.UIValidationErrorCount == 0 && this.Errors.Values.Count == 0);
            }
        }

        #endregion

        #region Public Constants

        /// <summary>
        /// These names are passed to RaisePropertyChanged and matched in the indexer, so each must
        /// equal its property's name for notification and validation to line up.
        /// </summary>
        public const string NamePropertyName = "Name";
        public const string StartPropertyName = "Start";
        public const string EndPropertyName = "End";
        public const string LabelPropertyName = "Label";

        #endregion
    }
}
