/*
 * View model for a custom message box. The constructor decides from the requested button set which
 * buttons are visible and which result stands if no button is pressed. Each button command records
 * its own result and sends a CloseWindow message whose boolean is true for OK and Yes and false
 * for No and Cancel. The receiver of that message is expected to close the window. Afterwards the
 * caller reads MessageBoxResult. Every settable property raises a change notification only when
 * its value actually changes.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.ManagementStudio.Shared;
using System.Windows;
using DbConstants = CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Constants;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel
{
    public class MessageBoxViewModel : ViewModelBase
    {
        private MessageBoxResultEnum _messageBoxResult;
        private string _messageImageSource;
        private string _message;
        private bool _showDetails;
        private string _innerMessageDetails;

        private bool _yesNoVisibility;
        private bool _cancelVisibility;
        private bool _okVisibility;
        private bool _closeVisibility;

        /// <summary>
        /// The result set here is the one reported if the window closes without a button press; for
        /// YesNo that is No, and for OKCancel or YesNoCancel it is Cancel. Any other button value
        /// shows no button and leaves the result at the enum's default.
        /// </summary>
        public MessageBoxViewModel(MessageBoxButtonEnum btns, string imageSource)
        {
             // With only OK shown, the result stays None until OK is pressed.
             if (btns == MessageBoxButtonEnum.OK)
            {
                OkVisibility = true;
                _messageBoxResult = MessageBoxResultEnum.None;
            }
            else if (btns == MessageBoxButtonEnum.OKCancel)
            {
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

            // Assigned to the field, so no change notification is raised during construction.
            _messageImageSource = imageSource;
            OkCommand = new RelayCommand(() =>
            {
                _messageBoxResult = MessageBoxResultEnum.OK;
                // MessengerInstance is the view model's messenger, which is Messenger.Default
                // unless another one was supplied. Sending true here marks a positive answer to
                // whoever handles CloseWindow.
                MessengerInstance.Send(true, DbConstants.MessageToken.CloseWindow);
            });

            YesCommand = new RelayCommand(() =>
            {
                _messageBoxResult = MessageBoxResultEnum.Yes;
                MessengerInstance.Send(true, DbConstants.MessageToken.CloseWindow);
            });

            NoCommand = new RelayCommand(() =>
            {
                _messageBoxResult = MessageBoxResultEnum.No;
                MessengerInstance.Send(false, DbConstants.MessageToken.CloseWindow); // closes window
            });

            CancelCommand = new RelayCommand(() =>
            {
                _messageBoxResult = MessageBoxResultEnum.Cancel;
                MessengerInstance.Send(false, DbConstants.MessageToken.CloseWindow); // closes window
            });
        }
        /// <summary>
        /// Read-only; it is meaningful once a command has run or the window has closed.
        /// </summary>
        public MessageBoxResultEnum MessageBoxResult
        {
            get
            {
                return _messageBoxResult;
            }
        }
        public string MessageImageSource
        {
            get { return _messageImageSource; }
            set
            {
                if (_messageImageSource != value)
                {
                    _messageImageSource = value;
                    RaisePropertyChanged(() => MessageImageSource);
                }
            }
        }
        public string Message
        {
            get
            {
                return _message;
            }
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
            get
            {
                return _showDetails;
            }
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
            get
            {
                return _innerMessageDetails;
            }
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
            get
            {
                return _yesNoVisibility;
            }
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
            get
            {
                return _cancelVisibility;
            }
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
            get
            {
                return _okVisibility;
            }
            set
            {
                if (_okVisibility != value)
                {
                    _okVisibility = value;
                    RaisePropertyChanged(() => OkVisibility);
                }
            }
        }
        /// <summary>
        /// The constructor never sets this flag, so a Close button stays hidden unless the caller
        /// turns it on.
        /// </summary>
        public bool CloseVisibility
        {
            get
            {
                return _closeVisibility;
            }
            set
            {
                if (_closeVisibility != value)
                {
                    _closeVisibility = value;
                    RaisePropertyChanged(() => CloseVisibility);
                }
            }
        }
        /// <summary>
        /// All four commands are created in the constructor and have no can-execute condition;
        /// visibility alone decides which ones the user can reach.
        /// </summary>
        public RelayCommand YesCommand { get; private set; }
        public RelayCommand NoCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }
        public RelayCommand OkCommand { get; private set; }
    }
}
