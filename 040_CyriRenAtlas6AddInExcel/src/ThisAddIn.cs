/*
 * Connects the Excel host to the Atlas add-in base class: it attaches Excel event handlers while
 * Atlas is enabled, and implements the host operations the base calls. These operations include
 * finding queries at a selection, reading and writing named ranges, writing reports, charts,
 * lookups and caches, listing controls and building drill-down context. A publish cycle scans the
 * workbook's Atlas formulas into a snapshot and stores it in the query manager under XmlPartId. It
 * then overwrites each formula cell with its saved value, and a later unpublish writes the saved
 * formulas back. For workbooks with a cloud address, saving publishes and opening or enabling
 * unpublishes. Bulk operations save Excel's calculation mode, cursor, event flag or screen
 * updating, switch to a quiet state, and restore the saved values in finally blocks. The shared
 * state is the cached Workbook and PublishedWorkbook snapshots and the IsForceActive flag, which
 * the query manager's ActiveState delegate reads.
 */
namespace CyriRen.Atlas6.AddIn.Excel
{
    using AtlasFormulas;
    using CyriRen.Atlas6.AddIn.Base;
    using CyriRen.Atlas6.AddIn.Excel.ControlResolver;
    using CyriRen.Atlas6.Common;
    using CyriRen.Atlas6.Common.Metadata;
    using CyriRen.Atlas6.Common.PCL;
    using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
    using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
    using CyriRen.Atlas6.Common.PCL.Query;
    using CyriRen.Atlas6.Contracts;
    using CyriRen.Atlas6.Controls;
    using CyriRen.Atlas6.Controls.MVM;
    using CyriRen.Atlas6.Controls.MVM.RefreshLogic;
    using Microsoft.Office.Interop.Excel;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Interop;
    using Microsoft.Office.Core;
    using CyriRen.Atlas6.AddIn.Excel.Publish;
    using System.IO;
    using CyriRen.Atlas6.AddIn.Excel.ReportWriter;
    using CyriRen.Atlas6.CommonClient.AddIn.Excel;
    using CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver;
    using CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser;
    using CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting;
    using CyriRen.Atlas6.CommonClient.AddIn.Common;
    using CyriRen.Atlas6.Common.PCL.PresentationLayer.Office;
    using CyriRen.Atlas6.CommonClient.AddIn;
    using System.Windows.Forms;

    public sealed partial class ThisAddIn
    {
        // Atlas Workbook
        private CyriRen.Atlas6.AddIn.Excel.Publish.Workbook _workbook;
        /// <summary>
        /// Cached copy of the published snapshot, loaded lazily from the query manager store.
        /// Unpublish and workbook activation set it back to null so the next read goes to the store
        /// again.
        /// </summary>
        private CyriRen.Atlas6.AddIn.Excel.Publish.Workbook _publishedWorkbook;
        /// <summary>
        /// Store key for the published snapshot and also the Id given to every snapshot that
        /// PublishWorkbookGet builds.
        /// </summary>
        private const string XmlPartId = "AtlasPublishedFormulas";

        /// <summary>
        /// The first read while null scans the active workbook through PublishWorkbookGet, which
        /// assigns this property itself. Later reads return that cached scan until something
        /// reassigns it, so ManageExcelFunctions and SnapshotWorkbook rescan before reading counts.
        /// </summary>
        private CyriRen.Atlas6.AddIn.Excel.Publish.Workbook Workbook
        {
            get
            {
                return _workbook ?? (_workbook = PublishWorkbookGet(Application.ActiveWorkbook));
            }
            set
            {
                _workbook = value;
            }
        }

        /// <summary>
        /// True when a published snapshot is cached or found in the store. The ActiveState delegate
        /// installed in OnAtlasEnabled uses it to treat a published workbook as inactive.
        /// </summary>
        private bool IsPublished()
        {
            return PublishedWorkbook != null;
        }

        /// <summary>
        /// Raised only around WorkbookSnapshot and the saved-query count in SnapshotWorkbook, so
        /// ActiveState reports active even for a published workbook.
        /// </summary>
        private bool IsForceActive { get; set; }

        /// <summary>
        /// The setter keeps the cache and the store in step: a non-null value is written under
        /// XmlPartId and null deletes the stored part. Assigning the backing field directly, as
        /// unpublish and workbook activation do, changes only the cache.
        /// </summary>
        public CyriRen.Atlas6.AddIn.Excel.Publish.Workbook PublishedWorkbook
        {
            get
            {
                // A null result from the store is not cached, so each read of an unpublished
                // workbook queries the store again until a snapshot exists.
                return _publishedWorkbook ?? (_publishedWorkbook = AddInQueryManager.Get<CyriRen.Atlas6.AddIn.Excel.Publish.Workbook>(XmlPartId));
            }
            set
            {
               _publishedWorkbook = value;

                if (_publishedWorkbook != null)
                {
                    AddInQueryManager.Set(XmlPartId, _publishedWorkbook);
                }
                else
                {
                    AddInQueryManager.Delete(XmlPartId, typeof(CyriRen.Atlas6.AddIn.Excel.Publish.Workbook));
                }
              
            }
        }

        /// <summary>
        /// Builds a fresh snapshot of the given workbook with one Publish.Worksheet per worksheet.
        /// It also carries the currently published snapshot, so published-formula counts can be
        /// read from the result. The result is also stored in Workbook. COM objects go through
        /// ComManager and are released when the using block ends. Excel runs in busy mode during
        /// the scan, and its previous mode is restored in finally even when the scan throws;
        /// exceptions are logged to the event log and rethrown.
        /// </summary>
        public CyriRen.Atlas6.AddIn.Excel.Publish.Workbook PublishWorkbookGet(Microsoft.Office.Interop.Excel._Workbook workbook)
        {
            // Captured before ModeBusy changes anything, so finally restores the user's own
            // calculation mode, cursor and event flag.
            var mode = ModeCurrent(workbook);

            try
            {
                ModeBusy(workbook);

                using (var comMan = new ComManager())
                {
                    var worksheets = comMan.Add(workbook.Worksheets).Cast<Microsoft.Office.Interop.Excel.Worksheet>();

                    // ToList runs the worksheet projection while comMan is still in scope, so each
                    // Publish.Worksheet is built before the using block releases the COM objects.
                    var newWorkbook = new CyriRen.Atlas6.AddIn.Excel.Publish.Workbook()
                    {
                        Id = XmlPartId,
                        Worksheets = worksheets.Select(worksheet => new CyriRen.Atlas6.AddIn.Excel.Publish.Worksheet(
                            comMan.Add(worksheet))).ToList(),
                        PublishedWorkbook = PublishedWorkbook,
                    };

                    Workbook = newWorkbook;
                    return newWorkbook;
                }

            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, AtlasEventLog.EventSource.AAMExcel);
                throw;
            }
            finally
            {
                ModeRestore(workbook, mode);
            }
        }

        /// <summary>
        /// First updates the store from the current Workbook snapshot. When that snapshot has any
        /// Atlas formulas it is written under XmlPartId; when the count is zero the stored part is
        /// deleted. WorkbookProcess then changes the cells in the requested direction. Callers such
        /// as OneDriveCheck rescan the target workbook first so Workbook matches it.
        /// </summary>
        private void WorkbookPublish(Microsoft.Office.Interop.Excel._Workbook workbook, Process process)
        {
            if (!Workbook.AtlasFormulaCount.Equals(0))
            {
                AddInQueryManager.Set(XmlPartId, Workbook);
            }
            else
            {
                AddInQueryManager.Delete(XmlPartId, typeof(Publish.Workbook));
            }

            WorkbookProcess(process, workbook);
        }

        /// <summary>
        /// Publish replaces each Atlas formula of the workbook with its value and keeps the
        /// workbook as published; unpublish writes the published formulas back into their cells.
        /// </summary>
        private void WorkbookProcess(Process process, Microsoft.Office.Interop.Excel._Workbook workbook)
        {
            // Captured before ModeBusy and restored in finally, so a failed publish or unpublish
            // still returns Excel to its previous calculation mode, cursor and event state.
            var mode = ModeCurrent(workbook);
            try
            {
                ModeBusy(workbook);

                // Publishing reads addresses and values from the current scan. Unpublishing reads
                // them from the published snapshot carried inside that scan, which holds the
                // formulas as they were before publishing.
                var source = process == Process.Publish ? Workbook : Workbook.PublishedWorkbook;
                using (var comMan = new ComManager())
                {
                    foreach (var sheet in source.Worksheets)
                    {
                        // Sheets are looked up by the name saved in the snapshot. A sheet renamed
                        // or removed since then makes the Worksheets indexer throw; the mode is
                        // still restored by finally.
                        var worksheet = comMan.Add((Microsoft.Office.Interop.Excel.Worksheet)workbook.Worksheets[sheet.Name]);
                        foreach (var item in sheet.Formulas)
                        {
                            // The saved A1 address is resolved on that sheet. Publishing
                            // overwrites the formula with its saved Value2, freezing the result,
                            // while unpublishing writes the saved formula text back through
                            // ExcelCore.SetFormula.
                            var cell = comMan.Add(worksheet.get_Range(item.Address));
                            if (process == Process.Publish)
                            {
                                cell.Value2 = item.Value2;
                            }
                            else
                            {
                                AtlasFormulas.ExcelCore.SetFormula(cell, item.Formula);
                            }
                        }
                    }
                }

                if (process == Process.Publish)
                {
                    // The cell names of the formulas now gone go with them.
                    CleanUpAtlasCellNames();
                    // The timestamp is set before the snapshot becomes PublishedWorkbook, so the
                    // store copy written by that setter includes it; ManageExcelFunctions later
                    // shows it.
                    Workbook.PublishedDateTime = DateTime.Now;
                    PublishedWorkbook = Workbook;
                }
                else
                {
                    // Only the cache is dropped here; WorkbookPublish already wrote or deleted the
                    // stored part before the cells were changed.
                    _publishedWorkbook = null;
                }
            }
            finally
            {
                ModeRestore(workbook, mode);
            }
        }

        /// <summary>
        /// Deletes names of the active workbook whose decoded form matches "AtlasCell", digits, an
        /// underscore and digits, ignoring case. For example, "AtlasCell12_3" and "atlascell1_1"
        /// match, but "AtlasCell12" and "AtlasCell12_3x" do not. Matches are collected first and
        /// deleted in a second loop, so the Names collection is not changed while it is being
        /// enumerated.
        /// </summary>
        private void CleanUpAtlasCellNames()
        {
            var regex = new Regex("^AtlasCell\\d+_\\d+$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

            var toDelete = new List<Microsoft.Office.Interop.Excel.Name>();

            try
            {
                foreach (Microsoft.Office.Interop.Excel.Name name in Application.ActiveWorkbook.Names)
                {
                    // A name that fails to decode is skipped and the scan continues with the next
                    // name.
                    try
                    {
                        var unencodedName = AtlasFormulas.ExcelCore.GetUnencodedName(name.Name);

                        if (regex.IsMatch(unencodedName))
                        {
                            toDelete.Add(name);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                foreach (var name in toDelete)
                {
                    // A name that cannot be deleted is skipped so the remaining matches are still
                    // removed; the outer catch also keeps enumeration errors from reaching the
                    // publish step.
                    try
                    {
                        name.Delete();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reverses ModeBusy using the values ModeCurrent captured, and resets the status bar text
        /// that ModeBusy set. Like ModeCurrent and ModeBusy, it needs Events to exist, which
        /// OnAtlasEnabled ensures.
        /// </summary>
        private void ModeRestore(Microsoft.Office.Interop.Excel._Workbook workbook, XlMode currentMode)
        {
            workbook.Application.Calculation = currentMode.Calculation;
            workbook.Application.Cursor = currentMode.Cursor;

            Events.Enabled = currentMode.Events;
            workbook.Application.StatusBar = "";
        }

        /// <summary>
        /// Manual calculation keeps each written cell from triggering a recalculation, and the wait
        /// cursor signals the pause. Turning off ExcelEvents keeps the add-in's own handlers, such
        /// as value changed and selection changed, from firing on its own writes. Always preceded
        /// by ModeCurrent and followed by ModeRestore in a finally block.
        /// </summary>
        private void ModeBusy(Microsoft.Office.Interop.Excel._Workbook workbook) // processing the new formulas
        {
            workbook.Application.StatusBar = "Processing ...";

            workbook.Application.Calculation = XlCalculation.xlCalculationManual;
            workbook.Application.Cursor = XlMousePointer.xlWait;

            Events.Enabled = false;
        }

        /// <summary>
        /// Captures the three settings that ModeBusy overwrites; the event flag is the add-in's
        /// ExcelEvents flag, not Excel's own EnableEvents.
        /// </summary>
        private XlMode ModeCurrent(Microsoft.Office.Interop.Excel._Workbook workbook)
        {
            return new XlMode()
            {
                Calculation = workbook.Application.Calculation,
                Cursor = workbook.Application.Cursor,
                Events = Events.Enabled,
            };
        }

        /// <summary>
        /// Holds the pre-busy state between ModeCurrent and ModeRestore; it is a plain value holder
        /// with no behaviour.
        /// </summary>
        private class XlMode
        {
            public XlCalculation Calculation { get; set; } // current calc mode
            public XlMousePointer Cursor { get; set; } // mouse state
            public bool Events { get; set; }
        }

        /// <summary>
        /// Direction for WorkbookProcess and OneDriveCheck: Publish replaces formulas with values,
        /// and Unplublish writes the saved formulas back.
        /// </summary>
        private enum Process
        {
            Publish = 0,
            Unplublish = 1,
        }

        /// <summary>
        /// Runs as the Snapshot action of the snapshot dialog. IsForceActive is held so the query
        /// manager stays active while saved queries are read. The method clears the published
        /// snapshot, which deletes its stored part, and then deletes each saved query by its
        /// content control title. Exceptions are logged with their message and rethrown, and the
        /// flag is reset in finally.
        /// </summary>
        private void WorkbookSnapshot(Microsoft.Office.Interop.Excel._Workbook workbook)
        {
            IsForceActive = true;

            try
            {
                if (!IsPublished())
                {
                    Unpublish();
                }

                PublishedWorkbook = null;

                foreach (var query in AddInQueryManager.GetSavedQueries())
                {
                    AddInQueryManager.DeleteQuery(query.ContentControlTitle);
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(string.Format("ThisAddIn.Shanpshot exception {0}", ex.Message));
                throw;
            }
            finally
            {
                IsForceActive = false;
            }
        }

        // Excel events
        private ExcelEvents Events { get; set; }

        /// <summary>
        /// Built in OnAtlasInitialized before DocumentFactory and returned by
        /// LocalTableCacheBehaviour.
        /// </summary>
        ExcelCacheFromListObject CacheFromListObject { get; set; }
        /// <summary>
        /// Maps Excel workbooks to add-in documents for ActiveDocument; it is enabled and disabled
        /// together with Atlas.
        /// </summary>
        private ExcelDocumentFactory DocumentFactory { get; set; }

        /// <summary>
        /// Registered by InternalStartup. Under automation, the add-in startup and the ribbon
        /// Publish subscription are skipped, so a scripted Excel instance gets neither.
        /// </summary>
        void ThisAddIn_Startup(object sender, System.EventArgs e)
        {            
            if (!Application.IsRunningInAutomation())
            {
                OnAddinStartup();

                // on publish operation        
                AtlasRibbon.Publish += Unpublish;
            }
        }

        /// <summary>
        /// The factory receives the CustomTaskPanes collection that the designer part's Initialize
        /// creates, so this override must run after host initialization.
        /// </summary>
        public override void OnAtlasInitialized()
        {
            base.OnAtlasInitialized();

            // must be initialized before DocumentFactory
            CacheFromListObject = new ExcelCacheFromListObject(this, Application);

            DocumentFactory = new ExcelDocumentFactory(Application, this.CustomTaskPanes);
        }

        /// <summary>
        /// Enables the document factory and installs the active-state delegate before any handler
        /// is attached. ExcelEvents is created only once, but the six handlers are added on every
        /// call and removed in OnAtlasDisabled, so enable and disable must alternate or each
        /// handler would run twice. When a workbook is already open, it gets the same treatment as
        /// a later open: unpublish if it is cloud-hosted, cache rebuild and document-open handling.
        /// </summary>
        public override void OnAtlasEnabled()
        {
            base.OnAtlasEnabled();

            DocumentFactory.Enable();                    

            // The query manager evaluates this on demand: it is inactive while the workbook is
            // published unless IsForceActive is set during snapshot work.
            AddInQueryManager.ActiveState = () => IsForceActive || !IsPublished();            

            if (Events == null)
            {
                Events = new ExcelEvents(Application);
            }

            Events.SelectionChanged += OnSheetSelectionChanged;
            Events.WorkbookBeforeSave += OnWorkbookBeforeSave;
            Events.WorkbookOpened += OnWorkbookOpened;
            Events.ValueChanged += OnValueChanged;
            Events.DropSnippet += OnDropSnippet;
            Events.WorkbookActivated += OnWorkbookActivated;

            if (Application.ActiveWorkbook != null)
            {
                OneDriveCheck(Application.ActiveWorkbook, Process.Unplublish);
            }

            if (Application.Workbooks.Count > 0 && Application.ActiveWorkbook != null)
            {
                UpdateWorkbookCaches();
                OnDocumentOpened();
            }
        }

        /// <summary>
        /// Removes the same six handlers that OnAtlasEnabled added but keeps the ExcelEvents
        /// instance for the next enable. DocumentFactory.Disable runs even when Events was never
        /// created.
        /// </summary>
        public override void OnAtlasDisabled()
        {
            base.OnAtlasDisabled();

            if (Events != null)
            {
                Events.SelectionChanged -= OnSheetSelectionChanged;
                Events.WorkbookBeforeSave -= OnWorkbookBeforeSave;
                Events.WorkbookOpened -= OnWorkbookOpened;
                Events.ValueChanged -= OnValueChanged;
                Events.DropSnippet -= OnDropSnippet;
                Events.WorkbookActivated -= OnWorkbookActivated;
            }

            DocumentFactory.Disable();
        }

        /// <summary>
        /// Returns the factory's document for the active workbook, or null when no workbook is
        /// active. Any exception is logged and also yields null, so callers get no exception from
        /// this getter.
        /// </summary>
        public override IAddInDocument ActiveDocument
        {
            get
            {
                try
                {
                    var workbook = Application.GetActiveWorkbook();

                    if (workbook != null)
                    {
                        return DocumentFactory.Find(workbook);
                    }

                    return null;
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write("Failed to get ActiveDocument", ex, EventLogEntryType.Error);
                    return null;
                }
            }
        }

        /// <summary>
        /// Rescans the active workbook so the dialog shows current counts. When nothing is
        /// published, the published time is DateTime's default value. The dialog's unpublish action
        /// calls Unpublish, and the dialog is shown modally with Excel as owner.
        /// </summary>
        public override void ManageExcelFunctions()
        {
            this.Workbook = PublishWorkbookGet(Application.ActiveWorkbook);

            var viewModel = new ManageFunctionsViewModel
            {
                PublishedFormulaCount = this.Workbook.PublishedFormulaCount,
                PublishedDateTime = this.Workbook.PublishedWorkbook == null ? new DateTime() : this.Workbook.PublishedWorkbook.PublishedDateTime,
                UnpublishAction = Unpublish,
            };

            var wnd = PopupDialog2.Create(
                new ShowDialogParameter(viewModel)
                    .SetTitle("MANAGE FUNCTIONS"));

            SetWindowOwner(wnd);

            wnd.ShowDialog();
        }

        /// <summary>
        /// Acts only when the cached Workbook scan reports published formulas; it reads that scan
        /// as last built and does not rescan.
        /// </summary>
        void Unpublish()
        {
            if (!Workbook.PublishedFormulaCount.Equals(0))
            {
                WorkbookPublish(Application.ActiveWorkbook, Process.Unplublish);
            }
        }

        /// <summary>
        /// Rescans the active workbook and counts saved queries with IsForceActive raised. The
        /// previous flag value is restored rather than false, so an outer holder keeps it. The
        /// modal dialog then shows formula, published formula and query counts, and its Snapshot
        /// action runs WorkbookSnapshot.
        /// </summary>
        public override void SnapshotWorkbook()
        {
            Workbook = PublishWorkbookGet(Application.ActiveWorkbook);

            bool wasForceActive = IsForceActive;
            IsForceActive = true;

            int querCount = 0;

            try
            {
                querCount = this.AddInQueryManager.GetSavedQueries().Count;
            }
            finally
            {
                IsForceActive = wasForceActive;
            }

            var viewModel = new SnapshotWorkbookViewModel
            {
                FormulaCount = Workbook.AtlasFormulaCount,
                PublishedFormulaCount = Workbook.PublishedFormulaCount,
                QueryCount = querCount,
                Snapshot = Snapshot,
            };

            var wnd = PopupDialog2.Create(
                new ShowDialogParameter(viewModel)
                    .SetTitle("SNAPSHOT WORKBOOK"));

            this.SetWindowOwner(wnd);

            wnd.ShowDialog();
        }

        void Snapshot()
        {
            WorkbookSnapshot(Application.ActiveWorkbook);
        }

        public override HostAppType HostApplicationType
        {
            get { return HostAppType.Excel; }
        }

        void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
        }

        // Module initialisation.
        void InternalStartup()
        {
            // Called from FinishInitialization in the designer part just before OnStartup, so
            // these handlers are attached before Startup is raised.
            Startup += ThisAddIn_Startup;
            Shutdown += ThisAddIn_Shutdown;
        }

        /// <summary>
        /// Only the published cache is cleared, so the next PublishedWorkbook read loads the newly
        /// active workbook's stored part; the Workbook scan is left as it was.
        /// </summary>
        void OnWorkbookActivated(Microsoft.Office.Interop.Excel.Workbook workbook)
        {
            _publishedWorkbook = null;
        }

        void OnDropSnippet(Microsoft.Office.Interop.Excel.Range dropRange)
        {
            var di = new ExcelDropInfo();
            base.OnDropSnippet(di);
        }

        /// <summary>
        /// Re-writes the formula of each saved cache query in the active workbook. A query whose
        /// schema-only run returns false is skipped, and the rest go through InsertCache in refresh
        /// mode, which only writes into an existing name and never creates one. A failure on one
        /// cache is logged and the loop moves on. Any other failure is logged and not thrown, so
        /// opening a workbook is not interrupted.
        /// </summary>
        private void UpdateWorkbookCaches()
        {
            try
            {
                var mgr = AddInQueryManager;

                if (mgr == null)
                {
                    return;
                }

                if (Application == null || Application.Workbooks.Count == 0 || Application.ActiveWorkbook == null)
                {
                    return;
                }

                // This first read only decides whether Excel's event and calculation state needs
                // changing; the loop below reads the saved queries again.
                var cachedQueries = mgr.GetSavedQueries().Where(query => query.Presentation is CachePresentation).ToList();

                if (cachedQueries.Any())
                {
                    bool originalEvents = Application.GetEventsEnabled();
                    // Excel's own events and calculation are switched off for the whole batch, and
                    // the originals are restored in finally even if a cache write throws.
                    Application.SetEventsEnabled(false);

                    XlCalculation originalCalc = Application.GetCalculation();
                    Application.SetCalculation(XlCalculation.xlCalculationManual);

                    try
                    {                                
                        foreach (ClientQuery query in mgr.GetSavedQueries().Where(query => query.Presentation is CachePresentation).ToList())
                        {
                            try
                            {
                                if (!Controller.RunCacheSchemaOnly(query))
                                {
                                    continue;
                                }

                                InsertCache(query.ContentControlTitle, query, true);
                            }
                            catch(Exception ex)
                            {
                                AtlasEventLog.Write(string.Format("Failed to initialize cache '{0}' on workbook open", query.ContentControlTitle), ex, EventLogEntryType.Error);
                            }
                        }
                    }
                    finally
                    {
                        Application.SetCalculation(originalCalc);
                        Application.SetEventsEnabled(originalEvents);
                    }
                }
            }
            catch(Exception ex)
            {
                AtlasEventLog.Write("Unexpected error while initialising caches in the workbook", ex, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Runs before Excel saves: a cloud-addressed workbook with Atlas formulas is published
        /// first, so the save happens after its formulas were replaced by values.
        /// </summary>
        void OnWorkbookBeforeSave(Microsoft.Office.Interop.Excel.Workbook workbook)
        {
            OneDriveCheck(workbook, Process.Publish);
        }

        /// <summary>
        /// Rebuilds caches and runs the base open handling, then restores formulas in a
        /// cloud-addressed workbook that was saved in published form.
        /// </summary>
        void OnWorkbookOpened(Microsoft.Office.Interop.Excel.Workbook workbook)
        {
            UpdateWorkbookCaches();
            OnDocumentOpened();

            OneDriveCheck(workbook, Process.Unplublish);
        }

        /// <summary>
        /// Acts only on workbooks that pass OneDriveAddress. It rescans the workbook, which also
        /// sets Workbook, and publishes only when there are Atlas formulas, or unpublishes only
        /// when there are published formulas. A workbook with neither is left alone and the store
        /// is not written.
        /// </summary>
        private void OneDriveCheck(Microsoft.Office.Interop.Excel.Workbook workbook, Process process)
        {
            if (OneDriveAddress(workbook))
            {                
                var wb = this.PublishWorkbookGet(workbook);

                if ((process.Equals(Process.Publish) == true && !wb.AtlasFormulaCount.Equals(0))
                    || (process.Equals(Process.Unplublish) == true && !wb.PublishedFormulaCount.Equals(0)))
                {
                    WorkbookPublish(workbook, process);
                }
            }
        }

        /// <summary>
        /// A workbook counts as cloud-hosted when its URL-encoded full name is longer than four
        /// characters, starts with "http" in any letter case, and contains "live.net". A local path
        /// fails the first test, and an http address on any other host fails the second.
        /// </summary>
        private bool OneDriveAddress(Microsoft.Office.Interop.Excel.Workbook workbook)
        {
            var addr = workbook.FullNameURLEncoded;

            if (addr.Length > "http".Length && addr.Substring(0, "http".Length).ToLower().Equals("http"))
            {
                // probably cloud
                return (!addr.IndexOf("live.net").Equals(-1));
            }

            return false;
        }

        void OnSheetSelectionChanged(object worksheet, Microsoft.Office.Interop.Excel.Range target)
        {
            base.OnSelectionChanged(target);
        }

        /// <summary>
        /// Accepts a Range, or an address string resolved through ExcelCore; any other selection
        /// gives an empty list. For a single cell, the cell formula is parsed in order and each
        /// Atlas call becomes a query, with saved queries referenced by id looked up in the query
        /// manager. Queries saved under names covering the range are then appended, so formula
        /// queries come before named-range queries.
        /// </summary>
        protected override List<ClientQuery> InternalGetQueriesAtSelection(object selection)
        {
            var comMan = new ComManager();
            var result = new List<ClientQuery>();

            Microsoft.Office.Interop.Excel.Range range = null;

            if (selection is Microsoft.Office.Interop.Excel.Range)
            {
                range = ((Microsoft.Office.Interop.Excel.Range)selection);
            }
            else if (selection is string)
            {
                range = AtlasFormulas.ExcelCore.GetRange((string)selection, Application);
            }

            // only add cell formulas if the selection is a single cell
            if (range != null)
            {
                // Multi-cell selections skip formula parsing but still collect queries from the
                // names on the range.
                if (comMan.Add(range.Cells).Count == 1)
                {
                    var selectionFormula = AtlasFormulas.ExcelCore.GetFormula(range);

                    IEnumerable<IAtlasFormulaParseResult> selectionParseResults = new ExcelFormulaParser()
                        .ParseFormulaInOrder(selectionFormula);

                    foreach (FormulaQueryParseResult parseResult in FormulaToQueryBuilder.BuildAtlasFormulaQuery(
                        selectionParseResults,
                        EvaluateParameter,
                        queryId => AddInQueryManager.GetQuery(queryId)))
                    {
                        result.Add(parseResult.Query);
                    }
                }

                GetSavedQueriesAtRange(range, result);
            }

            return result;
        }

        /// <summary>
        /// Appends to the caller's list rather than replacing it. For each name ExcelCore reports
        /// on the range, it adds the document query saved under the name's local string. Null names
        /// and names without a saved query are skipped.
        /// </summary>
        public void GetSavedQueriesAtRange(Microsoft.Office.Interop.Excel.Range range, List<ClientQuery> result)
        {
            Microsoft.Office.Interop.Excel.Name[] names = AtlasFormulas.ExcelCore.GetRangeNames(range);
                    
            result.AddRange(
                names
                .Where(name => name != null)
                .Select(name => DocumentQueryManager.GetQuery(AtlasFormulas.ExcelCore.GetLocalNameString(name)))
                .Where(item => item != null));
        }

        public override object GetActiveSelection()
        {
            return Application.ActiveCell;
        }

        /// <summary>
        /// Evaluates the argument with Excel's Application.Evaluate and turns the result into a
        /// parameter string with ExcelCore.ResolveParameters. FormulaToQueryBuilder uses it for
        /// formula arguments.
        /// </summary>
        public string EvaluateParameter(object cell)
        {
            return AtlasFormulas.ExcelCore.ResolveParameters(Application.Evaluate(cell), Application);
        }

        /// <summary>
        /// A new builder is created on every read. Entity lookups go to the controller and
        /// drill-down projects to the query manager's formula project store.
        /// </summary>
        public FormulaToQueryBuilder FormulaToQueryBuilder
        {
            get
            {
                return new FormulaToQueryBuilder(
                    (connection, tableName) => this.Controller.EntityByName(connection, tableName),
                    GetFormulaDrillDownProject);
            }
        }

        private Project GetFormulaDrillDownProject(string projectId)
        {
            return AddInQueryManager.GetFormulaProject(projectId);
        }

        /// <summary>
        /// Uses the active workbook, or the first open workbook (Excel collections start at 1) when
        /// ActiveWorkbook is null. Returns null when no workbook is open or when reading the
        /// workbook or its parts throws, so callers must handle null.
        /// </summary>
        protected override Microsoft.Office.Core.CustomXMLParts GetActiveCustomXMLParts()
        {
            bool isWorkbookOpen;
            Microsoft.Office.Interop.Excel.Workbook workbook = null;

            try
            {
                if (Application.ActiveWorkbook == null)
                {
                    if (Application.Workbooks.Count > 0)
                    {
                        workbook = Application.Workbooks[1];
                        isWorkbookOpen = true;
                    }
                    else
                    {
                        isWorkbookOpen = false;
                    }
                }
                else
                {
                    workbook = Application.ActiveWorkbook;
                    isWorkbookOpen = true;
                }
            }
            catch
            {
                isWorkbookOpen = false;
            }

            Microsoft.Office.Core.CustomXMLParts customXMLParts = null;

            try
            {
                if (isWorkbookOpen && workbook != null)
                {
                    customXMLParts = workbook.CustomXMLParts;
                }
            }
            catch
            {
                customXMLParts = null;
            }

            return customXMLParts;
        }

        public override RunQueryBase GetQueryRunner()
        {
            return new ExcelRunQuery(Application, this);
        }

        public override RunQueryBase GetDropRunner(IDropInfo dropInfo)
        {
            return new ExcelRunQuery(Application, this);
        }

        /// <summary>
        /// Only a Range yields text: its extracted values joined with commas. Any other control
        /// yields an empty string.
        /// </summary>
        public override string GetControlText(object control)
        {
            var range = control as Range;

            if (range != null)
            {
                return string.Join(",", AtlasFormulas.ExcelCore.ExtractRangeValues(range, true));
            }

            return string.Empty;
        }

        /// <summary>
        /// Lists the local name strings of the active workbook's names that refer to a range. Names
        /// whose RefersToRange throws, such as names defined as constants, are dropped. Throws when
        /// no workbook is active, because ActiveWorkbook is dereferenced directly.
        /// </summary>
        public override string[] GetControlNames()
        {
            return Application.ActiveWorkbook.Names
                .Cast<Microsoft.Office.Interop.Excel.Name>()
                .Where(name =>
                    {
                        Microsoft.Office.Interop.Excel.Range r;

                        try
                        {
                            r = name.RefersToRange;
                        }
                        catch (Exception)
                        {
                            r = null;
                        }

                        return r != null;
                    })
                .Select(AtlasFormulas.ExcelCore.GetLocalNameString)
                .ToArray();
        }

        public override ResolveControlResult GetControlValues(ResolveControlParameter parameter)
        {
            return GetReferenceResolver().GetControlValues(parameter);
        }

        public override ReferenceResolverBase GetReferenceResolver()
        {
            return this.GetExcelReferenceResolver();
        }

        /// <summary>
        /// Builds a new resolver chain on each call: ExcelReferenceResolver over
        /// ExcelControlResolver over a host bound to this add-in and the Application.
        /// </summary>
        public ExcelReferenceResolver GetExcelReferenceResolver()
        {
            return new ExcelReferenceResolver(new ExcelControlResolver(
                new ExcelControlResolverHost(this, Application)));
        }

        /// <summary>
        /// Writes into the named range. When contextual, it writes into the range's intersection
        /// with the current selection if they overlap, and otherwise into the whole named range.
        /// Text starting with "=" is written as a formula. Other text gets a leading apostrophe so
        /// Excel keeps it as text: "007" stays "007" instead of becoming the number 7.
        /// </summary>
        public override void SetTextContent(string controlName, string text, bool isContextual)
        {
            Microsoft.Office.Interop.Excel.Range cell = AtlasFormulas.ExcelCore.GetRange(controlName, Application);

            if (cell != null)
            {
                Microsoft.Office.Interop.Excel.Range r = cell;

                if (isContextual)
                {
                    Microsoft.Office.Interop.Excel.Range refersTo = AtlasFormulas.ExcelCore.GetCellsIntersection(
                        AtlasFormulas.ExcelCore.GetSelection(Application), cell, Application);

                    if (refersTo != null)
                    {
                        r = refersTo;
                    }
                }

                if (text.StartsWith("="))
                {
                    AtlasFormulas.ExcelCore.SetFormula(r, text);
                }
                else
                {
                    AtlasFormulas.ExcelCore.SetFormula(r, "'" + text);
                }
            }
        }

        /// <summary>
        /// Writes only to the top-left cell, apostrophe-prefixed so the value stays text; a null
        /// value is written as an empty text entry, and non-range controls are ignored.
        /// </summary>
        public override void InsertLookupValue(ClientQuery query, object control, string value)
        {
            Microsoft.Office.Interop.Excel.Range range = control as Range;

            if (range != null)
            {
                range.Cells[1, 1].Value2 = "'" + (value ?? string.Empty);
            }
        }

        /// <summary>
        /// Names the active cell and adds a numeric suffix until the name is free. Each suffix is
        /// built from the original name. For "Total" with "Total" and "Total_1" taken, "Total_1" is
        /// tried and then "Total_2", which is used.
        /// </summary>
        public override void InsertField(string name)
        {
            var range = Application.ActiveCell;
            var workbook = range.GetWorkbook();

            var candidate = name;

            int i = 1;

            while(AtlasFormulas.ExcelCore.NameExists(candidate, workbook))
            {
                candidate = string.Format("{0}_{1}", name, i++);
            }
                                
            workbook.Names.Add(candidate, range, missing, missing, missing, missing, missing, missing, missing, missing, missing);
        }

        public override bool ContentNameExists(string contentName)
        {
            return AtlasFormulas.ExcelCore.NameExists(contentName, Application.ActiveWorkbook);
        }

        /// <summary>
        /// Makes Excel's main window the owner of the WPF dialog so the dialog stays in front of
        /// Excel. Any failure is ignored and the dialog shows without an owner.
        /// </summary>
        protected override void SetWindowOwner(System.Windows.Window window)
        {
            try
            {
                WindowInteropHelper helper = new WindowInteropHelper(window);
                helper.Owner = new IntPtr(Application.Hwnd);
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Maps each saved cache query to a cache DataSource built from the cache's named range in
        /// the active workbook. The DataSource is the dictionary key and the query is the value.
        /// </summary>
        protected override Dictionary<DataSource, ClientQuery> CachedFormulas()
        {
            var cachedQueries = AddInQueryManager.GetSavedQueries().Where(q => q.Presentation is CachePresentation).ToArray();

            var dataSources = cachedQueries
                .Select(c =>
                {
                    Microsoft.Office.Interop.Excel.Range cacheRange = AtlasFormulas.ExcelCore.GetNamedRange(Application.ActiveWorkbook, c.ContentControlTitle);
                    return new { CacheQuery = c, Ds = BuildCacheDataSource(c.ContentControlTitle, cacheRange) };
                });

            return dataSources.ToDictionary(
                c => c.Ds,
                c => c.CacheQuery);
        }

        /// <summary>
        /// RefersTo becomes the local string of the first name on the cache range when one exists,
        /// and otherwise the range's address text. The cache name is passed as both identifier
        /// arguments of DataSource.Create.
        /// </summary>
        private static DataSource BuildCacheDataSource(string cacheName, Microsoft.Office.Interop.Excel.Range cacheRange)
        {
            string refersTo = string.Empty;

            Microsoft.Office.Interop.Excel.Name firstCachedQueryName = AtlasFormulas.ExcelCore.GetRangeName(cacheRange);

            if (firstCachedQueryName != null)
            {
                refersTo = AtlasFormulas.ExcelCore.GetLocalNameString(firstCachedQueryName);
            }

            if (string.IsNullOrEmpty(refersTo))
            {
                refersTo = AtlasFormulas.ExcelCore.ExcelAddressToString(cacheRange, false);
            }

            var ds = DataSource.Create(DataSourceType.Cache, cacheName, cacheName);

            ds.RefersTo = refersTo;
            return ds;
        }

        /// <summary>
        /// Returns the A1-style address of the range, or an empty string for a null range.
        /// </summary>
        private string RangeReference(Microsoft.Office.Interop.Excel.Range range)
        {
            string controlRange = string.Empty;

            if (range != null)
            {
                controlRange = range.get_Address(missing, missing, XlReferenceStyle.xlA1, missing, missing);
            }

            return controlRange;
        }

        /// <summary>
        /// DirtyQueriesFinder lists the queries whose inputs changed. Queries whose workbook names
        /// are missing are deleted from the query manager by their distinct, non-empty content
        /// control titles, and the titles are logged. A failure during that cleanup is logged, and
        /// the dirty list is still returned. The finder is disposed when the using block ends.
        /// </summary>
        public override IList<ClientQuery> GetQueriesAffectedByValueChange(object selection)
        {
            using (var finder = new DirtyQueriesFinder(new DirtyQueriesFinderHost(this)))
            {
                var result = finder.Find();

                IList<ClientQuery> dirtyQueries = result.Result;
                var queriesWithoutNames = result.QueriesWithMissingNames;

                if (queriesWithoutNames != null && queriesWithoutNames.Any())
                {
                    try
                    {
                        var queryIdList = queriesWithoutNames
                            .Select(query => new { query, queryId = query.ContentControlTitle })
                            .Where(b => !string.IsNullOrEmpty(b.queryId))
                            .Select(b => b.queryId)
                            .Distinct()
                            .ToList();

                        var message = string.Join(", ", queryIdList);
                        AtlasEventLog.Write(string.Format("Deleted unreachable report queries: {0}", message));

                        foreach (var id in queryIdList)
                        {
                            AddInQueryManager.DeleteQuery(id);
                        }
                    }
                    catch(Exception ex)
                    {
                        AtlasEventLog.Write("Unexpected error when deleting unreachable report queries", ex, EventLogEntryType.Error);
                    }
                }

                return dirtyQueries;
            }
        }

        /// <summary>
        /// Opens Excel's range-picking prompt with the label as both prompt and title; any
        /// exception from the prompt becomes a null result.
        /// </summary>
        public override string PickRange(string label)
        {
            try
            {
                return AtlasFormulas.ExcelCore.RefEditString(Application, label, label);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Add-in events and screen updating are off while Reporting writes the chart. The previous
        /// values, not fixed ones, are restored in finally, so a call made while either is already
        /// off leaves it off.
        /// </summary>
        void InsertRefreshChart(ClientQuery query, IQueryResult result, bool isRefreshing, string error)
        {
            bool originalEvents = Events.Enabled;
            Events.Enabled = false;

            bool isScreenUpdating = IsScreenUpdating;
            IsScreenUpdating = false;

            try
            {
                new Reporting(new ReportingHost(this))
                    .WriteChart(query, result, isRefreshing, error);
            }
            finally
            {
                IsScreenUpdating = isScreenUpdating;
                Events.Enabled = originalEvents;
            }
        }

        /// <summary>
        /// Acts only on a first insert when no name with the query's title exists. It names the
        /// current selection after the query and writes "*" into the top-left cell when that cell
        /// is empty. An error while writing the marker is logged and the name is kept. Refreshes
        /// change nothing here.
        /// </summary>
        void InsertRefreshLookup(ClientQuery query, bool isRefreshing)
        {
            string contentName = query.ContentControlTitle;

            if (!isRefreshing && AtlasFormulas.ExcelCore.GetName(Application, contentName) == null)
            {
                Microsoft.Office.Interop.Excel.Range workbookRange = AtlasFormulas.ExcelCore.GetSelection(Application);

                if (workbookRange != null)
                {
                    AtlasFormulas.ExcelCore.CreateName(Application, query.ContentControlTitle, workbookRange);

                    try
                    {
                        Range rng = workbookRange.Cells[1, 1];

                        bool isEmpty = string.IsNullOrEmpty((string)rng.Value2);

                        if (isEmpty)
                        {
                            rng.Value2 = "*";
                        }
                    }
                    catch (Exception ex)
                    {
                        AtlasEventLog.Write("Failed to set lookup's value on insert", ex, EventLogEntryType.Error);
                    }                    
                }
            }
        }

        /// <summary>
        /// Same pattern as the chart path: add-in events and screen updating are saved, switched
        /// off while Reporting writes the report, and restored in finally.
        /// </summary>
        void InsertRefreshReport(ClientQuery clientQuery, IQueryResult queryResult, string error, bool isRefreshing)
        {
            bool originalEvents = Events.Enabled;
            Events.Enabled = false;

            bool isScreenUpdating = IsScreenUpdating;
            IsScreenUpdating = false;

            try
            {
                new Reporting(new ReportingHost(this))
                    .WriteReport(clientQuery, queryResult, isRefreshing, error);
            }
            finally
            {
                IsScreenUpdating = isScreenUpdating;
                Events.Enabled = originalEvents;
            }
        }

        /// <summary>
        /// An iterator: nothing runs until it is enumerated. Excel events are switched off on the
        /// first MoveNext and restored when enumeration ends or the enumerator is disposed, which
        /// foreach does even after a break or an exception. Each worksheet's used range in the
        /// active workbook is searched for the value.
        /// </summary>
        public IEnumerable<Microsoft.Office.Interop.Excel.Range> FindRanges(string value)
        {
            bool originalValue = Application.GetEventsEnabled();
            Application.SetEventsEnabled(false);

            try
            {
                foreach (Microsoft.Office.Interop.Excel.Worksheet worksheet in this.Application.ActiveWorkbook.Worksheets)
                {
                    Microsoft.Office.Interop.Excel.Range usedRange = worksheet.UsedRange;

                    foreach (Microsoft.Office.Interop.Excel.Range range in (AtlasFormulas.ExcelCore.FindInRange(value, usedRange)))
                    {
                        yield return range;
                    }
                }
            }
            finally
            {
                Application.SetEventsEnabled(originalValue);
            }
        }

        /// <summary>
        /// Direct pass-through to Excel's ScreenUpdating; the report and chart writers save and
        /// restore it around their work.
        /// </summary>
        public bool IsScreenUpdating
        {
            get { return Application.ScreenUpdating; }
            set { Application.ScreenUpdating = value; }
        }

        /// <summary>
        /// For a renamed report name, renames each table on the name's sheet that intersects the
        /// named range. The old-name prefix is replaced with the new name and the rest is kept: old
        /// "Sales", table "Sales_Table1" and new "Revenue" give "Revenue_Table1". A table whose
        /// name does not start with the old name raises an exception, and tables renamed before it
        /// keep their new names.
        /// </summary>
        public override void OnRenameControl(string oldName, string newName)
        {
            var name = AtlasFormulas.ExcelCore.GetName(Application, oldName);

            if (name != null)
            {
                var range = name.RefersToRange;

                IEnumerable<ListObject> listObjects = range.Worksheet.ListObjects.OfType<ListObject>()
                    .Where(item => AtlasFormulas.ExcelCore.CellsIntersect(range, item.Range, Application));

                var regex = new System.Text.RegularExpressions.Regex(string.Format("^{0}(?<suffix>.*)$", oldName));

                foreach (ListObject listObject in listObjects)
                {
                    var currentTableName = listObject.Name;

                    var match = regex.Match(currentTableName);

                    if (match.Success)
                    {
                        listObject.Name = match.Result(string.Format("{0}${{suffix}}", newName));
                    }
                    else
                    {
                        throw new Exception(string.Format("Unexpected ListObject name '{0}' while renaming report '{1}' : '{2}'",
                            currentTableName, oldName, newName));
                    }
                }
            }
        }

        public void InsertReport(ClientQuery query, IQueryResult result, string error, bool isRefreshing)
        {
            InsertRefreshReport(query, result, error, isRefreshing);
        }

        public void InsertChart(ClientQuery query, IQueryResult result, string error, bool isRefreshing)
        {
            // InsertRefreshChart takes isRefreshing before error, the reverse of this method's
            // order, so the arguments are swapped here on purpose.
            InsertRefreshChart(query, result, isRefreshing, error);
        }

        /// <summary>
        /// When the published snapshot holds Atlas formulas, restores formulas into the active
        /// workbook.
        /// </summary>
        public void CheckWorkbookPublishedState()
        {
            if (this.PublishedWorkbook != null)
            {
                if (!this.PublishedWorkbook.AtlasFormulaCount.Equals(0))
                {
                    WorkbookPublish(Application.ActiveWorkbook, Process.Unplublish);
                }
            }
        }

        /// <summary>
        /// Resolves the cache's named range. If the name is missing on a first insert, the current
        /// selection is named after the cache; during a refresh, a missing name leaves the workbook
        /// untouched, which UpdateWorkbookCaches relies on. The range then receives "=" followed by
        /// the cache formula built from the query.
        /// </summary>
        public void InsertCache(string cacheName, ClientQuery query, bool isRefreshing)
        {
            Microsoft.Office.Interop.Excel.Range originalRange = AtlasFormulas.ExcelCore.GetRange(cacheName, Application);

            if (originalRange == null)
            {
                if (!isRefreshing)
                {
                    originalRange = Application.Selection as Microsoft.Office.Interop.Excel.Range;
                    
                    if (originalRange != null)
                    {
                        var workbook = AtlasFormulas.ExcelCore.GetWorkbook(originalRange);

                        if (workbook != null)
                        {
                            workbook.Names.Add(cacheName, originalRange, missing, missing, missing, missing, missing, missing, missing, missing, missing);
                        }
                    }
                }
            }

            if (originalRange != null)
            {
                string formula = "=" + new QueryToFormulaBuilder().BuildAtlasCacheFormula(query);

                AtlasFormulas.ExcelCore.SetFormula(originalRange, formula);
            }
        }

        public void InsertLookup(ClientQuery query, bool isRefreshing)
        {
            InsertRefreshLookup(query, isRefreshing);
        }

        /// <summary>
        /// Every ribbon is hidden under automation, matching the automation check in
        /// ThisAddIn_Startup.
        /// </summary>
        public override bool IsShowRibbon(string ribbonId)
        {
            return !this.Application.IsRunningInAutomation();
        }

        /// <summary>
        /// Lists each name of the active workbook that refers to a range, ordered by the sheet's
        /// position. OrderBy is stable, so names on the same sheet keep the order of the Names
        /// collection. An empty list is returned when no workbook is active.
        /// </summary>
        public override List<ControlEntry> GetDocumentControls()
        {
            var controls = new List<ControlEntry>();

            if (Application.ActiveWorkbook != null)
            {
                var allNames = Application.ActiveWorkbook.Names.OfType<Microsoft.Office.Interop.Excel.Name>();

                var nameControls = allNames
                    .Select(name =>
                        {
                            // insulating against circular references that result in an exception here
                            try
                            {
                                return new { Range = name.RefersToRange, Name = name };
                            }
                            catch
                            {
                                return null;
                            }
                        })
                        .Where(item => item != null && item.Range != null)
                        .OrderBy(item => item.Range.Worksheet.Index)
                        .ToList();

                foreach (var item in nameControls)
                {
                    controls.Add(CreateControlEntry(item.Name));
                }
            }

            return controls;
        }

        /// <summary>
        /// Selects the range held in the entry's ControlDetails; entries without such details, and
        /// null entries, are ignored.
        /// </summary>
        public override void SelectControl(ControlEntry control)
        {
            if (control != null)
            {
                var details = control.Details as ControlDetails;

                if (details != null)
                {
                    AtlasFormulas.ExcelCore.SelectRange(details.Range);
                }
            }
        }

        public override void SelectControl(string controlName)
        {
            if (!string.IsNullOrEmpty(controlName))
            {
                Microsoft.Office.Interop.Excel.Range range = AtlasFormulas.ExcelCore.GetRange(controlName, Application);

                if (range != null)
                {
                    AtlasFormulas.ExcelCore.SelectRange(range);
                }
            }
        }

        /// <summary>
        /// When several names cover the selection, the last one GetRangeNames returns is used; null
        /// means no name covers it.
        /// </summary>
        public override ControlEntry GetSelectedControl()
        {
            var selection = AtlasFormulas.ExcelCore.GetSelection(Application);

            var name = AtlasFormulas.ExcelCore.GetRangeNames(selection).LastOrDefault();


            if (name != null)
            {
                return CreateControlEntry(name);
            }

            return null;
        }

        private static ControlEntry CreateControlEntry(Microsoft.Office.Interop.Excel.Name name)
        {
            var details = ControlDetails.CreateForName(name);

            return new ControlEntry(details.SheetName, details.RangeName)
            {
                Details = details
            };
        }

        /// <summary>
        /// Returns null for a null range; GetAvailableCaches passes that through for caches whose
        /// name no longer resolves.
        /// </summary>
        private static ControlEntry CreateControlEntry(Microsoft.Office.Interop.Excel.Range range)
        {
            ControlEntry entry = null;

            if (range != null)
            {
                var details = ControlDetails.CreateForRange(range);

                entry = new ControlEntry(details.SheetName, details.RangeName)
                {
                    Details = details
                };
            }

            return entry;
        }

        /// <summary>
        /// Resolves both addresses and compares the address strings that ExcelAddressToString
        /// produces, so a name and the address it refers to are equal when they give the same
        /// string. The out values are discarded. If either address fails to resolve, the result is
        /// false.
        /// </summary>
        public override bool IsSameNamedRange(string address1, string address2)
        {
            var range1 = AtlasFormulas.ExcelCore.GetRange(address1, Application);
            var range2 = AtlasFormulas.ExcelCore.GetRange(address2, Application);

            string sheet = null, localAddress = null;

            if (range1 != null && range2 != null)
            {
                var r1 = AtlasFormulas.ExcelCore.ExcelAddressToString(range1, out sheet, out localAddress);
                var r2 = AtlasFormulas.ExcelCore.ExcelAddressToString(range2, out sheet, out localAddress);
                
                return r1.Equals(r2);
            }

            return false;
        }

        /// <summary>
        /// The range is read before the name is deleted, because afterwards the old name cannot be
        /// resolved. The range then takes the new name through Range.Name.
        /// </summary>
        public override void RenameControlName(string oldName, string newName)
        {
            Microsoft.Office.Interop.Excel.Name name = AtlasFormulas.ExcelCore.GetName(Application, oldName);

            if (name != null)
            {
                Microsoft.Office.Interop.Excel.Range workbookCell = name.RefersToRange;

                name.Delete();

                workbookCell.Name = newName;
            }
        }

        /// <summary>
        /// Indicates whether Excel is busy or not for the purpose of refreshing the cachedState of the plugin
        /// </summary>
        public override bool IsBusy
        {
            // Excel's cell edit mode always counts as busy, whatever flag the base class holds.
            get
            {
                if (AtlasFormulas.ExcelCore.IsInEditMode(Application))
                {
                    return true;
                }

                return base.IsBusy;
            }
            // Besides the base flag, Excel's alert dialogs are turned off while busy and back on
            // when not. A failure to change them is logged and does not stop the flag change.
            set
            {
                base.IsBusy = value;

                try
                {
                    Application.DisplayAlerts = !value;
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write("Failed to modify Excel's ScreenUpdating flag", ex, EventLogEntryType.Error);
                }
            }
        }

        /// <summary>
        /// Returns an empty array while Excel is not Ready. Otherwise it joins three sources in
        /// order: saved projects, cells holding single-cell Atlas formulas, and the base class's
        /// query connections. Each project is paired with the save action for its kind. Errors
        /// raised here are shown to the user and rethrown.
        /// </summary>
        public override IEnumerable<IReplaceQueryConnections> GetReplaceConnectionQueries()
        {
            try
            {
                if (!Application.Ready)
                {
                    return new IReplaceQueryConnections[0];
                }

                var replaceConnections = base.GetReplaceConnectionQueries();
                var parser = new ExcelFormulaParser();

                // find in published formula (may override published formula source)
                List<IReplaceQueryConnections> published = new List<IReplaceQueryConnections>();

                // FindRanges is enumerated fully by this loop, so Excel events are off only during
                // the scan. A cell is considered only when its formula text starts with "=", and
                // each single-cell Atlas call in it gives one replace item.
                foreach (Microsoft.Office.Interop.Excel.Range formulaCell in FindRanges("Atlas"))
                {
                    var formula = formulaCell.Formula as string;

                    if (!string.IsNullOrEmpty(formula) && formula.StartsWith("="))
                    {
                        try
                        {
                            foreach (var parseResult in parser.ParseFormulaInReverse(formula))
                            {
                                if (parseResult.Formula.IsSingleCell)
                                {
                                    var item = new ReplaceFormulaConnection(
                                        formulaCell,
                                        parseResult.Formula.GetSingleCellConnections()
                                    );

                                    published.Add(item);
                                }
                            }
                        }
                        catch 
                        {
                            
                        }
                    }
                }

                // Projects are grouped by IsFormula so formula projects save through
                // SaveFormulaProject and the rest through SaveProject. Grouping and projection are
                // deferred, so they run when the caller enumerates the result, outside this try
                // block.
                var replaceProjects = AddInQueryManager
                    .GetProjectEntries()
                    .GroupBy(projectEntry => projectEntry.Details.IsFormula())
                    .SelectMany(formulaProjects =>
                    {
                        SaveProjectDelegate saveProjectAction = formulaProjects.Key ?
                           (SaveProjectDelegate)((name, project) => AddInQueryManager.SaveFormulaProject(name, project))
                           : (name, project) => AddInQueryManager.SaveProject(name, project);

                        return formulaProjects.Select(
                            entry =>
                                new ReplaceProjectConnections(
                                    entry.Project,
                                    saveProjectAction));
                    });

                return replaceProjects.Concat(published).Concat(replaceConnections);
            }
            catch (Exception ex)
            {
                Controller.ShowErrorMessage("Failed to get queries: ", ex);
                throw;
            }
        }

        public override CacheOperationsBase CreateCacheOperations(IAtlasController atlas)
        {
            return new ExcelCacheOperations(atlas, Application, this);
        }

        public override CyriRen.Atlas6.CommonClient.AddIn.ICacheFromLocalTable LocalTableCacheBehaviour
        {
            get
            {
                return this.CacheFromListObject;
            }
        }

        /// <summary>
        /// True only when Excel's calculation mode is manual.
        /// </summary>
        public override bool IsManualRefresh
        {
            get
            {
                return AtlasFormulas.ExcelCore.GetCalculation(Application) == XlCalculation.xlCalculationManual;
            }
        }

        /// <summary>
        /// Gives the splitter the cell count of a content address, 0 when it does not resolve, and
        /// the address text of the sub-range between two offsets.
        /// </summary>
        public override UploadTaskSplitter CreateUploadSplitter()
        {
            return new UploadTaskSplitter(
                GetContentSubRangeCount,
                GetContentSubRange);
        }

        public override void RemoveUnusedQueries()
        {
            // A query counts as used while a workbook name equal to its id exists.
            this.AddInQueryManager.RemoveUnusedQueries(id => AtlasFormulas.ExcelCore.GetName(Application, id) != null);
        }

        private int GetContentSubRangeCount(string contentAddress)
        {
            var range = AtlasFormulas.ExcelCore.GetRange(contentAddress, Application);

            if (range == null)
            {
                return 0;
            }

            return range.Cells.Count;
        }

        private string GetContentSubRange(string contentAddress, int offset1, int offset2)
        {
            var range = AtlasFormulas.ExcelCore.GetRangeSubRange(
                contentAddress,
                offset1,
                offset2,
                Application);

            return AtlasFormulas.ExcelCore.ExcelAddressToString(range);
        }

        public override IAddInRefreshLogic GetRefreshLogic()
        {
            return new ExcelAddInRefreshLogic(this, this.Controller);
        }

        public override QueryDependencyGraph CreateQueryDependencyGraph()
        {
            return new QueryDependencyGraph(AtlasReference.ParseExcel);
        }

        /// <summary>
        /// Excel alerts are off during the base refresh, and the previous setting is restored in
        /// finally even if the refresh throws.
        /// </summary>
        public override void OnRefreshAtlas()
        {
            bool originalAlert = AtlasFormulas.ExcelCore.GetDisplayAlerts(Application);

            try
            {
                AtlasFormulas.ExcelCore.SetDisplayAlerts(Application, false);
                base.OnRefreshAtlas();
            }
            finally
            {
                AtlasFormulas.ExcelCore.SetDisplayAlerts(Application, originalAlert);
            }
        }

        ExcelSchedulerClient SchedulerService { get; set; }

        public override ISchedulerRibbonAddIn GetSchedulerService()
        {
            // Created on first request and reused afterwards.
            return SchedulerService ?? (SchedulerService = new ExcelSchedulerClient(this));
        }

        /// <summary>
        /// Deletes the name, then deletes the tables the range fully covers, and clears the range.
        /// A named range covering a 10-cell table gives an intersection of 10, equal to the table's
        /// count, so the table is deleted. The next pass finds no table, the loop ends, and the
        /// range is cleared. A table only partly inside the range stops the loop and is kept.
        /// </summary>
        public override void OnDeleteControl(string controlName)
        {
            var name = ExcelCore.GetName(Application, controlName);

            if (name != null)
            {
                var range = ExcelCore.GetNamedRange(name);

                // note: deleting the name does not remove the list object. need to clear the range to do this
                name.Delete();

                if (range != null)
                {
                    // while the range is listObject
                    while (range.ListObject != null)
                    {
                        var lor = ExcelCore.GetCellsIntersection(range.ListObject.Range, range, Application);

                        // can't have an intersection and not equal to the listObject's range
                        if (lor == null || lor.Count != range.ListObject.Range.Count)
                        {
                            break;
                        }

                        range.ListObject.Delete();
                    }

                    range.Clear();
                }
            }
        }

        /// <summary>
        /// Gives one CacheDefinition per cache query. The control entry is built from the cache's
        /// named range and is null when that name no longer resolves.
        /// </summary>
        public override List<CacheDefinition> GetAvailableCaches()
        {
            return CachedFormulas()
                .Select(pair => new { Cache = pair.Key, CacheQuery = pair.Value})
                .Select(i =>
                    {
                        Microsoft.Office.Interop.Excel.Range range = AtlasFormulas.ExcelCore.GetRange(i.Cache.Name, Application);

                        return new CyriRen.Atlas6.Controls.MVM.CacheDefinition(i.CacheQuery, i.Cache.Name, i.Cache, CreateControlEntry(range));
                    })
                .ToList();
        }

        /// <summary>
        /// When queries exist at the selection, the first one is used. A report query also gets the
        /// visible output column under the selection: column F in a table starting at column D
        /// gives offset 2, the third visible column. An offset outside the visible columns gives no
        /// column, and errors are logged at information level with a null column. Without a query,
        /// each name in the selection becomes a NameContext. Null is returned when neither kind of
        /// context is found.
        /// </summary>
        public override DrillDownContext GetDrillDownContext(object selection)
        {
            var query = this.GetQueriesAtSelection(selection).FirstOrDefault();

            DrillDownContext result = null;

            if (query != null)
            {
                ReportColumn reportColumn = null;

                try
                {
                    if (query.Presentation is ReportPresentation)
                    {
                        Microsoft.Office.Interop.Excel.Range selectionRange = Application.Selection;
                        Microsoft.Office.Interop.Excel.ListObject listObject = ExcelCore.GetListObject(selectionRange);

                        if (listObject != null)
                        {
                            int columnIndex = selectionRange.Column - listObject.Range.Column;

                            var presentationColumns = ((ReportPresentation)query.Report).OutputColumns
                                .Where(col => col.IsVisible)
                                .ToList();

                            if (columnIndex >= 0 && columnIndex < presentationColumns.Count)
                            {
                                reportColumn = presentationColumns[columnIndex];
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    AtlasEventLog.Write("Failed to get selected report column for drill down", EventLogEntryType.Information);
                    reportColumn = null;
                }

                result = new DrillDownContext
                {
                    Query = query,
                    Column = reportColumn
                };
            }
            else
            {
                var namesList = new List<NameContext>();

                foreach (Microsoft.Office.Interop.Excel.Name name in ExcelCore.GetNamesInRange(
                    Application.ActiveWorkbook,
                    ExcelCore.GetSelection(Application)))
                {
                    string nameString = ExcelCore.GetLocalNameString(name);

                    if (!string.IsNullOrEmpty(nameString))
                    {
                        // A name with a saved project gets a Dataview for that project; names
                        // without one are still listed with no context queries.
                        var project = this.DocumentQueryManager.GetProject(nameString);
                        var nameContext = new NameContext(nameString);

                        if (project != null)
                        {
                            nameContext.ContextQueries.Add(new CyriRen.Atlas6.Common.PCL.PresentationLayer.Query.Dataview(project));
                        }

                        namesList.Add(nameContext);
                    }
                }

                if (namesList.Any())
                {
                    result = new DrillDownContext();
                    result.Names.AddRange(namesList);
                }
            }

            return result;
        }
    }
}
