/*
 * Wraps a single EnumValueDefinition for the tree, passing Name, Label and EnumValue through to
 * the model and raising change notifications. The parameterless constructor starts from a new
 * empty definition; the other wraps a given one, which EnumViewModel's EnumDef getter later
 * collects through EnumValueDef. Selecting the node sends it on LoadEnumValueProperties, and
 * validation requires a non-empty Name.
 */
using System;
using System.ComponentModel;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas.DBDesigner.MVM.Model;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer
{
    public class EnumValueViewModel : BaseTreeNodeViewModel, IDataErrorInfo
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the EnumValueViewModel class.
        /// </summary>
        public EnumValueViewModel ()
        {
            // Used when a value is created fresh in the editor rather than loaded from an existing
            // enum definition.
            _enumValueDefinition = new EnumValueDefinition();
        }

        public EnumValueViewModel (EnumValueDefinition enumValueDefinition)
        {
            _enumValueDefinition = enumValueDefinition;
        }

        #endregion

        /// <summary>
        /// The enumvaluedefinition used by this view model.
        /// </summary>
        private readonly EnumValueDefinition _enumValueDefinition;
        private bool _isSelected;

        #region Public properties

        /// <summary>
        /// The enumvaluedefinition used by this view model.
        /// </summary>
        public EnumValueDefinition EnumValueDef
        {
            get
            {
                return _enumValueDefinition;
            }
        }

        public string Name
        {
            get { return _enumValueDefinition.Name; }
            set
            {
                // Writes and notifies unconditionally, even when the value is unchanged; Label and
                // EnumValue behave the same way.
                _enumValueDefinition.Name = value;
                RaisePropertyChanged (NamePropertyName);
            }
        }

        public Label Label
        {
            get { return _enumValueDefinition.Label; }
            set
            {
                _enumValueDefinition.Label = value;
                RaisePropertyChanged(LabelPropertyName);
            }
        }

        public int EnumValue
        {
            get { return _enumValueDefinition.EnumValue; }
            set
            {
                _enumValueDefinition.EnumValue = value;
                RaisePropertyChanged (EnumValuePropertyName);
            }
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
                // Only a real change notifies and sends LoadEnumValueProperties, for selection and
                // deselection alike.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    RaisePropertyChanged (IsSelectedPropertyName);

                    Messenger.Default.Send (this, Constants.MessageToken.LoadEnumValueProperties);
                }
            }
        }

        #endregion

        /// <summary>
        /// Only Name is checked. An empty or null name records the required-name message in Errors
        /// under that column; any other column has its entry cleared and returns an empty string.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                String result = String.Empty;
                Errors.Remove (columnName);
                switch (columnName)
                {
                    case NamePropertyName:
                        if (string.IsNullOrEmpty (Name))
                        {
                            result = "Enum value name is required.";
                        }
                        break;
                }

                if (!String.IsNullOrEmpty (result))
                {
                    Errors.Add (columnName, result);
                }

                return result;
            }
        }

        public string Error
        {
            get { return null; }
        }

        public override bool IsValid
        {
            // With no child collection, validity rests only on the UI error count and the Errors
            // entries left by the indexer.
            get { return (UIValidationErrorCount == 0 && Errors.Values.Count == 0); }
        }

        #endregion

        #region Public Constants

        public const string NamePropertyName = "Name";
        public const string LabelPropertyName = "Label";
        public const string EnumValuePropertyName = "EnumValue";

        #endregion
    }
}
