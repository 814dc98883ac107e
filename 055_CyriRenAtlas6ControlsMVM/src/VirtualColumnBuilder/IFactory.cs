/*
 * Factory the visitors use to construct formula editor models. It creates navigation from a host,
 * editors nested under a parent editor with a given syntax, column and editor variables bound to
 * an editor, numeric and text formula editors for a builder, and output field nodes and their
 * views. It also hands out the builder controller, the actions service, the application state and
 * dialog display.
 */
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.EditorContext;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Variables;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Visitor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using CyriRen.Atlas6.CommonClient.Compiler.Visitors;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FunctionEditor;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder
{
    /// <summary>
    /// Used by the visitors to construct editor models.
    /// </summary>
    public interface IFactory
    {
        FormulaTextEditorNavigation CreateEditorNavigation(IFormulaTextEditorNavigationHost builder);

        ColumnVariable CreateColumnVariable(FormulaTextEditor editor, OutputFieldNode field, int columnIndex);

        EditorVariable CreateEditorVariable(FormulaTextEditor editor, FormulaTextEditor nestedEditor);

        VirtualColumnBuilderController GetVirtualColumnBuilder();

        IVirtualColumnBuilderActions Service();

        FormulaTextEditor CreateEditor(FormulaTextEditorNavigation navigation, FormulaTextEditor parentEditor, EditorSyntax editorSyntax);

        FormulaEditor CreateTextFormulaEditor(VirtualColumnBuilderController builder);

        /// <summary>
        /// Running balance and percentage editors share the NumericFieldEditor type.
        /// </summary>
        NumericFieldEditor RunningBalanceEditor(VirtualColumnBuilderController builder);

        NumericFieldEditor PercentageEditor(VirtualColumnBuilderController builder);

        FunctionEditorViewModel FunctionEditor(System.Action<string> insertCallback);

        void ShowDialog(ShowDialogParameter parameter);

        OutputFieldNodeView CreateOutputFieldNodeView(VirtualColumnBuilderController builder, OutputFieldNode field);
  
        OutputFieldNode CreateOutputFieldNode(string name, string label, bool isNumeric);

        ApplicationState ApplicationState();
    }

    /// <summary>
    /// Delegate with the same shape as ShowDialog, so dialog display can be passed as a value.
    /// </summary>
    public delegate void ShowDialogDelegate(ShowDialogParameter parameter);
}
