/*
 * Wraps an enum definition as an explorer node with one EnumValueViewModel per value. These are
 * built when EnumDef is set and written back to the model whenever EnumDef is read. It also
 * records the field view models that reference the enum, which the enums container clears when the
 * enum is removed. Edit and remove requests go through the messenger with this instance as
 * payload. Name, Label and Id pass through to the model, with Id mapping 0 to null, and IsValid
 * needs at least one valid value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using static CyriRen.Atlas6.Designer.DB.MVM.Constants;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer
{
    public class EnumViewModel : EntityBaseViewModel, IDataErrorInfo
    {
        #region Fields
        public const string IdPropertyName = "Id";
        public const string NamePropertyName = "Name";

        private EnumDefinition _enumDefinition;

        private ObservableCollection<EnumValueViewModel> _enumValuesList = new ObservableCollection<EnumValueViewModel>();

        /// <summary>
        /// Filled from elsewhere with the fields whose EnumType is this enum.
        /// EnumsContainerViewModel iterates it to reset those fields when the enum is removed.
        /// </summary>
        private readonly IList<FieldViewModel> _fieldViewModelList = new List<FieldViewModel>();
        #endregion

        #region Constructor
        public EnumViewModel(EnumDefinition enumDefinition)
        {
            this.EnumDef = enumDefinition;

            this.EditEnumCommand = new RelayCommand(() =>
            {
#pragma warning disable 618
                // Sent under the NewEnum token with this instance as payload. The container's
                // AddNewEnumCommand sends a string under the same token, so receivers tell edit
                // from create by payload type.
                Messenger.Default.Send(this, MessageToken.NewEnum);
#pragma warning restore 618
            });

            this.RemoveEnumCommand = new RelayCommand(() =>
            {
#pragma warning disable 618
                // Handled by EnumsContainerViewModel.OnRemoveEnum, which asks for confirmation
                // before removing.
                Messenger.Default.Send(this, MessageToken.RemoveEnumViewModel);
#pragma warning restore 618
            });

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
            this.ExpandNodesCommand = new RelayCommand(() =>
            {
                this.IsExpanded = true;
                foreach (var enumValueViewModel in this._enumValuesList)
                {
                    enumValueViewModel.IsExpanded = true;
                }
            });
        }
        #endregion

        #region Public Properties
        public EnumDefinition EnumDef
        {
            get
            {
                // The model's value list is rebuilt on each read from EnumValuesList, so
                // reordering, adding or removing value view models shows up in the returned
                // definition.
                if (this._enumDefinition.EnumValues != null)
                {
                    this._enumDefinition.EnumValues.Clear();
                }
                else
                {
                    this._enumDefinition.EnumValues = new List<EnumValueDefinition>();
                }

                foreach (var enumValueViewModel in this._enumValuesList)
                {
                    this._enumDefinition.EnumValues.Add(enumValueViewModel.EnumValueDef);
                }
                return this._enumDefinition;
            }
            set
            {
                this._enumDefinition = value;
                // Previous children are dropped, and a null EnumValues leaves the list empty.
                this._enumValuesList.Clear();
                if (this._enumDefinition.EnumValues != null)
                {
                    foreach (var enumValueDefinition in this._enumDefinition.EnumValues)
                    {
                        this._enumValuesList.Add(new EnumValueViewModel(enumValueDefinition));
                    }
                }
                this.RaisePropertyChanged(() => this.Name);
                this.RaisePropertyChanged(() => this.Label);
            }
        }

        public ObservableCollection<EnumValueViewModel> EnumValuesList
        {
            get
            {
                return this._enumValuesList;
            }
            set
            {
                this._enumValuesList = value;
            }
        }

        public int? Id
        {
            get
            {
                // The model uses 0 for no id, which is shown as null. For example, model Id 0
                // reads as null and Id 7 reads as 7.
                return this._enumDefinition.Id != 0 ? this._enumDefinition.Id : default(int?);
            }
            set
            {
                // Setting null always stores 0 and raises, even when the model already holds 0.
                // Setting 7 when the model holds 7 does nothing, while setting 7 over 3 stores 7
                // and raises.
                if (this._enumDefinition.Id != value.GetValueOrDefault() || !value.HasValue)
                {
                    this._enumDefinition.Id = value.HasValue ? value.GetValueOrDefault() : 0;
                    this.RaisePropertyChanged(IdPropertyName);
                }
            }
        }

        public override string Name
        {
            get
            {
                return this._enumDefinition.Name;
            }
            set
            {
                if (this._enumDefinition.Name != value)
                {
                    // The stored name is trimmed but compared untrimmed, so setting " Color " over
                    // "Color" passes the check, stores "Color" and raises notification again.
                    // DisplayedLabel is raised too because it falls back to Name.
                    this._enumDefinition.Name = value?.Trim();
                    this.RaisePropertyChanged(NamePropertyName);
                    this.RaisePropertyChanged(() => this.DisplayedLabel);
                }
            }
        }

        public override Label Label
        {
            get
            {
                return this._enumDefinition.Label;
            }
            set
            {
                if (this._enumDefinition.Label != value)
                {
                    this._enumDefinition.Label = value;
                    this.RaisePropertyChanged(() => this.Label);
                    this.RaisePropertyChanged(() => this.DisplayedLabel);
                }
            }
        }

        public override string DisplayedLabel
        {
            get
            {
                // Uses the label's text when one is set, otherwise the enum's own name.
                return this.Label == null ? this.Name : this.Label.LabelValue;
            }
        }

        public IList<FieldViewModel> FieldViewModelList
        {
            get
            {
                return this._fieldViewModelList;
            }
        }

        #region IDataErrorInfo Members

        public string this[string columnName]
        {
            get
            {
                var errMsg = string.Empty;
                // Clears the previous message for the column before revalidating; only Name is
                // checked.
                this.Errors.Remove(columnName);

                switch (columnName)
                {
                    case NamePropertyName:
                        if (string.IsNullOrEmpty(this.Name))
                        {
                            errMsg = "Enum name is required.";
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
            get { return null; }
        }
        #endregion IDataErrorInfo Members

        public override bool IsValid
        {
            get
            {
                var isValid = true;
                // Uses the same TakeWhile pattern as the relationship view model: each value's
                // result is assigned to isValid, and enumeration stops at the first false value.
                // An enum with no values fails through the Count check.
                foreach (var result in this.EnumValuesList.Select(enumVm => enumVm.IsValid)
                    .TakeWhile(result => isValid = result))
                {
                    isValid = result;
                }

                return isValid && this.EnumValuesList.Count > 0 && this.UIValidationErrorCount == 0
                    && this.Errors.Values.Count == 0;
            }
        }

        #endregion

        #region Commands
        public RelayCommand EditEnumCommand { get; private set; }

        public RelayCommand RemoveEnumCommand { get; private set; }

        public RelayCommand ClearLabelCommand { get; private set; }

        public RelayCommand SelectLabelCommand { get; private set; }

        public RelayCommand ExpandNodesCommand { get; private set; }

        #endregion

    }
}
