/*
 * Text operator choices applied to a column variable: label or value.
 */
namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Variables
{
    public enum TextOperator
    {
        Label, 
        Value
    }
}
