/*
 * Queues Excel workbooks for on-demand runs, and a background loop processes them one at a time.
 * Workbooks move from the running collection to the completed collection, newest first. Both
 * collections are shared between the UI thread and the loop: each change to them happens under
 * SyncRoot, and WPF bindings are told to use the same lock. Users add files through
 * profile-specific commands that feed QueueWorkbooks, and pausing or cancelling is read by the
 * loop between workbooks. LoadSettings and SaveSettings move the queue and the completed logs to
 * and from SchedulerSettings, and the loop saves settings after every workbook.
 */
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Scheduler.MVM.MVM;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.OnDemand;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.OnDemand
{
    /// <summary>
    /// Doubles as the host that workbook view models receive, and exposes the shared delete action
    /// through IWorkbookViewModelHost.
    /// </summary>
    public class OnDemandProcessor : ScreenViewModelBase, IWorkbookViewModelHost
    {
        /// <summary>
        /// One instance, created with this processor as its host, is shared by the clear command
        /// and by every workbook view model reached through IWorkbookViewModelHost.DeleteWorkbooks.
        /// </summary>
        private DeleteWorkbooksAction DeleteWorkbooksAction { get; }

        public OnDemandProcessor(AtlasScheduler scheduler)
        {
            this.Scheduler = scheduler;
            this.ViewService = Scheduler.ViewService;

            DeleteWorkbooksAction = new DeleteWorkbooksAction(this);

            // Enable multithreading access
            BindingOperations.EnableCollectionSynchronization(CompletedWorkbooks, SyncRoot);
            BindingOperations.EnableCollectionSynchronization(RunningWorkbooks, SyncRoot);

            // Register collection changed event
            CollectionChangedEventManager.AddHandler(RunningWorkbooks, OnWorkbookCollectionChanged);
            CollectionChangedEventManager.AddHandler(CompletedWorkbooks, OnWorkbookCollectionChanged);

            // Replaced by the loop after a cancelled batch, so CancelCommand only affects the
            // batch that is running.
            CancellationTokenSource = new CancellationTokenSource();
            // Progress<T> captures the SynchronizationContext of the constructing thread, so
            // reports are posted there. The handler is read at report time, so OnWorkbookProgress
            // can be assigned after construction.
            Progress = new Progress<WorkbookViewModel>(
                (wb) => OnWorkbookProgress?.Invoke(wb));

            // Initialize the monitorWorkbooks class
            MonitorWorkbooks = new MonitorOnDemandWorkbooks(this);
            // Must come last: once started, the loop reads Scheduler, SyncRoot and
            // CancellationTokenSource, so those must already be set.
            MonitorWorkbooks.Initialize();
        }

        private MonitorOnDemandWorkbooks MonitorWorkbooks { get; }

        /// <summary>
        /// Owns the long-running worker task that polls RunningWorkbooks every 100 ms until the
        /// scheduler's shutdown event is signalled.
        /// </summary>
        class MonitorOnDemandWorkbooks
        {
            public MonitorOnDemandWorkbooks(OnDemandProcessor onDemand)
            {
                this.OnDemand = onDemand;
                // LongRunning asks for a dedicated thread instead of a pool thread, since the loop
                // blocks for the life of the app.
                MonitorAndRunWorkbookTask = new Task(MonitorAndRunWorkbookTaskLoop, TaskCreationOptions.LongRunning);
            }

            private Task MonitorAndRunWorkbookTask { get; }

            private OnDemandProcessor OnDemand { get; }

            public void Initialize()
            {
                MonitorAndRunWorkbookTask.Start();
            }

            /// <summary>
            /// Each pass works on a snapshot taken under the lock, so the UI can queue more files
            /// while a workbook is processed without the lock held. Files added mid-batch wait for
            /// the next pass.
            /// </summary>
            private void MonitorAndRunWorkbookTaskLoop()
            {
                // WaitOne(0) only tests the event without blocking, so shutdown is noticed within
                // about one sleep interval plus any workbook in progress.
                while (!OnDemand.Scheduler.AppShutdownWaitEvent.WaitOne(0))
                {
                    Thread.Sleep(100);
                    // The processor starts paused (_isPaused defaults to true), so nothing runs
                    // until LoadSettings or the user clears the flag.
                    if (OnDemand.IsPaused) continue;

                    List<WorkbookViewModel> workbooks;

                    // lock object to retrieve running workbooks
                    lock (OnDemand.SyncRoot)
                        workbooks = OnDemand.RunningWorkbooks.ToList();

                    if (!workbooks.Any()) continue;

                    // The token is read once per batch, so a cancel issued mid-batch reaches every
                    // remaining workbook in that batch.
                    var token = OnDemand.CancellationTokenSource.Token;

                    OnDemand.IsJobRunning = true;
                    foreach (WorkbookViewModel wb in workbooks)
                    {
                        // Pausing stops after the current workbook. The rest of the snapshot stays
                        // in RunningWorkbooks and is picked up again once unpaused.
                        if (OnDemand.IsPaused) break;

                        OnDemand.Scheduler.ProcessWorkbookOnDemand(OnDemand, wb, token);

                        OnDemand.FlashTaskbarCompleted();

                        // lock object to update running and completed
                        lock (OnDemand.SyncRoot)
                        {
                            OnDemand.RunningWorkbooks.Remove(wb);
                            // Inserting at index 0 keeps the completed list newest first. Remove
                            // and insert share one lock so no reader sees the workbook in both
                            // lists or in neither.
                            OnDemand.CompletedWorkbooks.Insert(0, wb);
                        }

                        // Saved after each workbook, so a crash loses at most the one in progress.
                        OnDemand.Scheduler.SaveSettings();
                    }
                    OnDemand.IsJobRunning = false;

                    // A cancelled source stays cancelled. Swapping in a fresh one lets the next
                    // batch run normally and re-enables CancelCommand.
                    if (token.IsCancellationRequested)
                        OnDemand.CancellationTokenSource = new CancellationTokenSource();
                }

                Console.WriteLine("On-demand background thread exited");
            }
        }

        void OnWorkbookCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(() => RunningVisibility);
            RaisePropertyChanged(() => CompletedVisibility);
        }


        public List<ProfileSelectionCommand> AddFileProfileCommands
        {
            get
            {
                // Builds a new list of commands on every get, one per scheduler profile, each
                // bound to OnAddFilesUsingProfile.
                return Scheduler.Profiles.Select(profile => new ProfileSelectionCommand(profile, OnAddFilesUsingProfile)).ToList();
            }
        }

        /// <summary>
        /// The QueueWorkbooks result (added, skipped, busy) is discarded here. Only exceptions are
        /// shown to the user.
        /// </summary>
        void OnAddFilesUsingProfile(RunProfileViewModel profile)
        {
            try
            {
                var fileNames = Scheduler.ViewService.OpenFile("", "Excel workbook|*.xlsx;*.xlsm");
                QueueWorkbooks(fileNames.ToList(), profile.Profile);
            }
            catch (Exception ex)
            {
                ViewService.ShowError("Failed to add files using profile", ex);
            }
        }

        #region Observable Properties

        #region TaskbarProgress

        void FlashTaskbarCompleted()
        {
            ViewService.TaskBarInfo
                .SetState(TaskBarState.Normal)
                .SetProgress(1);

            // One second after the flash, the taskbar state is reset to None, on a task
            // continuation rather than the caller's thread.
            Task.Delay(1000).ContinueWith((t) => ViewService.TaskBarInfo.SetState(TaskBarState.None));
        }
        #endregion

        /// <summary>
        /// Defaults to true, so the worker idles until settings or the user enable it.
        /// </summary>
        bool _isPaused = true;
        /// <summary>
        /// Determines whether worker thread is paused
        /// </summary>
        public bool IsPaused { get { return _isPaused; } set { Set(() => IsPaused, ref _isPaused, value); } }

        CancellationTokenSource CancellationTokenSource { get; set; }
        #endregion

        #region Scheduler Properties

        /// <summary>
        /// Workbooks that are currently being executed
        /// </summary>
        public ObservableCollection<WorkbookViewModel> RunningWorkbooks { get; } = new ObservableCollection<WorkbookViewModel>();

        /// <summary>
        /// Completed workbooks
        /// </summary>
        public ObservableCollection<WorkbookViewModel> CompletedWorkbooks { get; } = new ObservableCollection<WorkbookViewModel>();

        /// <summary>
        /// Selected workbooks
        /// </summary>
        public ObservableCollection<WorkbookViewModel> SelectedWorkbooks { get; } = new ObservableCollection2<WorkbookViewModel>();
        #endregion

        #region UI Methods

        /// <summary>
        /// Gets all the workbooks (running, completed)
        /// </summary>
        /// <returns></returns>
        public List<WorkbookViewModel> GetWorkbooks()
        {
            return RunningWorkbooks.Concat(CompletedWorkbooks).ToList();
        }
        WorkbookViewModel _scrollToWorkbook;
        /// <summary>
        /// Indicates the control to scroll into view.
        /// </summary>
        public WorkbookViewModel ScrollToWorkbook { get { return _scrollToWorkbook; } set { Set(() => ScrollToWorkbook, ref _scrollToWorkbook, value); } }
        string _innerStatusText;
        /// <summary>
        /// INDICATES THE STATUS OF WHAT THE SCHEDULER IS CURRENTLY VIEWING
        /// </summary>
        public string InnerStatusText { get { return _innerStatusText; } set { Set(() => InnerStatusText, ref _innerStatusText, value); } }
        /// <summary>
        /// A new command is returned per get. It is enabled only while there are completed
        /// workbooks.
        /// </summary>
        public RelayCommand ClearCompletedWorkbooksCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // Holding SyncRoot prevents the loop from inserting a newly completed
                        // workbook while the delete action walks CompletedWorkbooks.
                        lock (SyncRoot)
                            DeleteWorkbooksAction.Execute(this.CompletedWorkbooks);
                    }
                    catch (Exception ex)
                    {
                        ViewService.ShowError("Unexpected error when clearing completed workbooks", ex);
                    }
                }, () => this.CompletedWorkbooks.Any());
            }
        }
        string _statusText;
        /// <summary>
        /// Indicates the status of the scheduler
        /// </summary>
        public string StatusText { get { return _statusText; } set { Set(() => StatusText, ref _statusText, value); } }

        /// <summary>
        /// Enabled only while a batch is running and not already cancelled. Cancel signals the
        /// loop's current token, and the loop swaps it out afterwards.
        /// </summary>
        public RelayCommand CancelCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    CancellationTokenSource.Cancel();
                }, () => IsJobRunning && !CancellationTokenSource.IsCancellationRequested);
            }
        }

        public class QueueWorkbooksResult
        {
            public string Message { get; set; }

            public List<ProcessedWorkbookResult> Added { get; } = new List<ProcessedWorkbookResult>();
            public List<ProcessedWorkbookResult> Skipped { get; } = new List<ProcessedWorkbookResult>();
        }

        public class ProcessedWorkbookResult
        {
            public ProcessedWorkbookResult(string fileName)
            {
                this.FileName = fileName;
            }

            public string FileName { get; set; }
            public string Message { get; set; }
        }

        /// <summary>
        /// Adds filenames to running workbooks
        /// </summary>
        /// <param name="fileNames"></param>
        /// <returns></returns>
        public QueueWorkbooksResult QueueWorkbooks(IList<string> fileNames, RunProfile profile)
        {
            QueueWorkbooksResult result = new QueueWorkbooksResult();
            
            // Rejects the whole request unless the client service reports Ready, leaving Added and
            // Skipped empty.
            if (!this.CanAddFiles)
            {
                result.Message = "Atlas client is not ready";
                return result;
            }

            try
            {
                // A zero timeout means no waiting: if another thread holds SyncRoot right now, no
                // file is queued and the result says the app is busy.
                if (Monitor.TryEnter(SyncRoot, 0))
                {
                    try
                    {
                        // Check if a file is already in list
                        foreach (WorkbookViewModel wbViewModel in GetWorkbooks(fileNames))
                        {
                            // Means that a workbook is already in tasklist
                            String msg;
                            bool isAdded;

                            // A file whose view model is still queued is skipped. A file found
                            // among completed workbooks falls through and is re-queued. For
                            // example, a.xlsx in Completed is removed there, given the new
                            // profile, and appended to Running.
                            if (RunningWorkbooks.Contains(wbViewModel))
                            {
                                msg = "Workbook already in queue";
                                isAdded = false;
                            }
                            else
                            {
                                msg = "Workbook added";
                                isAdded = true;
                            }

                            if (isAdded)
                            {
                                CompletedWorkbooks.Remove(wbViewModel);

                                // The chosen profile overwrites any profile the existing entry
                                // had, so a re-run uses the latest selection.
                                wbViewModel.WorkbookEntry.Profile = profile; 
                                RunningWorkbooks.Add(wbViewModel);
                            }

                            (isAdded ? result.Added : result.Skipped).Add(new ProcessedWorkbookResult(wbViewModel.OriginalFile)
                            {
                                Message = msg,
                            });
                        }
                    }
                    finally
                    {
                        Monitor.Exit(SyncRoot);
                    }
                }
                else
                {
                    result.Message = string.Format(@"{0} is busy", Constants.APP_TITLE);
                }
            }
            catch (Exception e)
            {
                // Any failure, including from view model creation, ends up as the result message,
                // and items already added stay queued.
                result.Message = e.Message;
            }

            return result;
        }

        /// <summary>
        /// Checks whether the file names are already in the list, otherwise create new workbook view model.
        /// </summary>
        /// <param name="fileNames"></param>
        /// <returns></returns>
        private IEnumerable<WorkbookViewModel> GetWorkbooks(IList<string> fileNames)
        {
            // Matching is by OriginalFile ignoring case, so C:\A.xlsx and c:\a.XLSX resolve to the
            // same existing view model. The list is snapshotted before the loop, so a name
            // repeated within fileNames that is not yet listed gets a separate new view model each
            // time.
            var all = CompletedWorkbooks.Concat(RunningWorkbooks).ToList();
            var newWorkbooks = new List<WorkbookViewModel>();

            foreach (var fileName in fileNames)
            {
                var found = all.FirstOrDefault(item => String.Equals(item.OriginalFile, fileName, StringComparison.InvariantCultureIgnoreCase));
                if (found == null)
                {
                    var entry = new WorkbookEntry(fileName);
                    found = new WorkbookViewModel(this.Scheduler, this, entry);
                }

                newWorkbooks.Add(found);
            }

            return newWorkbooks;
        }

        /// <summary>
        /// Determines if the On-Demand system is currently running a workbook
        /// </summary>
        public bool IsJobRunning { get { return _isJobRunning; } set { Set(() => IsJobRunning, ref _isJobRunning, value); } }
        bool _isJobRunning;

        /// <summary>
        /// Triggered when a specific workbook is updated
        /// </summary>
        public Action<WorkbookViewModel> OnWorkbookProgress { get; set; }

        /// <summary>
        /// Built in the constructor; each report to it raises OnWorkbookProgress on the captured
        /// context.
        /// </summary>
        private IProgress<WorkbookViewModel> Progress { get; }
        #endregion
        /// <summary>
        /// False when the scheduler or its service status is missing, as in the design-time
        /// constructor.
        /// </summary>
        public bool CanAddFiles { get { return Scheduler?.ClientServiceStatus != null && Scheduler.ClientServiceStatus.Status == ServiceStatus.Ready; } }

        public AtlasScheduler Scheduler { get; set; }

        public IViewService ViewService { get; }

        private readonly object SyncRoot = new object();
        private readonly object CollectionSync = new object();

        /// <summary>
        /// Basically clears the data
        /// </summary>
        internal void Clear()
        {
            CompletedWorkbooks.Clear();
            RunningWorkbooks.Clear();
        }

        /// <summary>
        /// Loads the settings from scheduler settings
        /// </summary>
        /// <param name="settings"></param>
        public void LoadSettings(SchedulerSettings settings)
        {
            // Enabled in settings means not paused, the inverse of SaveSettings.
            IsPaused = !settings.OnDemand.IsEnabled;

            lock (SyncRoot)
            {
                CompletedWorkbooks.Clear();
                RunningWorkbooks.Clear();
                foreach (WorkbookEntry runningWorkbook in settings.OnDemand.RunningWorkbooks)
                {
                    RunningWorkbooks.Add(new WorkbookViewModel(this.Scheduler, this, runningWorkbook));
                }

                // Each saved log becomes its own completed item with a single-log entry. A
                // workbook saved with three logs therefore reloads as three completed items.
                foreach (WorkbookLog completedWorkbook in settings.OnDemand.Logs.CompletedWorkbooks)
                {
                    var entry = new WorkbookEntry(completedWorkbook.OriginalFileName);
                    entry.Logs.Add(completedWorkbook);

                    CompletedWorkbooks.Add(new WorkbookViewModel(this.Scheduler, this, entry));
                }
            }
        }

        /// <summary>
        /// Saves the current settings to provided scheduler settings
        /// </summary>
        /// <param name="settings"></param>
        public void SaveSettings(SchedulerSettings settings)
        {
            // The inner lock re-enters the same monitor on the same thread, which C# allows
            // without blocking.
            lock (SyncRoot)
            {
                var onDemandSettings = settings.OnDemand;
                onDemandSettings.IsEnabled = !IsPaused;

                lock (SyncRoot)
                {
                    // Completed workbooks are flattened into their logs and replace the saved
                    // list. LoadSettings expands each log back into one item.
                    onDemandSettings.Logs.CompletedWorkbooks = CompletedWorkbooks.SelectMany(wb => wb.WorkbookEntry.Logs).ToList();
                    // Appends to whatever running list the settings object already holds, unlike
                    // the completed logs, which are replaced.
                    onDemandSettings.RunningWorkbooks.AddRange(RunningWorkbooks.Select(wb => wb.WorkbookEntry));
                }
            }
        }
        bool _isShowAddFileUsingProfile;
        public bool IsShowAddFileUsingProfile { get { return _isShowAddFileUsingProfile; } set { Set(() => IsShowAddFileUsingProfile, ref _isShowAddFileUsingProfile, value); } }
        public RelayCommand ShowAddFilesUsingProfileCommand
        {
            get
            {
                // Only raises the flag for the view to show the profile picker. Files are queued
                // later through AddFileProfileCommands.
                return new RelayCommand(() =>
                {
                    IsShowAddFileUsingProfile = true;
                }, () => CanAddFiles);
            }
        }

        public bool IsShutdown
        {
            get { return Scheduler.IsShutdown; }
        }

        IWorkbookOperations IWorkbookViewModelHost.DeleteWorkbooks
        {
            get { return DeleteWorkbooksAction; }
        }

        /// <summary>
        /// Re-evaluated on every change to either collection through OnWorkbookCollectionChanged.
        /// </summary>
        public Visibility CompletedVisibility
        {
            get
            {
                if (!CompletedWorkbooks.Any())
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public Visibility RunningVisibility
        {
            get
            {
                if (!RunningWorkbooks.Any())
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        #region for design mode

        /// <summary>
        /// Design-time only: Scheduler, ViewService, the delete action, the cancellation source and
        /// the worker task stay unset, and no collection synchronization is registered.
        /// </summary>
        private OnDemandProcessor()
        {
        }

        public static SampleBuilder Sample { get => new SampleBuilder(); }

        public override string Id { get { return "ONDEMAND"; } }

        public class SampleBuilder
        {
            /// <summary>
            /// The code has the form "running|history", one character per workbook: 1 Completed, 2
            /// Error, 3 Running, 4 Ready, and any other character Running. The default
            /// "1234|211111" gives four running items (Completed, Error, Running, Ready) and six
            /// history items (one Error, then five Completed).
            /// </summary>
            public OnDemandProcessor this[string code]
            {
                get
                {
                    code = string.IsNullOrEmpty(code) ? "1234|211111" : code;

                    var d = new OnDemandProcessor();

                    // Splits at the first '|'. A code without '|' fails to match and yields an
                    // empty processor.
                    var m = Regex.Match(code, "^(?<running>[^|]*)\\|(?<history>.*)$");
                    var states = new Dictionary<char, WorkbookRunningStatus>
                    {
                        { '1', WorkbookRunningStatus.Completed },
                        { '2', WorkbookRunningStatus.Error },
                        { '3', WorkbookRunningStatus.Running },
                        { '4', WorkbookRunningStatus.Ready },
                    };

                    if (m.Success)
                    {
                        var runningConditions = m.Groups["running"].Value;
                        var historyConditions = m.Groups["history"].Value;
                        var c = 0;

                        Action<string, IList<WorkbookViewModel>, bool> addItems = (conditions, list, run) =>
                        {
                            foreach (var item in conditions)
                            {
                                var wb = WorkbookViewModel.CreateSample("Workbook " + (c + 1));
                                wb.LastLog = WorkbookLogViewModel.CreateSample(c * 2 + 1, wb);
                                // Characters not in the map fall back to Running.
                                wb.Status = states.ContainsKey(item) ? states[item] : WorkbookRunningStatus.Running;

                                // Determine if a workbook was run due to an error
                                if (wb.Status == WorkbookRunningStatus.Error)
                                {
                                    wb.IsLastRunError = true;
                                }

                                // Determines if the UI should show a progress bar
                                wb.IsWorkbookRunning = run;

                                list.Add(wb);
                            }
                        };

                        if (runningConditions.Length > 0)
                        {
                            addItems(runningConditions, d.RunningWorkbooks, true);
                        }

                        if (historyConditions.Length > 0)
                        {
                            addItems(historyConditions, d.CompletedWorkbooks, false);
                        }
                    }

                    return d;
                }
            }
        }

        #endregion
    }
}
