/*
 * Shows a dialog for an upload task's properties, such as splitting by company, with its labels
 * localized once per type. The constructor that takes a host wraps the given upload task in a
 * properties view model and binds the window to it. Apply hands the changes to that model, and
 * Cancel closes the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.BatchTasks;


namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form.BatchTasks
{
	/// <summary>
	/// Interaction logic for UploadTaskProperties.xaml
	/// </summary>
	public partial class UploadTaskProperties : frmBase, INotifyPropertyChanged
	{
		/// <summary>
		/// Label IDs that the static constructor looks up. Until it runs, the matching STR_ fields
		/// below hold English defaults.
		/// </summary>
		public static string STR_TITLE_ID = "@LBL364";
		public static string STR_SPLIT_HEADER_ID = "@LBL364";
		public static string STR_SPLIT_BY_COMPANY_ID = "@LBL363";
		public static string STR_APPLY_ID = "@LBL109";
		public static string STR_CANCEL_ID = "@LBL82";

		public static string STR_TITLE = "Upload Task properties";
		public static string STR_SPLIT_HEADER = "Split template";
		public static string STR_SPLIT_BY_COMPANY = "Split by company";
		public static string STR_APPLY = "Apply";
		public static string STR_CANCEL = "Cancel";

		static UploadTaskProperties()
		{
			// Runs once, before the type is first used. One call fetches all five labels, and the
			// Dictionary indexer throws KeyNotFoundException if any ID is missing from the result,
			// which fails type initialization.
			Dictionary<string, string> lang = AtlasLabelResource.GetLabels(new List<string>() { STR_TITLE_ID, STR_SPLIT_HEADER_ID, STR_SPLIT_BY_COMPANY_ID, STR_APPLY_ID, STR_CANCEL_ID });

			STR_TITLE = lang[STR_TITLE_ID];
			STR_SPLIT_HEADER = lang[STR_SPLIT_HEADER_ID];
			STR_SPLIT_BY_COMPANY = lang[STR_SPLIT_BY_COMPANY_ID];
			STR_APPLY = lang[STR_APPLY_ID];
			STR_CANCEL = lang[STR_CANCEL_ID];
		}

		public BatchTaskUploadPropertiesViewModel Model { get; set; }

		#region Constructors

		/// <summary>
		/// With this constructor Model stays null; only the overload that takes a host creates it
		/// and binds the window to it.
		/// </summary>
		public UploadTaskProperties()
		{
			this.InitializeComponent();
		}

		public UploadTaskProperties(AtlasUserControlBase host, UploadTaskViewModel uploadTaskViewModel)
			: base(host)
		{
			this.InitializeComponent();
			Model = new BatchTaskUploadPropertiesViewModel(uploadTaskViewModel);
			Location();
			// Set last, so the XAML bindings resolve against the finished Model.
			this.DataContext = Model;
		}
		#endregion Constructors

		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		public void NotifyPropertyChanged(string property)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(property));
			}
		}

		private void Event_Apply(object sender, RoutedEventArgs e)
		{
			try
			{
				// The window stays open after applying. Failures are shown to the user and logged
				// rather than propagated.
				Model.ApplyChanges();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
				AtlasEventLog.Write(ex);
			}
		}

		private void Event_Cancel(object sender, RoutedEventArgs e)
		{
			try
			{
				Close();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
				AtlasEventLog.Write(ex);
			}
		}

		void Event_TreeItemKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Space toggles the check state of the tree item if its data item implements
			// ICheckable. Other keys and other data types are ignored.
			if (e.Key == System.Windows.Input.Key.Space)
			{
				BatchTaskDesigner.ICheckable typesOnTree = ((System.Windows.FrameworkElement)sender).DataContext as BatchTaskDesigner.ICheckable;

				if (typesOnTree != null)
				{
					typesOnTree.IsChecked = !typesOnTree.IsChecked;
				}
			}
		}
		#endregion Events
	}
}
