/*
 * Pairs a field tree item with a record of how the field is used. FieldUsageEntry holds the value
 * and label flags and derives IsUsed from them. Both flags start false, so a new entry counts as
 * unused.
 */
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// FieldUsageTreeViewItem - To construct the wrapper object with 
    /// FieldOutputField and FieldUsageEntry objects.
    /// </summary>
    public class FieldUsageTreeViewItem : FieldTreeViewItem
    {
        public FieldUsageEntry FieldUsage { get; set; }

        public FieldUsageTreeViewItem(FieldOutputField field, FieldUsageEntry usage) : 
            base(field)
        {
            FieldUsage = usage;
        }
    }

    /// <summary>
    /// FieldUsageEntry maintain the IsValue, IsLabel and IsUsed Formatting options.
    /// </summary>
    public class FieldUsageEntry
    {
        private FieldOutputField _field;
        private bool _isValue;
        private bool _isLabel;


        public FieldOutputField Field
        {
            get
            {
                return _field;
            }
            set
            {
                _field = value;
            }
        }

        public bool IsValue
        {
            get
            {
                return _isValue;
            }
            set
            {
                _isValue = value;
            }
        }

        public bool IsLabel
        {
            get
            {
                return _isLabel;
            }
            set
            {
                _isLabel = value;
            }
        }

        public bool IsUsed
        {
            get
            {
                // Derived, not stored. For example, with IsLabel false and IsValue true, IsUsed is
                // true, and it becomes false only when both flags are cleared.
                return IsLabel || IsValue;
            }
        }

        public FieldUsageEntry(FieldOutputField field)
        {
            Field = field;
        }
    }
}
