/*
 * Remembers which workbook names cover a table column's data cells and later repoints those names
 * at the table's structured column reference. Backup records column name to defined name for each
 * column whose data-body range exactly matches the range of some name. Restore rewrites each
 * recorded name's RefersTo as =Table[Column]. Only AsposeListObject inputs are handled; anything
 * else is ignored. The lookup belongs to the instance and is never cleared, so entries from
 * earlier backups persist and a later backup replaces entries for columns with the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aspose.Cells;
using Aspose.Cells.Tables;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting;
using CyriRen.Atlas6.Scheduler.MVM.Reporter.API;

namespace CyriRen.Atlas6.Scheduler.MVM.Reporter.Hosts.Reporting
{
    public class NullNamedRangeBackup : IReportNamedRangeBackup
    {
        private Workbook Workbook { get; set; }

        /// <summary>
        /// Keyed by column name with the default case-sensitive comparer, so same-named columns of
        /// different tables share one entry.
        /// </summary>
        private readonly Dictionary<string, string> _nameLookup = new Dictionary<string, string>();

        public NullNamedRangeBackup(Workbook workbook)
        {
            Workbook = workbook;
        }

        public void Backup(IReportListObject inListObject)
        {
            var asposePivotListObject = inListObject as AsposeListObject;
            if (asposePivotListObject != null)
            {
                Aspose.Cells.Tables.ListObject listObject = asposePivotListObject.ListObject;

                // Each name's range is resolved once per backup into a NameEntry snapshot; null
                // entries in the names collection are skipped.
                var names = Workbook.Worksheets.Names
                    .Where(name => name != null)
                    .Select(name => new NameEntry(name)).ToList();

                foreach (ListColumn column in listObject.ListColumns)
                {
                    var columnRange = AsposeListColumn.GetDataRange(column, listObject);

                    // If several names cover the same cells, the first in the workbook's name
                    // collection wins.
                    var name = names.FirstOrDefault(nameEntry => nameEntry.IsNameInRange(columnRange));

                    if (name != null)
                    {
                        _nameLookup[column.Name] = name.Name;
                    }
                }
            }
        }

        public void Restore(IReportListObject inListObject)
        {
            var asposePivotListObject = inListObject as AsposeListObject;

            if (asposePivotListObject != null)
            {
                foreach (ListColumn column in asposePivotListObject.ListObject.ListColumns)
                {
                    string name;
                    // A column with no recorded name leaves name null and is skipped below.
                    _nameLookup.TryGetValue(column.Name, out name);

                    if (!string.IsNullOrEmpty(name))
                    {
                        try
                        {
                            // Looks the name up by its text; a name deleted since the backup gives
                            // null and is left alone.
                            var namedObject = Workbook.Worksheets.Names[name];
                            if (namedObject != null)
                            {
                                // Apostrophes, hashes and brackets in a column name are escaped with a single quote so the
                                // structured reference stays parseable, e.g. "A[1]" becomes
                                // "A'[1']".
                                namedObject.RefersTo = string.Format("={0}[{1}]", asposePivotListObject.Name, column.Name.Replace("'", "''").Replace("#", "'#").Replace("[", "'[").Replace("]", "']"));
                            }
                        }
                        catch (Exception e)
                        {
                            // Any failure while rewriting a name is rethrown with context, keeping
                            // the original as the inner exception and stopping the remaining
                            // columns.
                            throw new Exception("Failed to restore named range in list object: " + e.Message, e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Snapshot of one defined name: its text, the name object and the range it referred to
        /// when created.
        /// </summary>
        internal class NameEntry
        {
            public string Name { get; set; }

            public Name NamedObject { get; set; }

            public Aspose.Cells.Range Range { get; set; }

            public NameEntry(Name namedObject)
            {
                NamedObject = namedObject;
                Name = NamedObject.Text;
                Range = NamedObject.GetRange();
            }

            /// <summary>
            /// Counts only an exact match of position and size that also intersects; a name over a
            /// larger or shifted block does not count, and a name with no resolvable range never
            /// matches.
            /// </summary>
            public bool IsNameInRange(Aspose.Cells.Range range)
            {
                return Range != null && (Range.IsIntersect(range)
                                         && Range.FirstRow == range.FirstRow
                                         && Range.RowCount == range.RowCount
                                         && Range.FirstColumn == range.FirstColumn
                                         && Range.ColumnCount == range.ColumnCount);
            }
        }
    }
}
