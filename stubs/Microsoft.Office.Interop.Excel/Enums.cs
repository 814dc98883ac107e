// Stand-in for the Excel primary interop assembly: the enumerations its callers name, with Excel's values.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlReferenceStyle
    {
        xlA1 = 1,
        xlR1C1 = -4150
    }

    public enum XlRangeValueDataType
    {
        xlRangeValueDefault = 10,
        xlRangeValueXMLSpreadsheet = 11,
        xlRangeValueMSPersistXML = 12
    }

    public enum XlCellType
    {
        xlCellTypeConstants = 2,
        xlCellTypeBlanks = 4,
        xlCellTypeLastCell = 11,
        xlCellTypeVisible = 12,
        xlCellTypeFormulas = -4123,
        xlCellTypeComments = -4144
    }

    public enum XlCalculation
    {
        xlCalculationAutomatic = -4105,
        xlCalculationManual = -4135,
        xlCalculationSemiautomatic = 2
    }

    public enum XlSummaryRow
    {
        xlSummaryAbove = 0,
        xlSummaryBelow = 1
    }
}

namespace Microsoft.Office.Interop.Excel
{
    public enum XlPasteType
    {
        xlPasteAll = -4104,
        xlPasteValues = -4163,
        xlPasteFormulas = -4123,
        xlPasteFormats = -4122
    }

    public enum XlInsertShiftDirection
    {
        xlShiftDown = -4121,
        xlShiftToRight = -4161
    }

    public enum XlSheetVisibility
    {
        xlSheetVisible = -1,
        xlSheetHidden = 0,
        xlSheetVeryHidden = 2
    }

    public enum XlSheetType
    {
        xlWorksheet = -4167,
        xlChart = -4109
    }

    public enum XlMousePointer
    {
        xlDefault = -4143,
        xlIBeam = 3,
        xlNorthwestArrow = 1,
        xlWait = 2
    }

    public enum XlAutoFillType
    {
        xlFillDefault = 0,
        xlFillCopy = 1,
        xlFillValues = 4,
        xlFillFormats = 3
    }

    /// <summary>
    /// Stops at Max: Excel's enumeration also has standard deviation, variance and custom totals,
    /// so code that names those does not build against this stub.
    /// </summary>
    public enum XlTotalsCalculation
    {
        xlTotalsCalculationNone = 0,
        xlTotalsCalculationSum = 1,
        xlTotalsCalculationAverage = 2,
        xlTotalsCalculationCount = 3,
        xlTotalsCalculationCountNums = 4,
        xlTotalsCalculationMin = 5,
        xlTotalsCalculationMax = 6
    }
}
