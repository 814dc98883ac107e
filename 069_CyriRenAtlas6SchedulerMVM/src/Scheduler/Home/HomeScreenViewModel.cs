/*
 * Drives the Schedule Manager home screen, which has a newest-first history list filled through
 * AddHistory and a list of upcoming jobs rebuilt from the scheduler. Both collections can be
 * touched by background threads, so each has its own lock object registered with WPF binding.
 * Initialize starts a two-second dispatcher timer that rebuilds the upcoming list, refreshes each
 * history item's relative time and re-raises the computed visibility properties. Cleanup stops
 * that timer, so Initialize has to run first. A help overlay is shown and hidden through
 * ShowHelpVisibility.
 */
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Scheduler.MVM.MVM;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.Home
{
    /**
     * Represents the Schedule Manager home screen
     */
    public class HomeScreenViewModel : ScreenViewModelBase
    {
        public HomeScreenViewModel(AtlasScheduler scheduler)
        {
            Scheduler = scheduler;
            // The help view model receives CloseHelp as its callback, so closing help there
            // collapses ShowHelpVisibility here.
            HelpSplashScreen = new HomeScreenHelpViewModel(Scheduler, CloseHelp);
            ShowHelpVisibility = Visibility.Collapsed;

            // History collection access needs to be synchronized since there are
            // background threads that can add/remove items at any time.
            BindingOperations.EnableCollectionSynchronization(History, HistorySync);
            // The field initializers for both collections and both lock objects have already run,
            // so they are non-null when registered here.
            BindingOperations.EnableCollectionSynchronization(UpNextJobs, UpNextSync);
        }

        public void Initialize()
        {
            // initialize the UI refresh timer
            AppTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(2000), DispatcherPriority.Normal, OnTimerTick, Scheduler.ViewService.GetDispatcher());
            // The timer is bound to the dispatcher from the scheduler's view service, so
            // OnTimerTick runs on that dispatcher's thread every 2000 ms until Cleanup stops it.
            AppTimer.Start();
        }

        public override void Cleanup()
        {
            base.Cleanup();
            // AppTimer is only assigned in Initialize, so Cleanup expects Initialize to have run
            // before it.
            AppTimer.Stop();
        }

        private DispatcherTimer AppTimer
        {
            get;
            set;
        }
        
        /// <summary>
        /// Besides refreshing both lists, each tick re-raises the three computed visibility
        /// properties, which have no backing fields and raise nothing on their own; a history item
        /// added through AddHistory therefore changes the visibilities by the next tick, within
        /// about two seconds.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            // update next jobs so that the correct time is displayed
            lock (UpNextSync)
            {
                // The list is rebuilt from scratch on each tick. It holds only jobs that are not
                // running, not paused and have a next run time, soonest first; e.g. a job that
                // starts running drops off on the next tick and comes back once it is idle with a
                // new time.
                UpNextJobs.Clear();
                UpNextJobs.AddRange(from job in Scheduler.ScheduledJobs
                                    where !job.IsJobRunning && !job.IsPaused && job.NextRunTime != null
                                    orderby job.NextRunTime
                                    select new UpcomingJobItemViewModel(job));

                // update the relative times displayed for history items
                lock (HistorySync)
                {
                    // HistorySync is taken while UpNextSync is still held; code that needs both
                    // locks should take them in this same order.
                    foreach (var historyItem in this.History)
                    {
                        // Update recomputes the friendly text from LastUpdated against the current
                        // time, so "10 seconds ago" keeps aging even though the item itself does
                        // not change.
                        historyItem.Update();
                    }
                }
            }
            
            // update tooltip and other visual stuff
            RaisePropertyChanged(() => HistoryVisibility);
            RaisePropertyChanged(() => UpNextVisibility);
            RaisePropertyChanged(() => EmptyVisibility);
        }
      
        /// <summary>
        /// Lock for History; it is registered with WPF, so binding reads of the collection take the
        /// same lock as writes made here.
        /// </summary>
        private readonly object HistorySync = new Object();

        /// <summary>
        /// Collection of history items, for display in Home screen.
        /// </summary>
        public ObservableCollection<HistoryItemBaseViewModel> History { get; } = new ObservableCollection<HistoryItemBaseViewModel>();


        private readonly object UpNextSync = new Object();

        public ObservableCollection<UpcomingJobItemViewModel> UpNextJobs { get; } = new ObservableCollection<UpcomingJobItemViewModel>();


        public Visibility HistoryVisibility
        {
            get
            {
                if (!History.Any())
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility UpNextVisibility
        {
            get
            {
                if (!UpNextJobs.Any())
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility EmptyVisibility
        {
            get
            {
                // Visible only when both lists are empty; e.g. a single history item hides the
                // empty-state view.
                if (HistoryVisibility != Visibility.Collapsed
                    || UpNextVisibility != Visibility.Collapsed)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }


        /// <summary>
        /// Reference to the main application viewmodel
        /// </summary>
        public AtlasScheduler Scheduler { get; }

        /// <summary>
        /// Identifier is used by the UI to display the corresponding view
        /// </summary>
        public override string Id
        {
            get
            {
                return "HOME";
            }
        }

        public HomeScreenHelpViewModel HelpSplashScreen { get; set; }

        public bool IsShowHelp
        {
            // IsShowHelp is a bool view of ShowHelpVisibility: true maps to Visible and false to
            // Collapsed.
            get { return ShowHelpVisibility == Visibility.Visible; }
            set { ShowHelpVisibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        private Visibility _showHelpVisibility;
        public Visibility ShowHelpVisibility
        {
            get
            {
                return _showHelpVisibility;
            }
            set
            {
                Set(() => ShowHelpVisibility, ref _showHelpVisibility, value);
            }
        }
        private void CloseHelp()
        {
            ShowHelpVisibility = Visibility.Collapsed;
        }

        public RelayCommand ShowHelpCommand
        {
            get
            {
                // A new command is created on each get. It always runs and only shows help; hiding
                // goes through CloseHelp.
                return new RelayCommand(() => { ShowHelpVisibility = Visibility.Visible; });
            }
        }


        /// <summary>
        /// For XAML designer's sample data
        /// </summary>
        public static HomeScreenViewModel Sample
        {
            get
            {
                try
                {
                    // The sample items get null jobs, so their title, duration and time come from
                    // the object initializers instead.
                    HomeScreenViewModel homeViewModel = new HomeScreenViewModel(AtlasScheduler.Sample);
                    homeViewModel.History.Add(new JobHistoryItemViewModel(null, 5) { Title = "Scheduled reports", Duration = TimeSpan.FromSeconds(20), LastUpdated = DateTime.Now.AddSeconds(-10) });
                    homeViewModel.History.Add(new JobHistoryItemViewModel(null, 5) { Title = "Another job", Duration = TimeSpan.FromSeconds(80), LastUpdated = DateTime.Now.AddMinutes(-20) });
                    homeViewModel.History.Add(new WorkbookHistoryItemViewModel(null) { Title = "Payroll tax", LastUpdated = DateTime.Now.AddMinutes(-70) });
                    homeViewModel.History.Add(new JobHistoryItemViewModel(null, 5) { Title = "Another job", Duration = TimeSpan.FromHours(2), LastUpdated = DateTime.Now.AddMinutes(-120) });
                    
                    // Each constructor ran Update before the initializers set Duration and
                    // LastUpdated, so this second pass fills in the friendly times and
                    // descriptions.
                    foreach (var item in homeViewModel.History)
                    {
                        item.Update();
                    }
                    return homeViewModel;
                }
                catch (Exception ex)
                {
                    // The full ToString text goes into the message so the designer shows the inner
                    // exception and its stack trace.
                    throw new Exception("Sample error: " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Button command for clearing History
        /// </summary>
        public RelayCommand ClearHistoryCommand
        {
            get
            {
                // Clearing runs under HistorySync, and any exception is shown through the view
                // service rather than escaping the command.
                return new RelayCommand(() =>
                {
                    try
                    {
                        lock (HistorySync)
                        {
                            History.Clear();
                        }
                    }
                    catch (Exception ex)
                    {
                        Scheduler.ViewService.ShowError("Failed to clear history", ex);
                    }
                });
            }
        }


        public void AddHistory(HistoryItemBaseViewModel item)
        {
            lock (HistorySync)
            {
                // Inserting at index 0 keeps the newest entry first.
                History.Insert(0, item);
            }
        }


        public void Clear()
        {
            History.Clear();
        }
    }
}
