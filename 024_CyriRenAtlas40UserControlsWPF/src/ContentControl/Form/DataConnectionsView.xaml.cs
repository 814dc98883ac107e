/*
 * Window that lists the data connections a caller sets as referenced and as available, and closes
 * on OK. Each list goes straight into its control when its property is set.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Client;


namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
	/// <summary>
	/// Interaction logic for DataConnectionsView.xaml
	/// </summary>
	public partial class DataConnectionsView : System.Windows.Window
	{
		#region Constructor
		public DataConnectionsView()
		{
			this.InitializeComponent();
			// The Title set in XAML acts as the format string, with the version number filling
			// {0}.
			Title = string.Format(this.Title,AtlasVersion.VersionNumber());
		}

		/// <summary>
		/// Static, so all instances share the last assigned list. A new window shows that list only
		/// after the setter runs on it.
		/// </summary>
		static List<string> _connectionsReferenced;
		public List<string> ConnectionsReferenced
		{
			get { return _connectionsReferenced; }
			set 
			{ 
				_connectionsReferenced = value;
				lstDataConnectionsReferenced.ItemsSource = _connectionsReferenced;
			}
		}

		static IList<DataConnection> _connectionsAvailable;
		public IList<DataConnection> ConnectionsAvailable
		{
			get { return _connectionsAvailable; }
			set 
			{ 
				_connectionsAvailable = value; 
				dgDataConnectionsAvailable.ItemsSource = _connectionsAvailable;
			}
		}
		#endregion Constructor

		#region Events

		void LstDataConnectionsSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
		}
		#endregion Events

		private void CmdOKClick(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
