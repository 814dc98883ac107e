/*
 * Whether a column variable stands for a column or a variable.
 */
namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Variables
{
    public enum ColumnVariableType
    {
        Column,
        Variable
    }
}
