/*
 * Routes add-in commands and selection changes to a document's left and right task panes. Host
 * panes are found or created lazily, and each one is bound to its own PaneViewModel whose content
 * is a Navigation stack. Queries with a cache presentation go to the right pane through the cache
 * inspector, and all other queries go to the left pane through the report inspector.
 * RightPaneState records what the right pane last showed, and UpdatePanes reads it when the
 * selection changes. IsIgnoreSelectionChanges suppresses that handling while a cache inspection
 * selects a control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.AddInOptions;
using CyriRen.Atlas6.Controls.MVM.DocumentProperties;
using CyriRen.Atlas6.Controls.MVM.DocumentProperties.CacheHub;
using CyriRen.Atlas6.Controls.MVM.DocumentProperties.Navigation;
using CyriRen.Atlas6.Controls.MVM.DocumentProperties.Parameters;
using CyriRen.Atlas6.Controls.MVM.DocumentProperties.PropertiesContainer;
using CyriRen.Atlas6.Controls.MVM.DrillDown;
using CyriRen.Atlas6.Controls.MVM.Inspectors;
using CyriRen.Atlas6.Controls.MVM.Inspectors.Cache;
using CyriRen.Atlas6.Controls.MVM.Uploads;
using CyriRen.Atlas6.Controls.MVM.Wizards;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.CommonClient.AddIn.Common;

namespace CyriRen.Atlas6.Controls.MVM.Panes
{
	public class PanesNavigation : IAtlasPanes
	{
		/// <summary>
		/// Root view models for the three host panes. GetOrCreatePane attaches each one to its pane
		/// when that pane is first resolved.
		/// </summary>
		private PaneViewModel BottomPaneContent { get; set; }

		private PaneViewModel LeftPaneContent { get; set; }

		private PaneViewModel RightPaneContent { get; set; }

		private AtlasTaskPane LeftPane { get; set; }

		public AtlasTaskPane RightPane { get; set; }

		private Navigation LeftNavigation { get; set; }

		private Navigation RightNavigation { get; set; }

		/// <summary>
		/// Constructor
		/// </summary>
		public PanesNavigation(IAtlasController atlas, IAddInDocument document)
		{
			Atlas = atlas;
			Document = document;

			LeftPaneContent = new PaneViewModel();
			RightPaneContent = new PaneViewModel();
			BottomPaneContent = new PaneViewModel();

			LeftNavigation = new Navigation();
			RightNavigation = new Navigation();
			// The Lazy postpones finding or creating the host pane until it is first needed.
			// CloseAllPanes checks LazyPane.IsValueCreated so that it never creates a pane only to
			// hide it.
			LeftPane = new AtlasTaskPane(new Lazy<IAtlasTaskPane>(() => GetOrCreatePane(TaskPaneId.Left)), LeftNavigation, Atlas.View);
			RightPane = new AtlasTaskPane(new Lazy<IAtlasTaskPane>(() => GetOrCreatePane(TaskPaneId.Right)), RightNavigation, Atlas.View);

			// The two inspectors are created once and reused. The cache inspector inserts through
			// OnInsertCacheQuery, which also reopens the cache list afterwards.
			ReportInspector = new QueryInspector(Atlas, LeftPane, "Inspector", OnInsertQuery);
			CacheInspector = new QueryInspector(Atlas, RightPane, "Cache Inspector", OnInsertCacheQuery);
		}

		private DrillDownPane _drillDownPane;

		private DrillDownPane DrillDownPane
		{
			get
			{
				// Created on first use and then kept.
				return _drillDownPane ??
					   (_drillDownPane = new DrillDownPane(Atlas, RightPane));
			}
		}

		private DocumentNavigationViewModel DocumentNavigationPane
		{
			get
			{
				// Builds a new instance on every read.
				return new DocumentNavigationViewModel(Atlas, Atlas.Core);
			}
		}


		/// <summary>
		/// Show new query wizard
		/// </summary>
		public void ShowNewQueryWizard()
		{
			CreateNewQueryWizard().NewQuery(false);
		}

		/// <summary>
		/// Show add-in options
		/// </summary>
		public void ShowAddInOptions()
		{
			var showDialogParam = new ShowDialogParameter(new AddInOptionsViewModel(Atlas.State)).SetWidth(320);
			Atlas.View.ShowPopup(showDialogParam);
		}

		/// <summary>
		/// Show snippets
		/// </summary>
		public void ShowSnippets()
		{
			CreateNewQueryWizard().NewQuery(isForSnippet: true);
		}

		/// <summary>
		/// Show Parameters Pane
		/// </summary>
		public void ShowParametersPane()
		{
			var settingsPaneVm = ShowDocumentPropertiesPane();
			settingsPaneVm.ActiveItem = settingsPaneVm.ParametersTab;
		}

		/// <summary>
		/// Show query inspector
		/// </summary>
		public void ShowInspector(ClientQuery query, ShowInspectorOption option)
		{
			// Cache queries go to the right-pane cache inspector. All others go to the shared
			// report inspector in the left pane.
			if (query.Presentation is CachePresentation)
			{
				ShowCacheInspector(query, option, false);
				return;
			}
			var inspector = CreateQueryInspector();
			ShowInspector(inspector, query, option);
		}

		private void ShowCacheInspector(ClientQuery query, ShowInspectorOption option, bool isNewCache)
		{
			// Setting Properties makes a later UpdatePanes refresh the right navigation instead of
			// switching to drill-down.
			RightPaneState = PaneState.Properties;
			// For a local cache, the right navigation history is cleared and replaced by a local
			// table inspector whose Back command opens the cache list. Other caches use the shared
			// CacheInspector.
			if (query.IsLocalCache())
			{
				var taskPane = RightPane.GetTaskPane();
				RightPane.Navigation.Clear();
			
				RightPane.Navigation.PushActive(new LocalTableCacheInspectorViewModel(Atlas, RightPane.ShowPopup, query, OnInsertCacheQuery) { IsNew = isNewCache, BackCommand = ShowCacheListCommand }, false);
				taskPane.Visible = true;
				return;
			}

			var inspector = CreateCacheQueryInspector();
			ShowInspector(inspector, query, option);
		}

		private RelayCommand ShowCacheListCommand
		{
			get
			{
				return new RelayCommand(ShowCacheList);
			}
		}

		private void ShowInspector(QueryInspector inspector, ClientQuery query, ShowInspectorOption option)
		{
			// Verification reports its result through a callback. The inspector opens only when
			// every connection is valid; otherwise an error message is shown.
			VerifyConnectionViewModel.VerifyConnection(new[] { query }, isConnectionValid =>
				{
					if (isConnectionValid)
					{
						inspector.ShowInspector(query, option);
					}
					else
					{
						Atlas.ShowErrorMessage("One or more connections in the query is invalid.");
					}
				}, Atlas);
		}

		public void ShowUploadOverview()
		{
			RightPaneState = PaneState.Upload;

			var uploadMgr = new UploadManager(Atlas, RightPane);
			uploadMgr.ShowUploadHub();
		}



		/// <summary>
		/// Show drilldowns pane 
		/// </summary>
		public void ShowDrillDownPane()
		{
			DrillDownPane.ShowContextPane();
			RightPaneState = PaneState.DrillDown;
		}


		public void ShowNavigation()
		{
			var settingsPaneVm = ShowDocumentPropertiesPane();
			settingsPaneVm.ActiveItem = settingsPaneVm.NavigationTab;
		}

		/// <summary>
		/// Show document properties pane
		/// </summary>
		private DocumentSettingsPaneViewModel ShowDocumentPropertiesPane()
		{
			// Throws when Core or the right task pane is missing. Otherwise it builds a new
			// settings view model, clears the right navigation, makes the view model the only
			// active page, and shows the pane. It returns the view model so callers can pick its
			// tab.
			if (Atlas.Core != null)
			{
				var rightPaneView = RightPane;
				var taskPane = rightPaneView.GetTaskPane();
				if (taskPane != null)
				{
					var documentNavigationVm = DocumentNavigationPane;
					var cacheList = CreateCacheListPane();
					var parameters = new ParametersPaneViewModel(Atlas, rightPaneView.ShowPopup);

					var i = new DocumentSettingsPaneViewModel(Atlas, cacheList, parameters, documentNavigationVm);

					rightPaneView.Navigation.Clear();
					rightPaneView.Navigation.PushActive(i, true);

					taskPane.Visible = true;
					RightPaneState = PaneState.Properties;


					return i;
				}
				else
				{
					throw new Exception("Application does not support right pane");
				}
			}
			else
			{
				throw new Exception("Application does not support control navigation");
			}
		}

		/// <summary>
		/// Show data & style inspectors/presentation options
		/// </summary>
		public void ShowStyleInspector()
		{
			// A query at the selection opens its inspector on the Style tab. With no query, the
			// add-in's style inspectors are shown in the left pane, which is made visible first.
			var query = CheckQueryAtSelection();
			if (query != null)
			{
				ShowInspector(query, new ShowInspectorOption(true, true) { ActiveTab = InspectorTab.Style, IsSnippet = false });
				return;
			}

			var topInspectors = Atlas.AtlasAddIn.GetStyleInspectors();
			if (topInspectors.Any())
			{
				var taskPane = LeftPane.GetTaskPane();
				if (!taskPane.Visible)
				{
					taskPane.Visible = true;
				}
				InternalShowOptionsInspector(topInspectors);
			}
		}

		private ClientQuery CheckQueryAtSelection()
		{
			// Only the first query at the selection is used. It is written to state even when it
			// is null, which clears any earlier value.
			var query = Atlas.AtlasAddIn.GetQueriesAtSelection(Atlas.Core.GetActiveSelection()).FirstOrDefault();
			Atlas.State.QueryInSelection = query;
			return query;
		}

		/// <summary>
		/// When object at selection changes
		/// </summary>
		public void OnSelectionChanged()
		{
			// OnInspectCache sets this flag while it selects a control.
			if (!IsIgnoreSelectionChanges)
			{
				ClientQuery query = CheckQueryAtSelection();
				UpdatePanes(query, false);
			}
		}

		private void InternalShowOptionsInspector(List<IStyleInspector> inspectors)
		{
			// The last inspector in the list is treated as the top one. An empty list changes
			// nothing.
			var topInspector = inspectors.LastOrDefault();
			if (topInspector != null)
			{
				LeftPane.Navigation.Clear();
				LeftPane.Navigation.PushActive(topInspector, true);
			}
		}

		/// <summary>
		/// Determine which AtlasPane instance presents a query based on query's presentation
		/// </summary>
		private AtlasTaskPane GetQueryInspectorPane(ClientQuery query)
		{
			if (query.Presentation is CachePresentation)
			{
				return RightPane;
			}

			return LeftPane;
		}

		private bool IsIgnoreSelectionChanges { get; set; }

		/// <summary>
		/// With a query, the inspector refreshes only if its pane is visible. On the right pane,
		/// the pane must also show the cache list tab or a cache inspector; that case marks the
		/// cache view as refreshed and skips the later right-pane step. With no query, a left pane
		/// showing style options is rebuilt. The final step then updates drill-down or properties
		/// on the right pane.
		/// </summary>
		private void UpdatePanes(ClientQuery query, bool isForceLoadQuery)
		{
			bool isRefreshedRightPaneCache = false;
			if (query != null)
			{
				var isSupportsActiveTabSwitching = false;
				var queryInspectorPane = GetQueryInspectorPane(query);
				if (queryInspectorPane == RightPane)
				{
					if (queryInspectorPane.IsVisible())
					{
						if (IsRightPaneCacheList())
						{
							isSupportsActiveTabSwitching = true;

							// Refersh cache grid only
							isRefreshedRightPaneCache = true;
						}
						else if (IsRightPaneCacheInspector())
						{
							isSupportsActiveTabSwitching = true;

							// Refersh cache grid only
							isRefreshedRightPaneCache = true;
						}
					}
				}
				else if (queryInspectorPane == LeftPane)
				{
					if (queryInspectorPane.IsVisible())
					{
						// Clicked report query
						isSupportsActiveTabSwitching = true;
					}
				}

				// Requested update query inspector
				if (isSupportsActiveTabSwitching)
				{
					// Called automatically by atlas host when user clicks on another query, object etc.
					var o = new ShowInspectorOption(isForceLoadQuery, true)
					{
						UseLastActiveTab = true,
						ActiveTab = InspectorTab.Data,
						IsSnippet = false
					};
					ShowInspector(query, o);
				}
			}
			else
			{
				if (LeftPane.IsVisible())
				{
					// The left pane counts as showing style options if the report inspector is on
					// the Style tab or a style inspector is the active page.
					var isLeftPaneIsStyleInspectorOpen = ReportInspector.ActiveTab == InspectorTab.Style;
					var isStylePaneOpen = false;

					if (LeftPane.Navigation != null)
					{
						isStylePaneOpen = LeftPane.Navigation.Active is IStyleInspector;
					}

					if (isLeftPaneIsStyleInspectorOpen || isStylePaneOpen)
					{
						var styleInspectors = Atlas.AtlasAddIn.GetStyleInspectors();
						if (styleInspectors.Any())
						{
							InternalShowOptionsInspector(styleInspectors);
						}
					}
				}
			}

			if (!isRefreshedRightPaneCache)
			{
				var visible = RightPane.IsVisible();
				// Show drill-down as default when pane has not been opened yet
				var state = visible ? RightPaneState : RightPaneState = PaneState.DrillDown;
				switch (state)
				{
					case PaneState.DrillDown:
						if ((query != null && query.GetPresentationType() == typeof(LookupPresentation)) || visible)
						{
							DrillDownPane.ShowContextPane();
						}
						break;

					// The properties navigation is refreshed only while the pane is visible.
					case PaneState.Properties:
						if (visible)
						{
							RightNavigation.Update();
						}
						break;
				}
			}
		}

		private bool IsRightPaneCacheInspector()
		{
			bool isCacheInspector = false;
			if (RightPane != null && RightPane.Navigation != null)
			{
				// Any InspectorViewModel that is active on the right pane counts here, as well as
				// the local table inspector.
				var inspector = RightPane.Navigation.Active as InspectorViewModel;
				var localCacheInspector = RightPane.Navigation.Active as LocalTableCacheInspectorViewModel;

				isCacheInspector = inspector != null || localCacheInspector != null;
			}
			return isCacheInspector;
		}

		private bool IsRightPaneCacheList()
		{
			bool isCacheList = false;
			if (RightPane != null && RightPane.Navigation != null)
			{
				var settings = RightPane.Navigation.Active as DocumentSettingsPaneViewModel;
				// Counts as the cache list only when the settings pane is active and its cache tab
				// is selected.
				isCacheList = settings != null && settings.IsCacheTabActive;
			}
			return isCacheList;
		}


		public void CloseAllPanes()
		{
			if (LeftPane.LazyPane.IsValueCreated)
			{
				if (LeftPane.GetTaskPane() != null)
				{
					LeftPane.GetTaskPane().Visible = false;
				}
			}

			if (RightPane.LazyPane.IsValueCreated)
			{
				if (RightPane.GetTaskPane() != null)
				{
					RightPane.GetTaskPane().Visible = false;
				}
			}
		}

		public PaneState RightPaneState { get; set; }

		public IAddInDocument Document { get; private set; }

		public IAtlasController Atlas { get; set; }

		private IAtlasTaskPane FindPane(TaskPaneId id)
		{
			return Document.FindPane(id);
		}

		private IAtlasTaskPane GetOrCreatePane(TaskPaneId id)
		{
			// Uses an existing pane first and otherwise creates one. A null result is returned as
			// is, without binding a view model.
			var pane = (FindPane(id) ?? Document.CreatePane(id));
			if (pane != null)
			{
				PaneViewModel vm;
				switch (id)
				{
					// Left and right contents are set to their Navigation without calling Update.
					// The bottom pane keeps its empty view model, and an unknown id throws.
					case TaskPaneId.Left:
						{
							LeftPaneContent.SetContent(LeftNavigation, false);
							vm = LeftPaneContent;
						}
						break;
					case TaskPaneId.Right:
						RightPaneContent.SetContent(RightNavigation, false);
						vm = RightPaneContent;
						break;
					case TaskPaneId.Bottom:
						vm = BottomPaneContent;
						break;
					default:
						throw new ArgumentOutOfRangeException("id");
				}
				pane.SetViewModel(vm);
			}
			return pane;
		}

		private void CreateQueryFromSnippet(AtlasSnippet snippet, QueryPresentationType type)
		{
			if (snippet != null)
			{
				// NOTE: Make sure snippet is not shared as we can modify object
				snippet = ObjectCopier.Clone(snippet);

				// Only the first ClientQuery is rebuilt with the requested presentation type. It
				// is placed first, followed by the snippet's other non-client queries, and the
				// whole set is imported.
				var query = snippet.Queries.OfType<ClientQuery>().FirstOrDefault();
				if (query != null)
				{
					var qm = NewQueryLoader.Create(Atlas).Load(query);
					qm.SwitchType(type);
					var clientQuery = new NewQueryBuilder(Atlas).BuildClientQuery(qm);
					var otherQueryFromSnippetExceptClientQuery =
						snippet.Queries.Where(item => !(item is ClientQuery));
					var newQueries = new[] { clientQuery }.Concat(otherQueryFromSnippetExceptClientQuery);
					snippet.Queries = newQueries.ToList();

					Atlas.ImportSnippet(snippet);
				}
			}
		}

		public void ShowCacheList()
		{
			var settingsPane = ShowDocumentPropertiesPane();
			settingsPane.ActiveItem = settingsPane.CacheListTab;
		}

		/// <summary>
		/// Forces the inspector to reload the newly inserted query.
		/// </summary>
		public void OnQueryInserted(ClientQuery query)
		{
			UpdatePanes(query, true);

			// Update selection
			Atlas.State.QueryInSelection = query;

			// Update navigation to show proper title
			RightPane.Navigation.Update();
		}

		private CacheListViewModel CreateCacheListPane()
		{
			return new CacheListViewModel(Atlas, OnInspectCache, Atlas.DeleteCache, OnNewCache);
		}

		private void OnInspectCache(ControlEntry refersTo, ClientQuery cacheQuery, bool isNewCache)
		{
			// Ignoring selection changes means any OnSelectionChanged raised while the control is
			// being selected does not run UpdatePanes. The finally block resets the flag even if
			// an exception is thrown.
			IsIgnoreSelectionChanges = true;
			try
			{
				RightPaneState = PaneState.Properties;
				if (refersTo != null)
				{
					Atlas.Core.SelectControl(refersTo);
				}
				var option = new ShowInspectorOption(true, false) { ActiveTab = InspectorTab.Data, IsSnippet = false };
			
				ShowCacheInspector(cacheQuery, option, isNewCache);
			}
			finally
			{
				IsIgnoreSelectionChanges = false;
			}
		}

		private void OnNewCache(string cacheName)
		{
			RightPaneState = PaneState.Properties;
			// After the wizard produces the query, the right navigation returns to the last
			// settings page and makes it active. The new query is then shown in the cache
			// inspector flagged as a new cache.
			CreateNewCacheWizard().NewCacheQuery(cacheName, query =>
			{
				var settingsPage = RightPane.Navigation.Pages.OfType<DocumentSettingsPaneViewModel>().LastOrDefault();
				RightPane.Navigation.PopUntilContent(settingsPage);
				RightPane.Navigation.Active = settingsPage;
			
				ShowCacheInspector(query,
				                   new ShowInspectorOption(true, false) {ActiveTab = InspectorTab.Data, IsSnippet = true},
				                   true);
			});
		}

		// Executed from snippet
		private void CreateCacheFromSnippet(AtlasSnippet snippet, QueryPresentationType type)
		{
			// Works on a clone of the snippet. Only a first ClientQuery with a report presentation
			// is turned into a cache and inserted; anything else gets an error message. Other
			// queries in the snippet are not imported.
			try
			{
				bool isExecuteSnippet = false;
				if (snippet != null)
				{
					snippet = ObjectCopier.Clone(snippet);
					var query = snippet.Queries.OfType<ClientQuery>().FirstOrDefault();
					if (query != null && query.Presentation is ReportPresentationBase)
					{
						query.Presentation = new CachePresentation();

						OnInsertQuery(new RunQueryParameter(query).SetInsert());
						ShowCacheList();

						isExecuteSnippet = true;
					}
				}

				if (!isExecuteSnippet)
				{
					Atlas.ShowErrorMessage("Cannot create cache from snippet: Must be report query");
				}
			}
			catch (Exception ex)
			{
				Atlas.ShowErrorMessage("Failed to create cache from snippet", ex);
			}
		}

		/// <summary>
		/// Reopens the cache list after inserting. If ShowDocumentPropertiesPane throws, the
		/// message reports a failed cache update.
		/// </summary>
		private void OnInsertCacheQuery(RunQueryParameter parameter)
		{
			try
			{
				OnInsertQuery(parameter);
				ShowCacheList();
			}
			catch (Exception ex)
			{
				Atlas.ShowErrorMessage("Failed to update cache", ex);
			}
		}

		/// <summary>
		/// Insert errors are reported through the view and not rethrown.
		/// </summary>
		private void OnInsertQuery(RunQueryParameter parameter)
		{
			try
			{
				Atlas.InsertQuery(parameter);
			}
			catch (Exception ex)
			{
				Atlas.View.ShowErrorMessage("Unexpected error when inserting query", ex);
			}
		}


		public QueryInspector ReportInspector
		{
			get;
			private set;
		}

		public QueryInspector CacheInspector
		{
			get;
			private set;
		}

		/// <summary>
		/// Both factory methods return the single shared inspector made in the constructor.
		/// </summary>
		private QueryInspector CreateCacheQueryInspector()
		{
			return CacheInspector;
		}

		private QueryInspector CreateQueryInspector()
		{
			return ReportInspector;
		}

		private QueryWizard CreateNewQueryWizard()
		{
			// A new wizard is made on every call. The report wizard uses the left pane and inserts
			// directly, while the cache wizard uses the right pane and goes through the cache
			// callbacks.
			return new QueryWizard(Atlas, LeftPane, OnInsertQuery, CreateQueryFromSnippet);
		}

		private QueryWizard CreateNewCacheWizard()
		{
			return new QueryWizard(Atlas, RightPane, OnInsertCacheQuery, CreateCacheFromSnippet);
		}
	}
}
