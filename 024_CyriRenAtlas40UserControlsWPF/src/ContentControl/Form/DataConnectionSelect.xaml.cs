/*
 * A topmost window that lets the user pick an available data connection in place of a missing one.
 * The caller sets DataConnections, which fills the list with names sorted by name, and
 * MissingConnectionName, which fills the message. The caller may also turn off Replace or Replace
 * All, and then either subscribes to the two events or reads SelectedDataConnection after the
 * window closes. Each button closes the window first. When no handler is attached, the choice is
 * stored as a DataConnection object, and Cancel clears it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;
using DataConnection = CyriRen.Atlas40.AtlasCommon.Client.DataConnection;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    /// <summary>
    /// Interaction logic for DataConnectionSelect.xaml
    /// </summary>
    public partial class DataConnectionSelect 
    {
        public event DataConnectionSelectUpdate OnDataConnectionSelectUpdate;
        public event DataConnectionReplaceAll OnDataConnectionReplaceAll;
        /// <summary>
        /// Limits on the two buttons. They take effect only at the next selection change, in
        /// LstDataConnectionsSelectionChanged.
        /// </summary>
        bool _replaceEnabled = true;
        bool _replaceAllEnabled = true;
        public DataConnectionSelect()
        {
            InitializeComponent();
            this.Topmost = true;
            // The Title text is used as a format string, with {0} filled by the version number.
            this.Title = string.Format(this.Title, AtlasVersion.VersionNumber());           
           
        }

        private void CmdReplaceClick(object sender, RoutedEventArgs e)
        {
            this.Close();
            // The event receives only the selected name, and SelectedDataConnection is left
            // unchanged on this path.
            if (OnDataConnectionSelectUpdate != null)
                OnDataConnectionSelectUpdate((string)lstDataConnections.SelectedItem);
            else
                _selectedDataConnection = FindSelectedDataConnection();
        }

        private void CmdReplaceAllClick(object sender, RoutedEventArgs e)
        {
            this.Close();

            if (OnDataConnectionReplaceAll != null)
                OnDataConnectionReplaceAll(MissingConnectionName, (string)lstDataConnections.SelectedItem);
            else
                _selectedDataConnection = FindSelectedDataConnection();
        }

        /// <summary>
        /// Maps the selected name back to its DataConnection. It returns null when nothing is
        /// selected or no list was set, and the first match when names repeat.
        /// </summary>
        private DataConnection FindSelectedDataConnection()
        {
            var name = lstDataConnections.SelectedItem as string;
            if (name == null || _dataConnections == null)
                return null;
            return _dataConnections.FirstOrDefault(dc => dc.ConnectionName == name);
        }

        private void CmdCancelClick(object sender, RoutedEventArgs e)
        {
            this.Close();
            _selectedDataConnection = null;
        }

        public bool ReplaceEnabled
        {
            get { return _replaceEnabled; }
            set { _replaceEnabled = value; }
        }
        public bool ReplaceAllEnabled
        {
            get { return _replaceAllEnabled; }
            set { _replaceAllEnabled = value; }
        }
        private void LstDataConnectionsSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A SelectedIndex of -1 means nothing is selected, so both buttons are disabled.
            cmdReplaceAll.IsEnabled = !lstDataConnections.SelectedIndex.Equals(-1) && ReplaceAllEnabled;
            cmdReplace.IsEnabled = !lstDataConnections.SelectedIndex.Equals(-1) && ReplaceEnabled;
        }
        private IList<DataConnection> _dataConnections;
        public IList<DataConnection> DataConnections
        {
            get { return this._dataConnections; }
            set
            {
                this._dataConnections = value;
                // Throws on a null list because OrderBy runs on it. Only names are shown, which is
                // why FindSelectedDataConnection looks the object up again by name.
                lstDataConnections.ItemsSource = DataConnections.OrderBy(dc=>dc.ConnectionName).Select(dc => dc.ConnectionName);
            }
        }
        private string _missingConnectionName;
        public string MissingConnectionName
        {
            get
            {
                return _missingConnectionName;
            }
            set
            {
                _missingConnectionName = value;
                // The message is formatted in place, so the first assignment uses up its {0}
                // placeholder and later assignments leave the text unchanged.
                tbMessage.Text = string.Format(tbMessage.Text, MissingConnectionName);
            }
        }

        private DataConnection _selectedDataConnection;
        public DataConnection SelectedDataConnection
        {
            get { return _selectedDataConnection; }
        }

    }
}
