/*
 * Inserts a titled table of cell data at a selection, with a total flag, per-column types and
 * per-column hyperlink flags.
 */
using System.Collections.Generic;

namespace CyriRen.Atlas6.Common.PCL.Report.Presentation
{
    public interface IPowerPointReport
    {
        void InsertTable(object selection, string title, object[,] data, bool hasTotals, List<string> columnTypes, List<bool> columnHyperlinkBitFlags);
    }
}
