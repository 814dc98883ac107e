namespace AtlasFormulas
{
    using CyriRen.Atlas6.CommonClient.AddIn.Excel;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Helper methods for working with Excel ranges, names and formulas
    /// </summary>
    public static class ExcelCore
    {
        /// <summary>
        /// Contains excel encoded name prefix
        /// </summary>
        private const string ENCODED_EXCEL_NAME_PREFIX = "atlas_";

        /// <summary>
        /// Specifies active file name
        /// </summary>
        private static string _activeFileName;


        /// <summary>
        /// Defines char that seperates sheet name from address
        /// </summary>
        public const char NAME_RANGE_SEPERATOR = '!';

        /// <summary>
        /// Defines constant used in excel as empty (R)ange(EF) address
        /// </summary>
        public const string REF_ERROR = @"#REF!";

        /// <summary>
        /// Pattern for excel compatible escaping
        /// </summary>
        private static readonly Regex _regexMatchEscapeChars = new Regex(@"(?<D>\.\.)|(?<S>\.)|(?<U>__)|(?<O>_op_)|(?<C>_cl_)|(?<M>_mi_)", RegexOptions.Compiled);


        /// <summary>
        /// Gets or sets ActiveFileName for Atlas Plug-in
        /// </summary>
        public static string ActiveFileName
        {
            get
            {
                return _activeFileName;
            }

            set
            {
                // Assigning null throws NullReferenceException. The first assignment also throws
                // while the field is still null, because Equals is called on value.
                if (!value.Equals(_activeFileName))
                {
                    _activeFileName = value;
                }
            }
        }

        /// <summary>
        /// A function that receives formula parameters and resolves text to references
        /// </summary>
        /// <param name="oParVal"></param>
        /// <returns></returns>
        public static string Reference(object oParVal)
        {
            string sRef = string.Empty;
            if (oParVal != null && oParVal.GetType().IsCOMObject)
            {
                Range oRange = (Range)oParVal;
                // Only COM objects are read as ranges. Any other input, including null, gives an
                // empty string.
                sRef = oRange.get_AddressLocal(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing);
            }

            return sRef;
        }

        /// <summary>
        /// Resolves the given range to a comma seperated value string.
        /// </summary>
        /// <param name="oRange"></param>
        /// <returns></returns>
        static string ParseRange(Range oRange, Microsoft.Office.Interop.Excel.Application excelApplication)
        {
            int iAreas;
            int iRow;
            int iCol;
            StringBuilder sbValue = new StringBuilder();
            object oValue = null;

            // The thread culture is switched to the Excel UI language while the cells are read,
            // and the values are then formatted with the old culture. The finally block puts the
            // old culture back even when a COM call throws.
            var previousCultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
            var newCultureInfo = new System.Globalization.CultureInfo(excelApplication.LanguageSettings.get_LanguageID(MsoAppLanguageID.msoLanguageIDUI));
            System.Threading.Thread.CurrentThread.CurrentCulture = newCultureInfo;

            try
            {
                for (iAreas = 1; iAreas <= oRange.Areas.Count; iAreas++)
                {
                    // A multi-cell area returns a 1-based two-dimensional array, which is why the
                    // loops below run from 1 up to GetLength. A single cell returns a scalar,
                    // which goes to the else branch.
                    object oVal = oRange.Areas[iAreas].get_Value(XlRangeValueDataType.xlRangeValueDefault);
                    oValue = oVal;
                    if (oValue != null && oValue.GetType().IsArray)
                    {
                        Array oArray = (Array)oVal;
                        for (iRow = 1; iRow <= oArray.GetLength(0); iRow++)
                        {
                            for (iCol = 1; iCol <= oArray.GetLength(1); iCol++)
                            {
                                object oVa = oArray.GetValue(iRow, iCol);
                                // Empty cells come back as null and are skipped, so blanks leave
                                // no empty slot between commas. Blank scalars fall to the else
                                // branch and add an empty item.
                                if (oVa != null)
                                {
                                    // A comma goes before every item except the first, so the
                                    // result is a flat list such as "1,2,3" across all areas.
                                    if (!sbValue.ToString().Length.Equals(0))
                                        sbValue.Append(string.Format(previousCultureInfo, ",{0}", oVa));
                                    else
                                        sbValue.Append((string.Format(previousCultureInfo, "{0}", oVa)));
                                }
                            }
                        }
                    }
                    else
                    {
                        if (!sbValue.ToString().Length.Equals(0))
                            sbValue.Append(string.Format(previousCultureInfo, ",{0}", oVal));
                        else
                            sbValue.Append(string.Format(previousCultureInfo, "{0}", oVal));
                    }
                }
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = previousCultureInfo;
            }

            return sbValue.ToString();
        }

        /// <summary>
        /// Returns the position of the first numeric character in the text, or -1 if there is none.
        /// </summary>
        /// <param name="sText"></param>
        /// <returns></returns>
        public static int GetNumericPos(string sText)
        {
            int nFound = -1;
            char[] cText = sText.ToCharArray();
            for (int iIndex = 0; iIndex < cText.Length; iIndex++)
            {
                if (Char.IsNumber(cText[iIndex]))
                {
                    nFound = iIndex;
                    break;
                }
            }

            return nFound;
        }

        /// <summary>
        /// Returns boundaries in the excel address
        /// </summary>
        /// <param name="sAddress"></param>
        /// <param name="iFirstRow"></param>
        /// <param name="iLastRow"></param>
        /// <param name="iFirstCol"></param>
        /// <param name="iLastCol"></param>
        public static void ReturnAddressBounds(string sAddress, out int iFirstRow, out int iLastRow, out int iFirstCol, out int iLastCol)
        {
            string sCords = string.Empty;
            string sFirst = string.Empty;
            string sLast = string.Empty;
            string sFirstColSn = string.Empty;
            string sLastColSn = string.Empty;
            string sFirstRowSn = string.Empty;
            string sLastRowSn = string.Empty;
            int nColumn = -1;

            nColumn = sAddress.IndexOf(ExcelCore.NAME_RANGE_SEPERATOR);
            // IndexOf returns -1 when there is no sheet prefix, so nColumn + 1 is 0 and the whole
            // address is kept.
            sCords = sAddress.Substring(nColumn + 1, sAddress.Length - nColumn - 1);

            nColumn = sCords.IndexOf(':');

            if (nColumn != -1)
            {
                sFirst = sCords.Substring(0, nColumn);
                sLast = sCords.Substring(nColumn + 1, sCords.Length - nColumn - 1);
            }
            else
            {
                // ".." is the separator that ResolveParameters writes in place of ':' for
                // text-only addresses, so both forms are accepted here.
                nColumn = sCords.IndexOf("..");

                if (nColumn != -1)
                {
                    sFirst = sCords.Substring(0, nColumn);
                    // Skips the two characters of ".." so the last part keeps only the text after
                    // the separator, e.g. "A1..C5" gives "A1" and "C5".
                    sLast = sCords.Substring(nColumn + 2, sCords.Length - nColumn - 1 - 1);
                }
                else
                {
                    sFirst = sCords;
                    sLast = sFirst;
                }
            }

            sFirst = sFirst.Replace("$", "");
            sLast = sLast.Replace("$", "");

            // A cell part with no digit (a whole-column reference such as "A") makes GetNumericPos
            // return -1, and the Substring below then throws.
            nColumn = ExcelCore.GetNumericPos(sFirst);
            sFirstColSn = sFirst.Substring(0, nColumn);
            sFirstRowSn = sFirst.Substring(nColumn, sFirst.Length - nColumn);

            nColumn = ExcelCore.GetNumericPos(sLast);
            sLastColSn = sLast.Substring(0, nColumn);
            sLastRowSn = sLast.Substring(nColumn, sLast.Length - nColumn);

            iFirstCol = ExcelCore.ConvertToNum(sFirstColSn);
            iLastCol = ExcelCore.ConvertToNum(sLastColSn);
            iFirstRow = Convert.ToInt32(sFirstRowSn);
            iLastRow = Convert.ToInt32(sLastRowSn);
        }

        /// <summary>
        /// Receives a column reference in a char format and converts it to a numerical representation.
        /// </summary>
        /// <param name="sColRef"></param>
        /// <returns></returns>
        public static int ConvertToNum(string sColRef)
        {
            // Column letters are read as base 26 with A=1, taking the value of the last letter and
            // adding 26 times the value of the prefix, e.g. "AB" gives 2 + 1*26 = 28. Letters are
            // assumed to be upper case, since lower case letters fall outside 1..26.
            int iNum = Convert.ToChar(sColRef.Substring(sColRef.Length - 1, 1)) - 64;

            if (sColRef.Length > 1)
                iNum = iNum + ExcelCore.ConvertToNum(sColRef.Substring(0, sColRef.Length - 1)) * 26;

            return iNum;
        }

        /// <summary>
        /// Given an excel range, this method returns a string resembling the absolute 
        /// path of that range in the following form:
        /// '[SheetName]'![RangeAddress]
        /// </summary>
        /// <param name="range">Excel range</param>
        /// <param name="sheetName">Out parameter for sheetname</param>
        /// <param name="rangeAddress">Out parameter for range address</param>
        /// <returns>String representing absolute path of a range.</returns>
        [DebuggerStepThrough]
        public static string ExcelAddressToString(Range range, out string sheetName, out string rangeAddress, bool isRelativeAddress)
        {
            sheetName = rangeAddress = string.Empty;
            string address = string.Empty;
            if (range != null)
            {
                try
                {
                    Worksheet worksheet = range.Worksheet;
                    sheetName = worksheet.Name;
                    rangeAddress = range.get_AddressLocal(true, true);
                    if (isRelativeAddress)
                    {
                        rangeAddress = rangeAddress.Replace("$", string.Empty);
                    }

                    // Single quotes inside a sheet name are doubled before the name is wrapped in
                    // quotes, so "O'Brien" becomes 'O''Brien'!A1.
                    string escapedSheetName = sheetName.Replace("'", "''");
                    address = string.Format("'{0}'!{1}", escapedSheetName, rangeAddress);

                    worksheet = null;
                }
                catch
                {
                    address = string.Empty;
                }
            }

            return address;
        }

        /// <summary>
        /// Given an excel range, this method returns a string resembling the absolute 
        /// path of that range in the following form:
        /// '[SheetName]'![RangeAddress]
        /// </summary>
        /// <param name="range">Excel range</param>
        /// <param name="sheetName">Out parameter for sheetname</param>
        /// <param name="rangeAddress">Out parameter for range address</param>
        /// <returns>String representing absolute path of a range.</returns>
        public static string ExcelAddressToString(Range range, out string sheetName, out string rangeAddress)
        {
            return ExcelAddressToString(range, out sheetName, out rangeAddress, true);
        }

        /// <summary>
        /// Given an excel range, this method returns a string resembling the absolute 
        /// path of that range in the following form:
        /// '[SheetName]'![RangeAddress]
        /// </summary>
        /// <param name="range">Excel range</param>
        /// <returns>String representing absolute path of a range.</returns>
        public static string ExcelAddressToString(this Range range)
        {
            string sheetName;
            string rangeAddress;
            return ExcelAddressToString(range, out sheetName, out rangeAddress);
        }

        /// <summary>
        /// Given an excel range, this method returns a string resembling the absolute 
        /// path of that range in the following form:
        /// '[SheetName]'![RangeAddress]
        /// </summary>
        /// <param name="range">Excel range (must not be null)</param>
        /// <param name="isRelativeAddress">Signal if resulting string must be relative address of excel range</param>
        /// <returns>String representing absolute path of a range.</returns>
        public static string ExcelAddressToString(Range range, bool isRelativeAddress)
        {
            string sheetName;
            string rangeAddress;
            return ExcelAddressToString(range, out sheetName, out rangeAddress, isRelativeAddress);
        }

        /// <summary>
        /// Builds an excel address by using the given parameters.
        /// </summary>
        /// <param name="sheetName"></param>
        /// <param name="range"></param>
        /// <returns></returns>
        public static string BuildExcelAddress(string sheetName, string range)
        {
            string pattern = "{0}!{1}";
            // A range that already contains '!' gets the sheet name in brackets instead. A sheet
            // name with a space always takes the quoted form, which overrides the bracket form.
            if (range.Contains(ExcelCore.NAME_RANGE_SEPERATOR))
                pattern = "[{0}]{1}";

            if (sheetName.Contains(" "))
                pattern = "'{0}'!{1}";

            return string.Format(pattern, sheetName, range);
        }

        /// <summary>
        /// sets formula to given range, 
        /// adding a workbook first if none is open.
        /// </summary>
        /// <param name="target">target cell that formula will be set</param>
        /// <param name="formula">formula to be set</param>
        /// <returns>Bool that distinguishes whether the operation is completed successfully or not</returns>
        public static bool InsertFormula(Range target, string formula, Microsoft.Office.Interop.Excel.Application excelApplication)
        {
            // When no workbook is open, a new one is added and the formula goes to its active cell
            // instead of the target that was passed in.
            if (excelApplication.Workbooks.Count.Equals(0))
            {
                excelApplication.Workbooks.Add();
                target = excelApplication.ActiveCell;
            }

            bool isInserted = true;
            try
            {
                target.Formula = formula;
            }
            catch (Exception)
            {
                isInserted = false;
            }

            return isInserted;
        }

        /// <summary>
        /// gets formula of the first cell of given range.
        /// </summary>
        /// <param name="target">target cell that formula will get from</param>
        /// <returns>String that returns the formula of the selected cell</returns>
        public static string GetFormula(this Range target)
        {
            string sFormula = string.Empty;
            try
            {
                if (target != null)
                {
                    // Only the first cell is read. A range without a formula gives an empty
                    // string.
                    dynamic oCell = target.Cells[1];
                    if (oCell != null)
                    {
                        if (oCell.HasFormula)
                        {
                            sFormula = oCell.Formula;
                        }
                    }
                }
            }
            catch (Exception)
            {
                sFormula = string.Empty;
            }

            return sFormula;
        }

        /// <summary>
        /// sets given formula to the range
        /// </summary>
        /// <param name="target">target cell that formula will be set</param>
        /// <param name="formula">formula string that will be set</param>
        /// <returns>Bool that distinguishes whether the operation is completed successfully or not</returns>
        public static bool SetFormula(this Range target, string formula)
        {
            try
            {
                target.Formula = formula;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the range a name refers to
        /// </summary>
        /// <param name="namedRange"></param>
        /// <returns></returns>
        [DebuggerStepThrough]
        public static Range GetNamedRange(this Name namedRange)
        {
            try
            {
                return namedRange.RefersToRange;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the range referred to by the workbook name with the given name
        /// </summary>
        /// <param name="workbook"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Range GetNamedRange(this Workbook workbook, string name)
        {
            Range resultRange = null;
            try
            {
                // Names are compared by exact, case-sensitive text. A name whose RefersToRange
                // throws ends the search and gives null.
                foreach (Microsoft.Office.Interop.Excel.Name namedRange in workbook.Names)
                {
                    if (namedRange.Name.Equals(name))
                    {
                        resultRange = namedRange.RefersToRange;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                resultRange = null;
            }

            return resultRange;
        }

        /// <summary>
        /// A function that resolves the given parameter value to
        /// a valid value so that the function that uses it can be
        /// triggered in Gateway's debug mode(cross-referencing in Excel)
        /// </summary>
        /// <param name="oParVal"></param>
        public static string ResolveParameters(object oParVal, Microsoft.Office.Interop.Excel.Application excelApplication)
        {
            string sResolved = string.Empty;
            Range oRange = null;
            int nFound = -1;

            if (oParVal != null)
            {
                if (oParVal.GetType().IsCOMObject)
                {
                    // It means that it is an Range type.
                    oRange = (Range)oParVal;
                    string sRefersTo = oRange.get_AddressLocal(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing);
                    nFound = sRefersTo.IndexOf('!');
                    sRefersTo = sRefersTo.Substring(nFound + 1, sRefersTo.Length - nFound - 1);
                    sRefersTo = sRefersTo.Replace("$", string.Empty);
                    // A position above 0 means the address has a column letter followed by a row
                    // number, as in "A1". Whole-row or whole-column references such as "A:C" have
                    // no digit after a letter and are passed on as text, with ':' turned into
                    // "..".
                    if (ExcelCore.GetNumericPos(sRefersTo) > 0)
                    {
                        sResolved = ExcelCore.ParseRange(oRange, excelApplication);
                    }
                    else
                    {
                        if (sRefersTo.IndexOf(':') != -1)
                        {
                            sRefersTo = sRefersTo.Replace(":", "..");
                        }

                        sResolved = sRefersTo;
                    }
                }
                else
                {
                    // It's parameter.
                    string sRefersTo = oParVal.ToString().Trim();

                    string[] sToken = null;
                    string sParsedRefersTo = string.Empty;

                    // Only text starting with '=' is treated as a reference. Any other parameter
                    // is returned trimmed, without lookup.
                    if (!sRefersTo.Length.Equals(0) && sRefersTo.Substring(0, 1).Equals("="))
                    {
                        if (sRefersTo.IndexOf(',') != -1)
                        {
                            // Each comma-separated part is resolved on its own. A part that is not
                            // a range is kept as literal text, and the trailing comma is cut off
                            // after the loop.
                            sToken = sRefersTo.Split(',');
                            for (int iCount = 0; iCount < sToken.Length; iCount++)
                            {
                                oRange = ExcelCore.GetRange(sToken[iCount], excelApplication);
                                if (oRange != null)
                                {
                                    sParsedRefersTo += ExcelCore.ParseRange(oRange, excelApplication) + ",";
                                }
                                else
                                {
                                    sParsedRefersTo += sToken[iCount] + ",";
                                }
                            }

                            sResolved = sParsedRefersTo.Substring(0, sParsedRefersTo.Length - 1);
                        }
                        else if (sRefersTo.IndexOf(':') != -1)
                        {
                            // A ':' range given as text is split into its two corners, and each
                            // corner is resolved separately. The result is the two corner values,
                            // not every cell between them.
                            sToken = sRefersTo.Split(':');
                            for (int iCount = 0; iCount < sToken.Length; iCount++)
                            {
                                oRange = ExcelCore.GetRange(sToken[iCount], excelApplication);
                                if (oRange != null)
                                {
                                    sParsedRefersTo += ExcelCore.ParseRange(oRange, excelApplication) + ",";
                                }
                                else
                                {
                                    sParsedRefersTo += sToken[iCount] + ",";
                                }
                            }

                            sResolved = sParsedRefersTo.Substring(0, sParsedRefersTo.Length - 1);
                        }
                        else
                        {
                            if (sRefersTo.Substring(0, 1) == "=")
                            {
                                sRefersTo = sRefersTo.Substring(1, sRefersTo.Length - 1);
                            }

                            // The "Document.<name>" form reads a custom document property of the
                            // active workbook instead of a range. Only the part after the first
                            // dot is used.
                            if (!sRefersTo.StartsWith("Document."))
                            {
                                oRange = ExcelCore.GetRange(sRefersTo, excelApplication);
                                if (oRange != null)
                                {
                                    sResolved = ExcelCore.ParseRange(oRange, excelApplication);
                                }
                                else
                                {
                                    sResolved = sRefersTo;
                                }
                            }
                            else // DocumentProperty
                            {
                                sResolved = GetDocumentPropertyValue(sRefersTo.Split('.')[1], excelApplication);
                            }
                        }
                    }
                    else
                    {
                        return sRefersTo;
                    }
                }
            }

            return sResolved;
        }

        private static string GetDocumentPropertyValue(string docPropName, Microsoft.Office.Interop.Excel.Application excelApplication)
        {
            string value = string.Empty;
            var workbook = excelApplication.ActiveWorkbook;
            // An unknown property name leaves the value empty. Matching is case-sensitive.
            foreach (DocumentProperty docProp in (DocumentProperties)workbook.CustomDocumentProperties)
            {
                if (docProp.Name.Equals(docPropName))
                {
                    value = docProp.Value.ToString();
                    break;
                }
            }

            return value;
        }


        /// <summary>
        /// resolve given formula parameter value to
        /// a Excel range depend on address text
        /// </summary>
        /// <param name="sAddress">address of range that will resolved from</param>
        /// <returns>Excel range value resolved from address text</returns>
        [DebuggerStepThrough]
        public static Range GetRange(string sAddress, Microsoft.Office.Interop.Excel.Application excelApplication)
        {
            try
            {
                // The address is tried first. When that fails, a workbook name with that exact
                // text is tried, and last the encoded form from GetValidExcelName, so names
                // holding spaces or brackets can be found.
                return excelApplication.Range[sAddress];
            }
            catch (Exception)
            {
                Range resultRange = GetNamedRange(excelApplication.ActiveWorkbook, sAddress);
                if (resultRange != null)
                    return resultRange;

                try
                {
                    return excelApplication.Range[GetValidExcelName(sAddress)];
                }
                catch
                {
                    return null;
                }
            }
        }
        
        /// <summary>
        /// resolve given formula parameter value to
        /// a Excel range depend on address text
        /// </summary>
        /// <param name="sAddress">address of range that will resolved from</param>
        /// <param name="excelWorksheet"></param>
        /// <returns>Excel range value resolved from address text</returns>
        [DebuggerStepThrough]
        public static Range GetRange(string sAddress, Worksheet excelWorksheet)
        {
            try
            {
                return excelWorksheet.Range[sAddress];
            }
            catch (Exception)
            {
                try
                {
                    return excelWorksheet.Range[GetValidExcelName(sAddress)];
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// resolve given formula parameter value to
        /// a Excel range depend on address text
        /// </summary>
        /// <param name="address">address of range that will resolved from</param>
        /// <param name="worksheet"></param>
        /// <param name="application"></param>
        /// <returns>Excel range value resolved from address text</returns>
        [DebuggerStepThrough]
        public static Range GetRange(string address, Worksheet worksheet, Microsoft.Office.Interop.Excel.Application application)
        {
            try
            {
                // An address with a sheet prefix has to be resolved at application level. Any
                // other address is looked up on the given worksheet first, then at application
                // level.
                if (address.Contains(NAME_RANGE_SEPERATOR))
                {
                    return application.Range[address];
                }

                try
                {
                    return worksheet.Range[address];
                }
                catch (Exception)
                {
                    return application.Range[address];
                }
            }
            catch (Exception)
            {
                try
                {
                    // The fallback uses the same split as the first attempt: application level for
                    // addresses with a sheet prefix, and the given worksheet for all others.
                    return address.Contains(NAME_RANGE_SEPERATOR) ?
                        application.Range[GetValidExcelName(address)] :
                        worksheet.Range[GetValidExcelName(address)];
                }
                catch
                {
                    return null;
                }
            }
        }


        /// <summary>
        /// Checks name exist
        /// </summary>
        /// <param name="name">Unique name</param>
        /// <param name="workbook"></param>
        /// <returns>Bool value</returns>
        public static bool NameExists(string name, Workbook workbook)
        {
            bool isExist = false;

            if (workbook != null)
            {
                for (int i = 1; i <= workbook.Names.Count; i++)
                {
                    string workbookName = workbook.Names.Item(i).Name;
                    // Matching is case-insensitive. It checks the raw name and its encoded form,
                    // so a name stored as "atlas_..." still counts as existing.
                    if (workbookName.Equals(name, StringComparison.InvariantCultureIgnoreCase) || workbookName.Equals(GetValidExcelName(name), StringComparison.InvariantCultureIgnoreCase))
                    {
                        isExist = true;
                        break;
                    }
                }
            }

            return isExist;
        }

        /// <summary>
        /// Gets range name
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns> 
        [DebuggerStepThrough]
        public static Name GetRangeName(Range range)
        {
            Name name = null;
            try
            {
                // Range.Name throws when the range has no name. In that case the names that
                // overlap the range are searched and the one covering the fewest cells is chosen.
                name = range.Name as Name;
            }
            catch
            {
                name = null;
            }

            try
            {
                if (name == null)
                    name = GetRangeNames(range).FirstOrDefault();
            }
            catch
            {
                name = null;
            }

            return name;
        }

        /// <summary>
        /// Gets all named ranges in range
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns> 
        [DebuggerStepThrough]
        public static Name[] GetRangeNames(Range range)
        {
            List<Tuple<int, Name>> names = new List<Tuple<int, Name>>();

            try
            {
                if (range != null)
                {
                    foreach (Name name in range.Application.ActiveWorkbook.Names)
                    {
                        try
                        {
                            if (name != null)
                            {
                                Range refersToRange = name.RefersToRange;
                                // Intersect is only called for ranges on the same sheet. Names
                                // whose RefersToRange throws are skipped by the inner catch.
                                if (refersToRange != null && refersToRange.Worksheet.Name.Equals(range.Worksheet.Name))
                                {
                                    Range intersection = range.Application.Intersect(range, refersToRange);

                                    if (intersection != null && intersection.Cells.Count > 0)
                                    {
                                        var refCount = refersToRange.Cells.Count;
                                        names.Add(Tuple.Create(refCount, name));
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch { }

            // Names are sorted by cell count from smallest to largest, so the first entry is the
            // name that fits the range most tightly.
            return names.OrderBy(item => item.Item1)
                    .Select(item => item.Item2)
                    .ToArray();
        }


        /// <summary>
        /// Check if one range intersects another
        /// </summary>
        /// <param name="range1"></param>
        /// <param name="range2"></param>
        /// <returns></returns>
        public static bool CellsIntersect(this Range range1, Range range2, Microsoft.Office.Interop.Excel.Application excelApplication)
        {
            return GetCellsIntersection(range1, range2, excelApplication) != null;
        }

        /// <summary>
        /// Gets the intersection of two ranges
        /// </summary>
        /// <param name="range1"></param>
        /// <param name="range2"></param>
        /// <returns></returns>
        public static Range GetCellsIntersection(Range range1, Range range2, Microsoft.Office.Interop.Excel.Application excelApplication)
        {
            Range intersection = null;

            try
            {
                // Ranges on different sheets give null without calling Intersect. Intersect also
                // returns null when same-sheet ranges do not overlap.
                if (range1 != null && range2 != null && range1.Worksheet.Name.Equals(range2.Worksheet.Name))
                {
                    intersection = excelApplication.Intersect(range1, range2);
                }
            }
            catch
            {
                intersection = null;
            }

            return intersection;
        }

        /// <summary>
        /// Resolves local name string dropping the sheet name
        /// </summary>
        /// <param name="namedRange"></param>
        /// <returns></returns>
        public static string GetLocalNameString(Name namedRange)
        {
            string localName = string.Empty;
            try
            {
                if (namedRange != null && !string.IsNullOrEmpty(namedRange.NameLocal))
                {
                    // NameLocal may carry a "Sheet!" prefix for names scoped to a sheet. Only the
                    // part after the last '!' is kept.
                    localName = namedRange.NameLocal.Split(ExcelCore.NAME_RANGE_SEPERATOR).Last();
                }
            }
            catch (Exception)
            {
                localName = string.Empty;
            }

            return localName;
        }

        /// <summary>
        /// Returns a sub-collection of a range.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="application"></param>
        /// <returns></returns>
        public static Range GetRangeSubRange(string address, int from, int to, Microsoft.Office.Interop.Excel.Application application)
        {
            Range resultRange;

            try
            {
                Range range = GetRange(address, application);
                // from and to are 0-based indexes, and Cells[] is 1-based, hence the + 1. For
                // example, from 0 and to 2 give the first three cells of a single-row or
                // single-column range.
                Range fromRange = range.Cells[from + 1];
                Range toRange = range.Cells[to + 1];

                string fromAddres = fromRange.get_AddressLocal();
                string toAddress = toRange.get_AddressLocal();

                resultRange = application.Range[fromRange, toRange];
                string resultAddress = resultRange.get_AddressLocal();
            }
            catch
            {
                resultRange = null;
            }

            return resultRange;
        }

        /// <summary>
        /// Determines whether name is valid for excel or not
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static bool IsValidExcelName(string name)
        {
            // Only spaces and square brackets make a name need encoding. A name with '-' alone is
            // returned as it is, so '-' is encoded only when one of those characters is also
            // present.
            return !(name.Contains(" ") || name.Contains("[") || name.Contains("]"));
        }

        /// <summary>
        /// Determines whether name is already encoded or not
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static bool IsEncodedExcelName(string name)
        {
            return name.StartsWith(ENCODED_EXCEL_NAME_PREFIX);
        }

        /// <summary>
        /// Makes name valid for excel
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetValidExcelName(string name)
        {
            if (IsValidExcelName(name))
                return name;
            else
            {
                // The order of these replacements matters. Dots are doubled before spaces become
                // dots, and underscores are doubled before "_op_", "_cl_" and "_mi_" are added, so
                // GetUnencodedName can tell them apart. For example, "a b.c" gives "atlas_a.b..c".
                string validName = name.Replace(".", "..");
                validName = validName.Replace(" ", ".");
                validName = validName.Replace("_", "__");
                validName = validName.Replace("[", "_op_");
                validName = validName.Replace("]", "_cl_");
                validName = validName.Replace("-", "_mi_");

                return string.Format(ENCODED_EXCEL_NAME_PREFIX + "{0}", validName);
            }
        }

        /// <summary>
        /// Reverts Excel-compatible name to the name that has been used for range creation
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetUnencodedName(string name)
        {
            if (!IsEncodedExcelName(name))
                return name;

            // Replace removes every copy of the prefix, not only the leading one.
            string rawName = name.Replace(ENCODED_EXCEL_NAME_PREFIX, "");

            // The alternation lists ".." before "." and "__" before the bracket and minus tokens,
            // so a doubled character is read before its single form, e.g. "a.b..c" gives "a b.c".
            rawName = _regexMatchEscapeChars.Replace(rawName, m =>
                    m.Groups["D"].Success ? "." :
                    m.Groups["S"].Success ? " " :
                    m.Groups["O"].Success ? "[" :
                    m.Groups["C"].Success ? "]" :
                    m.Groups["U"].Success ? "_" :
                    m.Groups["M"].Success ? "-" : m.Value);

            return rawName;
        }

        /// <summary>
        /// Gets list column by column name.
        /// </summary>
        /// <param name="listObject"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        [DebuggerStepThrough]
        public static ListColumn GetListObjectColumnByName(this ListObject listObject, string columnName)
        {
            ListColumn ret = null;

            ListColumns cols = null;
            try
            {
                cols = listObject.ListColumns;
                // Column names are compared with case-sensitive ordinal matching. The ListColumns
                // wrapper is released in the finally block, but the returned column is not
                // released.
                foreach (ListColumn col in cols.OfType<ListColumn>())
                {
                    if (String.Equals(col.Name, columnName))
                    {
                        ret = col;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                ret = null;
            }
            finally
            {
                // Excel uses COM interface, so release this object.
                if (cols != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(cols);
                }
            }

            return ret;
        }

        /// <summary>
        /// Determines whether range is valid or not
        /// </summary>
        /// <param name="rangeName"></param>
        /// <returns></returns>
        public static bool ValidRange(Name rangeName)
        {
            // Valid when the name refers to a sheet address without a reference error.
            return !rangeName.RefersTo.ToString().IndexOf(ExcelCore.NAME_RANGE_SEPERATOR).Equals(-1)
                && rangeName.RefersTo.ToString().IndexOf(ExcelCore.REF_ERROR).Equals(-1);
        }

        /// <summary>
        /// Determines whether Excel is running under automation
        /// (i.e. not under user control)
        /// </summary>
        /// <returns></returns>
        [DebuggerStepThrough]
        public static bool IsRunningInAutomation(this Microsoft.Office.Interop.Excel.Application application)
        {
            try
            {
                return !application.UserControl;
            }
            catch (Exception ex)
            {
                CyriRen.Atlas6.Common.AtlasEventLog.Write("Automation check exception: " + ex.Message, ex, EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Determines The Main Window of Excel Is Active
        /// </summary>
        /// <returns>True if window is active</returns>
        /// <param name="app"></param>
        /// <param name="window">An object that is expected to be a system window that is acting as a parent window to Excel</param>
        [DebuggerStepThrough]
        public static bool IsActiveWindow(Microsoft.Office.Interop.Excel.Application app, object window)
        {
            // Once a session has shown that Hwnd cannot be read, this check is skipped for the
            // rest of the process, and the window is always reported as active.
            if (!_isSessionSupportHwnd)
            {
                return true;
            }

            try
            {
                // When workbooks are not shown as separate taskbar windows, every window counts as
                // active.
                if (!app.ShowWindowsInTaskbar)
                {
                    return true;
                }

                dynamic overallActiveWindow = app.ActiveWindow;
                if (overallActiveWindow == null)
                {
                    return true;
                }

                int overallActiveWindowHandle;
                try
                {
                    overallActiveWindowHandle = overallActiveWindow.Hwnd;
                }
                catch
                {
                    // it's ok - sessions do not support Hwnd. 
                    // NB: Flag to not waste time on next attempts to read Hwnd.
                    _isSessionSupportHwnd = false;
                    return true;
                }

                dynamic parentWindow = window;
                if (parentWindow == null)
                {
                    // A missing window to compare with counts as not active, while failures on the
                    // Excel side count as active.
                    return false;
                }

                int windowHandle;
                try
                {
                    windowHandle = parentWindow.Hwnd;
                }
                catch (Exception exc)
                {
                    CyriRen.Atlas6.Common.AtlasEventLog.Write("Failed to get given window's Hwnd property value", exc, EventLogEntryType.Error);
                    return false;
                }

                return overallActiveWindowHandle == windowHandle;
            }
            catch (Exception ex)
            {
                CyriRen.Atlas6.Common.AtlasEventLog.Write("Unhandled exception in IsActiveWindow()", ex, EventLogEntryType.Error);
                return true;
            }
        }

        /// <summary>
        /// Gets active window
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        public static dynamic GetActiveWindow(Microsoft.Office.Interop.Excel.Application app)
        {
            return app.ActiveWindow;
        }

        /// <summary>
        /// Gets workbook by cell
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        public static Workbook GetWorkbook(this Range cell)
        {
            Worksheet workSheet = cell.Worksheet;
            return (Workbook)workSheet.Parent;
        }

        /// <summary>
        /// Get list object from sources
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        [DebuggerStepThrough]
        public static ListObject GetListObject(this Range range)
        {
            try
            {
                return range.ListObject;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets a name by its local name (without sheet name)
        /// </summary>
        /// <param name="app">Application object</param>
        /// <param name="name">Local name</param>
        /// <returns></returns>
        [DebuggerStepThrough]
        public static Name GetName(this Microsoft.Office.Interop.Excel.Application app, string name)
        {
            try
            {
                foreach (Name item in app.Names)
                {
                    try
                    {
                        // The name is compared case-insensitively without its sheet prefix. Names
                        // with no range are skipped, and the first match found is returned.
                        if (GetLocalNameString(item).Equals(name, StringComparison.InvariantCultureIgnoreCase) &&
                            item.RefersToRange != null)
                        {
                            return item;
                        }
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// Get list object from sources
        /// </summary>
        /// <param name="listObjectName"></param>
        /// <param name="worksheet"></param>
        /// <returns></returns>
        [DebuggerStepThrough]
        public static ListObject GetListObject(string listObjectName, Worksheet worksheet)
        {
            try
            {
                foreach (ListObject lObject in worksheet.ListObjects)
                {
                    if (lObject.Name.Equals(listObjectName))
                    {
                        return lObject;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// Get selection from main application
        /// </summary>
        /// <returns></returns>
        public static Range GetSelection(this Microsoft.Office.Interop.Excel.Application application)
        {
            try
            {
                return application.Selection as Range;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Iterates values of a range
        /// (i.e. walks through the array and returns its elements)
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static IEnumerable<object> ExtractRangeValues(this Range range, bool isFormatted)
        {
            var valuesObject = isFormatted ?
                range.get_Value(XlRangeValueDataType.xlRangeValueDefault) :
                range.Value2;

            if (valuesObject is Array)
            {
                // A multi-cell value is a two-dimensional array. Enumerating it yields the
                // elements in row order as a flat sequence.
                foreach (object value in (IEnumerable)valuesObject)
                    yield return value;
            }
            else
                yield return valuesObject;
        }


        /// <summary>
        /// Gets list column by column index.
        /// </summary>
        /// <param name="listObject"></param>
        /// <param name="columnIndex">0-based</param>
        /// <returns></returns>
        public static ListColumn GetListObjectColumnByIndex(this ListObject listObject, int columnIndex)
        {
            // columnIndex is 0-based, and ListColumns is 1-based.
            return listObject.ListColumns[columnIndex + 1];
        }

        public static void ClearListObjectFilters(this ListObject list)
        {
            try
            {
                if (list.AutoFilter != null)
                {
                    list.AutoFilter.ShowAllData();
                }
            }
            catch (Exception)
            {
                // Not such important functionality to generate error message.
            }
        }

        /// <summary>
        /// Wraps the text in cell.
        /// </summary>
        /// <param name="range"></param>
        public static void SetWrapText(this Range range, bool isWrap)
        {
            try
            {
                range.WrapText = isWrap;
            }
            catch (Exception)
            {
                // Not such important functionality to generate error message.
            }
        }

        /// <summary>
        /// Gets active workbook
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        public static Workbook GetActiveWorkbook(this Microsoft.Office.Interop.Excel.Application application)
        {
            try
            {
                // ActiveWorkbook is only read when a workbook is open. Otherwise null is returned.
                return application.Workbooks.Count > 0 ? application.ActiveWorkbook : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets all named ranges in range
        /// </summary>
        /// <param name="wb"></param>
        /// <param name="range"></param>
        /// <returns></returns> 
        public static Name[] GetNamesInRange(this Workbook wb, Range range)
        {
            try
            {
                Microsoft.Office.Interop.Excel.Application app = wb.Application;
                List<Name> names = new List<Name>();
                foreach (Name availableName in wb.Names)
                {
                    bool cellsIntersect = false;
                    try
                    {
                        // Names that do not refer to a range throw here, and they are treated as
                        // not intersecting.
                        cellsIntersect = ExcelCore.CellsIntersect(availableName.RefersToRange, range, app);
                    }
                    catch { }
                    if (cellsIntersect)
                    {
                        names.Add(availableName);

                    }
                }
                return names.ToArray();
            }
            catch
            {
                return new Name[] { };
            }
        }

        /// <summary>
        /// Invokes excel "edit-ref to sheet" command that works for any version of excel.
        /// </summary>
        /// <param name="application"></param>
        /// <param name="message"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        public static string RefEditString(Microsoft.Office.Interop.Excel.Application application, string message, string title)
        {
            try
            {
                // Type 0 makes the InputBox return a formula string in R1C1 notation, which is
                // converted to A1 below. Cancel returns false, which the 'as' cast turns into
                // null.
                string address = application.InputBox(message, title, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, 0) as string;
                if (address != null)
                {
                    var converted = application.ConvertFormula(address, XlReferenceStyle.xlR1C1, XlReferenceStyle.xlA1);
                    // NB: Remove bracketed workbook names from the address.
                    converted = Regex.Replace(converted, @"(\[[^\]]+?\])", "");
                    return converted;
                }
            }
            catch (Exception exc)
            {
                CyriRen.Atlas6.Common.AtlasEventLog.Write("Failed to show RefEdit dialog", exc, EventLogEntryType.Error);
            }

            return null;
        }

        /// <summary>
        /// Invokes excel "edit-ref to sheet" command that works for any version of excel.
        /// </summary>
        /// <param name="application"></param>
        /// <param name="message"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        public static Microsoft.Office.Interop.Excel.Range RefEditRange(this Microsoft.Office.Interop.Excel.Application application, string message, string title)
        {
            Microsoft.Office.Interop.Excel.Range range = null;

            try
            {
                // Type 8 makes the InputBox return a Range. If the user cancels, the assignment
                // fails and is logged, and null is returned.
                range = application.InputBox(message, title, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, 8);
            }
            catch (Exception exc)
            {
                CyriRen.Atlas6.Common.AtlasEventLog.Write("Failed to show RefEdit dialog", exc, EventLogEntryType.Error);
            }

            return range;
        }

        /// <summary>
        /// Fully recalculates all open workbooks, rebuilding dependencies.
        /// </summary>
        /// <param name="activeWorkbook"></param>
        public static void CalculateWorkbook(Workbook activeWorkbook)
        {
            if (activeWorkbook == null)
            {
                return;
            }

            try
            {
                // This recalculates every open workbook, not only the one passed in.
                activeWorkbook.Application.CalculateFullRebuild();
            }
            catch (Exception exc)
            {
                CyriRen.Atlas6.Common.AtlasEventLog.Write("Failed to refresh workbook", exc, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Recalculates every worksheet of the workbook with full calculation forced.
        /// </summary>
        /// <param name="workbook"></param>
        private static void CalculateWorkbookViaForceCalculation(Workbook workbook)
        {
            try
            {
                // ForceFullCalculation is only reset when every sheet has calculated. If an error
                // occurs, it stays set to true.
                workbook.ForceFullCalculation = true;
                foreach (Worksheet worksheet in workbook.Worksheets)
                {
                    worksheet.Calculate();
                }

                workbook.ForceFullCalculation = false;
            }
            catch (Exception exc)
            {
                CyriRen.Atlas6.Common.AtlasEventLog.Write("Failed to refresh workbook", exc, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Fully recalculates all open workbooks.
        /// </summary>
        /// <param name="workbook"></param>
        private static void CalculateWorkbookViaCalculateFull(Workbook workbook)
        {
            try
            {
                workbook.Application.CalculateFull();
            }
            catch (Exception exc)
            {
                CyriRen.Atlas6.Common.AtlasEventLog.Write("Failed to refresh workbook", exc, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Recalculates all formulas included in a range.
        /// </summary>
        /// <param name="range"></param>
        [DebuggerStepThrough]
        [DebuggerNonUserCode]
        public static void CalculateRange(Range range)
        {
            if (range == null)
            {
                return;
            }

            var formulaRange = GetFormulaCells(range);
            if (formulaRange == null)
            {
                return;
            }

            // NB: Excel does not provide at-one-time operations for this, unfortunately.
            foreach (Range cell in formulaRange)
            {
                try
                {
                    // Assigning a cell's formula to itself makes Excel re-enter that cell and
                    // calculate it again. Each cell is done on its own, and any failure is
                    // ignored.
                    cell.Formula = cell.Formula;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Gets all cells with formulas from the range
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        [DebuggerStepThrough]
        [DebuggerNonUserCode]
        public static Range GetFormulaCells(Range range)
        {
            try
            {
                if (range != null && range.Cells != null)
                {
                    var application = range.Application;
                    // SpecialCells throws when there are no formula cells, so that case returns
                    // null through the catch. It can also grow a single-cell range to the used
                    // range, so the result is intersected with the input range.
                    Range formulaCells = range.Cells.SpecialCells(XlCellType.xlCellTypeFormulas);
                    if (formulaCells != null)
                    {
                        return application.Intersect(range, formulaCells);
                    }
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns Excel.Application.Calculation setting
        /// </summary>
        /// <param name="application"></param>
        /// <returns><see cref="XlCalculation"/> value</returns>
        [DebuggerStepThrough]
        public static XlCalculation GetCalculation(this Microsoft.Office.Interop.Excel.Application application)
        {
            try
            {
                return application.Calculation;
            }
            catch (Exception)
            {
                // These getters fall back to Excel's defaults when the property cannot be read,
                // for example automatic calculation, alerts on, or events on.
                return XlCalculation.xlCalculationAutomatic;
            }
        }

        /// <summary>
        /// Sets Excel.Application.Calculation setting
        /// </summary>
        /// <param name="application"></param>
        /// <param name="mode"></param>
        [DebuggerStepThrough]
        public static void SetCalculation(this Microsoft.Office.Interop.Excel.Application application, XlCalculation mode)
        {
            try
            {
                application.Calculation = mode;
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Parses address to sheetname + cell address.
        /// </summary>
        /// <param name="fullAddress">Address to parse.</param>
        /// <param name="sheetName">Returned sheet name.</param>
        /// <param name="cellAddress">Returned cell address (without sheet name).</param>
        public static void ParseAddress(string fullAddress, out string sheetName, out string cellAddress)
        {
            ExcelAddress address = ExcelAddress.Parse(fullAddress);
            sheetName = address.SheetName;
            cellAddress = address.Address;
        }

        /// <summary>
        /// Gets woksheet by sheet name.
        /// </summary>
        /// <param name="workbook"></param>
        /// <param name="sheetName"></param>
        /// <returns></returns>
        public static Worksheet GetWorksheetByName(Workbook workbook, string sheetName)
        {
            try
            {
                foreach (Worksheet worksheet in workbook.Worksheets)
                {
                    if (worksheet.Name.Equals(sheetName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return worksheet;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// Parses given excel address into a pair of sheet+in-sheet address.
        /// NB: If address does not contain sheet name, a passed queryRange's
        /// sheet is used.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="workbook"></param>
        /// <param name="queryRange"></param>
        /// <param name="worksheet"></param>
        /// <param name="cellAddress"></param>
        public static void GetAddressRange(
            string address, Workbook workbook, Range queryRange,
            out Worksheet worksheet, out string cellAddress)
        {
            string sheetName;
            ParseAddress(address, out sheetName, out cellAddress);

            if (!String.IsNullOrEmpty(sheetName))
            {
                worksheet = GetWorksheetByName(workbook, sheetName);
            }
            else
            {
                if (queryRange != null)
                {
                    worksheet = queryRange.Worksheet;
                }
                else
                {
                    // When there is no sheet name and no query range, the active sheet is used. It
                    // is null when the active sheet is a chart sheet.
                    worksheet = workbook.ActiveSheet as Worksheet;
                }
            }
        }

        /// <summary>
        /// Determines Whether Excel is in "Edit Mode" (when excel user is typing formulas or a value to a cell, the program is in edit mode)
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        [DebuggerStepThrough]
        public static bool IsInEditMode(Microsoft.Office.Interop.Excel.Application app)
        {
            // A non-interactive application is reported as not being in edit mode.
            if (!app.Interactive)
            {
                return false;
            }

            try
            {
                // Setting Interactive throws while a cell is being edited. A successful toggle
                // means no edit is in progress, and it leaves Interactive set back to true.
                app.Interactive = false;
                app.Interactive = true;
            }
            catch (Exception)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Selects a range
        /// </summary>
        /// <param name="range"></param>
        public static void SelectRange(Range range)
        {
            try
            {
                if (range != null)
                {
                    // The sheet has to be activated first, because Select on a range that is not
                    // on the active sheet fails.
                    range.Worksheet.Select();
                    range.Select();
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Gets whether Excel event processing is enabled
        /// </summary>
        /// <param name="application"></param>
        public static bool GetEventsEnabled(this Microsoft.Office.Interop.Excel.Application application)
        {
            try
            {
                return application.EnableEvents;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Sets whether Excel event processing is enabled
        /// </summary>
        /// <param name="application"></param>
        /// <param name="enable"></param>
        public static void SetEventsEnabled(this Microsoft.Office.Interop.Excel.Application application, bool enable)
        {
            try
            {
                application.EnableEvents = enable;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates name for cell range
        /// </summary>
        /// <param name="application"></param>
        /// <param name="name"></param>
        /// <param name="range"></param>
        /// <returns></returns>
        public static Name CreateName(Microsoft.Office.Interop.Excel.Application application, string name, Range range)
        {
            Name fieldName = null;

            try
            {
                if (application.ActiveWorkbook != null && range != null && !String.IsNullOrEmpty(name))
                {
                    fieldName = application.ActiveWorkbook.Names.Add(name, range, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                }
            }
            catch (Exception)
            {
                fieldName = null;
            }

            return fieldName;
        }

        /// <summary>
        /// Gets whether Excel is displaying alert windows e.g. "Cell..."
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        public static bool GetDisplayAlerts(Microsoft.Office.Interop.Excel.Application application)
        {
            try
            {
                return application.DisplayAlerts;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Sets whether Excel is displaying alert windows e.g. "Cell...".
        /// Neccessary for automation functionality.
        /// </summary>
        /// <param name="application"></param>
        /// <param name="isDisplayAlerts"></param>
        public static void SetDisplayAlerts(Microsoft.Office.Interop.Excel.Application application, bool isDisplayAlerts)
        {
            try
            {
                application.DisplayAlerts = isDisplayAlerts;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets all ranges from given range that match findText
        /// </summary>
        /// <param name="findText"></param>
        /// <param name="range"></param>
        public static IEnumerable<Range> FindInRange(string findText, Range range)
        {
            if (range == null)
                yield break;

            // Find wraps around the range, so the loop stops when it comes back to the first
            // match. A null FindNext also ends it. Find uses Excel's saved search options, such as
            // whole-cell or partial matching.
            Range found = range.Find(findText);
            if (found != null)
            {
                // The first match is remembered by row and column, since COM wrappers for the same
                // cell cannot be compared by reference.
                int firstRow = found.Row;
                int firstCol = found.Column;
                bool complete = false;
                do
                {
                    yield return found;

                    found = range.FindNext(found);
                    if (found == null)
                        complete = true;
                    else
                        complete = found.Row == firstRow && found.Column == firstCol;

                } while (!complete);
            }
        }

        /// <summary>
        /// Sets row group summary position in worksheet.
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="summaryRow"></param>
        public static void SetOutlineSummaryRow(this Worksheet worksheet, XlSummaryRow summaryRow)
        {
            try
            {
                // SummaryRow is only written when it differs, so the outline is not changed when
                // it is already right.
                if (worksheet?.Outline != null && worksheet.Outline.SummaryRow != summaryRow)
                {
                    worksheet.Outline.SummaryRow = summaryRow;
                }
            }
            catch (Exception)
            {
                // Fail silently.
            }
        }

        /// <summary>
        /// Ungroups rows in range recursively.
        /// </summary>
        /// <param name="range"></param>
        public static void UngroupRows(Range range)
        {
            try
            {
                range.Rows.ClearOutline();
            }
            catch (Exception)
            {
                // Fail silently.
            }
        }

        /// <summary>
        /// Groups rows in range, one level only.
        /// </summary>
        /// <param name="range"></param>
        public static void GroupRows(this Range range)
        {
            try
            {
                range.Rows.Group();
            }
            catch (Exception)
            {
                // Fail silently.
            }
        }

        /// <summary>
        /// Indicates whether windows expose the Hwnd property in the current session
        /// </summary>
        private static bool _isSessionSupportHwnd = true;
    }
}
