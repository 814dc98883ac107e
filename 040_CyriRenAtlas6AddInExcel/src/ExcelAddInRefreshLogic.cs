/*
 * Refreshes Atlas queries and formulas in Excel by overriding the refresh hooks of
 * AddInRefreshLogicBase. A full refresh runs the saved queries, recalculates formulas only if the
 * refresh reported no errors, and then removes unused queries. A refresh at the selection turns
 * the selection into an address string and refreshes the saved queries found in that range.
 * DisableEvents wraps that work with alerts, events and automatic calculation switched off, then
 * puts the earlier settings back; a failure while restoring them is logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.RefreshLogic;
using Microsoft.Office.Interop.Excel;
using CyriRen.Atlas6.AddIn.Excel.Common;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Formula;
using CyriRen.Atlas6.AddIn.Excel.FormulaRunner;


namespace CyriRen.Atlas6.AddIn.Excel;

public class ExcelAddInRefreshLogic : AddInRefreshLogicBase
{
    public ExcelAddInRefreshLogic(ThisAddIn addIn, IAtlasController atlas) : base(atlas)
    {
        AddIn = addIn;
        Application = AddIn.Application;
    }

    private Microsoft.Office.Interop.Excel.Application Application { get; set; }
    private ThisAddIn AddIn { get; set; }

    /// <summary>
    /// Does nothing without an active workbook. Native Atlas formulas are refreshed sheet by sheet
    /// before the whole workbook is calculated.
    /// </summary>
    private void RefreshFormulas()
    {
        var workbook = Application.ActiveWorkbook;
        if (workbook != null)
        {
            CalculateNativeAtlasFormulas(workbook);
            AtlasFormulas.ExcelCore.CalculateWorkbook(workbook);
        }
    }

    /// <summary>
    /// RefreshFormulas only calls this with a non-null workbook. Each sheet's used range is scanned
    /// for formula cells. Sheets with none are skipped, and a new runner host is built for each
    /// sheet that has some.
    /// </summary>
    private void CalculateNativeAtlasFormulas(Workbook? activeWorkbook)
    {
        foreach (object worksheetObj in activeWorkbook.Worksheets)
        {
            var worksheet = (Worksheet)worksheetObj;
            var range = AtlasFormulas.ExcelCore.GetFormulaCells(worksheet.UsedRange);
            if (range != null)
            {
                var formulaHost = new FormulaRunnerHost(AddIn, AddIn.CheckWorkbookPublishedState);
                var formulaRange = ExcelRange.Create(range);
                new SingleCellFormulaRunner(formulaHost).RefreshNativeFormulasInRange(formulaRange);
            }
        }
    }

    /// <summary>
    /// Returns an empty RunQueryResult when there is no selection or its address string is empty.
    /// </summary>
    protected override RunQueryResult RefreshQueriesAtSelection()
    {
        var result = (RunQueryResult?)null;
        var selection = AtlasFormulas.ExcelCore.GetSelection(Application);
        if (selection != null)
        {
            var controlName = AtlasFormulas.ExcelCore.ExcelAddressToString(selection);
            if (!string.IsNullOrEmpty(controlName))
            {
                result = RefreshQueriesAtControlName(controlName);
            }
        }

        return result ?? new RunQueryResult();
    }

    protected override RunQueryResult RefreshQueriesAtControlName(string controlName)
    {
        var result = (RunQueryResult?)null;

        // The query refresh and the recalculation both run while events, alerts and automatic
        // calculation are off.
        DisableEvents(() =>
        {
            var range = AtlasFormulas.ExcelCore.GetRange(controlName, Application);
            if (range != null)
            {
                var queries = new List<ClientQuery>();
                AddIn.GetSavedQueriesAtRange(range, queries);
                // The last argument forces the refresh here, whereas the full refresh passes on
                // the caller's isForceRefresh in the same position.
                result = RefreshQueriesOnly(new RefreshParameter(queries, AtlasAddIn.IsMasterDetailRefreshSupported, true));
                // The range is looked up again from the name after the refresh instead of reusing
                // the earlier reference, and recalculation is skipped if the name no longer
                // resolves.
                range = AtlasFormulas.ExcelCore.GetRange(controlName, Application);
                if (range != null)
                {
                    AtlasFormulas.ExcelCore.CalculateRange(range);
                }
            }
        });

        return result ?? new RunQueryResult();
    }

    protected override RunQueryResult InternalRefreshAllQueries(bool isForceRefresh)
    {
        var savedQueries = AtlasAddIn.DocumentQueryManager.GetSavedQueries();

        var result = RefreshQueriesOnly(new RefreshParameter(savedQueries, AtlasAddIn.IsMasterDetailRefreshSupported, isForceRefresh));
        // Formulas are recalculated only when the query refresh reported no errors; unused queries
        // are removed either way.
        if (result.HasErrors == false)
        {
            RefreshFormulas();
        }

        AtlasAddIn.RemoveUnusedQueries();

        return result;
    }

    public override void DisableEvents(Action action)
    {
        // The current settings are captured before they are changed, so the finally block can put
        // them back even if the action throws.
        var initialCalculation = AtlasFormulas.ExcelCore.GetCalculation(Application);
        var initialEventsEnabled = AtlasFormulas.ExcelCore.GetEventsEnabled(Application);
        var initialDisplayAlerts = AtlasFormulas.ExcelCore.GetDisplayAlerts(Application);

        AtlasFormulas.ExcelCore.SetDisplayAlerts(Application, false);
        AtlasFormulas.ExcelCore.SetEventsEnabled(Application, false);
        AtlasFormulas.ExcelCore.SetCalculation(Application, XlCalculation.xlCalculationManual);
        try
        {
            action.Invoke();
        }
        finally
        {
            // A failure while restoring is logged and swallowed, so it cannot replace an exception
            // thrown by the action.
            try
            {
                AtlasFormulas.ExcelCore.SetCalculation(Application, initialCalculation);
                AtlasFormulas.ExcelCore.SetEventsEnabled(Application, initialEventsEnabled);
                AtlasFormulas.ExcelCore.SetDisplayAlerts(Application, initialDisplayAlerts);
            }
            catch (Exception e)
            {
                AtlasEventLog.Write($"Unexpected error when trying to restore addin state: {e.Message}", e, EventLogEntryType.Error);
            }
        }
    }
}
