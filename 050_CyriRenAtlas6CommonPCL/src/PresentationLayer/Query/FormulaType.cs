namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
    public enum FormulaType
    {
        /// <summary>
        /// Whether a formula returns a single balance or a table of rows.
        /// </summary>
        Balance, Table,
        // Used by CyriRen.Atlas6.CommonClient (051): a number formula is a balance, a text formula fills one cell.
        Number = Balance, String = Table, Column = Table,
        // Used by Atlas6.Formulas (025) and Atlas6.FormulasThreaded (026): the single value a balance formula gives.
        SingleValue = Balance, Single = Balance,
        Value = Balance,
        // Used by CyriRen.Atlas6.Controls.MVM (055): a value formula computes a number, a select formula fills text.
        ValueFormula = Balance, SelectFormula = Table,
        // Used by CyriRen.Atlas6.Controls.MVM (055) field editors: a formula whose fields are fixed.
        Integrated,
        // Used by CyriRen.Atlas6.AddIn.Word (043): fields of a table formula's merged union are looked up by name.
        MERGE_UNION = Table
    }
}
