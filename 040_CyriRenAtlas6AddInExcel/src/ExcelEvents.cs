/*
 * Wraps an Excel Application's events and re-raises them as the add-in's own events. The
 * constructor subscribes to sheet change, selection change, workbook open, before-save, activate
 * and after-calculate, and each handler forwards to the matching public event when it has
 * subscribers. Enabled starts as true and gates only the sheet-change, selection and recalculation
 * forwards; the workbook forwards fire regardless. A single cell whose text becomes the marker
 * string is cleared and reported as DropSnippet.
 */
using System;
using Microsoft.Office.Interop.Excel;

namespace CyriRen.Atlas6.AddIn.Excel
{
    public class ExcelEvents
    {
        public event Action<object> ValueChanged;
        public event Action<Range> DropSnippet;
        public event ExcelSelectionChangedEventHandler SelectionChanged;
        public event ExcelWorkbookOpened WorkbookOpened;
        public event ExcelWorkbookBeforeSave WorkbookBeforeSave;
        public event ExcelWorkbookActivated WorkbookActivated;
        public event ExcelWorkbookClosed WorkbookClosed;

        private Application Application { get; set; }
        public bool Enabled { get; set; }

        public ExcelEvents(Application application)
        {
            Application = application;
            Enabled = true;
            Application.SheetChange += OnSheetChanged;
            Application.SheetSelectionChange += OnSelectionChanged;
            Application.WorkbookOpen += OnWorkbookOpen;
            Application.WorkbookBeforeSave += OnWorkbookBeforeSave;
            Application.WorkbookActivate += OnWorkbookActivated;
            // AfterCalculate carries no arguments, so ValueChanged is always raised with null
            // rather than a changed value.
            Application.AfterCalculate += OnValueChanged;
        }

        void OnSheetChanged(object sh, Range target)
        {
            // Any exception from the COM calls or from DropSnippet subscribers is swallowed here.
            try
            {
                if (Enabled)
                {
                    // Multi-cell edits such as pastes or fills are ignored; only a single-cell
                    // change can be a snippet drop.
                    if (target.Count == 1)
                    {
                        if (target.Text.ToString() == "AtlasSnippet")
                        {
                            // Clearing the cell is itself a sheet change and can re-enter this
                            // handler, but the cleared text no longer matches the marker, so it
                            // stops there.
                            target.Value = string.Empty;
                            if (DropSnippet != null)
                                DropSnippet(target);
                        }
                    }
                }
            }
            catch {}
        }

        private void OnWorkbookClosed(object sender, WorkbookClosedEventArgs e)
        {
            if (WorkbookClosed != null)
                WorkbookClosed(e.Workbook);
        }

        private void OnWorkbookActivated(Workbook wb)
        {
            if (WorkbookActivated != null)
                WorkbookActivated(wb);
        }

        /// <summary>
        /// Only the workbook is passed on; saveAsUi and cancel are not exposed to subscribers.
        /// </summary>
        void OnWorkbookBeforeSave(Workbook workbook, bool saveAsUi, ref bool cancel)
        {
            if (WorkbookBeforeSave != null)
                WorkbookBeforeSave(workbook);
        }

        void OnWorkbookOpen(Workbook workbook)
        {
            if (WorkbookOpened != null)
                WorkbookOpened(workbook);
        }

        void OnSelectionChanged(object sh, Range target)
        {
            if (Enabled)
            {
                if (SelectionChanged != null)
                    SelectionChanged(sh, target);
            }
        }

        private void OnValueChanged()
        {
            if (Enabled)
            {
                if (ValueChanged != null)
                    ValueChanged(null);
            }
        }
    }
}
