/*
 * Edits one data connection in a dialog. Assigning DataConnection records a snapshot of its values
 * and passes the view model to the embedded configuration control. OK closes and keeps whatever
 * the bindings wrote into the view model, while Cancel restores the snapshot before closing.
 */
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasClientServiceApp.ViewModel;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.AtlasClientServiceApp
{
    /// <summary>
    /// Interaction logic for DataConnectionConfiguration.xaml
    /// </summary>
    public partial class DataConnectionConfiguration : Window
    {
        #region Public members
        public DataConnectionConfiguration()
        {
            InitializeComponent();
            // The title from the XAML is used as a format string, and the program's version number
            // fills its placeholder.
            Title = string.Format(Title, AtlasVersion.VersionNumber());
        }
        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            // This restores the values captured when DataConnection was assigned, so
            // DataConnection has to be set before the dialog can be cancelled.
            DataConnection.CancelEdit();
            Close();
        }
        #endregion
        #region Private members

        private AtlasDataConnectionViewModel _dataConnection;
        #endregion

        public AtlasDataConnectionViewModel DataConnection
        {
            get { return _dataConnection; }
            set
            {
                _dataConnection = value;
                DataContext = DataConnection;
                // BeginEdit stores the current values as the baseline that CancelEdit restores and
                // that IsChanged compares against.
                _dataConnection.BeginEdit();

                DataConnectionConfig.DataConnection = _dataConnection;
            }
        }
    }
}
