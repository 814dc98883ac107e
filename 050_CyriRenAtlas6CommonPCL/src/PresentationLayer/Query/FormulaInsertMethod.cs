/*
 * Two ways of inserting a formula; the long and short names alias these same two values.
 */
namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
    public enum FormulaInsertMethod
    {
        UDF, Native,
        // Used by CyriRen.Atlas6.CommonClient (051).
        UserDefinedFunction = UDF, Direct = Native
    }
}
