/*
 * Host operations a formula runner relies on. They cover running a query as a numeric balance
 * formula or a text column formula, and building a query from a parsed formula. They also cover
 * saving formula projects, reaching the active cell, converting it to a control range, lifetime
 * management, the auto-fill setting, and a published-state check exposed as an Action.
 */
using System;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Formula
{
	public interface IFormulaRunnerHost
	{
		double RunBalanceFormula(ClientQuery query);
		string RunColumnFormula(ClientQuery query);
		ILifeTimeManager CreateLifeTimeManager();
		IFormulaRange GetActiveCell();
		void SaveFormulaProject(string id, Project project);

		/// <summary>
		/// Returns command object for resolving cell references to atlas query.
		/// </summary>
		ExcelReferenceResolver GetReferenceResolver();

		Action CheckWorkbookPublishedState { get; }

		bool IsAutoFillFormulas { get; set; }

		IControlRange GetControlRange(IFormulaRange range);

		ClientQuery BuildQueryFromFormula(IAtlasFormulaParseResult formula);
	}
}
