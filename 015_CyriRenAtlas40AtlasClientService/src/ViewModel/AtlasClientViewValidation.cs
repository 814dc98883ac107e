/*
 * Works out which parts of the client window are enabled, using the shared AtlasClientViewModel's
 * ClientState and whether the edited connection differs from the active one. None of its
 * properties store a value; each is computed afresh on every read. After the state changes, a
 * caller uses NotifyViewStateChanged to make the binding engine read them all again, since no
 * single property raises its own notification.
 */
using System.ComponentModel;

namespace CyriRen.Atlas40.AtlasClientServiceApp.ViewModel
{
    public class AtlasClientViewValidation : INotifyPropertyChanged
    {
        private readonly AtlasClientViewModel _atlasClientViewModel;

        public AtlasClientViewValidation(AtlasClientViewModel atlasClientViewModel)
        {
            _atlasClientViewModel = atlasClientViewModel;
        }

        public bool IsConnectionModified
        {
            get
            {
                // The saved active connection, which is compared with the one being edited.
                var userConfig = _atlasClientViewModel.GetActiveConnection();
                var value = false;

                // If either configuration or the connection config view model is missing, nothing
                // is treated as modified and the result stays false.
                if (userConfig != null && _atlasClientViewModel.ConnectionConfigViewModel != null &&
                    _atlasClientViewModel.ConnectionConfigViewModel.ActiveConnectionConfig != null)
                    value = !_atlasClientViewModel.ConnectionConfigViewModel.ActiveConnectionConfig.Equals(userConfig);

                return value;
            }
        }

        public bool IsConnectionEnabled
        {
            get
            {
                // True in every state except LoggedIn and LoggingIn, so LoggedOut and Activation
                // both allow editing.
                return _atlasClientViewModel.ClientState != AtlasClientState.LoggedIn
                    && (_atlasClientViewModel.ClientState != AtlasClientState.LoggingIn);
            }
        }

        public bool IsPreferencesEnabled
        {
            get
            {
                // Preferences follow the same rule as the connection settings.
                return IsConnectionEnabled;
            }
        }

        #region View states

        /// <summary>
        /// Get whether login/logout button should enabled or disable
        /// </summary>
        public bool IsLoginLogoutEnabled
        {
            //Enabled when logged out and configuration has not been modified or when logged in
            get
            {
                // For example, with LoggedOut and an edited connection this is false, so the edits
                // have to be saved or undone before logging in; LoggingIn and Activation are also
                // false.
                return (IsConnectionModified == false && _atlasClientViewModel.ClientState == AtlasClientState.LoggedOut) ||
                        _atlasClientViewModel.ClientState == AtlasClientState.LoggedIn;
            }
        }

        /// <summary>
        /// Get whether logout exit should enabled or not
        /// </summary>
        public bool IsLogoutExitEnabled
        {
            get { return _atlasClientViewModel.ClientState == AtlasClientState.LoggedIn; }
        }

        public bool IsActivationMode
        {
            get { return _atlasClientViewModel.ClientState == AtlasClientState.Activation; }
        }

        /// <summary>
        /// Get whether logon properties should be enabled or disabled
        /// </summary>
        public bool IsLogonDetailsEnabled
        {
            // Only LoggedOut enables these, so during Activation the logon fields are locked even
            // though connections can be edited.
            get { return _atlasClientViewModel.ClientState == AtlasClientState.LoggedOut; }
        }
        
        /// <summary>
        /// Notify view properties
        /// </summary>
        public void NotifyViewStateChanged()
        {
            // Force the binding engine to rebind all the view properties
            NotifyPropertyChanged(null);
        }
        #endregion

        public bool IsReactivateEnabled
        {
            get { return _atlasClientViewModel.ClientState == AtlasClientState.LoggedIn; }
        }


        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                // A null property name tells WPF that every property changed.
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }
}
