/*
 * Backs a dialog that creates a new page in the current project. Initialize chooses which page
 * layouts and orientations to offer for the project's type and preselects the first of each.
 * CreatePageCommand is enabled only while PageName is non-blank. When it runs, it builds a Page
 * with the default size and aspect ratio for the chosen orientation and an empty layout, closes
 * the dialog, and hands a new PageViewModel to the project. The IDataErrorInfo indexer reports the
 * same name rule to bound controls.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Contracts;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Projects;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog
{
	public class NewPageViewModel : ViewModelBase, IDataErrorInfo
	{
		private string _pageName;
		private readonly IDialogService _dialogService;
		private RelayCommand _createPageCommand;
		
		private PageLayoutItem _selectedPageLayout;
		private PageOrientationItemViewModel _selectedOrientation;

		public GalaSoft.MvvmLight.Ioc.ISimpleIoc Ioc { get; set; }

		public CyriRen.Atlas6.Controls.MVM.Projects.ProjectViewModel Project { get; set; }


		/// <summary>
		/// Sets nothing. The lists stay null until Initialize is called, and the readonly dialog
		/// service can only be supplied by the other constructor.
		/// </summary>
		public NewPageViewModel()
		{
		}


		public NewPageViewModel(GalaSoft.MvvmLight.Ioc.ISimpleIoc ioc, IDialogService dialogService, CyriRen.Atlas6.Controls.MVM.Projects.ProjectViewModel project)
		{
			Ioc = ioc;
			Project = project;
			_dialogService = dialogService;


			var projectType = Project.ProjectType;
			Initialize(projectType);
		}


		/// <summary>
		/// Array order decides the default, because the first entry becomes SelectedPageLayout. A
		/// Diagram project therefore starts on Dashboard, while Presentation and Document start on
		/// Canvas. Any other project type throws ArgumentOutOfRangeException.
		/// </summary>
		public void Initialize(ProjectType projectType)
		{
			PageLayout[] pageLayouts;

			switch (projectType)
			{
				case ProjectType.Presentation:
					pageLayouts = new[] { PageLayout.Canvas, PageLayout.Dashboard };
					break;
				case ProjectType.Document:
					pageLayouts = new[] { PageLayout.Canvas, PageLayout.Dashboard };
					break;
				case ProjectType.Dashboard:
					pageLayouts = new[] { PageLayout.Dashboard };
					break;
				case ProjectType.Diagram:
					pageLayouts = new[] { PageLayout.Dashboard, PageLayout.Canvas };
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			AllPageLayouts = pageLayouts.Select(layout => new PageLayoutItem(layout, layout.ToString())).ToList();
			AllOrientations = PageOrientationItemViewModel.GetProjectDefaults(projectType);

			// FirstOrDefault leaves a selection null instead of throwing when a list is empty.
			SelectedPageLayout = AllPageLayouts.FirstOrDefault();
			SelectedOrientation = AllOrientations.FirstOrDefault();
		}


		public List<PageLayoutItem> AllPageLayouts { get; set; }

		public PageLayoutItem SelectedPageLayout
		{
			get { return _selectedPageLayout; }
			set { Set(() => SelectedPageLayout, ref _selectedPageLayout, value); }
		}

		public string PageName
		{
			get { return _pageName; }
			set { Set(() => PageName, ref _pageName, value); }
		}

		public RelayCommand CreatePageCommand
		{
			get { return _createPageCommand ?? (_createPageCommand = new RelayCommand(ExecuteCreatePageCommand, CanExecuteCreatePageCommand)); }
		}


		private void ExecuteCreatePageCommand()
		{
			// A null selection falls back to the first list entry, and First throws if that list
			// is empty. The orientation then decides both the default aspect ratio and, together
			// with that ratio, the page size.
			ProjectViewModel project = Project;

			// Get orientation
			var orientation = (SelectedOrientation ?? AllOrientations.First()).Orientation;
			var page = new Page
			{
				Title = PageName,
				Orientation = orientation
			};

			// Apply default size and aspect ratio
			var aspectRatio = ProjectDefaultConstants.DefaultAspectRatio(orientation);
			var size = ProjectDefaultConstants.DefaultPageSize(orientation, aspectRatio);

			// Initialize Layout
			LayoutBase layout;
			var pageLayoutItem = SelectedPageLayout ?? AllPageLayouts.First();
			// Canvas pages start with no nodes. Dashboard pages start with exactly one pane, whose
			// id comes from Dashboard.NewPaneId. Any other layout value throws
			// NotSupportedException.
			switch (pageLayoutItem.Layout)
			{
				case PageLayout.Canvas:
					layout = new Canvas
					{
						DiagramNodes = new List<DiagramNode>()
					};
					break;
				case PageLayout.Dashboard:
					layout = new Dashboard
					{
						DashboardPanes = new List<DashboardPane>
						{
							new DashboardPane
							{
								PaneId = Dashboard.NewPaneId()
							}
						}
					};
					break;
				default:
					throw new NotSupportedException("Unsupported page layout: " + pageLayoutItem);
			}

			// Apply settings to page
			page.Layout = layout;
			page.Size = new AtlasSize(size.Width, size.Height);
			page.AspectRatio = new AtlasSize(aspectRatio.Width, aspectRatio.Height);
			page.PageLayout = pageLayoutItem.Layout;

			// Create new page.
			var pageViewModel = new PageViewModel(page, project);

			// The modal window is closed before the new page is added to the project.
			_dialogService.CloseModalWindow();
			project.AddNewPage(pageViewModel);
		}


		/// <summary>
		/// Enabled exactly when GetPageNameErrors returns null, that is, when PageName is not null,
		/// empty or whitespace.
		/// </summary>
		private bool CanExecuteCreatePageCommand()
		{
			return string.IsNullOrWhiteSpace(GetPageNameErrors());
		}


		private string GetPageNameErrors()
		{
			if(string.IsNullOrWhiteSpace(PageName))
			{
				return "Page name cannot be empty";
			}

			return null;
		}


		public RelayCommand CloseCommand
		{
			get { return new RelayCommand(() => _dialogService.CloseModalWindow()); }
		}

		public PageOrientationItemViewModel[] AllOrientations { get; set; }

		public PageOrientationItemViewModel SelectedOrientation
		{
			get { return _selectedOrientation; }
			set { Set(() => SelectedOrientation, ref _selectedOrientation, value); }
		}


		#region IDataErrorInfo Members

		/// <summary>
		/// Only the PageName column is validated. Any other column name, or an empty one, yields
		/// null, which means no error.
		/// </summary>
		public string this[string columnName]
		{
			get
			{
				if(!string.IsNullOrEmpty(columnName) && columnName.Equals(GetPropertyName(() => PageName)))
				{
					return GetPageNameErrors();
				}
				else
				{
					return null;
				}
			}
		}

		public string Error { get; private set; }

		#endregion
	}


	public class PageLayoutItem : ViewModelBase
	{
		public PageLayout Layout { get; set; }

		public string Label { get; set; }

		public PageLayoutItem(PageLayout layout, string label)
		{
			Layout = layout;
			Label = label;
		}
	}
}
