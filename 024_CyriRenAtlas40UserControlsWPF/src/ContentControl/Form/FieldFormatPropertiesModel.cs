/*
 * Holds one FieldFormatModel per output field and keeps an edit session open on the selected one.
 * Selecting another field cancels the previous field's uncommitted edit and begins an edit on the
 * new one; Apply ends the edit to commit it. Only the selected field's changes can be committed,
 * and switching away discards them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    public class FieldFormatPropertiesModel : INotifyPropertyChanged
    {
        private FieldFormatModel _selectedField;

        /// <summary>
        /// A null value is ignored, but the change notification is still raised.
        /// </summary>
        public FieldFormatModel SelectedField
        {
            get { return this._selectedField; }
            set
            {
                if (value != null)
                {
                    // Discard pending changes of the previously selected field
                    if (this._selectedField != null)
                    {
                        this._selectedField.CancelEdit();
                    }
                    this._selectedField = value;
                    this._selectedField.BeginEdit();
                }
                NotifyPropertyChanged("SelectedField");
            }
        }

        public ObservableCollection<FieldFormatModel> Fields
        {
            get { return this._fields; }
        }

        private readonly ObservableCollection<FieldFormatModel> _fields
            = new ObservableCollection<FieldFormatModel>();

        /// <summary>
        /// The first field becomes selected and enters edit mode; an empty sequence leaves
        /// SelectedField null.
        /// </summary>
        public FieldFormatPropertiesModel(IEnumerable<FieldOutputField> fields)
        {
            foreach (FieldOutputField field in fields)
            {
                var fieldModel = new FieldFormatModel(field);
                if (SelectedField == null)
                {
                    SelectedField = fieldModel;
                }
                this._fields.Add(fieldModel);
            }
        }

        public void Apply()
        {
            if (SelectedField != null)
            {
                SelectedField.EndEdit();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Matches fields with ==. If none matches, the selection is unchanged. Picking the already
        /// selected field cancels and restarts its edit, dropping pending changes.
        /// </summary>
        public void SetSelectedField(FieldOutputField currentField)
        {
            foreach (FieldFormatModel fieldModel in this._fields)
            {
                if (fieldModel.Field == currentField)
                {
                    SelectedField = fieldModel;
                    break;
                }
            }
        }
    }
}
