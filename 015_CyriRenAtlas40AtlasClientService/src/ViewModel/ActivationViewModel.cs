/*
 * Holds the name, e-mail, licence key and licence option a user enters on the activation screen.
 * Each setter raises PropertyChanged so the bound controls refresh. ValidateActivationDetails
 * combines these values with IsEnabled to decide whether a request may be sent.
 */
using System.ComponentModel;

namespace CyriRen.Atlas40.AtlasClientServiceApp.ViewModel
{
    /// <summary>
    /// The details the activation screen collects for a licence request.
    /// </summary>
    public class ActivationViewModel : INotifyPropertyChanged
    {
        private readonly AtlasClientViewModel _atlasClientViewModel;
        private string _firstName;
        private string _lastName;
        private string _email;
        private string _licenseKey;
        /// <summary>
        /// Defaults to 0, the first entry of the licence option list (SingleUse in AtLicenseType's
        /// order), so a request made before the user picks anything uses that option.
        /// </summary>
        private int _selectedLicenseOptionsIndex;
        private bool _isEnabled = true;

        public ActivationViewModel(AtlasClientViewModel atlasClientViewModel)
        {
            _atlasClientViewModel = atlasClientViewModel;
        }

        public string FirstName
        {
            get { return _firstName; }
            // Every set raises PropertyChanged, even when the value is unchanged; the other
            // setters here do the same.
            set { _firstName = value; NotifyPropertyChanged("FirstName"); }
        }

        public string LastName
        {
            get { return _lastName; }
            set { _lastName = value; NotifyPropertyChanged("LastName"); }
        }

        public string Email
        {
            get { return _email; }
            set { _email = value; NotifyPropertyChanged("Email"); }
        }

        public string LicenseKey
        {
            get { return _licenseKey; }
            set { _licenseKey = value; NotifyPropertyChanged("LicenseKey"); }
        }

        /// <summary>
        /// Position in the licence options (View.AtLicenseType).
        /// </summary>
        public int SelectedLicenseOptionsIndex
        {
            get { return _selectedLicenseOptionsIndex; }
            set { _selectedLicenseOptionsIndex = value; NotifyPropertyChanged("SelectedLicenseOptionsIndex"); }
        }

        /// <summary>
        /// False while an activation runs.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; NotifyPropertyChanged("IsEnabled"); }
        }

        /// <summary>
        /// A request needs the name, the e-mail and the licence key.
        /// </summary>
        public bool ValidateActivationDetails()
        {
            // IsEnabled is checked first, so while an activation runs this returns false even with
            // every field filled. Null and "" both fail, but whitespace such as " " passes, since
            // IsNullOrEmpty does not trim.
            return IsEnabled
                && !string.IsNullOrEmpty(FirstName)
                && !string.IsNullOrEmpty(LastName)
                && !string.IsNullOrEmpty(Email)
                && !string.IsNullOrEmpty(LicenseKey);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string property)
        {
            // With no subscribers the event field is null and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
