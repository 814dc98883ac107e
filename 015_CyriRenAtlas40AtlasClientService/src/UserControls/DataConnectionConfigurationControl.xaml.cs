/*
 * Forwards both the data connection view model and each new data context to the nested path
 * configuration control, so that both editors work on the same object.
 */
using System.Windows;
using CyriRen.Atlas40.AtlasClientServiceApp.ViewModel;
using CyriRen.Atlas40.AtlasCommonClient.WPF;

namespace CyriRen.Atlas40.AtlasClientServiceApp.UserControls
{
    /// <summary>
    /// Interaction logic for DataConnectionConfigurationControl.xaml
    /// </summary>
    public partial class DataConnectionConfigurationControl : ViewBase
    {
        #region Public members
        public DataConnectionConfigurationControl()
        {
            InitializeComponent();
        }

        public AtlasDataConnectionViewModel DataConnection
        {
            get { return _dataConnection; }
            set
            {
                _dataConnection = value;
                // The path control needs its own reference because its browse buttons write the
                // chosen paths straight into this view model.
                pathConfiguration.DataConnection = _dataConnection;
            }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each new data context is copied to the path control, so its bindings follow the same
            // object as this control's bindings.
            pathConfiguration.DataContext = e.NewValue;
        }
        #endregion
        #region Private members

        private AtlasDataConnectionViewModel _dataConnection;

        #endregion
    }
}
