/*
 * Coordinates a desktop scheduler that refreshes workbooks. It owns a Quartz scheduler, a hosted
 * service endpoint, the list of scheduled refresh jobs, the run profiles and the on-demand queue,
 * and exposes them to the views. InitializeAllAsync drives startup in a fixed order: command-line
 * options, saved settings, service host, client connection and license check, post-GUI options,
 * and finally starting Quartz. Job runs flow from ProcessJobWorkbooks or ProcessWorkbookOnDemand
 * into ProcessSingleWorkbook, which fetches a client through GetClient and reports through
 * listeners. The client connection, the license flag and IsShutdown gate much of the work, and
 * Quartz is held in standby while settings load, while the job editor is open or while no client
 * can be obtained.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.CommonClient.Scheduler;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Scheduler.MVM.MVM;
using CyriRen.Atlas6.Scheduler.MVM.MVM.ProfileManager;
using CyriRen.Atlas6.Scheduler.MVM.MVM.SaveLocationEditor;
using CyriRen.Atlas6.Scheduler.MVM.MVM.ScheduleEditor;
using CyriRen.Atlas6.Scheduler.MVM.MVM.ScheduleEditor.Editors;
using CyriRen.Atlas6.Scheduler.MVM.Reporter;
using CyriRen.Atlas6.Scheduler.MVM.Reporter.API;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.Home;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.Listeners;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.OnDemand;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.Overlay;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.QuartzScheduler;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.SideNavigation;
using Quartz;
using Quartz.Impl;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler
{
    /// <summary>
    /// Root view model of the scheduler UI; child view models receive this instance and call back
    /// into it. A second, private constructor builds sample instances without Quartz or a service
    /// host.
    /// </summary>
    public class AtlasScheduler : ViewModelBase
    {
        private bool _IS_DEVELOPER_MODE;
        /// <summary>
        /// Passed to the profile manager dialog when it opens.
        /// </summary>
        public bool IS_DEVELOPER_MODE { get { return _IS_DEVELOPER_MODE; } set { base.Set(() => IS_DEVELOPER_MODE, ref _IS_DEVELOPER_MODE, value); } }

        /// <summary>
        /// Connection factory that GetClient invokes on every call, so each connection attempt
        /// works with whatever instance the callback returns.
        /// </summary>
        private Func<IAtlasClientService> GetClientCallback { get; }

        /// <summary>
        /// Lock registered with WPF in the constructor so that bindings can read ScheduledJobs
        /// while it changes on other threads.
        /// </summary>
        private readonly object ScheduleJobsSyncRoot = new object();

        /// <summary>
        /// Upper bound on how long TryShutdown spins waiting for cancelled jobs to stop before it
        /// refuses to shut down.
        /// </summary>
        const int CANCEL_REFRESH_TIMEOUT_MS = 5000;

        public ObservableCollection<ServiceStatusViewModel> ServiceStatusList { get; } = new ObservableCollection<ServiceStatusViewModel>();


        private string _statusText;
        private ScreenViewModelBase _activeView;
        /// <summary>
        /// Binary semaphore used only with a zero timeout in the ActiveView setter, so a nested
        /// assignment during a selection change is dropped instead of blocking.
        /// </summary>
        private readonly SemaphoreSlim _activeViewSemaphore = new SemaphoreSlim(1, 1);
        private SchedulerDocumentations _documentation;

        public RunProfileCollection Profiles { get; } = new RunProfileCollection();

        /// <summary>
        /// Serialises ProcessJobWorkbooks, so scheduled jobs run their workbooks through that
        /// method one at a time even when several fire together.
        /// </summary>
        private readonly object RunJobSyncLock = new object();
        /// <summary>
        /// Source for navigation, GetRunningJobs, FindJob and the ScheduleJobs list written into
        /// saved settings.
        /// </summary>
        public ObservableCollection<RefreshJobViewModel> ScheduledJobs { get; set; } = new ObservableCollection<RefreshJobViewModel>();

        private bool _IsLicensed;

        /// <summary>
        /// Builds the child view models and status entries and creates the Quartz scheduler, but
        /// starts nothing; InitializeAllAsync must run afterwards to load settings, open the
        /// service and call Start. A null options argument falls back to
        /// CommandLineOptions.Default.
        /// </summary>
        public AtlasScheduler(IViewService viewService, ISchedulerWindow schedulerWindow, Func<IAtlasClientService> getClientCallback, CommandLineOptions options = null)
        {
            ViewService = viewService;
            SchedulerWindow = schedulerWindow;
            GetClientCallback = getClientCallback;
            new AsposeLicense().License();

            IO = new SchedulerIO();
            Options = options ?? CommandLineOptions.Default;
            AppShutdownWaitEvent = new ManualResetEvent(false);

            HomeScreen = new HomeScreenViewModel(this);
            OnDemandWorkbooks = new OnDemandProcessor(this);
            SideBarNavigation = new SideNavigationViewModel(this);
            // The overlay gets the startup connection routine and the license retry as callbacks,
            // so its retry actions rerun the same code paths used at startup.
            Overlay = new OverlayViewModel(InitializeClientOnStartup, RetryCheckLicenseAsync);
            EventListenerManager = new SchedulerEventListenerManager(this);
            // Only the status-update listener is registered here; the state-save listener is added
            // in InitializeAllAsync after settings have been loaded.
            EventListenerManager.AddListener(new SchedulerStatusUpdateListener(this));
            // Registers ScheduleJobsSyncRoot as the lock WPF takes when it enumerates
            // ScheduledJobs, so the collection can be touched off the UI thread.
            BindingOperations.EnableCollectionSynchronization(ScheduledJobs, ScheduleJobsSyncRoot);
            // A retry from the client status reruns InitializeAtlasClient alone, without the IO
            // setup, help text and license check done by InitializeClientOnStartup.
            ClientServiceStatus = new ClientServiceStatusViewModel(ViewService, async () => { await InitializeAtlasClient(); });
            SchedulerServiceStatus = new ServiceStatusViewModel(ViewService)
            {
                Title = $"Starting {Constants.APP_SERVICE}...",
                Status = ServiceStatus.Initializing,
                ErrorRetryAction = async () => { await InitializeSchedulerService(); }
            };
            ServiceStatusList.Add(ClientServiceStatus);
            ServiceStatusList.Add(SchedulerServiceStatus);
            // Quartz is created and given its listener here but not started; Start in
            // InitializeAllAsync, or ResumeScheduler, takes it out of standby.
            InitializeQuartz();
        }

        /// <summary>
        /// Starts Quartz synchronously and notifies listeners; called at the end of
        /// InitializeAllAsync unless shutdown has already happened.
        /// </summary>
        private void Start()
        {
            QuartzScheduler.Start().GetAwaiter().GetResult();
            EventListenerManager.OnStart();
        }

        /// <summary>
        /// Obtains a logged-on client and ties the scheduler state to it: success resumes Quartz
        /// and marks the client status connected, while any failure puts Quartz in standby if it
        /// was running and records the error. Returns null instead of throwing, so every caller
        /// must check the result.
        /// </summary>
        private IAtlasClientService GetClient()
        {
            try
            {
                // The initializing state is set only when the status is not already Ready, so
                // calls made while connected leave Ready in place until OnConnected.
                if (ClientServiceStatus.Status != ServiceStatus.Ready)
                {
                    ClientServiceStatus.OnInitializing();
                }
                IAtlasClientService client = GetClientCallback();
                // A client that exists but is not logged on is handled like a connection failure
                // by throwing into the catch below.
                if (!client.IsLoggedOn())
                {
                    throw new Exception("Client is not logged on.");
                }
                ResumeScheduler();
                ClientServiceStatus.OnConnected();
                return client;
            }
            catch (Exception ex)
            {
                if (!IsSchedulerPaused)
                {
                    PauseScheduler();
                }
                ClientServiceStatus.OnError(ex);
                return null;
            }
        }

        public ClientServiceStatusViewModel ClientServiceStatus { get; }

        public ServiceStatusViewModel SchedulerServiceStatus { get; }

        /// <summary>
        /// Runs startup in order. Initialization-mode options run before settings load, so a
        /// shutdown option can set IsShutdown and skip the rest; state saving is hooked only after
        /// LoadSettings; the service host and the client connect next; options that need a
        /// licensed, ready GUI run last.
        /// </summary>
        public async Task InitializeAllAsync()
        {
            try
            {
                Overlay.OnInitializing();
                HomeScreen.Initialize();
                await ExecuteCommandOptions(Options, CommandLineExecutionMode.Initialization);
                if (!IsShutdown)
                {
                    LoadSettings(IO.LoadSchedulerSettings());
                    EventListenerManager.AddListener(new SchedulerStateSaveListener(this));
                    await InitializeSchedulerService();
                    await InitializeClientOnStartup();
                    await ExecuteCommandOptions(Options, CommandLineExecutionMode.AfterGuiInitialized);
                }
                // Options are reset so later readers, such as LoadSettings during a factory reset,
                // do not reapply the startup Hide or Show switches.
                Options = CommandLineOptions.Default;
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write($"Failed to initialize {Constants.APP_TITLE}", ex, EventLogEntryType.Error);
                StatusText = "Error: " + ex.Message;
            }
            // Start runs even after a failed initialization and is skipped only when IsShutdown is
            // set.
            if (!IsShutdown)
            {
                Start();
            }
        }

        /// <summary>
        /// Connects to the client and, on success, prepares IO, builds the help text and evaluates
        /// the license; on failure the overlay shows the connection error. Used at startup and as
        /// the overlay's retry action.
        /// </summary>
        private async Task InitializeClientOnStartup()
        {
            IAtlasClientService client = await InitializeAtlasClient();
            if (client != null)
            {
                IO.Initialize(client);
                InitializeHelpText();
                CheckLicense(client);
            }
            else
            {
                Overlay.OnClientConnectionError();
            }
        }

        /// <summary>
        /// GetClient blocks on connection work, so it runs on the thread pool; command enabled
        /// states are re-queried afterwards because the client status may have changed.
        /// </summary>
        private async Task<IAtlasClientService> InitializeAtlasClient()
        {
            IAtlasClientService client = await Task.Run(() => GetClient());
            ViewService.RevalidateCommandCanExecutes();
            return client;
        }

        private ServiceHost SchedulerServiceHost { get; set; }
        /// <summary>
        /// Set by TryShutdown; the service monitor task waits on it before closing the host.
        /// </summary>
        public ManualResetEvent AppShutdownWaitEvent { get; }

        /// <summary>
        /// Creates and opens the service host on a worker thread, reporting progress and errors
        /// through the listener manager. The monitor task starts only when Open succeeded, so a
        /// failed start leaves no waiter behind; the retry action on SchedulerServiceStatus calls
        /// this method again.
        /// </summary>
        private async Task InitializeSchedulerService()
        {
            bool isServiceStarted = false;
            await Task.Run(() =>
            {
                try
                {
                    EventListenerManager.OnStartingService();
                    SchedulerServiceHost = SchedulerService.CreateHost(this);
                    SchedulerServiceHost.Open();
                    EventListenerManager.OnServiceStarted();
                    isServiceStarted = true;
                }
                catch (Exception ex)
                {
                    EventListenerManager.OnStartServiceException(ex);
                }
            });
            if (isServiceStarted)
            {
                StartSchedulerServiceMonitorTask();
            }
        }

        /// <summary>
        /// Parks a pool thread on AppShutdownWaitEvent until TryShutdown sets it, then closes the
        /// host. The finally block closes the host even if the wait itself throws.
        /// </summary>
        private void StartSchedulerServiceMonitorTask()
        {
            Task.Run(() =>
            {
                try
                {
                    AppShutdownWaitEvent.WaitOne();
                }
                finally
                {
                    if (SchedulerServiceHost != null)
                    {
                        SchedulerServiceHost.Close();
                    }
                    Console.WriteLine($"{Constants.APP_SERVICE} thread exited");
                }
            });
        }

        private CommandLineOptions Options { get; set; }
        private SchedulerIO IO { get; }
        private SchedulerEventListenerManager EventListenerManager { get; }
        private SchedulerSettings Settings { get; set; }

        /// <summary>
        /// Applies a settings snapshot to the whole scheduler. Command-line Hide or Show override
        /// the saved window state first, with Show also clearing the stored window state. Quartz is
        /// put in standby while profiles and jobs are rebuilt and is resumed afterwards only if it
        /// was running before, so no trigger fires against a half-loaded job list.
        /// </summary>
        private void LoadSettings(SchedulerSettings settings)
        {
            WindowSettings windowSettings = settings.Window;
            if (Options.Hide)
            {
                windowSettings.IsHidden = true;
            }
            else if (Options.Show)
            {
                windowSettings.IsHidden = false;
                windowSettings.WindowState = null;
            }

            ViewService.SetWindowsSettings(windowSettings, SchedulerWindow);

            OnDemandWorkbooks.LoadSettings(settings);
            HomeScreen.IsShowHelp = settings.IsShowHomeScreenHelp;
            bool isPaused = IsSchedulerPaused;
            if (!isPaused)
            {
                PauseScheduler();
            }

            // Profiles are rebuilt before jobs because each job is bound to a profile looked up by
            // id.
            Profiles.Clear();
            foreach (RunProfile profile in settings.Profiles)
            {
                Profiles.Add(RunProfileViewModel.Load(profile));
            }

            // Existing jobs are removed first. Since Quartz is already in standby here,
            // DeleteJobWithConfirmation neither pauses nor resumes it, but it still prompts for
            // jobs that hold workbooks and deletes nothing while any job is running.
            DeleteAllJobsWithConfirmation();

            List<RefreshJobViewModel> jobs = new List<RefreshJobViewModel>();
            foreach (RefreshJob job in settings.ScheduleJobs)
            {
                RunProfileViewModel profile = Profiles.FindById(job.Profile?.Id);
                RefreshJobViewModel jobViewModel = RefreshJobViewModel.Load(this, job, profile);
                jobs.Add(jobViewModel);
            }
            // ScheduleJobs adds each job to ScheduledJobs and registers it with Quartz; a job that
            // fails is kept but marked paused, and all failures are reported in one message.
            ScheduleJobs(jobs);

            ScreenViewModelBase initialView = null;
            if (!string.IsNullOrEmpty(settings.ActiveViewId))
            {
                // The saved view id is matched case-insensitively against the home screen, the
                // on-demand screen and every scheduled job; an empty id or no match falls back to
                // HomeScreen.
                initialView = GetAllNavigationItems()
                    .FirstOrDefault(item => string.Equals(settings.ActiveViewId, item.Id, StringComparison.InvariantCultureIgnoreCase));
            }
            initialView = initialView ?? HomeScreen;
            ActiveView = initialView;

            if (!isPaused)
            {
                ResumeScheduler();
            }
            
            // Settings is assigned only after everything has been applied, so an exception above
            // leaves the previous value in place.
            Settings = settings;
        }

        /// <summary>
        /// Writes the current state through IO; also handed to the profile manager and called from
        /// ClearWorkbookHistory, Shutdown and ResetFactorySettings.
        /// </summary>
        public void SaveSettings()
        {
            SchedulerSettings settings = GetSettings();
            IO.SaveSchedulerSettings(settings);
        }

        /// <summary>
        /// Builds a fresh settings object from live state. ActiveViewId falls back from the active
        /// view to the first scheduled job and then to HomeScreen, so the saved id always names a
        /// view.
        /// </summary>
        private SchedulerSettings GetSettings()
        {
            var settings = new SchedulerSettings
            {
                IsShowHomeScreenHelp = HomeScreen.IsShowHelp,
            };
            OnDemandWorkbooks.SaveSettings(settings);
            settings.ScheduleJobs = ScheduledJobs.Select(job => job.Job).ToList();
            settings.ActiveViewId = (ActiveView ?? ScheduledJobs.Cast<ScreenViewModelBase>().FirstOrDefault() ?? (ScreenViewModelBase)HomeScreen).Id;
            settings.Window = ViewService.GetWindowsSettings(SchedulerWindow);
            settings.Profiles = Profiles.Select(profile => profile.Profile).ToList();
            return settings;
        }

        public bool IsSchedulerPaused => QuartzScheduler.InStandbyMode;

        /// <summary>
        /// Returns whether shutdown may proceed. If jobs are running the user must confirm; each
        /// one is cancelled and the method spins for up to CANCEL_REFRESH_TIMEOUT_MS for all of
        /// them to clear IsJobRunning, refusing shutdown on timeout. The Quartz shutdown, listener
        /// notice, IsShutdown flag and shutdown event run at most once, guarded by IsShutdown.
        /// </summary>
        private bool TryShutdown()
        {
            // The running jobs are copied up front so the spin below checks exactly the jobs that
            // were cancelled.
            List<RefreshJobViewModel> runningJobs = GetRunningJobs().ToList();
            bool okToShutdown = true;
            if (runningJobs.Any())
            {
                okToShutdown = ViewService.ShowMessageBox("Refreshing in progress. Stop refresh and shutdown?", "Cancel refresh?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
                if (okToShutdown)
                {
                    foreach (var job in runningJobs)
                    {
                        job.CancelAction.Execute();
                    }

                    // For example, with two cancelled jobs where one stops after 2 seconds and the
                    // other is still running at 5 seconds, SpinUntil returns false, the timeout
                    // message appears and the application stays up.
                    if (!SpinWait.SpinUntil(() => runningJobs.All(job => !job.IsJobRunning), CANCEL_REFRESH_TIMEOUT_MS))
                    {
                        okToShutdown = false;
                        ViewService.ShowMessageBox("Failed to stop refreshing.", "Timed out", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
            }
            if (okToShutdown)
            {
                if (!IsShutdown)
                {
                    QuartzScheduler.Shutdown().GetAwaiter().GetResult();
                    EventListenerManager.OnShutdown();
                    IsShutdown = true;
                    // Setting the event lets the service monitor task close the service host.
                    AppShutdownWaitEvent.Set();
                }
            }
            return okToShutdown;
        }

        /// <summary>
        /// Runs a command line received after startup with both execution modes in one pass;
        /// Options holds the given value only while the options execute.
        /// </summary>
        public async Task LoadCommandOptions(CommandLineOptions option)
        {
            Options = option;
            await ExecuteCommandOptions(option, CommandLineExecutionMode.Initialization | CommandLineExecutionMode.AfterGuiInitialized);
            Options = CommandLineOptions.Default;
        }

        /// <summary>
        /// The mode flags select which part runs. Initialization handles bundling, toasts and
        /// window shutdown, hide or show, with ShutDown taking precedence over Hide and Hide over
        /// Show. AfterGuiInitialized handles queued files and forced refreshes only when no
        /// shutdown was requested and the scheduler is licensed; otherwise it shows an unlicensed
        /// toast.
        /// </summary>
        private async Task ExecuteCommandOptions(CommandLineOptions option, CommandLineExecutionMode mode)
        {
            if (mode.HasFlag(CommandLineExecutionMode.Initialization))
            {
                if (option.Bundle)
                {
                    ViewService.Bundle();
                }
                if (option.ShowToast != null)
                {
                    ViewService.ShowToast(option.ShowToast, false, () => { });
                }
                if (option.ShutDown)
                {
                    Shutdown();
                }
                else if (option.Hide)
                {
                    ViewService.HideWindow();
                }
                else if (option.Show)
                {
                    ViewService.ActivateWindow();
                }
            }
            if (mode.HasFlag(CommandLineExecutionMode.AfterGuiInitialized))
            {
                if (!option.ShutDown)
                {
                    if (IsLicensed)
                    {
                        if (option.RunFilesImmediately != null)
                        {
                            // Runs on a worker thread because the file list is checked with
                            // File.Exists; duplicates, empty names and missing files are dropped
                            // before queuing under the named profile.
                            await Task.Run(() =>
                            {
                                List <string> filesToQueue = option.RunFilesImmediately.Files
                                    .Distinct()
                                    .Where(file => !string.IsNullOrEmpty(file) && File.Exists(file))
                                    .ToList();
                                AddWorkbooksToQueue(filesToQueue, option.RunFilesImmediately.ProfileName);
                            });
                        }
                        if (option.AddToFilesToQueue.Any())
                        {
                            await Task.Run(() =>
                            {
                                foreach (var queue in option.AddToFilesToQueue)
                                {
                                    List<string> filesToQueue = queue.Files
                                        .Distinct()
                                        .Where(file => !string.IsNullOrEmpty(file) && File.Exists(file))
                                        .ToList();
                                    // Job names are matched case-insensitively by FindJob; an
                                    // unknown name is ignored, and a running job gets its view
                                    // activated but receives no new files.
                                    RefreshJobViewModel job = FindJob(queue.JobName);
                                    if (job != null)
                                    {
                                        ActiveView = job;
                                        if (!job.IsJobRunning)
                                        {
                                            AddFiles(job, filesToQueue);
                                        }
                                    }
                                }
                            });
                        }
                        // Forced refreshes run one after another, each awaited before the next job
                        // is looked up, and only when the job's refresh command can execute.
                        if (option.ForceRefreshQueueNames.Any())
                        {
                            foreach (var jobName in option.ForceRefreshQueueNames)
                            {
                                RefreshJobViewModel job = FindJob(jobName);
                                if (job != null)
                                {
                                    ActiveView = job;
                                    if (job.RefreshAction.CanExecute())
                                    {
                                        await job.RefreshAction.ExecuteAllAsync();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        ViewService.ShowToast($"{Constants.APP_TITLE} is unlicensed", true, () =>
                        {
                            ViewService.ActivateWindow();
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Settings are saved before shutdown is attempted, so they are written even when the user
        /// declines to cancel running refreshes. Any exception is shown instead of propagated.
        /// </summary>
        public void Shutdown()
        {
            try
            {
                HomeScreen.Cleanup();
                SaveSettings();
                if (TryShutdown())
                {
                    ViewService.Shutdown();
                }
            }
            catch (Exception ex)
            {
                ViewService.ShowError("Unexpected error when shutting down", ex);
            }
        }

        public bool IsShutdown { get; set; }

        public bool GetIsShutdown()
        {
            return IsShutdown;
        }

        public ServiceStatus ClientStatus => ClientServiceStatus.Status;

        public OnDemandProcessor OnDemandWorkbooks { get; }

        public HomeScreenViewModel HomeScreen { get; }

        public OverlayViewModel Overlay { get; }
        public SideNavigationViewModel SideBarNavigation { get; }

        public string StatusText
        {
            get { return _statusText; }
            set { base.Set(() => StatusText, ref _statusText, value); }
        }

        /// <summary>
        /// Candidates for restoring the active view: the home and on-demand screens first, then the
        /// scheduled jobs in collection order.
        /// </summary>
        private IEnumerable<ScreenViewModelBase> GetAllNavigationItems()
        {
            return new ScreenViewModelBase[] { HomeScreen, OnDemandWorkbooks }
                .Concat(ScheduledJobs);
        }

        public ScreenViewModelBase ActiveView
        {
            get
            {
                return _activeView;
            }
            // Only one assignment changes the selection at a time; an assignment arriving while
            // another is in progress skips the selection change but still raises PropertyChanged
            // and refreshes the side navigation. Inside the lock the previous view is deselected,
            // and only a non-null value replaces the stored view and is marked selected.
            set
            {
                if (_activeViewSemaphore.Wait(0))
                {
                    if (_activeView != null)
                    {
                        _activeView.IsSelected = false;
                    }
                    var newView = value;
                    if (newView != null)
                    {
                        _activeView = newView;
                        newView.IsSelected = true;
                    }
                    _activeViewSemaphore.Release();
                }
                RaisePropertyChanged(() => ActiveView);
                SideBarNavigation.InvalidateBinding();
            }
        }

        private ISchedulerWindow SchedulerWindow { get; }

        public IViewService ViewService { get; }

        /// <summary>
        /// A new command object is built on every read, and it is disabled after shutdown. New
        /// schedules start from the first profile, so an empty Profiles makes First throw, which
        /// the catch shows as an error; the wizard editor is used for the new job.
        /// </summary>
        public RelayCommand CreateNewScheduleCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        RefreshJob job = new RefreshJob(Profiles.First().Profile);
                        RunProfileViewModel profile = Profiles.FindById(job.Profile.Id);
                        RefreshJobViewModel jobModel = RefreshJobViewModel.Load(this, job, profile);
                        InternalEditJob(jobModel, true, null);
                    }
                    catch (Exception ex)
                    {
                        ViewService.ShowError("Failed to create new scheduling group", ex);
                    }
                }, () => !IsShutdown);
            }
        }

        public RelayCommand ShutdownCommand
        {
            get
            {
                return new RelayCommand(Shutdown);
            }
        }

        /// <summary>
        /// Asks for confirmation, then clears jobs, history and the on-demand queue, deletes the IO
        /// directories and the settings file, reloads settings from IO and saves them. Returns true
        /// only when the user confirmed and every step succeeded; an exception is shown and yields
        /// false.
        /// </summary>
        public bool ResetFactorySettings()
        {
            try
            {
                bool resetConfirmed = ViewService.ShowMessageBox("You are about to reset all settings to factory settings.\r\n" +
                    "This operation cannot be undone. \r\n\r\n" +
                    "Are you sure you wish to continue?", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
                if (resetConfirmed)
                {
                    ScheduledJobs.Clear();
                    HomeScreen.Clear();
                    OnDemandWorkbooks.Clear();
                    IO.DeleteDirectories();
                    // The settings file is removed before reloading so that LoadSchedulerSettings
                    // finds no saved file to read.
                    File.Delete(IO.SchedulerSettingsFile);
                    LoadSettings(IO.LoadSchedulerSettings());
                    SaveSettings();
                    ViewService.ShowInfoMessage("Successfully reset to factory settings");
                }
                else
                {
                    ViewService.ShowInfoMessage("Reset factory settings cancelled");
                }
                return resetConfirmed;
            }
            catch (Exception ex)
            {
                ViewService.ShowError("Failed to reset to factory settings: " + ex.Message, ex);
            }
            return false;
        }

        /// <summary>
        /// Opens the profile manager on the first profile, or with no selection when there are no
        /// profiles.
        /// </summary>
        public RelayCommand ManageProfilesCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        ManageProfiles(Profiles.FirstOrDefault());
                    }
                    catch (Exception ex)
                    {
                        ViewService.ShowError("Unexpected error when managing profiles", ex);
                    }
                });
            }
        }

        /// <summary>
        /// Shows the profile manager as a pane-modal dialog sized 730 by 600 and returns its
        /// selected profile. The dialog receives the shared Profiles collection, a lazy accessor
        /// for ScheduledJobs, and callbacks for factory reset and saving; Cleanup and the returned
        /// value are read after ShowDialog returns.
        /// </summary>
        public RunProfileViewModel ManageProfiles(RunProfileViewModel selectedProfile)
        {
            ShowDialogParameter dialogParameter = ShowDialogParameter.CreatePaneModal(null);
            var dialog = new RunProfileManagerViewModel(
                dialogParameter,
                IO,
                ViewService,
                selectedProfile,
                Profiles,
                () => ScheduledJobs,
                IS_DEVELOPER_MODE,
                Documentation.ProfileSettings,
                ResetFactorySettings,
                new SaveLocationEditorViewModel(this),
                SaveSettings);
            dialogParameter.SetViewModel(dialog).SetSize(730, 600);
            ViewService.ShowDialog(dialogParameter);
            dialog.Cleanup();
            return dialog.SelectedProfile;
        }

        /// <summary>
        /// Runs the action only when licensed and silently does nothing otherwise; each
        /// workbook-processing method below goes through it.
        /// </summary>
        private void ExecuteLicensedOnly(Action action)
        {
            if (IsLicensed)
            {
                action();
            }
        }

        /// <summary>
        /// Runs one job's workbooks under RunJobSyncLock when licensed, not shut down and given at
        /// least one workbook. Listeners see the begin, any exception and the end; the history
        /// entry with the workbook count is added in finally, so a failed run is still recorded.
        /// </summary>
        public void ProcessJobWorkbooks(RefreshJobViewModel job, IList<WorkbookViewModel> workbooks)
        {
            ExecuteLicensedOnly(() =>
            {
                if (!IsShutdown)
                {
                    if (workbooks.Count > 0)
                    {
                        lock (RunJobSyncLock)
                        {
                            EventListenerManager.OnJobRunBegin(job);
                            try
                            {
                                InnerProcessJobWorkbooks(job, workbooks);
                            }
                            catch (Exception ex)
                            {
                                EventListenerManager.OnJobRunException(job, ex);
                            }
                            finally
                            {
                                EventListenerManager.OnJobRunEnd(job);
                                HomeScreen.AddHistory(new JobHistoryItemViewModel(job, workbooks.Count));
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Moves the blocking run, including any wait on RunJobSyncLock, onto the thread pool and
        /// shows errors instead of throwing them to the caller.
        /// </summary>
        public async Task OnProcessWorkbooksAsync(RefreshJobViewModel job, IList<WorkbookViewModel> workbooks)
        {
            if (!IsShutdown)
            {
                await Task.Run(() =>
                {
                    try
                    {
                        ProcessJobWorkbooks(job, workbooks);
                    }
                    catch (Exception ex)
                    {
                        ViewService.ShowError("Failed to refresh workbooks", ex);
                    }
                });
            }
        }

        /// <summary>
        /// Refreshes one workbook, but only while the client status is Ready. A client is requested
        /// for each run; if none is available, a log entry carrying the error is written to the
        /// workbook instead. Output names come from SchedulerIO.GenerateOutputFileName using the
        /// given save location, and the workbook status is updated in both cases.
        /// </summary>
        private void ProcessSingleWorkbook(WorkbookViewModel workbook, CancellationToken cancelToken, SaveLocation location, RunProfile profile, IWorkbookViewModelHost host)
        {
            ExecuteLicensedOnly(() =>
            {
                if (ClientStatus == ServiceStatus.Ready)
                {
                    WorkbookEntry workbookEntry = workbook.WorkbookEntry;
                    IAtlasClientService client = GetClient();
                    if (client != null)
                    {
                        // RunWorkbook is disposed after the run; its listener forwards progress to
                        // the host, which is the job or the on-demand processor.
                        using (RunWorkbook run = new RunWorkbook(client, workbookEntry, IO.CreateTempFile))
                        {
                            run.ListenerManager.AddListener(new RefreshJobRunWorkookListener(host));
                            run.Run(profile, cancelToken, (inProfile, fileName) => SchedulerIO.GenerateOutputFileName(fileName, location.OutputFileName, location.OutputFolderName), null);
                        }
                    }
                    else
                    {
                        WorkbookLog log = WorkbookLog.Create(workbookEntry);
                        log.StartStop();
                        log.AddException(new Exception("Atlas Client not available"));
                        workbookEntry.Logs.Add(log);
                    }
                    workbook.UpdateStatus();
                }
            });
        }

        /// <summary>
        /// Marks the job running with a new cancellation source, walks a snapshot of the workbooks
        /// and refreshes each one that is not paused. Cancellation is checked before each workbook
        /// and the token is also passed into each run. The finally block clears the running state
        /// that TryShutdown waits for and resets the taskbar.
        /// </summary>
        private void InnerProcessJobWorkbooks(RefreshJobViewModel job, IList<WorkbookViewModel> workbooks)
        {
            ExecuteLicensedOnly(() =>
            {
                job.IsJobRunning = true;
                job.CancellationTokenSource = new CancellationTokenSource();
                try
                {
                    ViewService.TaskBarInfo.SetState(TaskBarState.Indeterminate);
                    var cancelToken = job.CancellationTokenSource.Token;
                    // Copying the list keeps the loop stable if the job's workbook collection
                    // changes during the run.
                    job.WorkbooksBeingRefreshed = workbooks.ToList();
                    foreach (var workbook in job.WorkbooksBeingRefreshed)
                    {
                        job.RunningWorkbook = workbook;
                        if (cancelToken.IsCancellationRequested)
                        {
                            return;
                        }
                        if (!workbook.IsPaused)
                        {
                            // A custom output location on the job takes precedence over the
                            // location of the job's profile.
                            SaveLocation saveLocation = job.IsCustomOutputLocation
                                ? job.Job.CustomLocation
                                : job.Job.Profile.Location;
                            ProcessSingleWorkbook(workbook, cancelToken, saveLocation, job.Job.Profile, job);
                        }
                    }
                }
                finally
                {
                    job.RunningWorkbook = null;
                    job.IsJobRunning = false;
                    job.CancellationTokenSource = null;
                    job.UpdateStatus();
                    ViewService.TaskBarInfo.SetState(TaskBarState.Normal).SetProgress(1);
                    // The taskbar shows completed progress for MISFIRE_THRESHOLD_MS, 1000 ms,
                    // before a continuation clears its state.
                    Task.Delay(MISFIRE_THRESHOLD_MS).ContinueWith(t => ViewService.TaskBarInfo.SetState(TaskBarState.None));
                }
            });
        }


        /// <summary>
        /// On-demand runs use the profile stored on the workbook entry together with that profile's
        /// location, report progress to the on-demand processor and add a history item after the
        /// run.
        /// </summary>
        public void ProcessWorkbookOnDemand(OnDemandProcessor onDemand, WorkbookViewModel workbook, CancellationToken cancelToken)
        {
            ExecuteLicensedOnly(() =>
            {
                var profile = workbook.WorkbookEntry.Profile;
                ProcessSingleWorkbook(workbook, cancelToken, profile.Location, profile, onDemand);
                HomeScreen.AddHistory(new WorkbookHistoryItemViewModel(workbook));
            });
        }

        /// <summary>
        /// Clears the workbook's logs, refreshes its status and saves the settings straight away.
        /// </summary>
        public void ClearWorkbookHistory(WorkbookViewModel workbookViewModel)
        {
            workbookViewModel.WorkbookEntry.Logs.Clear();
            workbookViewModel.UpdateStatus();
            SaveSettings();
        }

        /// <summary>
        /// History can be cleared only when at least one log exists.
        /// </summary>
        public bool CanClearHistory(WorkbookViewModel workbookViewModel)
        {
            return workbookViewModel.WorkbookEntry.Logs.Any();
        }

        /// <summary>
        /// Wraps one documentation feature as help; when IO returns no documentation, the shared
        /// empty help is used.
        /// </summary>
        private HelpViewModel GetFeatureHelp(string featureCode)
        {
            Documentation documentation = IO.GetDocumentation();
            return documentation == null
                ? HelpViewModel.Empty
                : new HelpViewModel(new AtlasSchedulerHelpCallback(this), documentation.GetFeature(featureCode));
        }

        /// <summary>
        /// Builds help for each scheduler area after IO.Initialize(client) and publishes it through
        /// a single property change.
        /// </summary>
        private void InitializeHelpText()
        {
            var documentation = new SchedulerDocumentations()
            {
                Dashboard = GetFeatureHelp(HelpFeatureCodes.Scheduler.Dashboard),
                OnDemand = GetFeatureHelp(HelpFeatureCodes.Scheduler.OnDemand),
                RefreshJob = GetFeatureHelp(HelpFeatureCodes.Scheduler.WorkbookList),
                JobTriggerSettings = GetFeatureHelp(HelpFeatureCodes.Scheduler.JobTriggerSettings),
                ProfileSelectionSettings = GetFeatureHelp(HelpFeatureCodes.Scheduler.ProfileSelectionSettings),
                ProfileSettings = GetFeatureHelp(HelpFeatureCodes.Scheduler.ProfileSettings),
                WorkbookHistory = GetFeatureHelp(HelpFeatureCodes.Scheduler.WorkbookHistory),
                JobSummarySettings = GetFeatureHelp(HelpFeatureCodes.Scheduler.JobSummarySettings),
            };
            Documentation = documentation;
        }

        public SchedulerDocumentations Documentation { get { return _documentation; } set { base.Set(() => Documentation, ref _documentation, value); } }

        /// <summary>
        /// Enters standby unless already there and does nothing once shut down. Listeners are told
        /// about the pause even when Quartz was already in standby.
        /// </summary>
        private void PauseScheduler()
        {
            if (!IsShutdown)
            {
                if (!QuartzScheduler.InStandbyMode)
                {
                    QuartzScheduler.Standby().GetAwaiter().GetResult();
                }
                EventListenerManager.OnPause();
            }
        }

        /// <summary>
        /// Leaves standby if needed and does nothing once shut down; listeners are told about the
        /// resume even when Quartz was already running.
        /// </summary>
        private void ResumeScheduler()
        {
            if (!IsShutdown)
            {
                if (QuartzScheduler.InStandbyMode)
                {
                    QuartzScheduler.Start().GetAwaiter().GetResult();
                }
                EventListenerManager.OnResume();
            }
        }

        /// <summary>
        /// Resumes one job's Quartz triggers by its job key, separately from the scheduler-wide
        /// standby state.
        /// </summary>
        public void ResumeJob(RefreshJobViewModel job)
        {
            if (!IsShutdown)
            {
                QuartzScheduler.ResumeJob(job.QuartzActions.CreateQuartzJobKey()).GetAwaiter().GetResult();
                EventListenerManager.OnResumeJob(job);
            }
        }

        /// <summary>
        /// Pauses one job's Quartz triggers by its job key, separately from the scheduler-wide
        /// standby state.
        /// </summary>
        public void PauseJob(RefreshJobViewModel job)
        {
            if (!IsShutdown)
            {
                QuartzScheduler.PauseJob(job.QuartzActions.CreateQuartzJobKey()).GetAwaiter().GetResult();
                EventListenerManager.OnPauseJob(job);
            }
        }

        /// <summary>
        /// Deletes a job only when no job is running. If the job holds workbooks the user is asked
        /// first, with Quartz in standby during the prompt; an empty job is deleted without asking.
        /// Deletion unschedules the trigger, drops the job from ScheduledJobs and notifies the job
        /// and the listeners, and Quartz is resumed only when this method paused it.
        /// </summary>
        public void DeleteJobWithConfirmation(RefreshJobViewModel job)
        {
            if (!IsShutdown)
            {
                if (!GetRunningJobs().Any())
                {
                    bool isSchedulerPaused = IsSchedulerPaused;
                    bool wasConfirmationAsked = job.Workbooks.Count > 0;
                    var okDelete = true;
                    if (wasConfirmationAsked)
                    {
                        if (!isSchedulerPaused)
                        {
                            PauseScheduler();
                        }
                        // With 3 workbooks, for example, the prompt states that there are 3
                        // workbook(s) in the task.
                        okDelete = ViewService.ShowMessageBox($"There are {job.Workbooks.Count} workbook(s) in the task.\r\n" +
                            "Do you want to delete?", "Confirm delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
                    }
                    if (okDelete)
                    {
                        QuartzScheduler.UnscheduleJob(job.QuartzActions.CreateQuartzTriggerKey()).GetAwaiter().GetResult();
                        ScheduledJobs.Remove(job);
                        job.OnRemovedFromScheduler();
                        EventListenerManager.OnDeleteJob(job);
                    }
                    if (wasConfirmationAsked && !isSchedulerPaused)
                    {
                        ResumeScheduler();
                    }
                }
            }
        }

        /// <summary>
        /// System jobs can never be deleted, and no job can be deleted while any job is running.
        /// </summary>
        public bool CanDeleteJob(RefreshJobViewModel job)
        {
            return !job.Job.IsSystemJob && !GetRunningJobs().Any();
        }

        /// <summary>
        /// Opens the tabbed editor for an existing job; after a confirmed edit the listeners
        /// receive the updated job, and failures in either step are shown as errors.
        /// </summary>
        public void OnEditJob(RefreshJobViewModel job)
        {
            if (!IsShutdown)
            {
                try
                {
                    InternalEditJob(job, false, outJob =>
                    {
                        try
                        {
                            EventListenerManager.OnJobUpdated(outJob);
                        }
                        catch (Exception ex)
                        {
                            ViewService.ShowError("Failed to update schedule configurations", ex);
                        }
                    });
                }
                catch (Exception ex)
                {
                    ViewService.ShowError("Failed to edit schedule configurations", ex);
                }
            }
        }

        /// <summary>
        /// Opens the editor window, a wizard for new jobs or tabs for existing ones, with Quartz in
        /// standby while it is open. Unless the edit is cancelled, the close callback reschedules
        /// the edited job, which also adds a new job to ScheduledJobs. Quartz is resumed only if it
        /// was running when the editor opened.
        /// </summary>
        private void InternalEditJob(RefreshJobViewModel job, bool isWizard, Action<RefreshJobViewModel> okCallback)
        {
            bool isSchedulerPaused = IsSchedulerPaused;
            if (!isSchedulerPaused)
            {
                PauseScheduler();
            }
            var dialogParameter = ShowDialogParameter.CreateWindow(null)
                .SetTitle($"Configure {Constants.APP_TITLE}")
                .SetSize(500, 700)
                .CloseOnEscape(false);
            ScheduleEditorViewModel jobEditor = ScheduleEditorViewModel.Create(this, dialogParameter, job);
            ScheduleEditorBaseViewModel tabs = isWizard
                ? new NewScheduleWizardViewModel(jobEditor)
                : (ScheduleEditorBaseViewModel)new TabbedScheduleEditorViewModel(jobEditor, Documentation);
            dialogParameter.SetViewModel(tabs);
            dialogParameter.OnClose(() =>
            {
                if (!jobEditor.IsCancel)
                {
                    RefreshJobViewModel updatedJob = jobEditor.Job;
                    ScheduleJobs(new[] { updatedJob });
                    ActiveView = job;
                    okCallback?.Invoke(updatedJob);
                }
                jobEditor.Cleanup();
                job.UpdateStatus();
                if (!isSchedulerPaused)
                {
                    ResumeScheduler();
                }
            });
            ViewService.ShowDialog(dialogParameter);
        }

        /// <summary>
        /// Queues files for on-demand refresh under the profile with the given title and reports
        /// the outcome as a toast; an unknown profile only produces a not-found toast. The
        /// on-demand progress callback is replaced on each call, and its toasts offer to open the
        /// last output file.
        /// </summary>
        public void AddWorkbooksToQueue(IList<string> fileNames, string profileName)
        {
            RunProfileViewModel profile = Profiles.FindByTitle(profileName);
            if (profile == null)
            {
                ViewService.ShowToast($"Profile '{profileName}' not found", true, null);
                return;
            }
            else
            {
                OnDemandWorkbooks.OnWorkbookProgress = (workbook) =>
                {
                    bool isError = workbook.LastLog.IsError;
                    ViewService.ShowToast($"Workbook \"{workbook.Title}\" processed.", isError, () =>
                    {
                        if (workbook.LastLog.HasLastOutputFileName)
                        {
                            ViewService.BrowseFile(workbook.LastLog.LastOutputFileName);
                        }
                        else
                        {
                            ViewService.ShowInfoMessage($"No output file for '{workbook.Title}'");
                        }
                    });
                };
                OnDemandProcessor.QueueWorkbooksResult result = OnDemandWorkbooks.QueueWorkbooks(fileNames, profile.Profile);
                var addedLine = "";
                var skippedLine = "";
                // For example, one file added and two skipped give the lines "a.xlsx added to
                // queue" and "2 files skipped" after any result message.
                List<string> added = result.Added.Select(file => Path.GetFileName(file.FileName)).ToList();
                List<string> skipped = result.Skipped.Select(file => Path.GetFileName(file.FileName)).ToList();
                if (added.Count == 1)
                {
                    addedLine = $"{added[0]} added to queue";
                }
                else if (added.Count > 1)
                {
                    addedLine = $"{added.Count} files added to queue";
                }
                if (skipped.Count == 1)
                {
                    skippedLine = $"{skipped[0]} not queued";
                }
                else if (skipped.Count > 1)
                {
                    skippedLine = $"{skipped.Count} files skipped";
                }
                var lines = new[] { result.Message, addedLine, skippedLine }.Where(line => !string.IsNullOrEmpty(line));
                var message = string.Join(Environment.NewLine, lines);
                // The toast is flagged as an error when any file was skipped or when none was
                // added.
                ViewService.ShowToast(message, result.Skipped.Any() || !result.Added.Any(), null);
                ActiveView = OnDemandWorkbooks;
            }
        }

        /// <summary>
        /// Set only by the sample constructor; when present, GetNextFire uses it instead of
        /// querying Quartz.
        /// </summary>
        Func<RefreshJobViewModel, DateTime?> CustomNextFire { get; }

        /// <summary>
        /// Serves both as the Quartz misfire threshold and as the delay before the taskbar state is
        /// cleared after a job run.
        /// </summary>
        const int MISFIRE_THRESHOLD_MS = 1000;
        /// <summary>
        /// Returns the next fire time after now for the job's trigger, in local time, or null after
        /// shutdown, without a trigger, or when the trigger never fires again. The local DateTime
        /// is converted back to DateTimeOffset on return.
        /// </summary>
        public DateTimeOffset? GetNextFire(RefreshJobViewModel job)
        {
            if (!IsShutdown)
            {
                if (CustomNextFire != null)
                {
                    return CustomNextFire(job);
                }
                ITrigger trigger = QuartzScheduler.GetTrigger(job.QuartzActions.CreateQuartzTriggerKey()).GetAwaiter().GetResult();
                if (trigger != null)
                {
                    DateTimeOffset? nextFireUtc = trigger.GetFireTimeAfter(DateTimeOffset.Now);
                    if (nextFireUtc != null)
                    {
                        var offset = nextFireUtc.Value;
                        offset = offset.ToLocalTime();
                        return offset.DateTime;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Lazily evaluated, so each enumeration reads IsJobRunning afresh.
        /// </summary>
        private IEnumerable<RefreshJobViewModel> GetRunningJobs()
        {
            return ScheduledJobs.Where(job => job.IsJobRunning);
        }

        /// <summary>
        /// Returns the first job whose title matches ignoring case, or null.
        /// </summary>
        public RefreshJobViewModel FindJob(string jobTitle)
        {
            return ScheduledJobs.FirstOrDefault(job => string.Equals(job.Title, jobTitle, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Schedules each job on its own so one failure does not stop the rest. Failed jobs are
        /// marked paused and reported together; for example, failures for Daily and Weekly give the
        /// heading Failed to schedule "Daily", "Weekly" with one line per exception message.
        /// </summary>
        private void ScheduleJobs(IEnumerable<RefreshJobViewModel> jobs)
        {
            var errors = new List<Tuple<RefreshJobViewModel, Exception>>();
            foreach (var job in jobs)
            {
                try
                {
                    ScheduleSingleJob(job);
                }
                catch (Exception ex)
                {
                    job.IsPaused = true;
                    errors.Add(Tuple.Create(job, ex));
                }
            }
            if (errors.Any())
            {
                List<string> jobTitles = new List<string>();
                List<string> messages = new List<string>();
                foreach (var item in errors)
                {
                    var job = item.Item1;
                    var ex = item.Item2;
                    var title = job.Title;
                    var message = $"{title}: {ex.Message}";
                    jobTitles.Add($"\"{title}\"");
                    messages.Add(message);
                }
                var header = string.Join(", ", jobTitles);
                var error1 = $"Failed to schedule {header}";
                var error2 = string.Join(Environment.NewLine, messages);
                ViewService.ShowErrorExtended(error1, error2);
            }
        }

        /// <summary>
        /// Adds the job to ScheduledJobs the first time it is seen, then registers or replaces its
        /// Quartz trigger, applies the job's paused flag and copies the resulting trigger state
        /// back to the job.
        /// </summary>
        private void ScheduleSingleJob(RefreshJobViewModel job)
        {
            JobKey jobKey = job.QuartzActions.CreateQuartzJobKey();
            TriggerKey triggerKey = job.QuartzActions.CreateQuartzTriggerKey();

            if (!ScheduledJobs.Contains(job))
            {
                ScheduledJobs.Add(job);
                job.OnAddedToScheduler(this);
                EventListenerManager.OnAddJob(job);
            }
            // The flag is true when Quartz holds no triggers for this job key, which leads to
            // building the job and scheduling it fresh; a job that already has triggers gets its
            // trigger replaced through RescheduleJob.
            bool jobExists = QuartzScheduler.GetTriggersOfJob(jobKey).GetAwaiter().GetResult().ToList().Count == 0;
            ITrigger trigger = job.QuartzActions.BuildQuartzTrigger();
            // When the trigger builder returns null, the job stays in the list without Quartz
            // scheduling, but its pause state and trigger state are still applied.
            if (trigger != null)
            {
                if (jobExists)
                {
                    IJobDetail quartzJob = job.QuartzActions.BuildQuartzJob();
                    QuartzScheduler.ScheduleJob(quartzJob, trigger).GetAwaiter().GetResult();
                }
                else
                {
                    QuartzScheduler.RescheduleJob(triggerKey, trigger).GetAwaiter().GetResult();
                }
            }
            if (job.IsPaused)
            {
                job.Pause();
            }
            else
            {
                job.Resume();
            }
            UpdateJobQuartzState(job);
        }

        /// <summary>
        /// Works on a copy of the list, since each deletion removes items from ScheduledJobs.
        /// </summary>
        private void DeleteAllJobsWithConfirmation()
        {
            try
            {
                foreach (var job in ScheduledJobs.ToList())
                {
                    DeleteJobWithConfirmation(job);
                }
            }
            catch (Exception ex)
            {
                ViewService.ShowError("Failed to delete all items", ex);
            }
        }

        /// <summary>
        /// Adds the files and shows a count message only when at least one file was skipped.
        /// </summary>
        public void AddFilesWithMessage(RefreshJobViewModel job, IList<string> files)
        {
            AddFilesResult result = AddFiles(job, files);
            if (result.Action.HasFlag(AddFilesAction.Skipped))
            {
                ViewService.ShowInfoMessage($"{result.Added} file(s) added.\r\n{result.Skipped} file(s) skipped.");
            }
        }

        /// <summary>
        /// Result of AddFiles: which actions happened, as flags, plus the counts behind them.
        /// </summary>
        public struct AddFilesResult
        {
            public AddFilesAction Action { get; set; }
            public int Added { get; set; }
            public int Skipped { get; set; }

            public AddFilesResult(AddFilesAction action, int added, int skipped)
            {
                Action = action;
                Added = added;
                Skipped = skipped;
            }
        }

        /// <summary>
        /// The flags combine, so a call that both adds and skips files returns Added | Skipped.
        /// </summary>
        [Flags]
        public enum AddFilesAction
        {
            None = 0,
            Added = 1,
            Skipped = 2
        }

        /// <summary>
        /// Adds files whose paths are not already in the job, comparing case-insensitively against
        /// each workbook's OriginalFile. For example, a job holding C:\Data\A.xlsx given
        /// c:\data\a.xlsx and B.xlsx skips the first and adds the second, returning Added | Skipped
        /// with counts 1 and 1. After shutdown or with an empty list it returns None with zero
        /// counts.
        /// </summary>
        public AddFilesResult AddFiles(RefreshJobViewModel job, IList<string> files)
        {
            var added = 0;
            var skipped = 0;
            AddFilesAction result = AddFilesAction.None;
            if (!IsShutdown)
            {
                if (files.Any())
                {
                    List<string> existingFiles = job.Workbooks.Select(wb => wb.OriginalFile).ToList();
                    List<string> skippedFiles = new List<string>();
                    List<string> addedFiles = new List<string>();
                    foreach (var file in files)
                    {
                        if (existingFiles.Any(item => string.Equals(item, file, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            skippedFiles.Add(file);
                            result |= AddFilesAction.Skipped;
                        }
                        else
                        {
                            addedFiles.Add(file);
                            result |= AddFilesAction.Added;
                        }
                    }
                    if (addedFiles.Any())
                    {
                        job.AddWorkbooks(addedFiles.Select(file => new WorkbookViewModel(this, job, new WorkbookEntry(file))).ToList());
                        // Listeners are notified once per call, and only when something was added.
                        EventListenerManager.OnJobUpdated(job);
                    }
                    added = addedFiles.Count;
                    skipped = skippedFiles.Count;
                }
            }
            return new AddFilesResult(result, added, skipped);
        }

        public bool IsLicensed
        {
            get { return _IsLicensed; }
            set { base.Set(() => IsLicensed, ref _IsLicensed, value); }
        }

        /// <summary>
        /// The scheduler counts as licensed unless the client license disables automation, and the
        /// overlay is switched to match.
        /// </summary>
        private void CheckLicense(IAtlasClientService client)
        {
            IsLicensed = !client.GetLicense().DisableAutomation;
            if (!IsLicensed)
            {
                Overlay.OnUnlicensed();
            }
            else
            {
                Overlay.OnLicensed();
            }
        }

        /// <summary>
        /// Retry hook for the overlay: reconnects and re-evaluates the license synchronously, then
        /// returns an already completed task.
        /// </summary>
        private Task RetryCheckLicenseAsync()
        {
            CheckLicense(GetClient());
            return Task.CompletedTask;
        }

        /// <summary>
        /// Maps a Quartz job key back to its job; First throws InvalidOperationException if no
        /// scheduled job has that key.
        /// </summary>
        private void UpdateJobQuartzState(JobKey jobKey)
        {
            RefreshJobViewModel job = ScheduledJobs.First(jobItem => jobKey.Equals(jobItem.QuartzActions.CreateQuartzJobKey()));
            UpdateJobQuartzState(job);
        }

        /// <summary>
        /// Reads the trigger state for the job's trigger key from Quartz, stores it on the job and
        /// notifies listeners.
        /// </summary>
        private void UpdateJobQuartzState(RefreshJobViewModel job)
        {
            TriggerState triggerState = QuartzScheduler.GetTriggerState(job.QuartzActions.CreateQuartzTriggerKey()).GetAwaiter().GetResult();
            job.QuartzJobState = triggerState;
            EventListenerManager.OnJobStatusUpdated(job);
        }

        /// <summary>
        /// Quartz notifications that arrive after shutdown are ignored; the same holds for the
        /// resumed and deleted handlers below.
        /// </summary>
        public void OnJobPaused(JobKey jobKey)
        {
            if (!IsShutdown)
            {
                UpdateJobQuartzState(jobKey);
            }
        }

        public void OnJobResumed(JobKey jobKey)
        {
            if (!IsShutdown)
            {
                UpdateJobQuartzState(jobKey);
            }
        }

        public void OnJobDeleted(JobKey jobKey)
        {
            if (!IsShutdown)
            {
                UpdateJobQuartzState(jobKey);
            }
        }

        public void OnScheduleStateChanged()
        {
        }

        private IScheduler QuartzScheduler { get; set; }

        /// <summary>
        /// Creates the scheduler from a factory configured with a misfire threshold of
        /// MISFIRE_THRESHOLD_MS, passed as the string "1000", and attaches a listener that reports
        /// back to this instance.
        /// </summary>
        private void InitializeQuartz()
        {
            var properties = new NameValueCollection()
            {
                ["quartz.jobStore.misfireThreshold"] = MISFIRE_THRESHOLD_MS.ToString()
            };
            StdSchedulerFactory factory = new StdSchedulerFactory(properties);
            QuartzScheduler = factory.GetScheduler().GetAwaiter().GetResult();
            QuartzScheduler.ListenerManager.AddSchedulerListener(new QuartzSchedulerListener(this));
        }

        /// <summary>
        /// Each read builds a new sample instance that includes jobs.
        /// </summary>
        public static AtlasScheduler Sample => CreateSample(true);

        /// <summary>
        /// Sample instance with a failed service status and three named profiles; createJobs
        /// controls whether sample jobs are added.
        /// </summary>
        public static AtlasScheduler CreateSample(bool createJobs)
        {
            return new AtlasScheduler(createJobs)
            {
                SchedulerServiceStatus =
                {
                    Status = ServiceStatus.Error,
                    Title = $"{Constants.APP_SERVICE} not started",
                    ErrorMessage = $"Something went wrong"
                },
                Profiles =
                {
                    new RunProfileViewModel() { Title = "Profile 1"},
                    new RunProfileViewModel() { Title = "Profile 2"},
                    new RunProfileViewModel() { Title = "Profile 3"}
                }
            };
        }

        /// <summary>
        /// Sample-only constructor: it uses NullViewService, creates no Quartz scheduler or service
        /// host, and supplies CustomNextFire so GetNextFire never reaches Quartz. Random.Next(1,
        /// 10000) gives next fire times between 1 and 9999 seconds from now.
        /// </summary>
        private AtlasScheduler(bool createJobs)
        {

            Random random = new Random();
            ViewService = new NullViewService();

            CustomNextFire = c => DateTime.Now.AddSeconds(random.Next(1, 10000));

            HomeScreen = new HomeScreenViewModel(this);
            OnDemandWorkbooks = OnDemandProcessor.Sample[""];
            SideBarNavigation = new SideNavigationViewModel(this);
            if (createJobs)
            {
                ScheduledJobs.Add(RefreshJobViewModel.Sample["Scheduled reports"]);
                ScheduledJobs.Add(RefreshJobViewModel.Sample["Refresh daily"]);
                ScheduledJobs.Add(RefreshJobViewModel.Sample["Refresh weekly"]);
                // Selecting the first sample job goes through the ActiveView setter, which uses
                // SideBarNavigation, so that must be created first.
                ActiveView = ScheduledJobs.First();
            }
            ClientServiceStatus = new ClientServiceStatusViewModel(null, null)
            {
                Title = $"Connecting to Atlas Client...",
                Status = ServiceStatus.Initializing,
                ErrorRetryAction = async () => { await InitializeAtlasClient(); }
            };
            SchedulerServiceStatus = new ServiceStatusViewModel(null)
            {
                Title = $"Starting {Constants.APP_SERVICE}...",
                Status = ServiceStatus.Initializing,
                ErrorRetryAction = () => { }
            };
            ServiceStatusList.Add(ClientServiceStatus);
            ServiceStatusList.Add(SchedulerServiceStatus);
        }

    }
}
