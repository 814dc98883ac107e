/*
 * Exposes the login settings to data binding, passing each property straight through to the
 * current LoginSettings object and raising PropertyChanged when a property is set. The wrapped
 * properties all read and write through _loginSettings, so a LoginSettings object has to be
 * assigned before any of them is used. That assigned object is also what LoginViewModel passes to
 * ClientService.Login and to add-in registration. SharedConfigFilePath is kept in this class
 * rather than in the settings object.
 */
using System.ComponentModel;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasClientServiceApp.ViewModel;

namespace CyriRen.Atlas40.AtlasClientServiceApp
{
    public class PreferencesViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing store for every wrapped property; replacing it through LoginSettings raises no
        /// change notification, so bound views keep showing old values until some other property is
        /// raised.
        /// </summary>
        private LoginSettings _loginSettings;
        private readonly AtlasClientViewModel _atlasClientViewModel;
        private string _sharedConfigFilePath;

        public PreferencesViewModel(AtlasClientViewModel atlasClientViewModel)
        {
            _atlasClientViewModel = atlasClientViewModel;
        }

        public LoginSettings LoginSettings
        {
            get { return _loginSettings; }
            set { _loginSettings = value; }
        }

        public string SharedConfigFilePath
        {
            get
            {
                return _sharedConfigFilePath;
            }
            set
            {
                _sharedConfigFilePath = value;
                // The name passed here has to match the property name exactly, or a binding to it
                // will not refresh.
                NotifyPropertyChanged("SharedConfigFilePath");
            }
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                // Handlers run on the thread that called the setter.
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

        public string ActiveConfigName
        {
            get { return _loginSettings.ActiveConfigName; }

            set
            {
                // Writes into the shared settings object, so any other holder of the same
                // LoginSettings sees the change at once.
                _loginSettings.ActiveConfigName = value;
                NotifyPropertyChanged("ActiveConfigName");
            }
        }

        public bool AddInExcel
        {
            get { return _loginSettings.AddInExcel; }
            set
            {
                _loginSettings.AddInExcel = value;
                NotifyPropertyChanged("AddInExcel");
            }
        }

        public bool AddInOutlook
        {
            get { return _loginSettings.AddInOutlook; }
            set
            {
                _loginSettings.AddInOutlook = value;
                NotifyPropertyChanged("AddInOutlook");
            }
        }

        public bool AddInPowerPoint
        {
            get { return _loginSettings.AddInPowerPoint; }
            set
            {
                _loginSettings.AddInPowerPoint = value;
                NotifyPropertyChanged("AddInPowerPoint");
            }
        }

        public bool AddInWord
        {
            get { return _loginSettings.AddInWord; }
            set
            {
                _loginSettings.AddInWord = value;
                NotifyPropertyChanged("AddInWord");
            }
        }

        public bool AddInOptionsExist
        {
            get { return _loginSettings.AddInOptionsExist; }
            set
            {
                // Unlike the add-in flags above, setting this raises no PropertyChanged.
                _loginSettings.AddInOptionsExist = value;
            }
        }
    }
}
