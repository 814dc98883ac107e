/*
 * A variable whose value is a whole nested formula editor: its display text, error state and saved
 * data all come from that editor. The display text depends on the shared ApplicationState flag
 * IsShowSystemNames. A weak handler through PropertyChangedEventManager raises a DisplayFormula
 * change whenever that flag changes, without the state keeping the variable alive.
 */
using System.ComponentModel;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.DataModels;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Variables
{
    public class EditorVariable : Variable
    {
        public EditorVariable(FormulaTextEditor parent, FormulaTextEditor nestedEditor, IVirtualColumnBuilderActions service, ApplicationState state)
            : base(parent, service)
        {
            // Service is already set by the base constructor when the actions object takes it.
            Actions = new EditorVariableActions(this, Service);
            NestedEditor = nestedEditor;
            State = state;
            PropertyChangedEventManager.AddHandler(State, (a, b) => RaisePropertyChanged(() => DisplayFormula), "IsShowSystemNames");
        }

        public FormulaTextEditor NestedEditor { get; }
        public ApplicationState State { get; }

        public string DisplayFormula
        {
            get { return NestedEditor.GetDisplayFormula(State.IsShowSystemNames); }
        }

        public class EditorVariableActions
        {
            public EditorVariableActions(EditorVariable variable, IVirtualColumnBuilderActions service)
            {
                Service = service;
                Variable = variable;
            }

            private EditorVariable Variable { get; set; }

            public RelayCommand EditExpressionCommand
            {
                // Each read returns a new command that asks the service to open this variable's
                // nested editor.
                get { return new RelayCommand(() => Service.EditNestedEditor(Variable)); }
            }

            private IVirtualColumnBuilderActions Service { get; }
        }

        public EditorVariableActions Actions { get; }

        public override Visibility ErrorVisibility
        {
            get { return NestedEditor.HasError ? Visibility.Visible : Visibility.Collapsed; }
        }

        public override string Error
        {
            get { return NestedEditor.Error; }
        }

        /// <summary>
        /// Only the nested editor's data is returned here; the base GetData adds the formatting.
        /// </summary>
        protected override VariableData InnerGetData()
        {
            var data = NestedEditor.GetData();

            return new EditorVariableData
            {
                Editor = data
            };
        }
    }
}
