namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
    public enum FormulaType
    {
        /// <summary>
        /// Whether a formula returns a single balance or a table of rows.
        /// </summary>
        Balance, Table
    }
}
