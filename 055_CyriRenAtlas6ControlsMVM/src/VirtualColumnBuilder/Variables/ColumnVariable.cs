/*
 * A formula variable that refers to an output field by column index and shows either the field's
 * label or its value. Its state lives in a `ColumnVariableData` object. Changes made through the
 * UI go through the actions service, while `SetField`, `SetOperator` and `Load` write the state
 * directly and raise change notifications. Its error text and error visibility come from whether
 * the field is present in the owning editor's `Fields`.
 */
using System.Linq.Expressions;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.DataModels;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Variables
{
    public class ColumnVariable : Variable
    {
        private OutputFieldNode _field;

        private ColumnVariableData Data { get; } = new ColumnVariableData();

        public ColumnVariable(FormulaTextEditor editor,
                              OutputFieldNode field,
                              int columnIndex, 
                              IVirtualColumnBuilderActions service) : base(editor, service)
        {
            SetField(field, columnIndex);
        }

        public ColumnVariableType VariableType
        {
            get { return Data.VariableType; }
            set { Data.VariableType = value; }
        }

        public int ColumnIndex
        {
            get { return Data.ColumnIndex; }
            set { Data.ColumnIndex = value; }
        }

        public TextOperator Operator
        {
            get { return Data.Operator; }
            // When a service is present, the change is routed through `Service.SetOperatorValue`.
            // Without one, the value is applied locally.
            set
            {
                if (Service != null)
                {
                    Service.SetOperatorValue(this, value);
                }
                else
                {
                    SetOperator(value);
                }
            }
        }

        /// <summary>
        /// Raises the change notification only when the value actually differs.
        /// </summary>
        public void SetOperator(TextOperator value)
        {
            if (Data.Operator != value)
            {
                Data.Operator = value;
                RaisePropertyChanged(() => Operator);
            }
        }

        public OutputFieldNode Field
        {
            get { return _field; }
            // The setter does not assign `_field`; it hands the change to the service, and
            // `SetField` is the method that stores the field.
            set { Service.ChangeVariableField(this, value); }
        }
        
        /// <summary>
        /// A new command is created on each read. Label becomes Value, and any other operator
        /// becomes Label.
        /// </summary>
        public RelayCommand ToggleTextOperatorCommand => new RelayCommand(() => Operator = Operator == TextOperator.Label ? TextOperator.Value : TextOperator.Label);

        /// <summary>
        /// MvvmLight's `Set` notifies about `Field` only when the value changes. The derived
        /// properties are always notified, because they also depend on the editor's field list.
        /// </summary>
        public void SetField(OutputFieldNode field, int columnIndex)
        {
            ColumnIndex = columnIndex;
            Set(() => Field, ref _field, field);
            RaisePropertyChanged(() => IsFieldExist);
            RaisePropertyChanged(() => Error);
            RaisePropertyChanged(() => ErrorVisibility);
        }

        /// <summary>
        /// Null means no error. A missing field gives "Field is not set", and a field absent from
        /// `Editor.Fields` is reported by name.
        /// </summary>
        public override string Error => Field == null ? "Field is not set" : !IsFieldExist ? $"Field '{Field.Name}' is not valid" : null;

        protected override VariableData InnerGetData()
        {
            // Returns the result of `Data.Clone()` instead of the `Data` instance held here.
            return Data.Clone();
        }

        /// <summary>
        /// Sets the field first, then applies the operator through `SetOperator`, which skips the
        /// service, and finally the variable type.
        /// </summary>
        public void Load(ColumnVariableData data, OutputFieldNode field, int columnIndex)
        {
            SetField(field, columnIndex);
            SetOperator(data.Operator);
            VariableType = data.VariableType;
        }

        private bool IsFieldExist => Editor.Fields.Contains(Field);

        public override Visibility ErrorVisibility => IsFieldExist ? Visibility.Collapsed : Visibility.Visible;
    }
}
