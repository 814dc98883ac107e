/*
 * Node view model exposing one FieldOutputField's properties read-only for binding, plus
 * IsValidField and IsUsed flags that raise change notifications. The constructor is protected, so
 * outside code builds instances through the two Create factories. SortOrder writes straight
 * through to the wrapped field, so setting it changes the field object the query holds.
 */
using System.Windows;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.ColumnFormula.ViewModel
{
    public class FieldViewModel : NodeViewModel
    {
        private bool _isValidField;
        private bool _isUsed;

        public bool IsValidField
        {
            get { return _isValidField; }
            set
            {
                _isValidField = value;
                RaisePropertyChanged("IsValidField");
            }
        }

        public bool IsUsed
        {
            get { return _isUsed; }
            set
            {
                _isUsed = value;
                RaisePropertyChanged("IsUsed");
            }
        }

        private readonly FieldOutputField _field;
        protected FieldViewModel(FieldOutputField field)
        {
            _field = field;
        }

        public string DataSourceKey
        {
            get { return _field.DataSourceKey; }
        }

        public string Name
        {
            get { return _field.Name; }
        }

        public string Label
        {
            get { return _field.Label; }
        }

        public string Type
        {
            get { return _field.Type; }
        }

        public string Key
        {
            get { return _field.Key; }
        }

        /// <summary>
        /// Builds a new FieldOutputField from the Ax field's name, label and type, bound to ds.
        /// </summary>
        public static FieldViewModel Create(DataSource ds, Aot aot, AxField field)
        {
            FieldOutputField fieldOutput = new FieldOutputField(null, CommonHelper.GetName(field), 
                CommonHelper.GetLabel(field), ds, CommonHelper.GetAxType(field));

            return new FieldViewModel(fieldOutput);            
        }

        public static FieldViewModel Create(FieldOutputField field)
        {
            return new FieldViewModel(field);
        }

        /// <summary>
        /// When the field has a related data source name, the key is prefixed with DsName and a
        /// dot. For example, DsName "Orders" and Name "Amount" give "Orders.Amount". Otherwise the
        /// key is Name alone.
        /// </summary>
        public string ColumnKey
        {
            get
            {
                if (!string.IsNullOrEmpty(_field.RelatedDataSourceName))
                {
                    return _field.DsName + "." + Name;
                }
                return Name;
            }
        }

        public FieldOutputField Field
        {
            get { return _field; }
        }

        public SortOrder SortOrder
        {
            get { return Field.SortOrder; }
            set { Field.SortOrder = value; }
        }

        /// <summary>
        /// Equality is by Key only; DataSourceViewModel.FindField uses this.
        /// </summary>
        public bool AreEqual(FieldOutputField field)
        {
            return Key.Equals(field.Key);
        }
    }
}
