/*
 * Builds sample PickControlViewModel instances for the pick control view. Each public property
 * calls CreateSample for a new model and then sets only SelectedContent, so no two samples share
 * items or selection. CreateSample fills two pages with the same layout: two text items and one
 * table item with four columns, whose data comes from a DataTable.
 */
namespace CyriRen.Atlas6.Controls.Common {
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;

	using Telerik.Windows.Diagrams.Core;

	using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
	using CyriRen.Atlas6.Controls.MVM;
	using CyriRen.Atlas6.Controls.MVM.Common;
	using CyriRen.Atlas6.Controls.MVM.Panes;
	using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents;

	/// <summary>
	/// Interaction logic for PickControlView.xaml.
	/// </summary>
	[ViewModelDataType(typeof(PickControlViewModel))]
	public partial class PickControlView {
		/// <summary>
		/// Initializes a new instance of the <see cref="PickControlView"/> class.
		/// </summary>
		public PickControlView() {
			InitializeComponent();
		}

		/// <summary>
		/// Gets a sample model with a preselected text content item.
		/// </summary>
		public static PickControlViewModel SampleText {
			get {
				// The search runs over both pages in order, so this selects the "Customer" text
				// item on Page 1.
				var vm = CreateSample();

				// Select text content
				vm.SelectedContent = vm.Pages.SelectMany(page => page.Children).OfType<TextContentItem>().FirstOrDefault();

				return vm;
			}
		}

		/// <summary>
		/// Gets a sample model with a preselected table content item.
		/// </summary>
		public static PickControlViewModel SampleTable {
			get {
				// This selects the AtlasReport table on Page 1, which is the first table item
				// across the pages.
				var vm = CreateSample();

				// Select table content
				vm.SelectedContent = vm.Pages.SelectMany(page => page.Children).OfType<TableContentItem>().FirstOrDefault();

				return vm;
			}
		}

		/// <summary>
		/// Gets a sample model with a preselected table column item.
		/// </summary>
		public static PickControlViewModel SampleTableColumn {
			get {
				// Tables are flattened into their column items, so the first match is the
				// AccountNum column of Page 1's table.
				var vm = CreateSample();

				// Select table column
				vm.SelectedContent =
					vm.Pages.SelectMany(page => page.Children).OfType<TableContentItem>().SelectMany(table => table.Children).FirstOrDefault();

				return vm;
			}
		}

		/// <summary>
		/// Gets a sample model with no preselected content item.
		/// </summary>
		public static PickControlViewModel SampleNoSelection {
			get {
				var vm = CreateSample();

				// Clear selection
				vm.SelectedContent = null;

				return vm;
			}
		}

		private static PickControlViewModel CreateSample() {
			// The model is created before any content because every text, table and column item
			// takes it as a constructor argument. Pages are added to it only after they are
			// filled.
			var vm = new PickControlViewModel(new List<PageItem>()) {Title = "Pick value"};

			var page1 = new PageItem { Title = "Page 1" };
			var page2 = new PageItem { Title = "Page 2" };

			// Each call creates new items, so Page 1 and Page 2 hold separate objects with the
			// same names and paths.
			Action<PageItem> initPage = page => {
				var fieldText = new TextContentItem("Customer", "AccountNum", "=AccountNum", vm);

				var customerGroup = new TextContentItem("Customer group", "CustGroup", "=CustGroup", vm);

				// Columns are added by name only and so get the DataTable default type. The types
				// passed to TableColumnViewModel are not carried into this table.
				var data = new DataTable();
				var columns = new List<TableColumnViewModel>() {
					new TableColumnViewModel("AccountNum", "Customer", typeof(string)), new TableColumnViewModel("CurrencyCode", "Currency", typeof(string)), new TableColumnViewModel("AmountMST", "Amount", typeof(double)), new TableColumnViewModel("AmountCur", "Amount Currency", typeof(double)),
				};

				columns.ForEach(col => {
					data.Columns.Add(col.Name);
				});

				// Each row lists its values in column order: AccountNum, CurrencyCode, AmountMST,
				// AmountCur.
				var rows = new[] {
					new object[] { "4001", "USD", 100, 110 }, 					
					new object[] { "4002", "USD", 200, 210 },					
					new object[] { "4003", "EUR", 300, 310 },					
					new object[] { "4004", "CAD", 400, 410 }
				};

				rows.ForEach(row => data.InsertRow(row));

				// The column items carry their own Data lists, which are separate from the
				// DataTable rows passed to SetData below.
				var fieldTable = new TableContentItem("AtlasReport", "=AtlasReport", vm) {
					Name = "AtlasReport",
					Children = {
						new TableColumnItem("AccountNum", "=AtlasReport.AccountNum", vm) { Data = { "1001", "1002", "1003", "1004" } }, 
						new TableColumnItem("CurrencyCode", "=AtlasReport.CurrencyCode", vm) { Data = { "USD", "EUR", "AUD" } }, 
						new TableColumnItem("AmountMST", "=AtlasReport.AmountMST", vm) { Data = { 1001m, 1002m, 1003m } }, 
						new TableColumnItem("AmountCur", "=AtlasReport.AmountCur", vm) { Data = { 1001m, 1002m, 1003m } }
					}
				};

				fieldTable.SetData(data);
				fieldTable.ReturnPath = "=AtlasReport";

				page.Children.Add(fieldText);
				page.Children.Add(customerGroup);
				page.Children.Add(fieldTable);
			};

			// The same builder runs once per page before either page is attached to the model.
			initPage(page1);
			initPage(page2);

			vm.Pages.Add(page1);
			vm.Pages.Add(page2);

			return vm;
		}

		private void OnGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e) {
		}
	}
}
