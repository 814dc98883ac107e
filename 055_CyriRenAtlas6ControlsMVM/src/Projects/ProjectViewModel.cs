/*
 * Wraps a Project model for the editor. The constructor picks a default orientation from the
 * project type and derives the aspect ratio, page size and thumbnail size from it. It then builds
 * a page view model for each model page and fills VisiblePages with the visible ones in TabIndex
 * order. Pages holds every page and its change handler keeps each page's logical parent set to
 * this project; VisiblePages is a separate ordered list of open pages that AddNewPage, ClosePage,
 * RemovePage and MovePages keep in step with Pages. BuildModel writes pages, visibility order and
 * query state back into the same Project instance. Messages pass through Handle, which deletes
 * queries for deleted containers and forwards everything else to the base class.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Containers;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Layouts;
using System.IO;

namespace CyriRen.Atlas6.Controls.MVM.Projects
{
    public class Thumbnail
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public BitmapSource ImageSource { get; set; }

        public static Thumbnail Load(Image image)
        {
            // OnLoad reads all pixels at decode time, so the stream is not needed afterwards;
            // Freeze makes the frame read-only and usable from other threads. Width and Height
            // come from the image record, not from the decoded pixels.
            var decoder = new PngBitmapDecoder(new MemoryStream(image.ImageData), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            var bitmapSource = decoder.Frames[0];
            bitmapSource.Freeze();

            return new Thumbnail
            {
                Width = image.Width,
                Height = image.Height,
                ImageSource = bitmapSource
            };
        }
    }

    /// <summary>
    /// A project represents a series of pages to be shown on a host
    /// </summary>
    public class ProjectViewModel : ViewModelNodeBase
    {
        private Thumbnail _thumbnail;
        public Thumbnail Thumbnail
        {
            get
            {
                return _thumbnail;
            }
            set
            {
                // Set raises PropertyChanged only when the value actually differs.
                Set(() => Thumbnail, ref _thumbnail, value);
            }
        }

        private readonly ObservableCollection<PageViewModel>
            _pages = new ObservableCollection<PageViewModel>();
        private readonly Project _project;

        /// <summary>
        /// Indicates whether the editor is actively editing the title
        /// </summary>
        private bool _isEditingTitle;
        private PageViewModel _activePage;
        /// <summary>
        /// Order here is the tab order; BuildModel stores each page's index in this list as its
        /// TabIndex.
        /// </summary>
        private readonly List<PageViewModel> _visiblePages = new List<PageViewModel>();
        private Size _defaultPageSize;
        private Size _defaultAspectRatio;
        private PageOrientation _defaultOrientation;

        /// <summary>
        /// Size of a default page thumbnail
        /// </summary>
        private Size _defaultPageThumbnailSize;

        public ProjectViewModel(Project project)
        {
            if (project.Thumbnail != null)
            {
                Thumbnail = Thumbnail.Load(project.Thumbnail);
            }

            DocumentQueryManager = new DocumentQueryManager();

            // Must be assigned before the switch below, since ProjectType reads the model.
            _project = project;
            // Attached before pages are added, so each page added below gets this project as its
            // logical parent.
            Pages.CollectionChanged += OnPageCollectionChanged;

            //Set default page orientation
            switch (ProjectType)
            {
                case ProjectType.Template:
                case ProjectType.Presentation:
                    DefaultOrientation = PageOrientation.Horizontal;
                    break;
                case ProjectType.Poster:
                    DefaultOrientation = PageOrientation.Vertical;
                    break;
                case ProjectType.InformationWall:
                    DefaultOrientation = PageOrientation.Vertical;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Order matters: the page size and thumbnail size both depend on the ratio. Horizontal
            // gives 16:9, a 1400 by 787.5 page and a 213.33 by 120 thumbnail.
            DefaultAspectRatio = ProjectDefaultConstants.DefaultAspectRatio(DefaultOrientation);
            DefaultPageSize = ProjectDefaultConstants.DefaultPageSize(DefaultOrientation, DefaultAspectRatio);
            DefaultPageThumbnailSize = ProjectDefaultConstants.SizeRatioByHeight(DefaultAspectRatio, ProjectDefaultConstants.ThumbnailHeight);

            // One view model per model page, in the same order; the Zip below pairs the two lists
            // by position and depends on that.
            foreach (var page in _project.Pages)
            {
                PageViewModel pageViewModel = new PageViewModel(page, this);
                Pages.Add(pageViewModel);
            }

            //Populate active pages according to their order
            VisiblePages.AddRange(_project.Pages.Zip(Pages,
                    (model, viewModel) => new {model, viewModel})
                .OrderBy(pair => pair.model.TabIndex)
                .Where(pair => pair.model.IsVisible)
                .Select(pair => pair.viewModel)
            );

            // BuildModel assigns the lookup, parameters and batch tasks back to the model.
            DocumentQueryManager.ContentIdToQueryLookup = project.ContentIdToPresentationQueryDict;
            DocumentQueryManager.UploadQueries = project.UploadQueries;
            DocumentQueryManager.BatchTasks = project.BatchTasks;
            DocumentQueryManager.Parameters = project.Parameters.Values.ToList();
        }

        /// <summary>
        /// Monitor page list changes to update logical parent
        /// </summary>
        private void OnPageCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //Unlink logical parent on old items
            if (e.OldItems != null)
            {
                // A Move raises both old and new items for the moved page, so it is unlinked and
                // linked again. Clear raises Reset with no OldItems, so nothing is unlinked in
                // that case.
                foreach (var node in e.OldItems.OfType<INode>())
                {
                    NodeHelper.UnlinkLogicalParent(node);
                }
            }

            //Link logical parent on new items
            if (e.NewItems != null)
            {
                foreach (var node in e.NewItems.OfType<INode>())
                {
                    NodeHelper.LinkLogicalParent(node, this);
                }
            }
        }

        /// <summary>
        /// Pages available in project
        /// </summary>
        public ObservableCollection<PageViewModel> Pages
        {
            get { return _pages; }
        }

        /// <summary>
        /// Build a project model from current view model
        /// </summary>
        public Project BuildModel()
        {
            //I'm not going to limit the total number of pages in a project
            _project.Pages.Clear();
            // Model pages are rebuilt in Pages order. If VisiblePages is [B, A], B gets TabIndex 0
            // and A gets 1.
            foreach (var page in Pages)
            {
                var pageModel = page.BuildPage();

                if (VisiblePages.Contains(page))
                {
                    pageModel.IsVisible = true;
                    pageModel.TabIndex = VisiblePages.IndexOf(page);
                }

                _project.Pages.Add(pageModel);
            }

            _project.ContentIdToPresentationQueryDict = DocumentQueryManager.ContentIdToQueryLookup;
            // Parameters are keyed by Name, so two parameters with the same name make ToDictionary
            // throw.
            _project.Parameters = DocumentQueryManager.Parameters.ToDictionary(item => item.Name);
            _project.BatchTasks = DocumentQueryManager.BatchTasks;
            return _project;
        }

        /// <summary>
        /// Title of the project
        /// </summary>
        public string Title
        {
            get
            {
                return _project.Name;
            }
            set
            {
                // Writes straight to the model and raises the change event even when the value is
                // unchanged.
                _project.Name = value;
                RaisePropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// Controls UI editor on title editing status
        /// </summary>
        public bool IsEditingTitle
        {
            get { return _isEditingTitle; }
            set { Set(() => IsEditingTitle, ref _isEditingTitle, value); }
        }

        public PageViewModel ActivePage
        {
            get { return _activePage; }
            set
            {
                // The message goes out only when the page really changes, because Set returns
                // false when the value is the same.
                if (Set(() => ActivePage, ref _activePage, value))
                {
                    OnActivePageChanged(value);
                }
            }
        }

        public ProjectType ProjectType { get { return _project.ProjectType; } }

        public void AddNewPage(PageViewModel page)
        {
            // The page goes to the end of both lists. Activating it sends ActivePageChangedMessage
            // before ProjectAddedPageMessage.
            Pages.Add(page);
            VisiblePages.Add(page);
            ActivePage = page;

            //Notify UI
            Handle(new ProjectAddedPageMessage(this, page));
        }

        internal void ClosePage(PageViewModel page)
        {
            // The page stays in Pages and is only hidden from the tab order. If the active page is
            // already null, Contains(null) is false, and setting null again sends no message.
            VisiblePages.Remove(page);

            if (!VisiblePages.Contains(ActivePage))
            {
                ActivePage = null;
            }

            //Notify UI
            Handle(new ProjectClosedPageMessage(this, page));
        }

        internal void RemovePage(PageViewModel pageViewModel)
        {
            // Queries of the page's active layout are removed before the page leaves the project;
            // a page without an active layout has none to remove.
            if (pageViewModel.ActiveLayout != null)
            {
                pageViewModel.ActiveLayout.CleanupQueries();
            }

            // Removing the page from Pages fires the collection handler, which unlinks the page's
            // logical parent.
            Pages.Remove(pageViewModel);
            VisiblePages.Remove(pageViewModel);

            if (!VisiblePages.Contains(ActivePage))
            {
                ActivePage = null;
            }

            //Notify UI
            Handle(new ProjectRemovedPageMessage(this, pageViewModel));
        }

        public DateTime DateModified { get { return _project.DateModified; } }
        public DateTime DateCreated { get { return _project.DateCreated; } }
        public DocumentQueryManager DocumentQueryManager { get; private set; }
        public List<PageViewModel> VisiblePages { get { return _visiblePages; } }

        /// <summary>
        /// Get the thumbnail page specified for this project
        /// </summary>
        public PageViewModel ThumbnailPage
        {
            get
            {
                // Uses the page flagged as the thumbnail, or else the first page, or null when
                // there are no pages.
                return Pages.FirstOrDefault(p => p.IsThumbnail) ?? Pages.FirstOrDefault();
            }
        }

        public bool MoreThan1Page
        {
            get
            {
                return Pages.Count > 1;
            }
        }

        public bool MoreThan2Pages
        {
            get
            {
                return Pages.Count > 2;
            }
        }

        public void MovePages(int from, int to)
        {
            // Indices that are out of range or equal are ignored without error.
            if (from >= 0 && to >= 0 && from < Pages.Count && to < Pages.Count && from != to)
            {
                Pages.Move(from, to);

                // Rebuilds the tab order to follow the new page order by reference match. For
                // example, with Pages [A, B, C] and visible [C, A], Move(1, 0) gives Pages [B, A,
                // C] and visible [A, C].
                PageViewModel[] orderedVisiblePages = Pages
                    .Select(page => VisiblePages.Find(item => item == page))
                    .Where(page => page != null)
                    .ToArray();

                VisiblePages.Clear();
                VisiblePages.AddRange(orderedVisiblePages);
            }
        }

        private void OnActivePageChanged(PageViewModel page)
        {
            Handle(new ActivePageChangedMessage(this, page));
        }

        /// <summary>
        /// Default page size when creating a new page
        /// </summary>
        public Size DefaultPageSize
        {
            get
            {
                return _defaultPageSize;
            }
            set
            {
                Set(() => DefaultPageSize, ref _defaultPageSize, value);
            }
        }

        /// <summary>
        /// Default page aspect ratio when creating a new page (with adjustable height and width)
        /// </summary>
        public Size DefaultAspectRatio
        {
            get
            {
                return _defaultAspectRatio;
            }
            set
            {
                Set(() => DefaultAspectRatio, ref _defaultAspectRatio, value);
            }
        }

        /// <summary>
        /// Default orientation of a page
        /// </summary>
        public PageOrientation DefaultOrientation
        {
            get
            {
                return _defaultOrientation;
            }
            set
            {
                Set(() => DefaultOrientation, ref _defaultOrientation, value);
            }
        }

        /// <summary>
        /// Default page thumbnail size
        /// </summary>
        public Size DefaultPageThumbnailSize
        {
            get
            {
                return _defaultPageThumbnailSize;
            }
            set
            {
                Set(() => DefaultPageThumbnailSize, ref _defaultPageThumbnailSize, value);
            }
        }

        /// <summary>
        /// Full file name to this project
        /// </summary>
        public string FileName { get; set; }

        public static ProjectViewModel CreateSample(string title)
        {
            return new ProjectViewModel(title);
        }

        /// <summary>
        /// For design time only
        /// </summary>
        private ProjectViewModel(string title)
        {
            // Title is kept in the project model, so an empty one is made before it is set.
            _project = new Project();
            Title = title;
            // On this path no pages are loaded, the collection handler is not attached, and the
            // default sizes stay at their zero values.
            DocumentQueryManager = new DocumentQueryManager();
        }

        public override void Handle(INodeMessage message)
        {
            // This message stops here and is not passed to the base handler.
            var containerMessage = message as ContainersDeletedMessage;
            if (containerMessage != null)
            {
                // Containers with no content are skipped. Distinct deletes a query only once even
                // when several containers show the same content.
                foreach (var containerId in
                    containerMessage.RemovedContainers
                        .Where(container => container.DisplayedContent != null)
                        .Select(container => container.DisplayedContent.Id)
                        .Distinct())
                {
                    DocumentQueryManager.DeleteQuery(containerId);
                }
            }
            else
            {
                base.Handle(message);
            }
        }

        /// <summary>
        /// Command to create a new page
        /// </summary>
        public RelayCommand NewPageCommand
        {
            // Each read of the property builds a new command.
            get { return new RelayCommand(() => Handle(new ProjectAddNewPageWizardMessage(this))); }
        }

        /// <summary>
        /// Command to update title
        /// </summary>
        public RelayCommand<string> SetTitleCommand
        {
            get { return new RelayCommand<string>((value) => Title = value); }
        }

        public void SetIsReadOnly(bool isReadOnly)
        {
            // Reaches only the containers of each page's active layout, via DisplayedContent;
            // pages with no active layout and containers with no content are skipped.
            foreach (var content in Pages.Where(page => page.ActiveLayout != null)
                .SelectMany(page => page.ActiveLayout.GetContents())
                .Select(container => container.DisplayedContent)
                .Where(content => content != null))
            {
                content.IsReadOnly = isReadOnly;
            }   
        }
    }
}
