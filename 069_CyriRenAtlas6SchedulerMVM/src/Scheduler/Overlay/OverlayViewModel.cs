/*
 * Backs an overlay that covers the scheduler while it is initializing, cannot reach the client, or
 * is unlicensed. Each On... method sets the message text, the overlay and retry button visibility,
 * and the status together. OnClientConnectionError and OnUnlicensed also choose which retry action
 * the single RetryCommand runs. The owner supplies the retry actions as async delegates, and the
 * static Sample properties build one instance per state.
 */
using GalaSoft.MvvmLight.Command;
using System;
using System.Threading.Tasks;
using System.Windows;
using CyriRen.Atlas6.Contracts.Contract;
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.Overlay
{
    public class OverlayViewModel : ViewModelBase
    {
        private string _text;
        private RelayCommand _retryCommand;
        private Visibility _retryCommandVisibility;
        private Visibility _overlayVisibility;
        private SchedulerStatus _status;

        public OverlayViewModel(Func<Task> retryClientConnectAction, Func<Task> retryLicenseAction)
        {
            RetryClientConnectAction = retryClientConnectAction;
            RetryLicenseAction = retryLicenseAction;
            // RetryCommand starts as the client retry but stays hidden until a state shows it.
            RetryCommand = RetryClientCommand;
            RetryCommandVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// RelayCommand takes an Action, so the async lambda runs as async void and the command
        /// does not wait for the retry to finish.
        /// </summary>
        private RelayCommand RetryClientCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    await RetryClientConnectAction.Invoke();
                });
            }
        }

        private RelayCommand RetryLicenseCommand
        {
            get
            {
                // Shows the initializing state, which hides the retry button, then waits 100 ms
                // before running the license retry.
                return new RelayCommand(async () =>
                {
                    OnInitializing();
                    await Task.Delay(100);
                    await RetryLicenseAction.Invoke();
                });
            }
        }

        private Func<Task> RetryClientConnectAction { get; }

        private Func<Task> RetryLicenseAction { get; }

        public string Text
        {
            get { return _text; }
            // MvvmLight's Set raises PropertyChanged only when the value actually changes.
            set { Set(() => Text, ref _text, value); }
        }

        public RelayCommand RetryCommand
        {
            get { return _retryCommand; }
            set { Set(() => RetryCommand, ref _retryCommand, value); }
        }

        public Visibility RetryCommandVisibility
        {
            get { return _retryCommandVisibility; }
            set { Set(() => RetryCommandVisibility, ref _retryCommandVisibility, value); }
        }

        public void OnInitializing()
        {
            Text = $"Initializing {Constants.APP_TITLE}...";
            RetryCommandVisibility = Visibility.Collapsed;
            OverlayVisibility = Visibility.Visible;
            Status = SchedulerStatus.Initializing;
        }

        public void OnClientConnectionError()
        {
            Text = "Could not connect to Atlas Client";
            RetryCommandVisibility = Visibility.Visible;
            OverlayVisibility = Visibility.Visible;
            Status = SchedulerStatus.ClientError;
            // The command is reassigned here because OnUnlicensed may have switched it to the
            // license retry.
            RetryCommand = RetryClientCommand;
        }

        public void OnUnlicensed()
        {
            Text = $"{Constants.APP_TITLE} is unlicensed.";
            RetryCommandVisibility = Visibility.Visible;
            OverlayVisibility = Visibility.Visible;
            // Swapping RetryCommand makes the same button retry the license instead of the client
            // connection.
            RetryCommand = RetryLicenseCommand;
            Status = SchedulerStatus.Unlicensed;
        }

        public void OnLicensed()
        {
            // Licensed hides the overlay but leaves RetryCommand as it was.
            Text = "";
            OverlayVisibility = Visibility.Collapsed;
            RetryCommandVisibility = Visibility.Collapsed;
            Status = SchedulerStatus.Licensed;
        }

        public Visibility OverlayVisibility
        {
            get { return _overlayVisibility; }
            set { Set(() => OverlayVisibility, ref _overlayVisibility, value); }
        }

        public SchedulerStatus Status
        {
            get { return _status; }
            set { Set(() => Status, ref _status, value); }
        }

        /// <summary>
        /// The samples have no retry delegates and only show each state's text, visibility and
        /// status.
        /// </summary>
        public static OverlayViewModel SampleInitializing
        {
            get
            {
                var model = new OverlayViewModel(null, null);
                model.OnInitializing();
                return model;
            }
        }

        public static OverlayViewModel SampleClientError
        {
            get
            {
                var model = new OverlayViewModel(null, null);
                model.OnClientConnectionError();
                return model;
            }
        }

        public static OverlayViewModel SampleLicensed
        {
            get
            {
                var model = new OverlayViewModel(null, null);
                model.OnLicensed();
                return model;
            }
        }

        public static OverlayViewModel SampleUnlicensed
        {
            get
            {
                var model = new OverlayViewModel(null, null);
                model.OnUnlicensed();
                return model;
            }
        }
    }
}
