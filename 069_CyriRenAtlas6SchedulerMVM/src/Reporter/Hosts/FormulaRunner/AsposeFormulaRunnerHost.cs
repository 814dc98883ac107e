/*
 * Serves the formula runner for an Aspose workbook processed without a user interface. Balance and
 * column formulas are sent with the query's union query to the Atlas client service. Parameters
 * come from the wrapped workbook and queries from the document manager, and parsed formulas are
 * turned into queries by the injected builder. Reading the active cell and saving a formula
 * project throw NotSupportedException, and the published-state check does nothing. The constructor
 * reads Workbook from the wrapper, so a null wrapper fails there, and it creates its own
 * WorkbookEvents instance rather than taking the wrapper's.
 */
using System;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Formula;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser;
using CyriRen.Atlas6.Contracts.Contract;

namespace CyriRen.Atlas6.Scheduler.MVM.Reporter.Hosts.FormulaRunner
{
    public class AsposeFormulaRunnerHost : IFormulaRunnerHost
    {
        private API.WorkbookEvents WorkbookEvents { get; set; }

        private API.AsposeWorkbook AsposeWorkbook { get; set; }

        private Aspose.Cells.Workbook Workbook { get; set; }

        private DocumentManager DocumentManager { get; set; }

        private IAtlasClientService Client { get; set; }

        public AsposeFormulaRunnerHost(DocumentManager documentManager, 
            IAtlasClientService client, 
            API.AsposeWorkbook asposeWorkbook, 
            FormulaToQueryBuilder formulaToQueryBuilder)
        {
            FormulaToQueryBuilder = formulaToQueryBuilder;
            AsposeWorkbook = asposeWorkbook;
            Workbook = AsposeWorkbook.Workbook;
            DocumentManager = documentManager;
            Client = client;
            WorkbookEvents = new API.WorkbookEvents();
        }

        /// <summary>
        /// Needs query.Formula to be set; the service computes a single number from the union query
        /// and the formula text.
        /// </summary>
        public double RunBalanceFormula(ClientQuery query)
        {
            return Client.BalanceUnion(query.UnionQuery, query.Formula.Formula);
        }

        /// <summary>
        /// Same inputs as the balance case, but the service returns the table result as a string.
        /// </summary>
        public string RunColumnFormula(ClientQuery query)
        {
            return Client.TableUnion(query.UnionQuery, query.Formula.Formula);
        }

        public ExcelReferenceResolver GetReferenceResolver()
        {
            return AsposeWorkbook.GetReferenceResolver(DocumentManager);
        }

        public ILifeTimeManager CreateLifeTimeManager()
        {
            return new API.AsposeLifeTimeManager();
        }

        public IFormulaRange GetActiveCell()
        {
            throw new NotSupportedException();
        }
        
        public Action CheckWorkbookPublishedState { get; } = () => { };

        public void SaveFormulaProject(string id, Project project)
        {
            throw new NotSupportedException();
        }

        public bool IsAutoFillFormulas { get; set; }

        /// <summary>
        /// Yields null for ranges that are not AsposeRange.
        /// </summary>
        public IControlRange GetControlRange(IFormulaRange range)
        {
            return range as API.AsposeRange;
        }

        public ClientQuery BuildQueryFromFormula(IAtlasFormulaParseResult formula)
        {
            // Feeds a single parse result to the builder, which evaluates parameters through the
            // workbook and resolves referenced queries by name; returns the first non-null built
            // query, or null if none was built.
            return FormulaToQueryBuilder.BuildAtlasFormulaQuery(new [] { formula }, AsposeWorkbook.EvaluateParameter, DocumentManager.GetQuery).Select(item => item.Query).FirstOrDefault(query => query != null);
        }

        private FormulaToQueryBuilder FormulaToQueryBuilder { get; }
    }
}
