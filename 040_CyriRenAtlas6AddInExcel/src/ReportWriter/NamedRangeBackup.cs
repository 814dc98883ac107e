using System.Collections.Generic;
using CyriRen.Atlas6.AddIn.Excel.Common;
using CyriRen.Atlas6.Common.PCL.Query;
using Core = AtlasFormulas.ExcelCore;

namespace CyriRen.Atlas6.AddIn.Excel.ReportWriter
{
    using CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting;

    /// <summary>
    /// Backs up the named ranges that refer to table columns and restores them afterwards.
    /// </summary>
    public class NamedRangeBackup : IReportNamedRangeBackup
    {
        /// <summary>
        /// Maps a table column name to the workbook Name that pointed at that column's data body.
        /// It fills across Backup calls, and Add throws on a repeated column name; the catch then
        /// swallows that.
        /// </summary>
        private readonly Dictionary<string, Microsoft.Office.Interop.Excel.Name> _nameLookup;

        /// <summary>
        /// Creates an instance of <see cref="NamedRangeBackup"/>
        /// </summary>
        /// <param name="application">Excel application</param>
        public NamedRangeBackup(Microsoft.Office.Interop.Excel.Application application)
        {
            Application = application;
            _nameLookup = new Dictionary<string, Microsoft.Office.Interop.Excel.Name>();
        }

        private Microsoft.Office.Interop.Excel.Application Application { get; set; }

        /// <inheritdoc/>
        public void Backup(IReportListObject inListObject)
        {
            // create name lookup
            try
            {
                ExcelListObject listObject = inListObject as ExcelListObject;
                if (listObject == null)
                {
                    return;
                }

                // collect the data body range of each table column
                Microsoft.Office.Interop.Excel.ListColumns listColumns = listObject.ListObject.ListColumns;
                // Dictionary.Add throws on a duplicate column name, and the outer catch then
                // abandons the rest of this backup silently.
                var nameRangeDict = new Dictionary<string, Microsoft.Office.Interop.Excel.Range>();
                foreach (Microsoft.Office.Interop.Excel.ListColumn listColumn in listColumns)
                {
                    nameRangeDict.Add(listColumn.Name, listColumn.DataBodyRange);
                }

                // create lookup for the names but only if names refer to a table column.
                foreach (Microsoft.Office.Interop.Excel.Name namedRange in Application.Names)
                {
                    foreach (var query in nameRangeDict)
                    {
                        try
                        {
                            Microsoft.Office.Interop.Excel.Range queryDataBodyRange = query.Value;
                            // Each Name is resolved once per table column. Names that cannot be
                            // resolved or compared are skipped by the inner catch.
                            Microsoft.Office.Interop.Excel.Range namedRangeReference = Core.GetNamedRange(namedRange);
                            if (namedRangeReference != null)
                            {
                                string address0 = queryDataBodyRange.Address[System.Type.Missing, System.Type.Missing, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, System.Type.Missing, System.Type.Missing];
                                string address1 = namedRangeReference.Address[System.Type.Missing, System.Type.Missing, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, System.Type.Missing, System.Type.Missing];
                                // A name counts only when its A1 address equals the column's data
                                // body exactly. Names covering just part of a column, or spanning
                                // several columns, are left out.
                                bool have_intersection = Core.GetCellsIntersection(queryDataBodyRange, namedRangeReference, Application) != null && address0.Equals(address1);
                                if (have_intersection)
                                {
                                    _nameLookup.Add(query.Key, namedRange);
                                    // A name is linked to at most one column, the first whose
                                    // address matches.
                                    break;
                                }
                            }
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }
            }
            catch (System.Exception)
            { }
        }

        /// <inheritdoc/>
        public void Restore(IReportListObject listObject)
        {
            // restore name ranges
            try
            {
                // Restore assumes the ExcelListObject the names were backed up from. Any other
                // type fails the cast, and the outer catch writes the exception to the console.
                if (listObject != null)
                {
                    foreach (var pair in _nameLookup)
                    {
                        string columnName = pair.Key;
                        Microsoft.Office.Interop.Excel.Name namedRange = pair.Value;
                        Microsoft.Office.Interop.Excel.ListColumn mappingColumn = Core.GetListObjectColumnByName(((ExcelListObject)listObject).ListObject, columnName);
                        // The lookup may match loosely, so an exact name check guards against
                        // pointing a Name at the wrong column.
                        if (mappingColumn != null && mappingColumn.Name.Equals(columnName))
                        {
                            // Setting the reference may fail, e.g. if the query name was changed. Hence wrap in try catch.
                            try
                            {
                                // Writes a structured reference such as =Table1[Amount], so the
                                // Name follows the rebuilt table rather than fixed cells. Apostrophes,
                                // hashes and brackets inside a column name are escaped with an apostrophe, as
                                // structured references require.
                                namedRange.RefersToR1C1 = string.Format("={0}[{1}]", listObject.Name, mappingColumn.Name.Replace("'", "''").Replace("#", "'#").Replace("[", "'[").Replace("]", "']"));
                            }
                            catch (System.Exception ex)
                            {
                                System.Console.WriteLine(ex);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }
    }
}
