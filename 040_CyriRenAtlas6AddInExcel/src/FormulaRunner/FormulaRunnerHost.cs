/*
 * Adapts the running Excel add-in to IFormulaRunnerHost, so formula-running code can reach the
 * active cell, the AutoFill-formulas-in-lists setting, the Atlas controller, the add-in's query
 * manager and its reference resolver without touching the add-in directly. The private properties
 * read through the ThisAddIn given to the constructor on every access instead of caching, so each
 * call uses whatever controller, query manager or application the add-in holds at that moment.
 */
using CyriRen.Atlas6.AddIn.Excel.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using Microsoft.Office.Interop.Excel;
using System;
using System.Linq;
using CyriRen.Atlas6.AddIn.Base;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Formula;
using Range = Microsoft.Office.Interop.Excel.Range;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser;
using CyriRen.Atlas6.Controls.MVM;

namespace CyriRen.Atlas6.AddIn.Excel.FormulaRunner
{
    public class FormulaRunnerHost : IFormulaRunnerHost
    {
        public FormulaRunnerHost(ThisAddIn addIn, Action checkWorkbookPublishedState)
        {
            AddIn = addIn;
            // A null callback is replaced by a no-op, so callers can invoke
            // CheckWorkbookPublishedState without a null check.
            CheckWorkbookPublishedState = checkWorkbookPublishedState ?? ( () => {} );
        }

        private ThisAddIn AddIn { get; set; }

        private Application Application { get { return AddIn.Application; } }

        public Action CheckWorkbookPublishedState { get; set; }
        
        public IFormulaRange GetActiveCell()
        {
            return ExcelRange.Create( Application.ActiveCell );
        }

        /// <summary>
        /// Explicit implementation, so this is reachable only through an IFormulaRunnerHost
        /// reference; it reads and writes Excel's application-level AutoCorrect option rather than
        /// a per-workbook setting.
        /// </summary>
        bool IFormulaRunnerHost.IsAutoFillFormulas
        {
            get { return AddIn.Application.AutoCorrect.AutoFillFormulasInLists; }
            set { AddIn.Application.AutoCorrect.AutoFillFormulasInLists = value; }
        }

        public void SaveFormulaProject(string id,Project project)
        {
            DocumentQueryManager.SaveFormulaProject( id, project);
        }        

        public double RunBalanceFormula( ClientQuery query )
        {
            return Atlas.RunBalanceFormula( query );
        }

        public string RunColumnFormula(ClientQuery query)
        {
            return Atlas.RunColumnFormula( query );
        }


        public ExcelReferenceResolver GetReferenceResolver()
        {
            return AddIn.GetExcelReferenceResolver();
        }

        public ILifeTimeManager CreateLifeTimeManager()
        {
            // Each call returns a new ComLifeTimeManager instead of a shared one.
            return new ComLifeTimeManager();
        }
        
        private IAtlasController Atlas { get { return AddIn.Controller; } }
        private AddinQueryManager DocumentQueryManager { get { return AddIn.AddInQueryManager; } }

        public IControlRange GetControlRange(IFormulaRange range)
        {
            // Returns null when the range is not an ExcelRange, because the as cast does not
            // throw.
            return range as ExcelRange;
        }

        /// <summary>
        /// The query the formula stands for, built as the add-in builds the queries at a selection,
        /// or null when none can be built.
        /// </summary>
        public ClientQuery BuildQueryFromFormula(IAtlasFormulaParseResult formula)
        {
            // The single formula is wrapped in a one-element array, and results whose Query is
            // null are skipped, so the first non-null query is returned.
            return AddIn.FormulaToQueryBuilder
                .BuildAtlasFormulaQuery(new[] { formula }, AddIn.EvaluateParameter, DocumentQueryManager.GetQuery)
                .Select(item => item.Query)
                .FirstOrDefault(query => query != null);
        }

      
    }

}
