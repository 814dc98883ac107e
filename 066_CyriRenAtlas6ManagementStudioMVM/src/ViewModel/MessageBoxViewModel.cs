/*
 * Backs a modal message box with a chosen set of buttons. The constructor turns on the flags for
 * the buttons that belong to the requested set. It also picks the result that stands if no button
 * command runs. Each button command records its result, then sends a bool on the CloseModalWindow
 * token so the window can close. The caller reads MessageBoxResult afterwards to learn which
 * button ended the dialog.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.ManagementStudio.Shared;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel
{
    public class MessageBoxViewModel : ViewModelBase
    {
        #region Private Variables
        /// <summary>
        /// Written only by the constructor and the four commands, and never announced through
        /// RaisePropertyChanged, so a binding to MessageBoxResult will not refresh when it changes.
        /// </summary>
        private MessageBoxResultEnum _messageBoxResult;
        private string _messageImageSource;
        private string _message;
        private bool _showDetails;
        private string _innerMessageDetails;

        /// <summary>
        /// All four flags start false; only the constructor turns any on, and nothing in this class
        /// turns one off again.
        /// </summary>
        private bool _yesNoVisibility;
        private bool _cancelVisibility;
        private bool _okVisibility;
        private bool _closeVisibility;
        #endregion

        #region Public Properties
        /// <summary>
        /// Read-only and raises no change notification, so it should be read after the dialog
        /// closes rather than bound live.
        /// </summary>
        public MessageBoxResultEnum MessageBoxResult => _messageBoxResult;
        public string MessageImageSource
        {
            get { return _messageImageSource; }
            set
            {
                // The equality check skips redundant PropertyChanged events when the same value is
                // assigned again; the other setters follow the same pattern.
                if (_messageImageSource != value)
                {
                    _messageImageSource = value;
                    RaisePropertyChanged(() => MessageImageSource);
                }
            }
        }
        public string Message
        {
            get { return _message; }
            set
            {
                if (_message != value)
                {
                    _message = value;
                    RaisePropertyChanged(() => Message);
                }
            }
        }
        public bool ShowDetails
        {
            get { return _showDetails; }
            set
            {
                if (_showDetails != value)
                {
                    _showDetails = value;
                    RaisePropertyChanged(() => ShowDetails);
                }
            }
        }
        public string InnerMessageDetails
        {
            get { return _innerMessageDetails; }
            set
            {
                if (_innerMessageDetails != value)
                {
                    _innerMessageDetails = value;
                    RaisePropertyChanged(() => InnerMessageDetails);
                }
            }
        }

        public bool YesNoVisibility
        {
            get { return _yesNoVisibility; }
            set
            {
                if (_yesNoVisibility != value)
                {
                    _yesNoVisibility = value;
                    RaisePropertyChanged(() => YesNoVisibility);
                }
            }
        }
        public bool CancelVisibility
        {
            get { return _cancelVisibility; }
            set
            {
                if (_cancelVisibility != value)
                {
                    _cancelVisibility = value;
                    RaisePropertyChanged(() => CancelVisibility);
                }
            }
        }
        public bool OkVisibility
        {
            get { return _okVisibility; }
            set
            {
                if (_okVisibility != value)
                {
                    _okVisibility = value;
                    RaisePropertyChanged(() => OkVisibility);
                }
            }
        }
        public bool CloseVisibility
        {
            get { return _closeVisibility; }
            set
            {
                if (_closeVisibility != value)
                {
                    _closeVisibility = value;
                    RaisePropertyChanged(() => CloseVisibility);
                }
            }
        }
        #endregion

        #region Commands
        public RelayCommand YesCommand { get; private set; }
        public RelayCommand NoCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }
        public RelayCommand OkCommand { get; private set; }
        #endregion

        #region Constructor
        /// <summary>
        /// A btns value outside the four handled cases leaves every button flag false and the
        /// result at the enum's default value. For example, YesNo shows Yes and No and presets No,
        /// so closing without pressing either reports No.
        /// </summary>
        public MessageBoxViewModel(MessageBoxButtonEnum btns, string imageSource)
        {
            if (btns == MessageBoxButtonEnum.OK)
            {
                OkVisibility = true;
                _messageBoxResult = MessageBoxResultEnum.None;
            }
            else if (btns == MessageBoxButtonEnum.OKCancel)
            {
                // The chained assignment sets CancelVisibility to true first, then OkVisibility
                // receives that same true.
                OkVisibility = CancelVisibility = true;
                _messageBoxResult = MessageBoxResultEnum.Cancel;
            }
            else if (btns == MessageBoxButtonEnum.YesNo)
            {
                YesNoVisibility = true;
                _messageBoxResult = MessageBoxResultEnum.No;
            }
            else if (btns == MessageBoxButtonEnum.YesNoCancel)
            {
                YesNoVisibility = CancelVisibility = true;
                _messageBoxResult = MessageBoxResultEnum.Cancel;
            }

            // Assigns the field directly, bypassing the setter, so no change event is raised for
            // the image during construction.
            _messageImageSource = imageSource;
            // The result is stored before the close message is sent, so a handler that reads
            // MessageBoxResult while handling that message sees the button just pressed.
            OkCommand = new RelayCommand(() =>
            {
                _messageBoxResult = MessageBoxResultEnum.OK;
                MessengerInstance.Send<bool>(true, Constants.MessageToken.CloseModalWindow);
            });
            YesCommand = new RelayCommand(() =>
                                {
                                    _messageBoxResult = MessageBoxResultEnum.Yes;
                                    MessengerInstance.Send<bool>(true, Constants.MessageToken.CloseModalWindow);
                                });
            NoCommand = new RelayCommand(() =>
                                {
                                    _messageBoxResult = MessageBoxResultEnum.No;
                                    // No and Cancel send false while OK and Yes send true; the
                                    // bool only separates positive from negative closes, and
                                    // MessageBoxResult still tells No apart from Cancel.
                                    MessengerInstance.Send<bool>(false, Constants.MessageToken.CloseModalWindow);
                                });
            CancelCommand = new RelayCommand(() =>
                                {
                                    _messageBoxResult = MessageBoxResultEnum.Cancel;
                                    MessengerInstance.Send<bool>(false, Constants.MessageToken.CloseModalWindow);
                                });
        }
        #endregion
    }
}
