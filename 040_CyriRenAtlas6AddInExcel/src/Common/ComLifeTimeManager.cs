/*
 * Collects the COM objects behind the range, list object and list column wrappers passed to it, so
 * that one Dispose call on the shared ComManager releases them all together. Each Add overload
 * unwraps the wrapper, registers the interop object it holds, and returns a value so callers can
 * register inline.
 */
using System;
using CyriRen.Atlas6.AddIn.Base;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Formula;

namespace CyriRen.Atlas6.AddIn.Excel.Common
{
    public class ComLifeTimeManager : ILifeTimeManager, IDisposable, IControlLifeTimeManager
    {
        public void Dispose()
        {
            this.ComManager.Dispose();
        }

        /// <summary>
        /// Null passes through unregistered; a non-null cell is cast straight to ExcelRange rather
        /// than type-tested.
        /// </summary>
        public IFormulaRange Add(IFormulaRange cell)
        {
            if (cell != null)
            {
                this.ComManager.Add(((ExcelRange)cell).Range);
            }

            return cell;
        }

        public IControlRange Add(IControlRange cell)
        {
            // With `as`, any other implementation is left unregistered and null is returned in its
            // place.
            var excelCell = cell as ExcelRange;

            if (excelCell != null)
            {
                this.ComManager.Add(excelCell.Range);
            }

            return excelCell;
        }
        
        public IControlListObject Add(IControlListObject listObject)
        {
            var excelListObject = listObject as ExcelListObject;

            if (excelListObject != null)
            {
                this.ComManager.Add(excelListObject.ListObject);
            }

            return excelListObject;
        }

        public IControlListColumn Add(IControlListColumn column)
        {
            var excelListColumn = column as ExcelListColumn;

            if (excelListColumn != null)
            {
                this.ComManager.Add(excelListColumn.Column);
            }

            return excelListColumn;
        }

        private ComManager ComManager { get; set; } = new ComManager();
    }
}
