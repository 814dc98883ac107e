/*
 * Collects a user's first name, last name and email for license activation and turns them into a
 * License. The Set calls raise change notifications for binding, activation is allowed only when
 * all three fields are filled and the email matches the pattern, and the back command asks the
 * host to switch the active view to Login.
 */
using System;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.ClientServiceLibrary;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Config;
using CyriRen.Atlas6.Common.LicensingUtilities;

namespace CyriRen.Atlas6.Client.MVM.ViewModel
{
    public class ActivationViewModel : ViewModelBase
    {
        private readonly Guid _clientSessionId;
        /// <summary>
        /// Accepts dot-separated local parts of word characters and listed symbols, an @, then one
        /// or more dotted domain labels that neither start nor end with a hyphen.
        /// </summary>
        private const string STR_EMAIL_VALIDATION_PATTERN = "^[\\w\\d!#$%&'*+/=?^_`{|}~-]+(?:\\.[\\w\\d!#$%&'*+/=?^_`{|}~-]+)*@(?:[\\w\\d](?:[\\w\\d-]*[\\w\\d])?\\.)+[\\w\\d](?:[\\w\\d-]*[\\w\\d])?$";
        private string _firstName;
        private string _lastName;
        private string _email;

        public ApplicationConfig AppConfig { get; private set; }
        public ClientConfig CliengConfig { get; private set; }
        public ServiceHost<AtlasClientService> ServiceHost { get; private set; }


        public ActivationViewModel(ApplicationConfig appConfig, ClientConfig clientConfig, Guid clientSessionId)
        {
            AppConfig = appConfig;
            CliengConfig = clientConfig;
            _clientSessionId = clientSessionId;
        }

        public String FirstName
        {
            get { return _firstName; }
            set { Set(() => FirstName, ref _firstName, value); }
        }
        public String LastName
        {
            get { return _lastName; }
            set { Set(() => LastName, ref _lastName, value); }
        }
        public String Email
        {
            get { return _email; }
            set { Set(() => Email, ref _email, value); }
        }

        public RelayCommand BackCommand
        {
            get
            {
                // A new command is built on every read; it sends ActiveViewModel.Login under the
                // ChangeActiveView token to whichever listener switches views.
                return new RelayCommand(() => Messenger.Default.Send(ActiveViewModel.Login, Constants.MessageToken.ChangeActiveView));
            }
        }

        public RelayCommand ReactiveCommand { get; set; }

        /// <summary>
        /// Copies the current field values as they stand, with no validation of its own.
        /// </summary>
        public License GenerateLicense()
        {
            return new License
            {
                FirstName = FirstName,
                LastName = LastName,
                Email = Email
            };
        }

        /// <summary>
        /// The empty checks run first and short-circuit, so the regex never receives a null Email,
        /// which Regex.IsMatch would reject with an exception.
        /// </summary>
        public bool CanExecuteActivateCommand()
        {
            return !string.IsNullOrEmpty(FirstName) &&
                    !string.IsNullOrEmpty(LastName) &&
                    !string.IsNullOrEmpty(Email) &&
                    ValidateEmailAddress();
        }

        /// <summary>
        /// Called directly, it throws when Email is null.
        /// </summary>
        public bool ValidateEmailAddress()
        {
            return Regex.IsMatch(Email, STR_EMAIL_VALIDATION_PATTERN);
        }

        /// <summary>
        /// Checks only that the fields are filled, not the email format, and raises no change
        /// notification itself, since the setters above notify only their own properties.
        /// </summary>
        public bool EnableActivationButton => !string.IsNullOrEmpty(FirstName) && !string.IsNullOrEmpty(LastName) && !string.IsNullOrEmpty(Email);
    }
}
