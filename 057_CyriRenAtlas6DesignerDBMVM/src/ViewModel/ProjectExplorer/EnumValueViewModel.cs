/*
 * Wraps one enum value definition for editing, passing Name, Label and EnumValue straight through
 * to the model and raising change notification on each set. Validation checks only that Name is
 * present and stores any message in Errors. IsValid reflects that check together with binding
 * errors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using static CyriRen.Atlas6.Designer.DB.MVM.Constants;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;


namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer
{
    public class EnumValueViewModel : EntityBaseViewModel, IDataErrorInfo
    {
        #region Fields
        public const string NamePropertyName = "Name";
        public const string LabelPropertyName = "Label";
        public const string EnumValuePropertyName = "EnumValue";

        private readonly EnumValueDefinition _enumValueDefinition;
        #endregion

        #region Constructor


        /// <summary>
        /// Starts from a fresh EnumValueDefinition, so a new value can be edited and then read back
        /// through EnumValueDef.
        /// </summary>
        public EnumValueViewModel()
            : this(new EnumValueDefinition())
        {
        }

        public EnumValueViewModel(EnumValueDefinition enumValueDefinition)
        {
            this._enumValueDefinition = enumValueDefinition;

            this.SelectLabelCommand = new RelayCommand(
                () =>
                {
#pragma warning disable 618
                    Messenger.Default.Send(new AtlasNotificationMessageAction<object, Label>(null, null, label =>
#pragma warning restore 618
                    {
                        this.Label = label;
                    }), MessageToken.SelectLabel);
                });

            this.ClearLabelCommand = new RelayCommand(
                () => { this.Label = null; },
                () => this.Label != null
            );
        }
        #endregion

        #region Public Properties

        public EnumValueDefinition EnumValueDef
        {
            // Returns the wrapped model itself. Edits made through this view model are already in
            // it, so no sync step is needed here.
            get { return this._enumValueDefinition; }
        }

        public override string Name
        {
            get
            {
                return this._enumValueDefinition.Name;
            }
            set
            {
                // Every set raises notification, even when the value has not changed.
                this._enumValueDefinition.Name = value;
                this.RaisePropertyChanged(NamePropertyName);
            }
        }

        public override Label Label
        {
            get
            {
                return this._enumValueDefinition.Label;
            }
            set
            {
                this._enumValueDefinition.Label = value;
                this.RaisePropertyChanged(LabelPropertyName);
            }
        }

        public int EnumValue
        {
            get
            {
                return this._enumValueDefinition.EnumValue;
            }
            set
            {
                this._enumValueDefinition.EnumValue = value;
                this.RaisePropertyChanged(EnumValuePropertyName);
            }
        }

        #region IDataErrorInfo Members

        public string this[string columnName]
        {
            get
            {
                var errMsg = string.Empty;

                // The previous message for the column is removed first so the check runs from
                // scratch; only Name can produce an error.
                this.Errors.Remove(columnName);

                if (columnName == NamePropertyName)
                {
                    if (string.IsNullOrEmpty(this.Name))
                    {
                        errMsg = "Enum value name is required.";
                    }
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
                // There are no child checks: the value is valid when binding reports no errors and
                // the indexer has stored none.
                return this.UIValidationErrorCount == 0 && this.Errors.Values.Count == 0;
            }
        }
        #endregion

        public RelayCommand ClearLabelCommand { get; private set; }

        public RelayCommand SelectLabelCommand { get; private set; }
    }
}
