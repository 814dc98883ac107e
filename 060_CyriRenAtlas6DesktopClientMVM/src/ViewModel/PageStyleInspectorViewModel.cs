/*
 * Mirrors the active page of a project into bindable title, orientation and size properties, and
 * writes user edits back to that page. BuildActivePageOptions reads the page at construction (when
 * a project is given) and again on each OnActivePageChanged call. It also picks a layout-specific
 * inspector depending on whether the page's active layout is a diagram or a dashboard. Picking a
 * new orientation resets the page to a default size, then lets the layout inspector rescale its
 * content through OnSizeChanged. The canvas inspector can shrink the page around its nodes and
 * reports the result back through SetPageSize.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Projects;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Containers;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Layouts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel
{
    public class PageStyleInspectorViewModel : ViewModelBase, IStyleInspector
    {
        /// <summary>
        /// Backing field for SelectedOrientation. BuildActivePageOptions writes it through
        /// SetSelectedPageOrientation, so loading a page never runs the setter's resize logic.
        /// </summary>
        private PageOrientationItemViewModel _selectedOrientation;

        private string _pageTitle;

        private LayoutOptionsBaseInspector _pageLayoutOptions;

        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }

        /// <summary>
        /// Page, PageTitle, Width, Height and the SelectedOrientation setter all read Project
        /// without a null check, so they need a real project. Only the sample instance runs without
        /// one.
        /// </summary>
        private ProjectViewModel Project { get; set; }

        private string _title = "Page options";

        public PageStyleInspectorViewModel(IAtlasController atlas, ProjectViewModel project)
        {
            Atlas = atlas;

            Project = project;
            // With a null project, as in CreateSample, nothing is read: Title keeps its default
            // and PageLayoutOptions stays null.
            if (Project != null)
            {
                BuildActivePageOptions();
            }
        }

        /// <summary>
        /// Designer sample with no controller and no project. Only AllOrientations is filled, with
        /// two items, and no orientation is selected.
        /// </summary>
        public static PageStyleInspectorViewModel CreateSample()
        {
            PageStyleInspectorViewModel viewModel = new PageStyleInspectorViewModel(null, null)
            {
                AllOrientations = new PageOrientation[]
                {
                        PageOrientation.Letter,PageOrientation.Landscape
                }.Select((PageOrientation item) =>
               {
                   return new PageOrientationItemViewModel(item);
               }).ToArray(),
            };

            return viewModel;
        }

        /// <summary>
        /// Nothing in this class watches the project, so the owner must call this after every
        /// active-page switch or the inspector keeps showing the old page.
        /// </summary>
        public void OnActivePageChanged()
        {
            BuildActivePageOptions();
        }

        private void BuildActivePageOptions()
        {
            PageViewModel page = Project.ActivePage;

            // Cleared first so that an active page with no layout, or with a layout of another
            // type, leaves no inspector from the previous page. When there is no active page, the
            // title, size and orientation keep their previous values.
            PageLayoutOptions = null;

            if (page != null)
            {
                PageTitle = page.Title;
                // SetWidth and SetHeight bypass the aspect-ratio setters, so loading copies the
                // page size exactly and does not write Page.Size back.
                SetWidth(page.Size.Width);
                SetHeight(page.Size.Height);


                if (page.ActiveLayout is DiagramViewModel)
                {
                    PageLayoutOptions = new CanvasLayoutOptionsInspector(page, (DiagramViewModel)page.ActiveLayout, this);
                }
                else if (page.ActiveLayout is DashboardViewModel)
                {
                    PageLayoutOptions = new DashboardLayoutOptionsInspector(page, (DashboardViewModel)page.ActiveLayout, this);
                }

                AllOrientations = PageOrientationItemViewModel.GetProjectDefaults(Project.ProjectType);

                // Falls back to the first project default when the page's orientation is not in
                // the list, and to null when the list is empty. The private setter is used so that
                // merely showing a page does not reset its size.
                var selectedOrientation = AllOrientations.FirstOrDefault(item => item.Orientation == page.PageOrientation) ?? AllOrientations.FirstOrDefault();
                SetSelectedPageOrientation(selectedOrientation);
            }
        }

        public PageOrientationItemViewModel SelectedOrientation
        {
            get { return _selectedOrientation; }
            set
            {
                // Acts only when the selection really changed, a page is active and the value is
                // non-null. Reselecting the same item does nothing.
                if (SetSelectedPageOrientation(value) && Project.ActivePage != null && value != null)
                {
                    Project.ActivePage.PageOrientation = value.Orientation;
                    // The page's aspect ratio is replaced with the default for the new
                    // orientation, so the Width and Height setters use that default ratio from
                    // then on.
                    Project.ActivePage.AspectRatio = ProjectDefaultConstants.DefaultAspectRatio(value.Orientation);

                    Project.ActivePage.UpdateThumbnailSize();

                    // Page is the same object as Project.ActivePage. The old size is captured
                    // before it is overwritten because the layout inspector needs both sizes to
                    // compute its scale factors.
                    var oldSize = Page.Size;
                    var newSize = ProjectDefaultConstants.DefaultPageSize(Page.PageOrientation, Page.AspectRatio);

                    Page.Size = newSize;

                    if (PageLayoutOptions != null)
                    {
                        PageLayoutOptions.OnSizeChanged(oldSize, newSize);
                    }

                    // The page's new size is pushed into Width and Height as is, without
                    // rederiving one side from the ratio.
                    UpdateViewModelSizeFromPage();
                }
            }
        }

        private bool SetSelectedPageOrientation(PageOrientationItemViewModel value)
        {
            return Set(() => SelectedOrientation, ref _selectedOrientation, value);
        }

        public string PageTitle
        {
            get { return _pageTitle; }
            set
            {
                // The title is written to the page even when Set reports no change. Loading a page
                // therefore writes its own title back unchanged.
                Set(() => PageTitle, ref _pageTitle, value);

                if (Project.ActivePage != null)
                {
                    Project.ActivePage.Title = value;
                }
            }
        }

        public LayoutOptionsBaseInspector PageLayoutOptions
        {
            get { return _pageLayoutOptions; }
            set { Set(() => PageLayoutOptions, ref _pageLayoutOptions, value); }
        }

        /// <summary>
        /// Plain auto-property that raises no change notification. It is replaced on every page
        /// load.
        /// </summary>
        public PageOrientationItemViewModel[] AllOrientations { get; set; }

        private double _width;

        public double Width
        {
            get { return _width; }
            set
            {
                // Zero and negative widths are ignored. Example: with an aspect ratio of Width 4
                // and Height 3, entering 800 gives a height of 3/4*800 = 600, and Page.Size
                // becomes 800x600.
                if (value > 0)
                {
                    SetWidth(value);

                    double height = Page.AspectRatio.Height / Page.AspectRatio.Width * value;

                    SetHeight(height);

                    Page.Size = new Size(Width, Height);
                }
            }
        }

        public PageViewModel Page
        {
            get { return Project.ActivePage; }
        }

        public IAtlasController Atlas
        {
            get;
            set;
        }

        private double _height;

        public double Height
        {
            get { return _height; }
            set
            {
                if (value > 0)
                {
                    SetHeight(value);

                    // Mirror of Width. Example: with an aspect ratio of Width 16 and Height 9,
                    // entering 900 gives a width of 16/9*900 = 1600.
                    double width = Page.AspectRatio.Width / Page.AspectRatio.Height * value;

                    SetWidth(width);

                    Page.Size = new Size(Width, Height);
                }
            }
        }

        /// <summary>
        /// Raises change notification only. It neither touches the page nor applies the aspect
        /// ratio.
        /// </summary>
        private void SetWidth(double value)
        {
            Set(() => Width, ref _width, value);
        }

        private void SetHeight(double value)
        {
            Set(() => Height, ref _height, value);
        }

        private void UpdateViewModelSizeFromPage()
        {
            SetWidth(Page.Size.Width);
            SetHeight(Page.Size.Height);
        }

        /// <summary>
        /// Used by layout inspectors to set the page size directly. The aspect ratio is left
        /// unchanged and OnSizeChanged is not raised.
        /// </summary>
        public void SetPageSize(Size size)
        {
            Page.Size = size;

            UpdateViewModelSizeFromPage();
        }
    }
    /// <summary>
    /// Base for layout-specific option panels. Callback gives them the page inspector, for access
    /// to Atlas and SetPageSize.
    /// </summary>
    public abstract class LayoutOptionsBaseInspector : ViewModelBase
    {
        public PageStyleInspectorViewModel Callback { get; set; }

        protected LayoutOptionsBaseInspector(PageStyleInspectorViewModel callback)
        {
            Callback = callback;
        }

        /// <summary>
        /// Called only from the SelectedOrientation setter, after Page.Size has changed. By default
        /// it does nothing.
        /// </summary>
        public virtual void OnSizeChanged(Size oldSize, Size newSize)
        {
        }
    }

    public class CanvasLayoutOptionsInspector : LayoutOptionsBaseInspector
    {
        public DiagramViewModel Canvas { get; private set; }

        /// <summary>
        /// Substituted for node widths and heights that are zero or negative when measuring content
        /// bounds.
        /// </summary>
        private const int DefaultContentWidth = 80;

        private const int DefaultContentHeight = 32;

        /// <summary>
        /// Added on every side of the measured content bounds before the page is fitted.
        /// </summary>
        private const double ViewportPadding = 10;

        public CanvasLayoutOptionsInspector(PageViewModel page, DiagramViewModel canvas, PageStyleInspectorViewModel callback)
            : base(callback)
        {
            Page = page;
            Canvas = canvas;
        }

        private PageViewModel Page { get; set; }

        public override void OnSizeChanged(Size oldSize, Size newSize)
        {
            // Scales every node's position and size independently on each axis. Example: going
            // from 800x600 to 600x800 gives ratios (0.75, 1.333). A node at (100,60) sized 80x32
            // then moves to (75,80) and becomes 60x42.67.
            var ratio = new Vector(newSize.Width / oldSize.Width, newSize.Height / oldSize.Height);

            foreach (var child in Canvas.GetContents().OfType<DiagramNodeViewModel>())
            {
                var adjustedPoint = new Point(child.Location.X * ratio.X, child.Location.Y * ratio.Y);
                child.Location = adjustedPoint;
                child.Width = child.Width * ratio.X;
                child.Height = child.Height * ratio.Y;
            }
        }

        /// <summary>
        /// A new command is built on each read. Any exception from fitting is shown through the
        /// controller's view instead of propagating.
        /// </summary>
        public RelayCommand FitContentsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        FitContentsOnCanvas();
                    }
                    catch (Exception ex)
                    {
                        Callback.Atlas.View.ShowErrorMessage("Unexpected exception when attempting to fit contents", ex);
                    }
                }
                );
            }
        }

        private void FitContentsOnCanvas()
        {
            var containers = Canvas.GetContents().OfType<DiagramNodeViewModel>().ToList();

            var processedContainers = new List<DiagramNodeViewModel>();

            double left = 0, top = 0, right = 0, bottom = 0;

            for (var n = 0; n < containers.Count; n++)
            {
                var container = containers[n];

                var containerLocation = container.Location;

                var containerWidth = container.Width;
                var containerHeight = container.Height;

                containerWidth = containerWidth <= 0 ? DefaultContentWidth : containerWidth;
                containerHeight = containerHeight <= 0 ? DefaultContentHeight : containerHeight;

                var containerSize = new Size(containerWidth, containerHeight);

                // Nodes whose width or height is NaN are skipped. They are neither measured nor
                // moved.
                if (double.IsNaN(containerSize.Width) || double.IsNaN(containerSize.Height))
                {
                    continue;
                }

                var containerBoundaries = new Rect(containerLocation, containerSize);

                // When the node at index 0 is measured, it seeds the bounds. Every later measured
                // node only widens them.
                if (n == 0)
                {
                    left = containerLocation.X;
                    top = containerLocation.Y;
                    right = containerBoundaries.Right;
                    bottom = containerBoundaries.Bottom;
                }
                else
                {
                    left = Math.Min(left, containerBoundaries.Left);
                    top = Math.Min(top, containerBoundaries.Top);
                    right = Math.Max(containerBoundaries.Right, right);
                    bottom = Math.Max(containerBoundaries.Bottom, bottom);
                }

                processedContainers.Add(container);
            }

            var oldContentBoundaries = new Rect(left, top, right - left, bottom - top);
            // Inflate grows each side by the padding. Example: bounds (50,40)-(250,140) become
            // (40,30)-(260,150), which is 220x120.
            oldContentBoundaries.Inflate(ViewportPadding, ViewportPadding);

            // Moves the padded top-left corner to the origin. In the example above the vector is
            // (-40,-30), so a node at (50,40) moves to (10,10).
            var offsetVector = new Vector(0 - oldContentBoundaries.Left, 0 - oldContentBoundaries.Top);

            foreach (var container in processedContainers)
            {
                var location = new Point(container.Location.X, container.Location.Y);
                location.Offset(offsetVector.X, offsetVector.Y);
                container.Location = location;
            }

            var newContentBoundaries = new Rect(0, 0, oldContentBoundaries.Width, oldContentBoundaries.Height);

            // The longer content side is the candidate length for both size calculations.
            var maxSide = Math.Max(newContentBoundaries.Width, newContentBoundaries.Height);

            #region New Page Size

            var sizeByWidth = ProjectDefaultConstants.SizeRatioByWidth(Page.AspectRatio, maxSide);
            var sizeByHeight = ProjectDefaultConstants.SizeRatioByHeight(Page.AspectRatio, maxSide);

            var choices = new List<Size>();

            // The width-based size is tried first, and the height-based one only when the first
            // does not cover the content. So at most one size is ever added.
            if (sizeByWidth.Width >= newContentBoundaries.Width && sizeByWidth.Height >= newContentBoundaries.Height)
            {
                choices.Add(sizeByWidth);
            }
            else if (sizeByHeight.Width >= newContentBoundaries.Width && sizeByHeight.Height >= newContentBoundaries.Height)
            {
                choices.Add(sizeByHeight);
            }

            // With at most one choice, ordering by area just picks it. With none, FirstOrDefault
            // yields a default Size, which is 0 by 0, and that is passed on.
            var newSize = choices.OrderBy(c => c.Width * c.Height).FirstOrDefault();

            // Only positions were offset above, so node sizes are kept while the page is resized
            // around them.
            Callback.SetPageSize(newSize);
            #endregion
        }
    }

    /// <summary>
    /// Holds the page and dashboard and inherits the no-op OnSizeChanged, so an orientation change
    /// does not rescale dashboard content.
    /// </summary>
    public class DashboardLayoutOptionsInspector : LayoutOptionsBaseInspector
    {
        public DashboardViewModel Dashboard { get; private set; }

        private PageViewModel Page { get; set; }

        public DashboardLayoutOptionsInspector(PageViewModel page, DashboardViewModel dashboard, PageStyleInspectorViewModel callback)
            : base(callback)
        {
            Page = page;
            Dashboard = dashboard;
        }
    }
}
