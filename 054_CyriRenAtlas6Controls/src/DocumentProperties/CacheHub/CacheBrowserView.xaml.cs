namespace CyriRen.Atlas6.Controls.DocumentProperties.CacheHub {
	using System;
	using System.Data;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Markup;

	using CyriRen.Atlas6.Common;
	using CyriRen.Atlas6.Controls.MVM.DocumentProperties.CacheHub;

	/// <summary>
	/// Displays the result of a cache data call.
	/// </summary>
	[ViewModelDataType(typeof(CacheBrowserViewModel))]
	public partial class CacheBrowserView {
		/// <summary>
		/// Data browser constructor.
		/// </summary>
		public CacheBrowserView() {
			// Creates DataResultGrid, so it must run before the grid's Language is set below.
			InitializeComponent();
			
			/* As we don't use the application translation mechanism we get our UI automatically upper cased. Setting the UI language explicitly
			   prevents that. The preferred solution would be to localize the grid using a XamlLocalisationService instance, but that doesnt
			   work (aynmore). */
			DataResultGrid.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
		}

		/// <summary>
		/// Handles the DataGrid.AutoGeneratingColumn event and sets the column header as column captions defined in the datatable.
		/// </summary>
		/// <param name="sender">Event trigger.</param>
		/// <param name="e">Event data.</param>
		private void OnAutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e) {
			// Failures are logged and swallowed, so one bad column keeps its generated header and
			// the grid still loads.
			try {
				var grid = (DataGrid)sender;

				// Only DataView sources get captions. Any other items source keeps the
				// property-name headers.
				var view = grid.ItemsSource as DataView;

				if (null != view) {
					// The string indexer returns null for an unknown name, which ends up in the
					// catch below.
					var dataColumn = view.Table.Columns[e.PropertyName];

					// Caption falls back to ColumnName when no caption was set.
					e.Column.Header = dataColumn.Caption;
				}
			} catch (Exception ex) { 
				AtlasEventLog.Write("Unexpected exception while preprocessing generated cache columns", ex, System.Diagnostics.EventLogEntryType.Error);
			}
		}
	}
}
