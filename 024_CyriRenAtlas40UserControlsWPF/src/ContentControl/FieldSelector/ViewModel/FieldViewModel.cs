/*
 * View model for one metadata field shown as a checkable tree item. Name is read once from the
 * AxField, while Label and Type go back to CommonHelper on each read. Field holds a model object
 * that GetOutputField and GetFilterField switch between output-field and filter-string form on
 * demand. GetReportColumn wraps the output form in a report Column that is created once and then
 * reused.
 */
#region Using Directives

using System;
using System.Linq;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;

#endregion

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.FieldSelector.ViewModel
{
    /// <summary>
    /// Represent one field in metadata
    /// </summary>
    public class FieldViewModel : NodeViewModel, ICheckable
    {
        private readonly AxField _axField;
        private readonly string _name;
        private bool _isChecked;

        #region Properties

        public string Name { get { return _name; } }

        public string Label { get { return CommonHelper.GetLabel(_axField); } }

        public string Type { get { return CommonHelper.GetAxType(_axField); } }

        /// <summary>
        /// Throws if DataSource is null.
        /// </summary>
        public string DataSourceKey { get { return DataSource.DataSourceKey; } }

        public DataSourceViewModel DataSource { get; set; }

        public Aot MainTable { get; set; }

        public Field Field { get; set; }

        public Column ReportColumn { get; set; }

        public bool HasMainTable { get { return MainTable != null; } }

        /// <summary>
        /// Raises on every set so a bound checkbox always refreshes.
        /// </summary>
        public bool IsChecked { get { return _isChecked; } set { _isChecked = value; RaisePropertyChanged("IsChecked"); } }

        public bool IsCheckable { get; set; }

        /// <summary>
        /// Reads the key of whichever form Field currently holds.
        /// </summary>
        public string FieldKey {get { return Field.Key; } }

        #endregion

        public FieldViewModel(DataSourceViewModel dataSource, AxField axField)
        {
            _name = CommonHelper.GetName(axField);
            _axField = axField;

            DataSource = dataSource;

            // Field starts in output form; dataSource must not be null because its DataSource is
            // read here.
            Field = new FieldOutputField(null, Name, Label, dataSource.DataSource, Type);
        }

        /// <summary>
        /// Match filter on Name and Label of field
        /// </summary>
        public override bool IsMatch(string filter)
        {
            // Name and Label are lowercased but filter is not, so callers must pass it lowercase:
            // "cust" matches a field named CustAccount, "Cust" does not.
            return (Name).ToLower().Contains(filter) || (Label).ToLower().Contains(filter);
        }

        public FieldString GetFilterField()
        {
            // Switching forms replaces the Field object, so the previous form's object is dropped
            // and switching back builds a fresh one.
            if (!(Field is FieldString))
                Field = new FieldString("", DataSource.DataSource, Name);

            return (FieldString)Field;
        }

        public FieldOutputField GetOutputField()
        {
            if (!(Field is FieldOutputField))
                Field = new FieldOutputField(null, Name, Label, DataSource.DataSource, Type);

            return (FieldOutputField)Field;
        }

        public Column GetReportColumn()
        {
            // The column is built once from the output form with 0; later calls return the same
            // Column even if Field has switched form since.
            return ReportColumn ?? (ReportColumn = new Column(GetOutputField(), 0));
        }
        
    }
}
