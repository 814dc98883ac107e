using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System.Threading;


namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class ProgressDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// The <see cref="Title" /> property's name.
        /// </summary>
        public const string TitlePropertyName = "Title";

        private string _title;

        /// <summary>
        /// The <see cref="Progress" /> property's name.
        /// </summary>
        public const string ProgressPropertyName = "Progress";

        private int _progress;

        /// <summary>
        /// The <see cref="ProgressMax" /> property's name.
        /// </summary>
        public const string ProgressMaxPropertyName = "ProgressMax";

        private int _progressMax;

        /// <summary>
        /// The <see cref="ProgressLabel" /> property's name.
        /// </summary>
        public const string ProgressLabelPropertyName = "ProgressLabel";

        private string _progressLabel;

        /// <summary>
        /// The <see cref="ProgressMessage" /> property's name.
        /// </summary>
        public const string ProgressMessagePropertyName = "ProgressMessage";

        private string _progressMessage;

        /// <summary>
        /// The <see cref="IsInDeterminate" /> property's name.
        /// </summary>
        public const string IsInDeterminatePropertyName = "IsInDeterminate";

        private bool _isInDeterminate;

        /// <summary>
        /// The <see cref="CancelButtonVisible" /> property's name.
        /// </summary>
        public const string CancelButtonVisiblePropertyName = "CancelButtonVisible";

        private bool _cancelButtonVisible;

        private string _cancelBtnText = "Cancel";

        /// <summary>
        /// Initializes a new instance of the ProgressDialogViewModel class.
        /// </summary>
        public ProgressDialogViewModel()
        {
            CancelCommand = new RelayCommand(() =>
            {
                // The message is set before cancelling so the dialog shows the state while work
                // stops; Cancel itself may run registered callbacks on this thread.
                ProgressMessage = "Cancelling...";
                IsCancelled = true;
                TokenSource.Cancel();
            }, () =>
            {
                // Cancel is allowed once per Init and only when a token source was passed; after
                // Cleanup sets TokenSource to null the command stays disabled until Init runs
                // again.
                return !IsCancelled && TokenSource != null;
            });
        }

        public RelayCommand CancelCommand { get; set; }

        /// <summary>
        /// Owned by the caller that passed it to Init; this class only cancels it and drops the
        /// reference in Cleanup, and never disposes it.
        /// </summary>
        internal CancellationTokenSource TokenSource { get; set; }

        /// <summary>
        /// Public setter, so outside code can mark the dialog cancelled and disable the command
        /// without signalling the token.
        /// </summary>
        public bool IsCancelled { get; set; }

        #region properties
        /// <summary>
        /// Gets the Title property.
        /// Title of the dialog.
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (!(_title == value))
                {
                    _title = value;
                    RaisePropertyChanged(TitlePropertyName);
                }
            }
        }

        /// <summary>
        /// Gets the Progress property.
        /// Value of the progress bar.
        /// </summary>
        public int Progress
        {
            get
            {
                return _progress;
            }

            set
            {
                if (!(_progress == value))
                {
                    _progress = value;
                    RaisePropertyChanged(ProgressPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets the ProgressMax property.
        /// Maximum value of the progress bar.
        /// </summary>
        public int ProgressMax
        {
            get
            {
                return _progressMax;
            }

            set
            {
                if (!(_progressMax == value))
                {
                    _progressMax = value;
                    RaisePropertyChanged(ProgressMaxPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets the ProgressLabel property.
        /// Label to be shown below the progress bar.
        /// </summary>
        public string ProgressLabel
        {
            get
            {
                return _progressLabel;
            }

            set
            {
                if (!(_progressLabel == value))
                {
                    _progressLabel = value;
                    RaisePropertyChanged(ProgressLabelPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets the ProgressMessage property.
        /// Message of the progress dialog.
        /// </summary>
        public string ProgressMessage
        {
            get
            {
                return _progressMessage;
            }

            set
            {
                if (!(_progressMessage == value))
                {
                    _progressMessage = value;
                    RaisePropertyChanged(ProgressMessagePropertyName);
                }
            }
        }

        public string CancelBtnText
        {
            get
            {
                return _cancelBtnText;
            }
            set
            {
                if (_cancelBtnText != value)
                {
                    _cancelBtnText = value;
                    RaisePropertyChanged(() => CancelBtnText);
                }
            }
        }

        /// <summary>
        /// Gets the IsInDeterminate property.
        /// Indicates whether the progressbar is in indeterminate state.
        /// </summary>
        public bool IsInDeterminate
        {
            get
            {
                return _isInDeterminate;
            }

            set
            {
                if (!(_isInDeterminate == value))
                {
                    _isInDeterminate = value;
                    RaisePropertyChanged(IsInDeterminatePropertyName);
                }
            }
        }

        /// <summary>
        /// Gets the CancelButtonVisible property.
        /// Whether the cancel button on the dialog box is visible or not.
        /// </summary>
        public bool CancelButtonVisible
        {
            get
            {
                return _cancelButtonVisible;
            }

            set
            {
                if (!(_cancelButtonVisible == value))
                {
                    _cancelButtonVisible = value;
                    RaisePropertyChanged(CancelButtonVisiblePropertyName);
                }
            }
        }
        #endregion

        #region helper methods
        /// <summary>
        /// Resets state so one instance can be reused for the next operation. IsInDeterminate,
        /// CancelButtonVisible and CancelBtnText are not reset here and keep their last values
        /// until Init or a setter changes them.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            Progress = 0;
            ProgressMax = 0;
            ProgressLabel = string.Empty;
            ProgressMessage = string.Empty;
            Title = string.Empty;
            IsCancelled = false;
            TokenSource = null;
        }

        public void Init(string title, int? progressMax, string progressLabel, bool cancelButtonVisible, CancellationTokenSource cancellationToken)
        {
            // Cleanup runs first so nothing from a previous run leaks in; with a null progressMax,
            // ProgressMax stays at the 0 that Cleanup set.
            Cleanup();

            Title = title;
            // A value such as 100 gives a determinate bar from 0 to 100; null switches the bar to
            // indeterminate mode.
            if (progressMax.HasValue)
            {
                ProgressMax = progressMax.Value;
                IsInDeterminate = false;
            }
            else
            {
                IsInDeterminate = true;
            }

            ProgressLabel = progressLabel;
            CancelButtonVisible = cancelButtonVisible;
            TokenSource = cancellationToken;
        }

        public void Show()
        {
            // Sends false on the show token, which the listener treats as non-modal; this matches
            // ShowDialog(false).
            Messenger.Default.Send<bool>(false, Constants.MessageToken.ShowProgressDialog);
        }

        /// <summary>
        /// Shows modal dialog window
        /// </summary>
        /// <param name="showModal"></param>
        public void ShowDialog(bool showModal = true)
        {
            // The bool tells the listener whether to open the window modally.
            Messenger.Default.Send<bool>(showModal, Constants.MessageToken.ShowProgressDialog);
        }

        public void Close()
        {
            // The window is asked to close before the state is reset, so the view does not rebind
            // to empty values while still open.
            Messenger.Default.Send<string>(string.Empty, Constants.MessageToken.CloseProgressDialog);
            Cleanup();
        }
        #endregion
    }
}
