/*
 * Connects add-ins to the desktop client's loaded project. It reads and writes content on pages,
 * resolves named references to values, inserts text, image, PDF and rich-text content, and finds
 * and selects content by name. Every member reaches the application state through Main, which is
 * fetched from the IoC container on each access, so most methods depend on Main.LoadedProject and
 * its active page. GetControlValues tries its sources in a fixed order and stops at the first that
 * yields values: startup options, a named table or chart column, the current selection, query
 * range fields, text content, then document parameters. The four events are raised only through
 * the On/Raise methods here, and the UI scheduler is captured when the object is constructed.
 */
using GalaSoft.MvvmLight.Ioc;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Panes;
using CyriRen.Atlas6.Controls.MVM.Projects;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Containers;
using CyriRen.Atlas6.DesktopClient.MVM.ViewModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight;
using System.IO;

namespace CyriRen.Atlas6.DesktopClient.MVM.AddInImpl
{
	/// <summary>
	/// Implements the add-in core and control navigation over whatever project Main currently has
	/// loaded; it keeps no project state of its own besides the captured scheduler.
	/// </summary>
	public class AddInCore : IAddInCore, IControlNavigation
	{
		/// <summary>
		/// Must be constructed on the UI thread: TaskScheduler.FromCurrentSynchronizationContext
		/// throws InvalidOperationException when the calling thread has no synchronization context.
		/// </summary>
		public AddInCore(ISimpleIoc ioc)
		{
			Ioc = ioc;
			_uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
		}

		/// <summary>
		/// Returned by GetUIScheduler so that callers can schedule continuations back onto the
		/// thread that created this object.
		/// </summary>
		private readonly TaskScheduler _uiScheduler;

		public ISimpleIoc Ioc { get; set; }

		#region CONTROLLING CONTENT

		public object GetActiveSelection()
		{
			return GetSelectedContent();
		}

		/// <summary>
		/// Returns null when no project is loaded or it has no active page. Otherwise it returns
		/// the active layout's selected item, which may itself be null. The hard cast requires any
		/// non-null selection to be an IContentContainer.
		/// </summary>
		public IContentContainer GetSelectedContent()
		{
			var content = (IContentContainer)null;

			if (Main.LoadedProject != null)
			{
				var active = Main.LoadedProject.ActivePage;
				if (active != null)
					content = (IContentContainer)active.ActiveLayout.SelectedItem;
			}

			return content;
		}

		/// <summary>
		/// Only text content yields a value; null is returned for non-containers, empty containers,
		/// and table or chart content alike.
		/// </summary>
		public string GetControlText(object control)
		{
			var container = control as IContentContainer;
			if (container != null)
			{
				var text = container.DisplayedContent as TextContentViewModel;
				if (text != null)
					return text.Text;
			}

			return null;
		}

		/// <summary>
		/// Null is treated as empty, so null and "" match, and the comparison ignores case, so
		/// "Total" and "TOTAL" match too.
		/// </summary>
		public bool IsSameNamedRange(string address1, string address2)
		{
			return (address1 ?? string.Empty).Equals(address2 ?? string.Empty, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Lists the Ids of text contents across all pages in page order; tables, charts and other
		/// content are skipped.
		/// </summary>
		public string[] GetControlNames()
		{
			return GetControls().Where(container => container.DisplayedContent is TextContentViewModel)
						  .Select(txt => txt.DisplayedContent.Id)
						  .ToArray();
		}

		/// <summary>
		/// Requires a loaded project. The SelectMany is deferred, so the pages are only walked when
		/// the result is enumerated.
		/// </summary>
		public IEnumerable<IContentContainer> GetControls()
		{
			return Main.LoadedProject.Pages.SelectMany(page => page.ActiveLayout.GetContents());
		}

		/// <summary>
		/// Builds the result in stages, each guarded by isResolved so that later sources run only
		/// when earlier ones gave nothing. A reference that ParseReference rejects returns an
		/// empty, unresolved result.
		/// </summary>
		public ResolveControlResult GetControlValues(ResolveControlParameter parameter)
		{
			bool isResolved = false;
			var result = new ResolveControlResult();
			var reference = ParseReference(parameter.ControlName);

			if (reference != null)
			{
				// query startup options first.
				if ((Main.StartupOptions != null) && (Main.StartupOptions.GetControlValues != null))
				{
					// The startup-options callback receives the raw control name, not the parsed
					// reference. When it resolves, its values are the whole answer.
					var resolveResult = Main.StartupOptions.GetControlValues(parameter.ControlName, parameter.IsContextual, parameter.IsFormatted);
					if (resolveResult.IsResolved)
					{
						result.IsResolved = true;
						result.Values.AddRange(resolveResult.Values);
						isResolved = true;
					}
				}

				// Table-column references are settled only by a named table or chart. When neither
				// matches, the result stays unresolved, because the fallbacks in the else branch
				// are not tried for them.
				if (!isResolved && reference.IsTableColumn)
				{
					var refName = reference.Name;
					var refColumn = reference.ColumnName;

					// A chart is looked up only when no table content carries that name.
					var tableContent = GetTableContent(refName);
					if (tableContent != null)
					{
						var columnIndex = GetTableColumnIndex(tableContent, refColumn);
						if (columnIndex >= 0)
						{
							// Contextual calls with a row selection return only the selected rows.
							// Otherwise every row of the DataTable is returned. For example, with
							// 3 of 10 rows selected, a contextual call gives 3 values and a
							// non-contextual call gives 10.
							if (tableContent.SelectedRows.Any() && parameter.IsContextual)
							{
								// columnIndex is used as a position within each DataRow.
								result.Values.AddRange(tableContent.SelectedRows.Select(row => row.Row[columnIndex]));
							}
							else
							{
								result.Values.AddRange(tableContent.DataTable.AsEnumerable().Select(row => row[columnIndex]));
							}
							isResolved = true;
						}
					}
					else
					{
						var chartContent = GetChartContent(refName);
						if (chartContent != null)
						{
							var categoryColumn = GetChartCategoryColumn(chartContent);
							// Only the chart's category column (the first series' X-axis column)
							// can be referenced. This name match is case-sensitive, unlike the
							// table-column lookups.
							if ((categoryColumn != null) && categoryColumn.Name.Equals(refColumn))
							{
								if (chartContent.Selection != null)
								{
									result.Values.Add(chartContent.Selection.Data.Category);
								}
								else
								{
									// Without a chart selection, categories are merged across all
									// series and de-duplicated. For example, series with A,B and
									// B,C yield A,B,C.
									result.Values.AddRange(chartContent.Data.SeriesData.SelectMany(s => s.Data).Select(data => data.Category).Distinct());
								}
								isResolved = true;
							}
						}
					}
				}
				else
				{
					// In the contextual path, the reference name is treated as a column of
					// whichever table or chart is currently selected.
					if (!isResolved && parameter.IsContextual)
					{
						var active = GetSelectedContent();
						if (active != null)
						{
							var name = reference.Name;

							if (active.DisplayedContent is TableContentViewModel)
							{
								var tableContent = active.DisplayedContent as TableContentViewModel;
								var columnIndex = GetTableColumnIndex(tableContent, name);
								if (columnIndex >= 0)
								{
									if (tableContent.SelectedRows.Any())
									{
										result.Values.AddRange(tableContent.SelectedRows.Select(row => row.Row[columnIndex]));
										isResolved = true;
									}
									else
									{
										// With no rows selected, values from all rows are added.
										result.Values.AddRange(tableContent.DataTable.AsEnumerable().Select(row => row[columnIndex]));
										isResolved = true;
									}
								}
							}
							else if (active.DisplayedContent is ChartContentViewModel)
							{
								var chartContent = active.DisplayedContent as ChartContentViewModel;
								var categoryColumn = GetChartCategoryColumn(chartContent);

								if ((categoryColumn != null) && categoryColumn.Name.Equals(name))
								{
									if (chartContent.Selection != null)
									{
										result.Values.Add(chartContent.Selection.Data.Category);
									}
									else
									{
										result.Values.AddRange(chartContent.Data.SeriesData.SelectMany(s => s.Data).Select(data => data.Category).Distinct());
									}
									isResolved = true;
								}
							}
						}
					}

					if (!isResolved && parameter.IsContextual)
					{
						// Takes the first query at the selection whose presentation is not a
						// lookup. Its range fields are then searched across all master and server
						// queries.
						var item = Main.AddInAtlas.GetQueriesAtSelection(GetActiveSelection())
												  .FirstOrDefault(q => !(q.Presentation is LookupPresentation));

						if (item != null)
						{
							// The match uses the full control name, not the parsed reference name,
							// and ignores case.
							var range = item.UnionQuery.MasterQueries.SelectMany(master => master.ServerQueries.SelectMany(server => server.GetRangeFields()))
															.FirstOrDefault(q => q.Name.Equals(parameter.ControlName, StringComparison.InvariantCultureIgnoreCase));

							if (range != null)
							{
								var rangeValue = (range.Value ?? "").ToString();

								// A value starting with "=" is itself a reference. Re-parsing
								// replaces the reference used by the two steps below, and if
								// parsing fails, both steps are skipped.
								if (rangeValue.StartsWith("="))
								{
									// Update the reference as per the value contained within the range field.
									reference = ParseReference(rangeValue);
								}
								else
								{
									// hardcoded value

									result.Values.Add(rangeValue);
									isResolved = true;
								}
							}
						}
					}

					if (!isResolved && reference != null)
					{
						// Looks for a text content whose Id is the reference name and returns its
						// current text.
						var container = GetContentContainer(reference.Name, Main.LoadedProject);
						if ((container != null) && (container.DisplayedContent is TextContentViewModel))
						{
							var text = container.DisplayedContent as TextContentViewModel;

							result.Values.Add(text.Text);
							isResolved = true;
						}
					}

					if (!isResolved && reference != null)
					{
						// The last resort is the controller's document parameter. A null parameter
						// value is returned as an empty string.
						var paramItem = this.Atlas.ResolveParameter(reference.Name);
						if (paramItem != null)
						{
							result.Values.Add((paramItem.Value ?? string.Empty).ToString());
							isResolved = true;
						}
					}
				}
			}

			// Overwrites the flag unconditionally, so IsResolved always mirrors whether any stage
			// produced values.
			result.IsResolved = isResolved;
			return result;
		}

		/// <summary>
		/// Parses the specified reference.  If it is not a valid Atlas 6 reference, the func returns NULL.
		/// </summary>
		public AtlasReference ParseReference(string refersTo)
		{
			return AtlasReference.ParseAddIn(refersTo);
		}

		/// <summary>
		/// Returns null when the chart, its data or its first series is missing, or when there is
		/// no series data. Only the first series' X-axis column counts.
		/// </summary>
		private static Column GetChartCategoryColumn(ChartContentViewModel chartContent)
		{
			if ((chartContent != null) && (chartContent.Data != null) && chartContent.Data.SeriesData.Any() && (chartContent.Data.SeriesData[0].Series != null))
			{
				return chartContent.Data.SeriesData[0].Series.XAxisColumn;
			}
			return null;
		}

		private TableContentViewModel GetTableContent(string tableName)
		{
			return FindContentByName(tableName) as TableContentViewModel;
		}

		private ChartContentViewModel GetChartContent(string name)
		{
			return FindContentByName(name) as ChartContentViewModel;
		}

		/// <summary>
		/// Resolves by content Id through GetContentContainer, so the first case-insensitive match
		/// across pages wins. It returns null when no container matches.
		/// </summary>
		private ContentViewModelBase FindContentByName(string name)
		{
			var container = GetContentContainer(name, Main.LoadedProject);
			ContentViewModelBase content = null;
			if (container != null)
				content = container.DisplayedContent;
			return content;
		}

		/// <summary>
		/// Tries three sources in order and returns -1 when none match or tableContent is null. The
		/// first two compare ignoring case. OutputColumns matches on name or label, and the
		/// DataTable columns match on name only.
		/// </summary>
		private int GetTableColumnIndex(TableContentViewModel tableContent, string columnName)
		{
			var columnIndex = -1;
			if (tableContent != null)
			{
				// find the index of the query result column. tableContent.OutputColumns is not in the same order as the query result columns. ie. it can be a subset of query result columns
				// ie. if a child table is added, tableContent.OutputColumns will only contain columns as per the child table, which is a subset of the complete query result columns
				var column = tableContent.OutputColumns.FirstOrDefault(c => c.Name.Equals(columnName, StringComparison.InvariantCultureIgnoreCase) || c.Label.Equals(columnName, StringComparison.InvariantCultureIgnoreCase));
				if (column != null)
					columnIndex = tableContent.OutputColumns.IndexOf(column);

				// TableContentViewModel.OutputColumns only contains query result columns present on the main (root) table. If the columnName is present on child table, retrieve it using data table columns.
				if ((columnIndex < 0) && (tableContent.DataTable != null))
				{
					var dataTableColumn = tableContent.DataTable.Columns.OfType<System.Data.DataColumn>().FirstOrDefault(c => c.ColumnName.Equals(columnName, StringComparison.InvariantCultureIgnoreCase));
					if (dataTableColumn != null)
						columnIndex = tableContent.DataTable.Columns.IndexOf(dataTableColumn);
				}

				// The final fallback uses the report of the first report-presentation query at the
				// current selection. The index is counted among visible report columns only. For
				// example, with columns A (visible), B (hidden) and C (visible), "C" gives index
				// 1.
				if (columnIndex < 0)
				{
					var report = Main.AddInAtlas.GetQueriesAtSelection(GetActiveSelection())
														.Where(query => query.Presentation is ReportPresentation)
														.Select(query => (ReportPresentation)query.Report)
														.FirstOrDefault();

					if (report != null)
					{
						var reportColumns = report.OutputColumns.Where(c => c.IsVisible).ToList();
						var reportColumn = reportColumns.FirstOrDefault(c => c.Name.Equals(columnName, StringComparison.InvariantCultureIgnoreCase) || c.Label.Equals(columnName, StringComparison.InvariantCultureIgnoreCase));
						if (reportColumn != null)
							columnIndex = reportColumns.IndexOf(reportColumn);
					}
				}
			}

			return columnIndex;
		}

		/// <summary>
		/// Builds a tree with one node per page and shows the pick dialog. It returns the dialog
		/// view model's Result, or an empty string when no project is loaded.
		/// </summary>
		public string PickRange(string label)
		{
			if (Main.LoadedProject != null)
			{
				var pageItem = Main.LoadedProject.Pages.Select(page => CreatePageItem(page)).ToList();
				// Each document parameter becomes a text item carrying its current value (empty
				// for null), its name and the path "=" followed by the name.
				var paramItems = Main.LoadedProject.DocumentQueryManager.GetParameters().Select(paramItem => new TextContentItem(((paramItem.Value ?? string.Empty).ToString()), paramItem.Name, "=" + paramItem.Name, null)).ToArray();

				// The Parameters group is added only when parameters exist, and is placed before
				// every page node.
				if (paramItems.Any())
				{
					var pageArgsItem = new PageItem();
					pageArgsItem.Title = "Parameters";
					pageArgsItem.Children.AddRange(paramItems);
					pageItem.Insert(0, pageArgsItem);
				}

				var pickControlVm = new PickControlViewModel(pageItem);
				pickControlVm.Title = "Pick content";

				Main.AddInView.ShowPickControlDialog(pickControlVm);

				return pickControlVm.Result;
			}

			return string.Empty;
		}

		/// <summary>
		/// Keeps only text, table and chart content. Tables with sparklines and charts without
		/// series data are dropped. Children are grouped as texts, then tables, then charts,
		/// regardless of their order in the layout.
		/// </summary>
		private static PageItem CreatePageItem(PageViewModel page)
		{
			var pageItem = new PageItem { Title = page.Title };
			var contents = page.ActiveLayout.GetContents()
								.Select(container => container.DisplayedContent)
								.Where(content => content is TextContentViewModel || content is TableContentViewModel || content is ChartContentViewModel)
								.ToArray();

			var textItems = contents.OfType<TextContentViewModel>()
									.Select(item => new TextContentItem(item.Text, item.Id, string.Format("={0}", item.Id), null));

			var chartItems = contents.OfType<ChartContentViewModel>()
									 .Select(item => CreateChartItem(item))
									 .Where(item => item != null);

			var tableItems = contents.OfType<TableContentViewModel>()
									 .Where(table => !table.HasSparklines)
									 .Select(item => CreateTableItem(item));

			pageItem.Children.AddRange(textItems.Cast<ContentItem>().Concat(tableItems).Concat(chartItems));
			return pageItem;
		}

		/// <summary>
		/// Returns null when the chart has no data or no series data, and CreatePageItem filters
		/// such charts out.
		/// </summary>
		private static TableContentItem CreateChartItem(ChartContentViewModel item)
		{
			if ((item.Data != null) && item.Data.SeriesData.Any())
			{
				var chartItem = new TableContentItem(item.Id, string.Format("={0}", item.Id), null);
				chartItem.CanSelectPath = false;
				// The projection is cut to its First element, so only the first series' X-axis
				// column is offered. Its data is the distinct categories of all series combined.
				chartItem.Children.Add(item.Data.SeriesData.Select(d => d.Series).Select(series =>
				{
					var columnItem = new TableColumnItem(series.XAxisColumn.Name, string.Format("={0}.{1}", item.Id, series.XAxisColumn.Name), null);
					columnItem.Data.AddRange(item.Data.SeriesData.SelectMany(s => s.Data).Select(data => (object)data.Category).Distinct());
					return columnItem;
				}).First());
				return chartItem;
			}

			return null;
		}

		/// <summary>
		/// Builds a preview item from at most the first 5 rows, copying only the output columns by
		/// name. Each column child therefore holds at most 5 sample values, and its path is
		/// "=Id.Column".
		/// </summary>
		private static TableContentItem CreateTableItem(TableContentViewModel item)
		{
			var tableItem = new TableContentItem(item.Id, string.Format("={0}", item.Id), null);
			var data = new DataTable();
			item.OutputColumns.Select(c => new DataColumn(c.Name)).ToList().ForEach(col => data.Columns.Add(col));
			item.DataTable.AsEnumerable().Take(5).ToList().ForEach(row =>
			{
				var newRow = data.NewRow();
				foreach (var outputColumn in item.OutputColumns)
					newRow[outputColumn.Name] = row[outputColumn.Name];
				data.Rows.Add(newRow);
			});
			tableItem.SetData(data);

			foreach (var outputColumn in item.OutputColumns)
			{
				var column = new TableColumnItem(outputColumn.Name, string.Format("={0}.{1}", tableItem.Name, outputColumn.Name), null);
				column.Data.AddRange(tableItem.Data.AsEnumerable().Select(row => row[column.Name]).ToArray());
				tableItem.Children.Add(column);
			}

			tableItem.ReturnPath = string.Format("={0}", tableItem.Name);
			return tableItem;
		}

		public event Action<object> ValueChanged;

		/// <summary>
		/// Finds the content container with a given content name.
		/// </summary>
		public IContentContainer GetContentContainer(string name, ProjectViewModel projectViewModel)
		{
			return
				projectViewModel.Pages.SelectMany(page => page.ActiveLayout.GetContents())
									  .Where(container => container.DisplayedContent != null)
									  .FirstOrDefault(content => content.DisplayedContent.Id.Equals(name, StringComparison.InvariantCultureIgnoreCase));
		}

		#endregion

		#region CREATE/INSERT CONTENT

		/// <summary>
		/// Requires a loaded project with an active page, and creates the container in that page's
		/// active layout.
		/// </summary>
		public IContentContainer CreateContentContainer()
		{
			return Main.LoadedProject.ActivePage.ActiveLayout.CreateContainer();
		}

		/// <summary>
		/// Reuses the selected container when there is one, replacing its content. Otherwise it
		/// creates a container, which is sized 100 by 26 when it is a diagram node.
		/// </summary>
		public void InsertTextField(string contentTitle)
		{
			var content = Main.AddInCore.GetSelectedContent();
			if (content == null)
			{
				content = Main.AddInCore.CreateContentContainer();
				var diagram = content as DiagramNodeViewModel;
				if (diagram != null)
				{
					diagram.Width = 100;
					diagram.Height = 26;
				}
			}

			var reportHeaderTextContent = CreateTextContent();
			reportHeaderTextContent.Id = contentTitle;
			reportHeaderTextContent.IsShowBorder = true;

			content.DisplayedContent = reportHeaderTextContent;
		}

		/// <summary>
		/// The style is built from the model of the last selected text style when one exists.
		/// Otherwise the view model keeps its default style.
		/// </summary>
		public TextContentViewModel CreateTextContent()
		{
			var textViewModel = new TextContentViewModel();

			if (Main.LastSelectedTextStyle != null)
			{
				textViewModel.Style = TextStyleViewModel.FromModel(Main.LastSelectedTextStyle.ToModel());
			}

			return textViewModel;
		}

		public event Action<object> SelectionChanged;

		public event Action<IDropInfo> DropSnippet;

		/// <summary>
		/// Does nothing without a loaded project and active page. Rich text gets a bordered
		/// selection style. A file becomes PDF or image content depending on its extension. Any
		/// other insert type adds nothing and clears the selection.
		/// </summary>
		private void InsertContent(IInsertContent insertInfo)
		{
			var addedNode = (IContentContainer)null;
			var loadedProject = Main.LoadedProject;
			if (loadedProject != null)
			{
				var activePage = loadedProject.ActivePage;
				if (activePage != null)
				{
					if (insertInfo is InsertRtfContent)
					{
						var rtfContent = new RtfContentViewModel();
						rtfContent.Id = ((InsertRtfContent)insertInfo).Name;

						rtfContent.SelectionStyle.IsShowBorder = true;
						addedNode = InsertContentContainer(rtfContent, default(double?), default(double?));
					}
					else if (insertInfo is InsertFileContent)
					{
						var fileContent = (InsertFileContent)insertInfo;
						// A missing file throws NotSupportedException. The Insert command handlers
						// catch it and show it as an error.
						if (fileContent.File.Exists)
						{
							var contentWidth = (double?)null;
							var contentHeight = (double?)null;
							var fileContents = File.ReadAllBytes(fileContent.File.FullName);
							var content = (ContentViewModelBase)null;
							// FileInfo.Extension includes the dot, so this checks for a
							// case-insensitive "pdf" suffix such as ".PDF".
							if (fileContent.File.Extension.EndsWith("pdf", StringComparison.InvariantCultureIgnoreCase))
							{
								content = new PdfContentViewModel(fileContents) { SourceFileName = fileContent.File.FullName };
							}
							else
							{
								var imageContent = new ImageContentViewModel(fileContents) { SourceFileName = fileContent.File.Name };
								content = imageContent;

								// When the image cannot be decoded into a source, both sizes stay
								// null and InsertContentContainer falls back to 320 by 240.
								if (imageContent.ImageSource != null)
								{
									var sourceWidth = imageContent.ImageSource.Width;
									var sourceHeight = imageContent.ImageSource.Height;
									var sourceSize = new Size(sourceWidth, sourceHeight);

									switch (activePage.PageOrientation)
									{
										case PageOrientation.Portrait:
											// In portrait, the height is capped at 75% of the page
											// height and the width is derived by ratio. For
											// example, a 1600-high image on a 1000-high page gets
											// height 750. In landscape, the width is capped the
											// same way instead.
											contentHeight = Math.Min(sourceHeight, activePage.Size.Height * 0.75);
											contentWidth = ProjectDefaultConstants.SizeRatioByHeight(sourceSize, contentHeight.Value).Width;
											break;

										case PageOrientation.Landscape:
											contentWidth = Math.Min(sourceWidth, activePage.Size.Width * 0.75);
											contentHeight = ProjectDefaultConstants.SizeRatioByWidth(sourceSize, contentWidth.Value).Height;
											break;

										default:
											throw new ArgumentOutOfRangeException();
									}
								}
							}

							// The Id is the file name without its extension. It is not made unique
							// here, unlike rich text, whose name comes from GetUniqueContentName.
							content.Id = Path.GetFileNameWithoutExtension(fileContent.File.Name);
							addedNode = InsertContentContainer(content, contentWidth, contentHeight);
						}
						else
						{
							throw new NotSupportedException("Unsupported content info: " + insertInfo);
						}
					}

					// Selects the new container, which is null when nothing was inserted.
					activePage.ActiveLayout.SelectedItem = addedNode;
				}
			}
		}

		/// <summary>
		/// Sizes apply only to diagram nodes, and only when both are given. Otherwise such a node
		/// gets 320 by 240.
		/// </summary>
		private IContentContainer InsertContentContainer(ContentViewModelBase content, double? contentWidth, double? contentHeight)
		{
			var addedNode = Main.AddInCore.CreateContentContainer();
			var diagram = addedNode as DiagramNodeViewModel;
			if (diagram != null)
			{
				if (contentWidth.HasValue && contentHeight.HasValue)
				{
					diagram.Width = contentWidth.Value;
					diagram.Height = contentHeight.Value;
				}
				else
				{
					diagram.Width = 320.0;
					diagram.Height = 240.0;
				}
			}

			addedNode.DisplayedContent = content;
			return addedNode;
		}

		public void InsertField(string name)
		{
			this.InsertTextField(name);
		}

		#endregion

		#region ACTIVE ALIASES

		/// <summary>
		/// Resolved from the IoC container on every access, so it always reflects the currently
		/// registered MainViewModel.
		/// </summary>
		public MainViewModel Main => Ioc.GetInstance<MainViewModel>();

		public bool ContentNameExists(string contentName)
		{
			return Main.AddInCore.GetContentContainer(contentName, Main.LoadedProject) != null;
		}

		public void SetTextContent(string controlName, string text, bool isContextual)
		{
			// Removes every "=" from the name, not just a leading one, before the lookup. Non-text
			// content is left untouched.
			var content = GetContentContainer(controlName.Replace("=", ""), this.Main.LoadedProject) as IContentContainer;
			var textContent = content?.DisplayedContent as TextContentViewModel;
			if (textContent != null)
				textContent.Text = text;
		}

		public IAddInDocument ActiveDocument => Main.ActiveProject;

		public void OnSelectionChanged(IContentContainer value)
		{
			if (SelectionChanged != null)
				SelectionChanged(value);
		}

		/// <summary>
		/// Unknown pane ids return null.
		/// </summary>
		public IAtlasTaskPane FindPane(TaskPaneId id)
		{
			IAtlasTaskPane pane = null;
			if (id == TaskPaneId.Left)
				pane = Main.LeftPaneViewModel;
			else if (id == TaskPaneId.Right)
				pane = Main.RightPaneViewModel;
			else if (id == TaskPaneId.Bottom)
				pane = Main.BottomPaneViewModel;
			return pane;
		}

		public TaskScheduler GetUIScheduler()
		{
			return _uiScheduler;
		}

		public void OnValueChanged(ContentViewModelBase content)
		{
			if (ValueChanged != null)
				ValueChanged(content);
		}

		#endregion

        /// <summary>
        /// Walks every page's active layout in order and adds an entry for each container that
        /// holds content. Empty containers are skipped.
        /// </summary>
        public List<ControlEntry> GetDocumentControls()
        {
            var controls = new List<ControlEntry>();
            if (Main.LoadedProject != null)
            {
                for (var pageIndex = 0; pageIndex < Main.LoadedProject.Pages.Count; pageIndex++)
                {
                    var page = Main.LoadedProject.Pages[pageIndex];
                    foreach (var container in page.ActiveLayout.GetContents())
                    {
                        var content = container.DisplayedContent;
                        if (content != null)
                        {
                            var control = CreateControlEntry(pageIndex, page, content);
                            controls.Add(control);
                        }
                    }
                }
            }

            return controls;
        }
        private static ControlEntry CreateControlEntry(int pageIndex, PageViewModel page, ContentViewModelBase content)
        {
            // Titles use 1-based page numbers. For example, index 1 on a page titled "Summary"
            // gives "Page 2 (Summary)".
            return new ControlEntry(string.Format("Page {0} ({1})", pageIndex + 1, page.Title), content.Id)
            {
                Details = new ControlDetails(page, content)
                {
                    PageIndex = pageIndex
                }
            };
        }
        /// <summary>
        /// Navigates using the page index stored when the entry was created, so that index must
        /// still lie within Pages. The container is found again by Id rather than through the
        /// stored content.
        /// </summary>
        public void SelectControl(ControlEntry control)
        {
            if (Main.LoadedProject != null)
            {
                var controlDetail = control.Details as ControlDetails;
                if (controlDetail != null)
                {
                    var page = Main.LoadedProject.Pages[controlDetail.PageIndex];
                    var container = GetContentContainer(control.Id, Main.LoadedProject);

                    if (page != null && container != null)
                    {
                        Main.NavigateToPage(Main.LoadedProject, page);
                        Main.AddInAtlas.SelectContentNode(container);
                    }
                }
            }
        }
        /// <summary>
        /// Unlike the ControlEntry overload, the page is found by searching each page's active
        /// layout for the container.
        /// </summary>
        public void SelectControl(string controlName)
        {
            if (!string.IsNullOrEmpty(controlName))
            {
                if (Main.LoadedProject != null)
                {
                    var container = GetContentContainer(controlName, Main.LoadedProject);
                    if (container != null)
                    {
                        var page = GetContainerPage(container);
                        if (page != null)
                        {
                            Main.NavigateToPage(Main.LoadedProject, page);
                            Main.AddInAtlas.SelectContentNode(container);
                        }
                    }
                }
            }
        }
        private PageViewModel GetContainerPage(IContentContainer container)
        {
            if (container != null)
            {
                foreach (var page in Main.LoadedProject.Pages)
                {
                    if (page.ActiveLayout != null && page.ActiveLayout.GetContents().Contains(container))
                        return page;
                }
            }

            return null;
        }

        /// <summary>
        /// Describes the selected container's content on the active page, or returns null when
        /// there is no selection, no content or no active page.
        /// </summary>
        ControlEntry IControlNavigation.GetSelectedControl()
        {
            var container = GetSelectedContent();
            if (container != null)
            {
                var content = container.DisplayedContent;
                if (content != null)
                {
                    if (Main.LoadedProject != null && Main.LoadedProject.ActivePage != null)
                    {
                        var page = Main.LoadedProject.ActivePage;

                        return CreateControlEntry(Main.LoadedProject.Pages.IndexOf(Main.LoadedProject.ActivePage), page, content);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Renames only the first case-insensitive Id match. Nothing here checks that newName is
        /// unused.
        /// </summary>
        public void RenameControlName(string oldName, string newName)
        {
            var container = GetContentContainer(oldName, Main.LoadedProject);
            if (container != null)
            {
                var content = container.DisplayedContent;
                if (content != null)
                {
                    content.Id = newName;
                }
            }
        }

        public bool IsDragDropSupported => true;

        /// <summary>
        /// Reading returns false when Main is unavailable, and writing does nothing in that case.
        /// </summary>
        public bool IsBusy
        {
            get { return Main != null && Main.IsBusy; }
            set
            {
                if (Main != null)
                    Main.IsBusy = value;
            }
        }

        public void OnDropSnippet(DesktopClientDropInfo drop)
        {
            if (DropSnippet != null)
                DropSnippet(drop);
        }

        public event Action DocumentOpened;

        public void RaiseDocumentOpened()
        {
            // Copying the delegate first means that a handler removed between the null check and
            // the call cannot cause a null invocation.
            var handler = DocumentOpened;
            if (handler != null)
                handler();
        }

        #region COMMANDS

        /// <summary>
        /// Each property read creates a new RelayCommand instance.
        /// </summary>
        public RelayCommand InsertImageCommand => new RelayCommand(InsertImage);

        public RelayCommand InsertPdfCommand => new RelayCommand(InsertPdf);
        public RelayCommand InsertRtfCommand => new RelayCommand(InsertRtf);

        /// <summary>
        /// Errors from the dialog or the insertion are shown to the user rather than propagated.
        /// The left pane is hidden before the insertion runs.
        /// </summary>
        private void InsertImage()
        {
            try
            {
                var file = Atlas.View.ShowOpenDialog("Select image", "Image Files (*.jpg;*.jpeg;*.png)|*.jpg;*.jpeg;*.png");
                if (file != null)
                {
                    this.Main.LeftPaneViewModel.Visible = false;
                    InsertContent(new InsertFileContent(file));
                }
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage("Failed to insert image", ex);
            }
        }

        private void InsertRtf()
        {
            try
            {
                // Here the pane is hidden only after a successful insertion, so it stays visible
                // when insertion throws.
                InsertContent(new InsertRtfContent(Atlas.GetUniqueContentName("Rtf")));
                this.Main.LeftPaneViewModel.Visible = false;
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage("Failed to insert Rich text content", ex);
            }
        }

        AtlasController Atlas => Main.Controller;

        private void InsertPdf()
        {
            try
            {
                var file = Atlas.View.ShowOpenDialog("Select pdf", "PDF Document(*.pdf)|*.pdf");
                if (file != null)
                {
                    this.Main.LeftPaneViewModel.Visible = false;
                    InsertContent(new InsertFileContent(file));
                }
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage("Failed to insert pdf", ex);
            }
        }
        #endregion

        /// <summary>
        /// Each call wraps GetControlValues in a new resolver, so resolution always runs against
        /// the currently loaded project.
        /// </summary>
        public ReferenceResolverBase GetReferenceResolver()
        {
            return new ReferenceResolver(GetControlValues);
        }
    }
}
