/*
 * Connects the control resolver to Excel: queries and parameters come from the add-in's managers,
 * and ranges come from the Excel application. ReferenceRange is shared state. After
 * SetReferenceRange, GetRange resolves addresses on that range's sheet rather than the active
 * sheet, until ResetReferenceRange clears it.
 */
using System.Collections.Generic;
using AtlasFormulas;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver;
using CyriRen.Atlas6.AddIn.Base;
using CyriRen.Atlas6.AddIn.Excel.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient.AddIn.Excel;
using Microsoft.Office.Interop.Excel;


namespace CyriRen.Atlas6.AddIn.Excel.ControlResolver
{
    public class ExcelControlResolverHost : IExcelControlResolverHost
    {
        public ExcelControlResolverHost(
            ThisAddIn addIn,
            Microsoft.Office.Interop.Excel.Application application
        )
        {
            this.AddIn = addIn;

            Application = application;
        }

        private ThisAddIn AddIn
        {
            get;
            set;
        }

        private Microsoft.Office.Interop.Excel.Application Application
        {
            get;
            set;
        }

        public IEnumerable<ClientQuery> GetQueriesAtSelection()
        {
            // Queries are looked up for the add-in's current active selection, not for a stored
            // range.
            return this.AddIn.GetQueriesAtSelection(this.AddIn.GetActiveSelection());
        }

        public DocumentParameter ResolveParameter(string parameterName)
        {
            return this.AddIn.AddInQueryManager.GetParameter(parameterName);
        }

        public ClientQuery GetQueryByName(string queryName)
        {
            return this.AddIn.DocumentQueryManager.GetQuery(queryName);
        }

        public IControlRange GetSelection()
        {
            // When the selection is not a Range, `as` yields null before the wrapper is built.
            return ExcelRange.Create(this.Application.Selection as Microsoft.Office.Interop.Excel.Range);
        }

        public IControlRange GetRange(string address)
        {
            // ActiveSheet is late-bound, so the variable is dynamic and can later hold the
            // reference range's Worksheet.
            dynamic worksheet = this.Application.ActiveSheet;

            // A null or non-Excel reference range leaves the active sheet in use.
            if (this.ReferenceRange is ExcelRange)
            {
                worksheet = ((ExcelRange) ReferenceRange).Range.Worksheet;
            }

            return ExcelRange.Create(ExcelCore.GetRange(address, worksheet, this.Application));
        }

        public IControlRange GetCellsIntersection(IControlRange left, IControlRange right)
        {
            // Both sides must be Excel wrappers; otherwise the result is null.
            if (left is ExcelRange && right is ExcelRange)
            {
                return ExcelRange.Create(ExcelCore.GetCellsIntersection(((ExcelRange)left).Range,((ExcelRange)right).Range, this.Application));
            }

            return null;
        }

        /// <summary>
        /// Each call returns a new manager that the caller owns and must Dispose to release what it
        /// registered.
        /// </summary>
        public IControlLifeTimeManager CreateLifeTimeManager()
        {
            return new ComLifeTimeManager();
        }

        public void ResetReferenceRange()
        {
            ReferenceRange = null;
        }

        private IControlRange ReferenceRange { get; set; }

        public void SetReferenceRange(IControlRange referenceRange)
        {
            ReferenceRange = referenceRange;
        }

        public IControlRange GetReferenceRange()
        {
            return ReferenceRange;
        }
    }
}
