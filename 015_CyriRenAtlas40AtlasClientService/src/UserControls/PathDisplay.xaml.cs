/*
 * Holds a reference to a data connection view model for a path display and accepts a write-only
 * ReadOnly flag.
 */
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasClientServiceApp.ViewModel;

namespace CyriRen.Atlas40.AtlasClientServiceApp.UserControls
{
    /// <summary>
    /// Interaction logic for PathDisplay.xaml
    /// </summary>
    public partial class PathDisplay : UserControl
    {
        #region Public members

        public PathDisplay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The flag cannot be read back. Each value is passed to UIUpdate.
        /// </summary>
        public bool ReadOnly
        {
            set { UIUpdate(value); }
        }

        #endregion

        #region Private members

        private AtlasDataConnectionViewModel _dataConnection;

        private void UIUpdate(bool state)
        {
        }

        /// <summary>
        /// This only stores the reference; it does not change the DataContext.
        /// </summary>
        public AtlasDataConnectionViewModel DataConnection
        {
            get { return _dataConnection; }
            set
            {
                _dataConnection = value;
            }
        }

        #endregion

    }
}
