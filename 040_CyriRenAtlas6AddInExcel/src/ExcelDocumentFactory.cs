/*
 * Keeps one ExcelDocumentWrapper for each Excel workbook. Enable wraps the workbooks already open
 * and then subscribes to Excel's open, new, close and window-activate events. Disable unsubscribes
 * and then closes and disposes the wrappers. Each handler logs its own exceptions instead of
 * letting them escape into Excel's event call. On the older Excel versions, any change of workbook
 * hides every custom task pane.
 */
using System;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.AddIn.Base;
using excel = Microsoft.Office.Interop.Excel;
using CyriRen.Atlas6.Common.PCL;
using Microsoft.Office.Tools;
using Microsoft.Office.Interop.Excel;


namespace CyriRen.Atlas6.AddIn.Excel
{
    public class ExcelDocumentFactory : DocumentFactoryBase<Microsoft.Office.Interop.Excel.Workbook, ExcelDocumentWrapper>
    {
        private CustomTaskPaneCollection CustomTaskPanes { get; set; }

        private Application Application { get; set; }
        
        /// <summary>
        /// Only Excel 2007 and Excel 2010 count as MDI. Excel 2013 and any other version reported
        /// by GetOfficeVersion give false.
        /// </summary>
        private bool IsMDI
        {
            get
            {
                switch (GetOfficeVersion())
                {
                    case OfficeVersion.Excel2007:
                    case OfficeVersion.Excel2010:
                        return true;

                    case OfficeVersion.Excel2013:
                        return false;

                    default:
                        return false;
                }
            }
        }

        public ExcelDocumentFactory(
            Microsoft.Office.Interop.Excel.Application application,
            CustomTaskPaneCollection customTaskPanes)
        {
            CustomTaskPanes = customTaskPanes;
            Application = application;
        }

        protected override string ApplicationVersion => Application.Version;

        /// <summary>
        /// Tracks the workbooks already open and those Excel opens or creates from now on.
        /// </summary>
        public override void Enable()
        {
            foreach (excel.Workbook workbook in Application.Workbooks)
            {
                Add(workbook, CreateWorkbookWrapper(workbook));
            }
            Application.WorkbookOpen += OnOpenWorkbook;
            Application.NewWorkbook += OnNewWorkbook;
            Application.WorkbookBeforeClose += OnClosingWorkbook;
            Application.WindowActivate += OnWindowActivated;
        }

        /// <summary>
        /// The handlers are unhooked before the documents are disposed.
        /// </summary>
        public override void Disable()
        {
            Application.WorkbookOpen -= OnOpenWorkbook;
            Application.NewWorkbook -= OnNewWorkbook;
            Application.WorkbookBeforeClose -= OnClosingWorkbook;
            Application.WindowActivate -= OnWindowActivated;
            CloseAndDisposeDocuments();
        }

        private void OnWindowActivated(excel.Workbook workbook, Window window)
        {
            try
            {
                OnActiveDocumentChanged();
            }
            catch (Exception x)
            {
                AtlasEventLog.Write("Unexpected error on window activated", x,
                    System.Diagnostics.EventLogEntryType.Error);
            }
        }


        /// <summary>
        /// The new workbook is wrapped and then treated as a change of active document. Any failure
        /// is written to the event log as an error.
        /// </summary>
        private void OnOpenWorkbook(excel.Workbook workbook)
        {
            try
            {
                Add(workbook, CreateWorkbookWrapper(workbook));
                OnActiveDocumentChanged();
            }
            catch (Exception x)
            {
                AtlasEventLog.Write("Unexpected error on workbook open", x, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        private void OnClosingWorkbook(Microsoft.Office.Interop.Excel.Workbook wb, ref bool cancel)
        {
        }

        /// <summary>
        /// Same as opening a workbook, except that a failure is logged at Information level without
        /// the exception.
        /// </summary>
        private void OnNewWorkbook(excel.Workbook workbook)
        {
            try
            {
                Add(workbook, CreateWorkbookWrapper(workbook));
                OnActiveDocumentChanged();
            }
            catch (Exception)
            {
                AtlasEventLog.Write("Unexpected error on new workbook", System.Diagnostics.EventLogEntryType.Information);
            }
        }


        /// <summary>
        /// Each wrapper shares the add-in's task pane collection.
        /// </summary>
        private ExcelDocumentWrapper CreateWorkbookWrapper(excel.Workbook workbook)
        {
            return new ExcelDocumentWrapper(workbook, CustomTaskPanes);
        }

        private void OnEditModeChanged(ExcelDocumentWrapper document)
        {
            EditModeChanged?.Invoke(document);
        }

        public event Action<ExcelDocumentWrapper> EditModeChanged;

        /// <summary>
        /// Runs after a workbook opens, a workbook is created or a window is activated. On MDI
        /// versions it hides every pane in the collection. On other versions it does nothing.
        /// </summary>
        private void OnActiveDocumentChanged()
        {
            if(IsMDI)
            foreach (var taskPane in CustomTaskPanes)
            {
                taskPane.Visible = false;
            }
        }
    }
}
