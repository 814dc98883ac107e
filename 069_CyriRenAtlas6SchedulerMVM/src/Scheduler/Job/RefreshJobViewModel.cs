/*
 * Presents one scheduled refresh job to the UI by wrapping a RefreshJob model and holding a view
 * model for each of its workbooks, plus the timing and status text, profile choice and commands.
 * Load builds the instance from the model. Each change to InternalWorkbooks recomputes the timing
 * figures and writes the workbook entries back into Job.Workbooks, so the model's list follows the
 * on-screen list. The Scheduler reference is set and cleared through OnAddedToScheduler and
 * OnRemovedFromScheduler; the next-run lookup, pausing and most commands depend on it being set.
 * Both workbook collections share one lock so WPF bindings can follow changes made off the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Data;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Contracts;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Panes;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Scheduler.MVM.MVM;
using Humanizer;
using Humanizer.Localisation;
using Quartz;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job
{
    /// <summary>
    /// Implements IWorkbookViewModelHost so workbook view models and the action objects can reach
    /// this job's workbooks, selection and scroll target through the explicit members near the end.
    /// </summary>
    public class RefreshJobViewModel : ScreenViewModelBase, IDisposable, IWorkbookViewModelHost
    {
        private AtlasScheduler _scheduler;
        private TriggerState _quartzJobState;
        private string _title;
        private TimeSpan? _lastRunDuration;
        private WorkbookViewModel _runningWorkbook;
        private WorkbookViewModel _scrollToWorkbook;
        private string _statusText;
        private string _innerStatusText;
        private bool _isJobRunning;
        private bool _isRenameMode;
        private RunProfileViewModel _profile;
        private DateTime? _nextRunTime;
        private bool _isShowProfilesListPopup;

        /// <summary>
        /// One lock is shared by InternalWorkbooks and its read-only wrapper, so a binding to
        /// either collection takes the same lock that writers use.
        /// </summary>
        private readonly object SyncRoot = new object();
        /// <summary>
        /// Filled by the view's selection. Changes only re-notify IsSelectedWorkbooksPaused; they
        /// do not alter any workbook.
        /// </summary>
        public ObservableCollection<WorkbookViewModel> SelectedWorkbooks { get; set; } = new ObservableCollection2<WorkbookViewModel>();

        /// <summary>
        /// Private so that instances come from Load, or from the design-time constructor for
        /// samples. Each action object receives this instance so it operates on this job.
        /// </summary>
        private RefreshJobViewModel(IViewService viewService)
        {
            ViewService = viewService;
            CancelAction = new CancelJobAction(this);
            RefreshAction = new RefreshJobAction(this);
            DeleteWorkbooksAction = new DeleteWorkbooksAction(this);
            QuartzActions = new QuartzActions(new RefreshJobQuartzJob(this));
            DragDropAction = new DragAction(this);

            InternalWorkbooks = new ObservableCollection2<WorkbookViewModel>();
            // Bindings see only the read-only wrapper; every add and remove goes through
            // InternalWorkbooks, so the handler below observes it.
            Workbooks = new ReadOnlyObservableCollection<WorkbookViewModel>(InternalWorkbooks);

            BindingOperations.EnableCollectionSynchronization(InternalWorkbooks, SyncRoot);
            BindingOperations.EnableCollectionSynchronization(Workbooks, SyncRoot);

            // On any add or remove, UpdateStatus recomputes the total duration and
            // SyncWorkbookList replaces Job.Workbooks. Job must therefore be set before
            // InternalWorkbooks first changes; Load assigns it in the initializer, ahead of
            // AddRange.
            CollectionChangedEventManager.AddHandler(InternalWorkbooks, (c, d) =>
            {
                UpdateStatus();
                SyncWorkbookList();
            });

            CollectionChangedEventManager.AddHandler(SelectedWorkbooks, (sender, d) =>
            {
                RaisePropertyChanged(() => IsSelectedWorkbooksPaused);
            });
        }

        /// <summary>
        /// Only entries whose source file exists get a view model. Scheduler is not assigned here,
        /// so UpdateStatus computes LastRunDuration but skips the next-run lookup until
        /// OnAddedToScheduler sets it.
        /// </summary>
        public static RefreshJobViewModel Load(AtlasScheduler scheduler, RefreshJob jobModel, RunProfileViewModel profile)
        {
            // Initializer assignments run in order, so Job is already set when the Profile setter
            // runs, and that setter copies the chosen profile into jobModel.Profile.
            var job = new RefreshJobViewModel(scheduler.ViewService)
                      {
                          Job = jobModel,
                          Profile = profile,
                          CustomLocation = new SaveLocationViewModel(jobModel.CustomLocation)
                      };

            var workbooks = jobModel.Workbooks.Where(wb => wb.IsSourceFileExists());
            job.InternalWorkbooks.AddRange(workbooks.Select(workbook => new WorkbookViewModel(scheduler, job, workbook)));
            job.UpdateStatus();

            return job;
        }

        /// <summary>
        /// Assigning a non-null scheduler runs UpdateStatus to fetch the next fire time. Assigning
        /// null leaves NextRunTime at its last value.
        /// </summary>
        public AtlasScheduler Scheduler
        {
            get { return _scheduler; }
            set
            {
                _scheduler = value;
                if (_scheduler != null)
                {
                    UpdateStatus();
                }
            }
        }

        public RefreshJob Job { get; private set; }

        /// <summary>
        /// Comes from the model, so it needs Job to be set.
        /// </summary>
        public override string Id
        {
            get { return Job.Id; }
        }

        public TriggerState QuartzJobState
        {
            get { return _quartzJobState; }
            set { Set(() => QuartzJobState, ref _quartzJobState, value); }
        }

        public Trigger GetTrigger()
        {
            return Job.Trigger;
        }

        /// <summary>
        /// Without a Job (design-time samples), the title is kept in _title. Otherwise it lives on
        /// the model, so the saved job carries the renamed title. Both paths raise the change.
        /// </summary>
        public string Title
        {
            get
            {
                if (Job != null)
                {
                    return Job.Title;
                }
                return _title;
            }
            set
            {
                if (Job == null)
                {
                    _title = value;
                }
                else
                {
                    Job.Title = value;
                }

                RaisePropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// Precision 1 keeps only the largest non-zero unit between weeks and milliseconds. For
        /// example, 90 seconds yields "Last run: 1 minute".
        /// </summary>
        public string LastRunDurationFriendly
        {
            get
            {
                if (!LastRunDuration.HasValue)
                {
                    return string.Empty;
                }

                return string.Format("Last run: {0}", LastRunDuration.Value.Humanize(1, false, CultureInfo.InvariantCulture, TimeUnit.Week, TimeUnit.Millisecond, ", "));
            }
        }

        public TimeSpan? LastRunDuration
        {
            get { return _lastRunDuration; }
            private set
            {
                // Set returns true only when the value actually changed, so the friendly text is
                // re-notified only then.
                if (Set(() => LastRunDuration, ref _lastRunDuration, value))
                {
                    RaisePropertyChanged(() => LastRunDurationFriendly);
                }
            }
        }

        /// <summary>
        /// Takes the newest EndTime among workbooks that have a LastLog, by sorting descending and
        /// taking the first.
        /// </summary>
        public DateTime? LastUpdated
        {
            get
            {
                var endTimes = Workbooks
                .Select(wb => wb.LastLog)
                .Where(log => log != null)
                .Select(log => log.EndTime);

                return endTimes
                .OrderByDescending(date => date)
                .FirstOrDefault(date => true);
            }
        }

        /// <summary>
        /// Adds up each workbook's last logged duration. Workbooks without a log are skipped. For
        /// example, 2 s plus 500 ms plus one unlogged workbook gives 2500 ms, so LastRunDuration
        /// becomes 2.5 seconds.
        /// </summary>
        public void UpdateStatus()
        {
            var durations = Workbooks
                            .Select(workbook => workbook.LastLog?.Duration)
                            .Where(item => item.HasValue)
                            .Select(item => item.Value)
                            .ToList();

            // Reset first, so a job with no logged durations ends with a null duration and an
            // empty friendly text.
            LastRunDuration = null;
            if (durations.Any())
            {
                var totalMilliseconds = durations.Sum(d => d.TotalMilliseconds);
                LastRunDuration = TimeSpan.FromMilliseconds(totalMilliseconds);
            }

            if (Scheduler != null)
            {
                var nextFire = Scheduler.GetNextFire(this);
                // Cleared before the lookup, so a job with no upcoming fire shows no next-run time
                // instead of a stale one.
                NextRunTime = null;
                if (nextFire.HasValue)
                {
                    // Converted to local time because NextRunTimeFriendly measures the gap against
                    // DateTime.Now.
                    NextRunTime = nextFire.Value.ToLocalTime().DateTime;
                }
            }
        }

        /// <summary>
        /// Needs Scheduler set. UpdateStatus afterwards refreshes the next-run time after the
        /// scheduler call.
        /// </summary>
        public void Resume()
        {
            Scheduler.ResumeJob(this);
            UpdateStatus();
        }

        public void Pause()
        {
            Scheduler.PauseJob(this);
            UpdateStatus();
        }

        /// <summary>
        /// The setter returns early when nothing changes, so the scheduler is not paused or resumed
        /// twice. The model flag is written and notified before Pause or Resume calls the
        /// scheduler.
        /// </summary>
        public bool IsPaused
        {
            get { return Job.IsPaused; }
            set
            {
                if (Job.IsPaused == value)
                {
                    return;
                }

                Job.IsPaused = value;
                RaisePropertyChanged(() => IsPaused);
                if (IsPaused)
                {
                    Pause();
                }
                else
                {
                    Resume();
                }
            }
        }

        /// <summary>
        /// True only while a token source exists and cancellation has been requested on it. With no
        /// source, no refresh is being cancelled.
        /// </summary>
        public bool IsCancellingRefresh()
        {
            if (CancellationTokenSource == null)
            {
                return false;
            }
            return CancellationTokenSource.Token.IsCancellationRequested;
        }

        /// <summary>
        /// Tri-state for a checkbox: true when every selected workbook is paused, false when none
        /// is, null when mixed. An empty selection gives true, because 0 paused equals a count of 0
        /// and that check comes first.
        /// </summary>
        public bool? IsSelectedWorkbooksPaused
        {
            get
            {
                var pausedCount = SelectedWorkbooks.Count(wb => wb.IsPaused);
                if (pausedCount == SelectedWorkbooks.Count)
                {
                    return true;
                }
                if (pausedCount == 0)
                {
                    return false;
                }

                return null;
            }
            // The incoming value is ignored; the state toggles instead. true becomes false, false
            // becomes true, and mixed (null) becomes true. For example, 2 of 3 paused leads to all
            // 3 paused.
            set
            {
                var previousValue = IsSelectedWorkbooksPaused;
                var newValue = previousValue.HasValue ? !previousValue.Value : true;

                foreach (var workbook in SelectedWorkbooks)
                {
                    workbook.IsPaused = newValue;
                }

                RaisePropertyChanged(() => IsSelectedWorkbooksPaused);
            }
        }

        /// <summary>
        /// Every assignment also sets ScrollToWorkbook, even when the running workbook is
        /// unchanged, so the list follows the workbook being refreshed.
        /// </summary>
        public WorkbookViewModel RunningWorkbook
        {
            get { return _runningWorkbook; }
            set
            {
                Set(() => RunningWorkbook, ref _runningWorkbook, value);
                ScrollToWorkbook = RunningWorkbook;
            }
        }

        public WorkbookViewModel ScrollToWorkbook
        {
            get { return _scrollToWorkbook; }
            set { Set(() => ScrollToWorkbook, ref _scrollToWorkbook, value); }
        }

        /// <summary>
        /// Read by IsCancellingRefresh, and through it by EditJobCommand's can-execute.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; set; }
        public List<WorkbookViewModel> WorkbooksBeingRefreshed { get; set; }

        /// <summary>
        /// Editing is blocked while a cancellation request is pending.
        /// </summary>
        private bool CanEditJob()
        {
            return !IsCancellingRefresh();
        }

        internal ObservableCollection<WorkbookViewModel> InternalWorkbooks { get; set; }
        public ReadOnlyObservableCollection<WorkbookViewModel> Workbooks { get; set; }

        /// <summary>
        /// Applies the same source-file check as Load. Each Add already fires the collection
        /// handler; the final SyncWorkbookList leaves Job.Workbooks matching even when no file
        /// qualified.
        /// </summary>
        public void AddWorkbooks(IList<WorkbookViewModel> workbooks)
        {
            foreach (var workbook in workbooks)
            {
                if (workbook.WorkbookEntry.IsSourceFileExists())
                {
                    InternalWorkbooks.Add(workbook);
                }
            }
            SyncWorkbookList();
        }

        /// <summary>
        /// Builds a new list of entries in on-screen order and replaces the model's list, so
        /// removals and reordering carry through. Needs Job set.
        /// </summary>
        internal void SyncWorkbookList()
        {
            Job.Workbooks = InternalWorkbooks.Select(wb => wb.WorkbookEntry).ToList();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Clearing the scheduler skips UpdateStatus, because the setter runs it only for a
        /// non-null value.
        /// </summary>
        public void OnRemovedFromScheduler()
        {
            Scheduler = null;
        }

        public void OnAddedToScheduler(AtlasScheduler scheduler)
        {
            Scheduler = scheduler;
        }

        public string StatusText
        {
            get { return _statusText; }
            set { Set(() => StatusText, ref _statusText, value); }
        }

        public string InnerStatusText
        {
            get { return _innerStatusText; }
            set { Set(() => InnerStatusText, ref _innerStatusText, value); }
        }

        /// <summary>
        /// On an actual change, the view service re-evaluates command can-execute states. This is
        /// how AddFilesCommand turns off while the job runs.
        /// </summary>
        public bool IsJobRunning
        {
            get { return _isJobRunning; }
            set
            {
                if (Set(() => IsJobRunning, ref _isJobRunning, value))
                {
                    ViewService.RevalidateCommandCanExecutes();
                }
            }
        }

        public IViewService ViewService { get; }

        public bool IsRenameMode
        {
            get { return _isRenameMode; }
            set { Set(() => IsRenameMode, ref _isRenameMode, value); }
        }

        /// <summary>
        /// On a change, the model's profile is replaced, and choosing null clears it. Error and
        /// HasError derive only from Profile, so they are re-notified here.
        /// </summary>
        public RunProfileViewModel Profile
        {
            get { return _profile; }
            set
            {
                if (Set(() => Profile, ref _profile, value))
                {
                    if (Job != null)
                    {
                        Job.Profile = value?.Profile;
                    }
                    RaisePropertyChanged(() => Error);
                    RaisePropertyChanged(() => HasError);
                }
            }
        }

        public bool HasError
        {
            get { return !string.IsNullOrEmpty(Error); }
        }

        /// <summary>
        /// Validation message: null when a profile is chosen, otherwise the text below.
        /// </summary>
        public string Error
        {
            get { return Profile != null ? null : "Job must have a profile"; }
        }

        /// <summary>
        /// The friendly text is raised even when the value is unchanged, so each UpdateStatus
        /// refreshes the relative wording as time passes.
        /// </summary>
        public DateTime? NextRunTime
        {
            get { return _nextRunTime; }
            set
            {
                Set(() => NextRunTime, ref _nextRunTime, value);
                RaisePropertyChanged(() => NextRunTimeFriendly);
            }
        }

        /// <summary>
        /// Precision 1 keeps only the largest unit between weeks and seconds. For example, a gap of
        /// 3 hours 20 minutes is shown in hours.
        /// </summary>
        public string NextRunTimeFriendly
        {
            get
            {
                if (!NextRunTime.HasValue)
                {
                    return string.Empty;
                }

                return (DateTime.Now - NextRunTime.Value).Humanize(1, CultureInfo.InvariantCulture, TimeUnit.Week, TimeUnit.Second, ", ");
            }
        }

        /// <summary>
        /// Builds new commands from the scheduler's current profiles on every read, each one
        /// calling OnChangeJobProfile. The list is empty without a scheduler or profiles.
        /// </summary>
        public List<ProfileSelectionCommand> ProfilesCollection
        {
            get
            {
                if (Scheduler != null && Scheduler.Profiles != null)
                {
                    return Scheduler.Profiles.Select(profile => new ProfileSelectionCommand(profile, OnChangeJobProfile)).ToList();
                }
                return new List<ProfileSelectionCommand>();
            }
        }

        /// <summary>
        /// A null profile is ignored. Otherwise the popup closes, the profile is applied and
        /// settings are saved. Needs Scheduler, which holds when the call comes from
        /// ProfilesCollection, since that list is empty without one.
        /// </summary>
        private void OnChangeJobProfile(RunProfileViewModel profile)
        {
            if (profile == null)
            {
                return;
            }
            IsShowProfilesListPopup = false;
            Profile = profile;
            Scheduler.SaveSettings();
        }

        public RelayCommand ShowProfilesPopupCommand
        {
            // A new command instance is created on each read.
            get { return new RelayCommand(() => { IsShowProfilesListPopup = true; }); }
        }

        /// <summary>
        /// Only opening the popup re-notifies ProfilesCollection, so the list is rebuilt from the
        /// scheduler's current profiles each time it is shown.
        /// </summary>
        public bool IsShowProfilesListPopup
        {
            get { return _isShowProfilesListPopup; }
            set
            {
                if (Set(() => IsShowProfilesListPopup, ref _isShowProfilesListPopup, value) && value)
                {
                    RaisePropertyChanged(() => ProfilesCollection);
                }
            }
        }

        /// <summary>
        /// Outside design mode this constructor throws. It creates no actions, handlers or lock
        /// registration, and Job stays null, so Title falls back to _title.
        /// </summary>
        private RefreshJobViewModel()
        {
            if (!IsInDesignMode)
            {
                throw new Exception("Constructor is only for design mode");
            }

            InternalWorkbooks = new ObservableCollection2<WorkbookViewModel>();
            Workbooks = new ReadOnlyObservableCollection<WorkbookViewModel>(InternalWorkbooks);
        }

        public static SampleBuilder Sample => new SampleBuilder();

        /// <summary>
        /// The indexer turns a code into a sample job. "empty" gives a job without workbooks; any
        /// other code becomes the title, and four sample workbooks are added.
        /// </summary>
        public class SampleBuilder
        {
            public RefreshJobViewModel Empty => this["empty"];
            public RefreshJobViewModel Workbooks => this["Scheduled workbooks"];

            public RefreshJobViewModel this[string code]
            {
                get
                {
                    try
                    {
                        var scheduler = AtlasScheduler.CreateSample(false);
                        var job = new RefreshJobViewModel();
                        if (code != "empty")
                        {
                            job.Title = code;
                            job.InternalWorkbooks.AddRange(new[]
                                                           {
                                                               new WorkbookViewModel(scheduler, job, new WorkbookEntry("Atlas workbook 1.xlsx")),
                                                               new WorkbookViewModel(scheduler, job, new WorkbookEntry("Atlas workbook 2.xlsx")),
                                                               new WorkbookViewModel(scheduler, job, new WorkbookEntry("Atlas workbook 3.xlsx")),
                                                               new WorkbookViewModel(scheduler, job, new WorkbookEntry("Atlas workbook 4.xlsx")),
                                                           });
                        }
                        // Assigned after the workbooks are added, so the setter's UpdateStatus
                        // runs with them in place.
                        job.Scheduler = scheduler;
                        job.Scheduler.StatusText = $"{Constants.APP_TITLE} status";
                        job.StatusText = "Status";
                        job.InnerStatusText = "Inner Status";
                        job.Profile = RunProfileViewModel.Sample;
                        return job;
                    }
                    catch (Exception ex)
                    {
                        // Rethrows with the full exception text, stack included, folded into the
                        // message.
                        throw new Exception(ex.ToString());
                    }
                }
            }
        }


        public CancelJobAction CancelAction { get; }
        public DeleteWorkbooksAction DeleteWorkbooksAction { get; }
        public QuartzActions QuartzActions { get; }
        public RefreshJobAction RefreshAction { get; }
        public DragAction DragDropAction { get; }

        /// <summary>
        /// Enabled only with a scheduler that reports the job as deletable. Failures are shown
        /// through the view service, not thrown.
        /// </summary>
        public RelayCommand DeleteJobCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        Scheduler.DeleteJobWithConfirmation(this);
                    }
                    catch (Exception ex)
                    {
                        ViewService.ShowError("Failed to delete", ex);
                    }
                }, () => Scheduler != null && Scheduler.CanDeleteJob(this));
            }
        }
        /// <summary>
        /// Enabled when at least one selected workbook can clear its history. The loop runs inside
        /// the try, so the first failure stops the remaining workbooks and shows one error.
        /// </summary>
        public RelayCommand ClearSelectedWorkbooksHistoryCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        foreach (var workbook in SelectedWorkbooks)
                        {
                            workbook.ClearHistory();
                        }
                    }
                    catch (Exception ex)
                    {
                        ViewService.ShowError("Failed to clear history", ex);
                    }
                }, () => SelectedWorkbooks.Any() && SelectedWorkbooks.Any(workbook => workbook.CanClearHistory()));
            }
        }
        /// <summary>
        /// A null or empty title disables the command, so a job cannot be renamed to blank.
        /// </summary>
        public RelayCommand<string> RenameTitleCommand
        {
            get
            {
                return new RelayCommand<string>(title => { Title = title; }, title => !string.IsNullOrEmpty(title));
            }
        }
        /// <summary>
        /// Disabled while a refresh cancellation is pending, via CanEditJob.
        /// </summary>
        public RelayCommand EditJobCommand
        {
            get { return new RelayCommand(() => { Scheduler.OnEditJob(this); }, CanEditJob); }
        }
        /// <summary>
        /// Resolves the folder from the custom or profile location. A folder that does not exist is
        /// skipped silently, and only exceptions are reported.
        /// </summary>
        public RelayCommand BrowseOutputFolderCommand
        {
            get {
                return new RelayCommand(() =>
                {
                    try
                    {
                        var folderName = GetOutputFolderName();
                        if (!string.IsNullOrEmpty(folderName))
                        {
                            var folder = new DirectoryInfo(folderName);
                            if (folder.Exists)
                            {
                                Scheduler.ViewService.BrowseFolder(folder.FullName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Scheduler.ViewService.ShowError("Failed to open task output folder", ex);
                    }
                }, () => Scheduler != null && !string.IsNullOrEmpty(GetOutputFolderName()));
            }
        }

        /// <summary>
        /// Returns CustomLocation's folder when the custom flag is set, otherwise the profile's
        /// location folder. It returns null when the chosen location or the profile is null.
        /// </summary>
        private string GetOutputFolderName()
        {
            return (IsCustomOutputLocation ? CustomLocation : Profile?.Location)?.OutputFolderName;
        }

        /// <summary>
        /// The dialog filter limits the choice to .xlsx and .xlsm files. Disabled when the
        /// scheduler is shut down or the job is running.
        /// </summary>
        public RelayCommand AddFilesCommand
        {
            get { return new RelayCommand(() =>
            {
                try
                {
                    var filenames = ViewService.OpenFile("", "Excel workbook|*.xlsx;*.xlsm");
                    Scheduler.AddFilesWithMessage(this, filenames);
                }
                catch (Exception ex)
                {
                    ViewService.ShowError("Failed to add files", ex);
                }
            }, () => Scheduler != null && !Scheduler.IsShutdown && !IsJobRunning); }
        }

        /// <summary>
        /// Exposes the same action object as DeleteWorkbooksAction through its IWorkbookOperations
        /// side.
        /// </summary>
        public IWorkbookOperations DeleteWorkbooks => DeleteWorkbooksAction;

        /// <summary>
        /// Returns a copy, so callers can iterate it while the live collection changes.
        /// </summary>
        List<WorkbookViewModel> IWorkbookViewModelHost.GetWorkbooks()
        {
            return Workbooks.ToList();
        }

        ObservableCollection<WorkbookViewModel> IWorkbookViewModelHost.SelectedWorkbooks => SelectedWorkbooks;

        WorkbookViewModel IWorkbookViewModelHost.ScrollToWorkbook
        {
            get { return ScrollToWorkbook; }
            set { ScrollToWorkbook = value; }
        }

        /// <summary>
        /// Stored on the model. GetOutputFolderName reads it to choose between CustomLocation and
        /// the profile's location.
        /// </summary>
        public bool IsCustomOutputLocation
        {
            get { return Job.IsCustomOutputLocation; }
            set { Job.IsCustomOutputLocation = value; }
        }

        /// <summary>
        /// Load builds this from the model's CustomLocation.
        /// </summary>
        public SaveLocationViewModel CustomLocation { get; set; }
    }
}
