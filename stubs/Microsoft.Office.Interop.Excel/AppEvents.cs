// Stand-in for the Excel primary interop assembly: the application's events (AppEvents), raised by
// the in-memory host when its workbooks, cells and selection change. Like Excel, it raises none
// while EnableEvents is false.
namespace Microsoft.Office.Interop.Excel
{
    public delegate void AppEvents_NewWorkbookEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookBeforeSaveEventHandler(Workbook Wb, bool SaveAsUI, ref bool Cancel);
    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
    public delegate void AppEvents_WindowActivateEventHandler(Workbook Wb, Window Wn);
    public delegate void AppEvents_SheetChangeEventHandler(object Sh, Range Target);
    public delegate void AppEvents_SheetSelectionChangeEventHandler(object Sh, Range Target);
    public delegate void AppEvents_AfterCalculateEventHandler();

    public interface AppEvents_Event
    {
        event AppEvents_NewWorkbookEventHandler NewWorkbook;
        event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
        event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        event AppEvents_WindowActivateEventHandler WindowActivate;
        event AppEvents_SheetChangeEventHandler SheetChange;
        event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
        event AppEvents_AfterCalculateEventHandler AfterCalculate;
    }

    public partial class ApplicationClass
    {
        public event AppEvents_NewWorkbookEventHandler NewWorkbook;
        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        public event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        public event AppEvents_WindowActivateEventHandler WindowActivate;
        public event AppEvents_SheetChangeEventHandler SheetChange;
        public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
        public event AppEvents_AfterCalculateEventHandler AfterCalculate;

        internal void OnNewWorkbook(Workbook workbook)
        {
            if (EnableEvents) NewWorkbook?.Invoke(workbook);
        }

        /// <summary>Whether a handler cancelled the save.</summary>
        internal bool OnWorkbookBeforeSave(Workbook workbook)
        {
            bool cancel = false;
            // SaveAsUI is always false here, while Excel passes true when it is about to show the
            // Save As dialog.
            if (EnableEvents) WorkbookBeforeSave?.Invoke(workbook, false, ref cancel);
            return cancel;
        }

        /// <summary>Whether a handler cancelled the close.</summary>
        internal bool OnWorkbookBeforeClose(Workbook workbook)
        {
            bool cancel = false;
            if (EnableEvents) WorkbookBeforeClose?.Invoke(workbook, ref cancel);
            return cancel;
        }

        /// <summary>A cell value written: the sheet changed, and Excel recalculates.</summary>
        internal void OnSheetChange(object sheet, Range target)
        {
            if (!EnableEvents) return;
            SheetChange?.Invoke(sheet, target);
            // AfterCalculate follows every raised SheetChange, whatever Calculation is set to;
            // Excel raises it only after a calculation actually runs, so not for edits made while
            // calculation is manual.
            AfterCalculate?.Invoke();
        }

        internal void OnSheetSelectionChange(object sheet, Range target)
        {
            if (EnableEvents) SheetSelectionChange?.Invoke(sheet, target);
        }
    }
}
