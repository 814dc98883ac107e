/*
 * Pairs an Excel calculation mode, automatic by default, with a flag recording whether it was set.
 */
using Microsoft.Office.Interop.Excel;

namespace CyriRen.Atlas6.AddIn.Excel;

internal class CalculationSettings
{
    public bool IsCalculationSet { get; set; }
    public XlCalculation CalculationMode { get; set; } = XlCalculation.xlCalculationAutomatic;
}
