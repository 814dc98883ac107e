/*
 * Hosts the scheduler: the constructor builds an AtlasScheduler from a ViewService, this window, a
 * client factory and the parsed command line, makes it the data context and starts its
 * initialisation once the window has loaded. The scheduler calls back through ISchedulerWindow for
 * toasts, hiding and showing, the job list width and taskbar progress. A toast's click action is
 * stored and runs at the window's next activation.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Shell;
using CyriRen.Atlas6.Client.Shared.Proxy;
using CyriRen.Atlas6.Common.UserInterface.NotifyIconWpf;
using CyriRen.Atlas6.CommonClient.Common.Controls.Window;
using CyriRen.Atlas6.CommonClient.Scheduler;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.Common;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler;

namespace CyriRen.Atlas6.Scheduler
{
    /// <summary>
    /// The scheduler's window: the scheduler view model as its data context, started from the
    /// command line the program was given; closing the window shuts the scheduler down.
    /// </summary>
    public partial class SchedulerMainWindow : AtlasWindow, ISchedulerWindow
    {
        /// <summary>
        /// Owned by the window and disposed when it has closed, so the tray icon does not outlive
        /// it.
        /// </summary>
        private readonly TaskbarIcon _notifyIcon = new TaskbarIcon();
        /// <summary>
        /// Only the latest toast's action is kept; a newer toast replaces an unused one.
        /// </summary>
        private System.Action _toastClickAction;

        public SchedulerMainWindow(IList<string> commandArgs)
        {
            // The screens' and dialogs' views (Views/) are found by their view model's type.
            ViewModelDataTemplateSelector.RegisterAssembly(typeof(SchedulerMainWindow).Assembly);
            var viewService = new ViewService(this);
            Scheduler = new AtlasScheduler(viewService, this, () => ClientService.Client(), CommandLineOptions.Parse(commandArgs));
            DataContext = Scheduler;
            TaskBarInfo = new TaskBarStatus(this);
            // The lambda is async void, so an exception from InitializeAllAsync is not returned to
            // any caller.
            Loaded += async (sender, e) => await Scheduler.InitializeAllAsync();
            Closing += (sender, e) =>
            {
                // Every close request is cancelled here and handed to Scheduler.Shutdown instead.
                e.Cancel = true;
                Scheduler.Shutdown();
            };
            Closed += (sender, e) => _notifyIcon.Dispose();
        }

        public AtlasScheduler Scheduler { get; }

        public ITaskBarStatus TaskBarInfo { get; }

        public async void LoadCommandOptions(CommandLineOptions options)
        {
            await Scheduler.LoadCommandOptions(options);
        }

        /// <summary>
        /// A balloon tip over the tray icon; the click action is kept for the next activation.
        /// </summary>
        public void ShowToast(string message, bool isError, System.Action clickAction)
        {
            _toastClickAction = clickAction;
            _notifyIcon.ShowBalloonTip(Title, message, isError ? BalloonIcon.Error : BalloonIcon.Info);
        }

        protected override void OnActivated(System.EventArgs e)
        {
            base.OnActivated(e);
            // Taking the action and clearing it before the call runs it at most once, on any
            // activation after the toast, not only a balloon click.
            var action = _toastClickAction;
            _toastClickAction = null;
            action?.Invoke();
        }

        public string JobListWidth
        {
            // Uses the invariant text form, such as "250", "Auto" or "2*", so a stored width reads
            // back the same under any culture.
            get => new GridLengthConverter().ConvertToInvariantString(JobListColumn.Width);
            set => JobListColumn.Width = (GridLength)new GridLengthConverter().ConvertFromInvariantString(value);
        }

        public bool IsHidden
        {
            get => !IsVisible;
            set
            {
                // True hides the window, false shows it again.
                if (value) Hide();
                else Show();
            }
        }

        private class TaskBarStatus : ITaskBarStatus
        {
            private readonly SchedulerMainWindow _window;

            public TaskBarStatus(SchedulerMainWindow window)
            {
                _window = window;
            }

            public ITaskBarStatus SetProgress(double value)
            {
                // Invoke marshals to the UI thread so progress can be set from a worker thread;
                // returning this allows chained calls.
                _window.Dispatcher.Invoke(() => _window.TaskbarItem.ProgressValue = value);
                return this;
            }

            public ITaskBarStatus SetState(TaskBarState state)
            {
                // Any state not listed below leaves the taskbar at None.
                var progressState = TaskbarItemProgressState.None;
                switch (state)
                {
                    case TaskBarState.Normal: progressState = TaskbarItemProgressState.Normal; break;
                    case TaskBarState.Error: progressState = TaskbarItemProgressState.Error; break;
                    case TaskBarState.Indeterminate: progressState = TaskbarItemProgressState.Indeterminate; break;
                    case TaskBarState.Paused: progressState = TaskbarItemProgressState.Paused; break;
                }
                _window.Dispatcher.Invoke(() => _window.TaskbarItem.ProgressState = progressState);
                return this;
            }
        }
    }
}
