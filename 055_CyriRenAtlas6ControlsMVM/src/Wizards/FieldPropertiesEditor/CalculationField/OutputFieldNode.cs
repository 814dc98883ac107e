/*
 * Wraps one output field as a selectable node in a calculation-field editor, exposing its label, a
 * column code and a numeric-selection flag. Setting IsNumericSelected stores the flag and then
 * reports the node to the callback. SetIsSelected only stores the flag. Codes are empty until
 * InitializeCodes is run over the node list.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

using CyriRen.Atlas6.Common.PCL;


namespace CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.CalculationField
{
    public class OutputFieldNode : ViewModelBase
    {
        #region fields
        private bool _isNumericSelected;
        #endregion

        private IOutputFieldNodeCallback Callback { get; set; }

        public IOutputField Info { get; set; }

        public NewField Field { get; set; }

        public OutputFieldNode(IOutputField info, IOutputFieldNodeCallback callback)
        {
            Info = info;
            Callback = callback;
            // Field is null when the info is not a NewField, and IsNumeric then reports false.
            Field = info as NewField;
        }

        public bool IsNumeric
        {
            get
            {
                return Field != null && Field.IsNumeric;
            }
        }
        public string Label
        {
            get
            {
                return Info.DisplayLabel;
            }
        }
        public string Code { get; set; }

        public bool IsNumericSelected
        {
            get { return _isNumericSelected; }
            set
            {
                SetIsSelected(value);
                // The callback runs on every assignment, even when the value did not change.
                Callback.OnSelectionChanged(this);
            }
        }
        public bool IsVisible { get; set; }
        /// <summary>
        /// Updates the flag and raises the change notification without calling the callback, so
        /// code reacting to a selection can change nodes without calling it again.
        /// </summary>
        public void SetIsSelected(bool value)
        {
            Set(() => IsNumericSelected, ref _isNumericSelected, value);
        }
        public static void InitializeCodes(List<OutputFieldNode> fields)
        {
            // Codes depend only on list position: the node at index 2 gets COLUMN_FORMAT formatted
            // with 2. If the list is reordered, this must be run again.
            for (var i = 0; i < fields.Count; i++)
            {
                fields[i].Code = string.Format(FormulaConstants.COLUMN_FORMAT, i);
            }
        }
    }
}
