/*
 * Writes paragraphs, with or without a named style, and tables into a document at a selection.
 */
using System.Collections.Generic;

namespace CyriRen.Atlas6.Common.PCL.Report.Presentation

{
    public interface IWordReport

    {

        void InsertParagraph(object selection, string text);



        void InsertParagraph(object selection, string text, string style);



        /// <summary>
        /// Takes column definitions, a table type, row arrays, total and heading flags and
        /// per-column hyperlink flags; it returns the table as an object, and FormatNumericColumn
        /// accepts a table as an object.
        /// </summary>
        object InsertTable(object selection, List<ColumnDefinition> numColumns,  WordTableType tableType,  List<object[]> data, object context, bool hasTotal, bool isShowColumnHeadings, List<bool> columnHyperlinkBitFlags);

                                                

        void FormatNumericColumn(object table, int columnIndex);

    }

}
