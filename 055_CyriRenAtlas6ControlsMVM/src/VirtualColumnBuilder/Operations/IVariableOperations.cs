/*
 * Operations on formula variables: changing a column variable's field, setting a custom format
 * from text, choosing the label or value operator of a column variable, and creating a variable
 * from a visitor token and its text.
 */
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Variables;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Visitor;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations
{
    /// <summary>
    /// Variable Operations
    /// </summary>
    public interface IVariableOperations
    {
        void ChangeVariableField(ColumnVariable variable, OutputFieldNode field);

        void SetVariableFormat(CustomFormat customFormat, string customFormatText);

        void SetOperatorValue(ColumnVariable variable, TextOperator newOperator);

        Variable CreateVariable(FormulaTextEditor editor, VisitorToken token, string text, IAtlasFormulaOperations atlasFormulaOperations);
    }
}
