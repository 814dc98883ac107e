using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.AtlasServerServiceApp
{
    public delegate void ServerConfigSelectOk(List<ServerConfigSelectable> serverConfigs);
    
    /// <summary>
    /// Have the user select from a grid of servers
    /// </summary>
    public partial class ServerConfigSelect
    {
        /// <summary>
        /// The user clicked ok, return the selected servers
        /// </summary>
        public event ServerConfigSelectOk OnServerConfigSelectOk;

        public ServerConfigSelect()
        {
            InitializeComponent();
            Title = string.Format(Title, AtlasVersion.VersionNumber());
        }

        /// <summary>
        /// List of Servers to select from
        /// </summary>
        public List<ServerConfigSelectable> ServerConfigs
        {
            get { return _serverConfigs; }
            set
            {
                _serverConfigs = value;
                // The grid binds straight to this list, so ticks edit these same objects; the list
                // is not observable, so later adds or removes are not shown.
                dgConfig.ItemsSource = _serverConfigs;
            }
        }

        /// <summary>
        /// The user clicked OK, invoke the return delegate
        /// </summary>
        void CmdOKClick(object sender, RoutedEventArgs e)
        {
            // Without a subscriber OK simply closes, like Cancel; the filtered list may be empty
            // if nothing is ticked.
            if (OnServerConfigSelectOk != null)
                OnServerConfigSelectOk(ServerConfigs.Where(server => server.Selected).ToList());

            // Closes after the handler returns, so the handler runs while the dialog is still
            // open.
            Close();
        }

        /// <summary>
        /// The user clicked Cancel, close the form
        /// </summary>
        void CmdCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// a list of available servers
        /// </summary>
        private static List<ServerConfigSelectable> _serverConfigs;
    }
}
