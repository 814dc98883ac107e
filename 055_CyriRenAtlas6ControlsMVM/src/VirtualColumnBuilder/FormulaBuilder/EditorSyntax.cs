namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder
{
    /// <summary>
    /// Text Editor formula syntax modes.
    /// </summary>
    public enum EditorSyntax
    {
        /// <summary>
        /// Syntax modes a text editor can use.
        /// </summary>
        InnerTextFormat,
        ValueFormula,
        NestedValueFormula,
        RawFormula
    }
}
