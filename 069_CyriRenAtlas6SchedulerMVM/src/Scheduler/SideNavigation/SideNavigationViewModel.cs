/*
 * View model for the side navigation. It holds a fixed list with the home screen and the on-demand
 * processor, and it exposes the scheduler's job collection for display, sorting and selection. Two
 * selection properties split Scheduler.ActiveView between the fixed list and the job list, and
 * each reads null when the active view belongs to the other list. InvalidateBinding re-raises both
 * so the UI can pick up ActiveView changes made elsewhere. Sorting rebuilds the shared job
 * collection in place and then restores the active view.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.Home;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.OnDemand;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.SideNavigation
{
  public class SideNavigationViewModel : ViewModelBase
  {
    public SideNavigationViewModel(AtlasScheduler scheduler)
    {
      Scheduler = scheduler;

      // Insertion order sets the display order, with Home first.
      NavigationItems.Add(HomeScreen);
      NavigationItems.Add(OnDemandWorkbooks);
    }


    #region Navigation Items
    public ObservableCollection<ScreenViewModelBase> NavigationItems { get; } =
      new ObservableCollection<ScreenViewModelBase>();


    /// <summary>
    /// Both screens are read through Scheduler on each access rather than cached.
    /// </summary>
    private OnDemandProcessor OnDemandWorkbooks => Scheduler.OnDemandWorkbooks;
    private HomeScreenViewModel HomeScreen => Scheduler.HomeScreen;
    #endregion Navigation Items


    #region Schedule Jobs
    /// <summary>
    /// This is the scheduler's own collection, so reordering it here changes the order every other
    /// user of ScheduledJobs sees.
    /// </summary>
    public ObservableCollection<RefreshJobViewModel> ScheduleJobs => Scheduler.ScheduledJobs;
    public AtlasScheduler Scheduler { get; set; }


    /// <summary>
    /// A new command is built on each read. Ascending and descending differ only in the direction
    /// they pass to OnSortJobs.
    /// </summary>
    public RelayCommand<SortJobBy> SortAscendingCommand
    {
      get
      {
        return new RelayCommand<SortJobBy>(
          sortBy =>
          {
            OnSortJobs(sortBy, ListSortDirection.Ascending);
          },
          sortBy =>
          {
            return CanSortJobs();
          });
      }
    }
    public RelayCommand<SortJobBy> SortDescendingCommand
    {
      get
      {
        return new RelayCommand<SortJobBy>(
          sortBy =>
          {
            OnSortJobs(sortBy, ListSortDirection.Descending);
          },
          sortBy =>
          {
            return CanSortJobs();
          });
      }
    }
    private bool CanSortJobs()
    {
      // Fewer than two jobs has nothing to reorder, so sorting is disabled.
      return !Scheduler.IsShutdown && ScheduleJobs.Count > 1;
    }
    private void OnSortJobs(SortJobBy sortBy, ListSortDirection sortDirection)
    {
      try
      {
        // The active view is captured before the collection is cleared, so it can be restored
        // afterwards.
        ScreenViewModelBase oldView = Scheduler.ActiveView;
        IList<RefreshJobViewModel> activeJobs;
        switch (sortDirection)
        {
          case ListSortDirection.Ascending:
            switch (sortBy)
            {
              case SortJobBy.Title:
                // OrderBy is a stable sort, so jobs with equal keys keep their current relative
                // order. The same holds for the other orderings.
                activeJobs = ScheduleJobs.OrderBy(job => job.Title).ToList();
                break;
              case SortJobBy.Duration:
                activeJobs = ScheduleJobs.OrderBy(job => job.LastRunDuration).ToList();
                break;
              case SortJobBy.LastUpdated:
                activeJobs = ScheduleJobs.OrderBy(job => job.LastUpdated).ToList();
                break;
              default:
                throw new ArgumentOutOfRangeException("sortBy", sortBy, null);
            }
            break;
          case ListSortDirection.Descending:
            switch (sortBy)
            {
              case SortJobBy.Title:
                activeJobs = ScheduleJobs.OrderByDescending(job => job.Title).ToList();
                break;
              case SortJobBy.Duration:
                activeJobs = ScheduleJobs.OrderByDescending(job => job.LastRunDuration).ToList();
                break;
              case SortJobBy.LastUpdated:
                activeJobs = ScheduleJobs.OrderByDescending(job => job.LastUpdated).ToList();
                break;
              default:
                throw new ArgumentOutOfRangeException("sortBy", sortBy, null);
            }
            break;
          default:
            throw new ArgumentOutOfRangeException("sortDirection", "Unsupported sort direction");
        }
        // The collection is emptied and refilled in place, so bindings to the same instance stay
        // attached.
        ScheduleJobs.Clear();
        ScheduleJobs.AddRange(activeJobs);

        // The previous view is restored if it is still the home screen, the on-demand screen or
        // one of the jobs. Otherwise Home becomes active.
        Scheduler.ActiveView = GetAllNavigationItems().Contains(oldView) ? oldView : HomeScreen;
      }
      catch (Exception ex)
      {
        Scheduler.ViewService.ShowError("Failed to sort jobs", ex);
      }
    }
    #endregion Schedule Jobs


    private IEnumerable<ScreenViewModelBase> GetAllNavigationItems()
    {
      // Holds every screen that can be active: the two fixed screens followed by all jobs.
      return new ScreenViewModelBase[] { HomeScreen, OnDemandWorkbooks }.Concat(ScheduleJobs);
    }


    public ScreenViewModelBase ActiveViewNavigation
    {
      // Reads null while a job is active, so the fixed list shows no selection.
      get { return NavigationItems.Contains(Scheduler.ActiveView) ? Scheduler.ActiveView : null; }
      // Values not in the list are ignored, including null when the other list takes the
      // selection, so ActiveView is not cleared.
      set { if (NavigationItems.Contains(value)) Scheduler.ActiveView = value; }
    }

    public ScreenViewModelBase ActiveViewJob
    {
      get { return ScheduleJobs.Contains(Scheduler.ActiveView) ? Scheduler.ActiveView : null; }
      // Same rule as ActiveViewNavigation, applied to the job list.
      set { if (ScheduleJobs.Contains(value)) Scheduler.ActiveView = value; }
    }


    /// <summary>
    /// Both properties derive from Scheduler.ActiveView and have no change notification of their
    /// own, so this must be called after ActiveView changes.
    /// </summary>
    public void InvalidateBinding()
    {
      RaisePropertyChanged(() => ActiveViewNavigation);
      RaisePropertyChanged(() => ActiveViewJob);
    }
  }
}
