/*
 * Wraps a FieldOutputField for a WPF user control, passing Name, Key and Label through to that
 * field while keeping selection, value and help text in this object. Each constructor either
 * adopts an existing field or builds a new one with no aggregation. Later reads of Name, Key,
 * Label and Image all go through that stored field.
 */
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;

namespace CyriRen.Atlas40.UserControlsWPF
{
    public class AtlasUserControlField
    {
        /// <summary>
        /// Stores the given field, and the pass-through properties then read it and write to it.
        /// </summary>
        public AtlasUserControlField(FieldOutputField fieldOutputField)
        {
            _fieldOutputField = fieldOutputField;
        }

        public AtlasUserControlField(AtlasCommon.Type.DataSource dataSource, 
            string name, string label, string type, int id)
        {
            _fieldOutputField = new FieldOutputField(name,
                AtlasCommon.Aggregation.None, false,
                type, label,
                dataSource);
        }

        public CyriRen.Atlas40.AtlasCommon.Type.FieldOutputField FieldOutputField
        {
            get
            {
                return _fieldOutputField;
            }
        }

        public string Name
        {
            get
            {
                return _fieldOutputField.Name;
            }
        }

        private FieldOutputField _fieldOutputField;

        /// <summary>
        /// Nullable, so it can hold a third, unset state besides true and false; it starts as
        /// false.
        /// </summary>
        public bool? Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                _selected = value;
            }
        }
        private bool? _selected = false;

        /// <summary>
        /// Worked out on every read from the wrapped field's Type through ClientUtility.ImageGet,
        /// so nothing is cached here and the image follows the field's current type.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage Image
        {
            get
            {
                return ClientUtility.ImageGet(_fieldOutputField.Type);
            }
        }

        public string Key
        {
            get
            {
                return _fieldOutputField.Key;
            }
        }

        public string Label
        {
            get
            {
                return _fieldOutputField.Label; 
            }
            set
            {
                // Writes straight to the wrapped field, so FieldOutputField.Label shows the new
                // text too.
                _fieldOutputField.Label = value;
            }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
        private string _value = string.Empty;

        public string HelpText
        {
            get { return _helpText; }
            set { _helpText = value; }
        }
        private string _helpText = string.Empty;
        

        public string Type
        {
            get { return _type; }
        }
        private string _type;

        /// <summary>
        /// Unlike the other constructors, this one also fills Value and HelpText from its
        /// arguments, replacing their empty defaults, and sets the field's Id.
        /// </summary>
        public AtlasUserControlField(string label, string name, string value, string help, int id, string type)
        {
            _fieldOutputField = new FieldOutputField(label,name, type, AtlasCommon.Aggregation.None,
                false);
            _value = value;
            _helpText = help;
            _fieldOutputField.Id = id;
        }
    }
}
