// Stand-in for the Word primary interop assembly: the enumerations its callers name, with Word's values.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Each enum here has only some of Word's members; Word's other values still cast but print as
    /// numbers.
    /// </summary>
    public enum WdBuiltinStyle
    {
        wdStyleNormal = -1,
        wdStyleTableLightGrid = -160,
        wdStyleTableMediumShading1Accent1 = -178
    }

    public enum WdContentControlType
    {
        wdContentControlRichText = 0,
        wdContentControlText = 1
    }

    public enum WdDefaultTableBehavior
    {
        wdWord8TableBehavior = 0,
        wdWord9TableBehavior = 1
    }

    public enum WdInformation
    {
        wdActiveEndAdjustedPageNumber = 1,
        wdActiveEndPageNumber = 3
    }

    public enum WdParagraphAlignment
    {
        wdAlignParagraphLeft = 0,
        wdAlignParagraphCenter = 1,
        wdAlignParagraphRight = 2,
        wdAlignParagraphJustify = 3
    }

    public enum WdReplace
    {
        wdReplaceNone = 0,
        wdReplaceOne = 1,
        wdReplaceAll = 2
    }

    public enum WdRecoveryType
    {
        wdPasteDefault = 0
    }

    public enum WdTableFieldSeparator
    {
        wdSeparateByParagraphs = 0,
        wdSeparateByTabs = 1,
        wdSeparateByCommas = 2,
        wdSeparateByDefaultListSeparator = 3
    }

    public enum WdViewType
    {
        wdNormalView = 1,
        wdPrintView = 3,
        wdWebView = 6
    }
}
