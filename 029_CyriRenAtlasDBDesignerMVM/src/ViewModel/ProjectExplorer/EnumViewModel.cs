/*
 * Wraps one EnumDefinition for the project explorer, keeping an observable list of
 * EnumValueViewModel children as the working copy of its values. Reading EnumDef writes those
 * children back to the model. It also keeps the list of FieldViewModel instances that use this
 * enum. FieldViewModel maintains that list when its EnumType changes, and EnumsContainerViewModel
 * walks it when the enum is removed. Edit, remove and selection are forwarded through the default
 * messenger with this instance as payload.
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
    public class EnumViewModel : BaseTreeNodeViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Constructor for EnumViewModel
        /// </summary>
        public EnumViewModel(EnumDefinition enumDefinition)
        {
            // Uses the EnumDef setter so the value children are built immediately. The argument
            // must not be null, since the setter reads its EnumValues.
            EnumDef = enumDefinition;

            #region EditEnumCommand Definition
            EditEnumCommand = new RelayCommand (
                () =>
                {
                    // Sends the enum itself. EnumsContainerViewModel's add command sends an empty
                    // string on the same token, so the payload type separates an edit from an add.
                    Messenger.Default.Send (this, Constants.MessageToken.CreateAddEditEnumView);

                });

            #endregion

            #region RemoveEnumCommand Definition
            RemoveEnumCommand = new RelayCommand (
                () =>
                {
                    // Handled by EnumsContainerViewModel, which drops this enum from its list and
                    // clears EnumType on each field in FieldViewModelList.
                    Messenger.Default.Send(this, Constants.MessageToken.RemoveEnum);
                });
            #endregion
        }

        #region Fields
        /// <summary>
        /// The enumDefinition field
        /// </summary>
        private EnumDefinition _enumDefinition;
        /// <summary>
        /// The enumValuesList field
        /// </summary>
        private ObservableCollection<EnumValueViewModel> _enumValuesList = new ObservableCollection<EnumValueViewModel>();
        /// <summary>
        /// The fieldViewModelList field
        /// </summary>
        private readonly IList<FieldViewModel> _fieldViewModelList = new List<FieldViewModel>();
        private bool _isSelected;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the enumDefinition field
        /// </summary>
        public EnumDefinition EnumDef
        {
            // Rebuilds EnumValues from the child list on each read, so the returned model matches
            // the current children in order; a null list is created first. For example, after one
            // of three values is removed in the view, the returned definition carries two.
            get
            {
                if (_enumDefinition.EnumValues != null)
                {
                    _enumDefinition.EnumValues.Clear();
                }
                else
                {
                    _enumDefinition.EnumValues = new List<EnumValueDefinition>();
                }

                foreach (EnumValueViewModel enumValueViewModel in _enumValuesList)
                {
                    _enumDefinition.EnumValues.Add (enumValueViewModel.EnumValueDef);
                }


                return _enumDefinition;
            }
            set
            {
                // Refills the same child collection from the new model; a null EnumValues yields
                // an empty list. Name and Label are announced, Id is not.
                _enumDefinition = value;

                _enumValuesList.Clear();
                if (_enumDefinition.EnumValues != null)
                {
                    foreach (var enumValue in _enumDefinition.EnumValues)
                    {
                        _enumValuesList.Add (new EnumValueViewModel (enumValue));
                    }
                }
                RaisePropertyChanged(NamePropertyName);
                RaisePropertyChanged(LabelPropertyName);
            }
        }

        /// <summary>
        /// Gets the enumValuesList field
        /// </summary>
        public ObservableCollection<EnumValueViewModel> EnumValuesList
        {
            get { return _enumValuesList; }
            // A replacement collection becomes what EnumDef copies into the model and what IsValid
            // checks.
            set { _enumValuesList = value; }
        }
        /// <summary>
        /// Gets the Id field
        /// </summary>
        public int Id
        {
            get { return _enumDefinition.Id; }
            set
            {
                // Id, Name and Label all skip the notification when the assigned value equals the
                // current one.
                if (_enumDefinition.Id != value)
                {
                    _enumDefinition.Id = value;
                    RaisePropertyChanged(IdPropertyName);
                }
            }
        }
        /// <summary>
        /// Gets the Name field
        /// </summary>
        public string Name
        {
            get { return _enumDefinition.Name; }
            set
            {
                if (_enumDefinition.Name != value)
                {
                    _enumDefinition.Name = value;
                    RaisePropertyChanged(NamePropertyName);
                }
            }
        }
        /// <summary>
        /// Gets the Label field
        /// </summary>
        public Label Label
        {
            get { return _enumDefinition.Label; }
            set
            {
                if (_enumDefinition.Label != value)
                {
                    _enumDefinition.Label = value;
                    RaisePropertyChanged(LabelPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets the value displayed for the enum
        /// </summary>
        public string DisplayedLabel
        {
            // Falls back to Name only when Label is null: with Label null and Name "Status" it
            // returns "Status". A Label whose LabelValue is empty still wins over Name.
            get { return Label != null ? Label.LabelValue : Name; }
        }

        #region IsSelected

        public override bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Only an actual change notifies and sends LoadEnumDefinitionProperties, including
                // on deselection.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    RaisePropertyChanged(IsSelectedPropertyName);

                    Messenger.Default.Send(this, Constants.MessageToken.LoadEnumDefinitionProperties);
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets the fieldViewModelList field
        /// </summary>
        public IList<FieldViewModel> FieldViewModelList
        {
            // This class never adds to or removes from the list; FieldViewModel.EnumType fills and
            // empties it. The list reference is fixed, so fields always register in the same
            // instance.
            get { return _fieldViewModelList; }

        }

        #region EditEnumCommand

        /// <summary>
        /// Gets the EditEnumCommand.
        /// </summary>
        public RelayCommand EditEnumCommand
        {
            get;
            private set;
        }

        #endregion
        #region RemoveEnumCommand

        /// <summary>
        /// Gets the RemoveEnumCommand.
        /// </summary>
        public RelayCommand RemoveEnumCommand
        {
            get;
            private set;
        }

        #endregion
        #endregion

        #region Methods

        /// <summary>
        /// Only Name is validated. Its Errors entry is cleared and re-added only on failure, so a
        /// corrected name drops the error the next time the column is queried.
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

                        if (string.IsNullOrEmpty (Name))
                        {
                            result = "Enum name is required.";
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

        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Requires at least one value, every value valid, and no UI or column errors here; the
        /// loop stops at the first invalid value. An enum with no values is invalid even when its
        /// name is set.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                bool isValid = true;
                foreach (EnumValueViewModel enumValueViewModel in EnumValuesList)
                {
                    isValid = enumValueViewModel.IsValid;
                    if (!isValid)
                    {
                        break;
                    }
                }
                return (isValid && EnumValuesList.Count > 0
                    && this.UIValidationErrorCount == 0 && this.Errors.Values.Count == 0);
            }
        }

        #endregion
        #region Public Constants

        public const string IdPropertyName = "Id";
        public const string NamePropertyName = "Name";
        public const string LabelPropertyName = "Label";
        /// <summary>
        /// Not raised anywhere in this class, including when Name or Label change.
        /// </summary>
        public const string DisplayedLabelPropertyName = "DisplayedLabel";

        #endregion
    }
}
