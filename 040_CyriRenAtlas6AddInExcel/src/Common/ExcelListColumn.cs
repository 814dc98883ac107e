/*
 * Pairs an interop list column with its table and exposes the column's data body as an ExcelRange
 * through both the control and formula interfaces.
 */
using CyriRen.Atlas6.CommonClient.AddIn.Excel;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Formula;
using Microsoft.Office.Interop.Excel;

namespace CyriRen.Atlas6.AddIn.Excel.Common
{
    public class ExcelListColumn : IControlListColumn, IListColumn, IFormulaListColumn
    {
        private ExcelListColumn(ListObject listObject, ListColumn column)
        {
            this.ListObject = listObject;
            this.Column = column;
        }

        public ListColumn Column { get; }

        private ListObject ListObject { get; }

        /// <summary>
        /// A fresh wrapper is built on every read, and each one may need registering with a
        /// lifetime manager.
        /// </summary>
        private ExcelRange DataBodyRange => ExcelRange.Create(Column.DataBodyRange);

        /// <summary>
        /// Returns null for a null column, so no instance ever holds a null Column.
        /// </summary>
        public static ExcelListColumn Create(ListObject listObject, ListColumn column)
        {
            if (column != null)
            {
                return new ExcelListColumn(listObject, column);
            }

            return null;
        }

        #region IControlListColumn

        IControlRange IControlListColumn.DataBodyRange => DataBodyRange;        

        #endregion

        #region IFormulaListColumn

        IFormulaRange IFormulaListColumn.DataBodyRange => DataBodyRange;        

        #endregion
    }
}
