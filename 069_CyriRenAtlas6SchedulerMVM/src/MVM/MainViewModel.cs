using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM
{
    /// <summary>
    /// Implements much of the user application, controlling interaction with the user's file system, recurring scheduled queries, and maintains user settings from call to call.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// The inner scheduler view model.
        /// </summary>
        private AtlasScheduler _scheduler;

        /// <summary>
        /// Implements the title of the WPF window.
        /// </summary>
        private string _title;

        /// <summary>
        /// Title is read from the view service, so viewService must be non-null.
        /// </summary>
        public MainViewModel(AtlasScheduler scheduler, IViewService viewService)
        {
            ViewService = viewService;
            Title = ViewService.Title;
            Scheduler = scheduler;
        }

        /// <summary>
        /// A design-time constructor: ViewService stays null and Title stays unset.
        /// </summary>
        private MainViewModel()
        {
            Scheduler = AtlasScheduler.Sample;
        }

        public static MainViewModel Sample => new MainViewModel();

        #region Common Properties

        /// <summary>
        /// An inner view model responsible for coordinating the top-level scheduling functionality of Atlas.
        /// </summary>
        public AtlasScheduler Scheduler
        {
            get => _scheduler;
            set => Set(() => Scheduler, ref _scheduler, value);
        }

        /// <summary>
        /// The title of the window.
        /// </summary>
        public string Title
        {
            get => _title;
            set => Set(() => Title, ref _title, value);
        }

        public async Task Initialize()
        {
            try
            {
                // Failures are wrapped with the application title and rethrown, so the caller
                // decides how to report them.
                await Scheduler.InitializeAllAsync();
            }
            catch (Exception e)
            {
                throw new Exception($"Failed to initialize the {Constants.APP_TITLE}", e);
            }
        }

        #endregion

        #region ViewService

        /// <summary>
        /// Provides access to WPF functionality through an abstract surface so that we can isolate logic away from UI.
        /// </summary>
        private IViewService ViewService { get; }
        
        #endregion

        #region Command

        /// <summary>
        /// Activates the scheduler window.
        /// </summary>
        public RelayCommand OpenSchedulerCommand => new RelayCommand(() =>
        {
            ViewService.ActivateWindow();
        });

        #endregion
    }
}
