/*
 * One page of a project, built from a deserialized Page and turned back into one by BuildPage.
 * When the page lacks an aspect ratio or size, the project's defaults are used. A diagram or
 * dashboard layout view model is chosen from the layout's type. The page is linked under its
 * project, and the active layout under the page. Commands let the view retitle the page, close or
 * remove it through the project, and mark it as the project's thumbnail page.
 */
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Layouts;
using CyriRen.Atlas6.Controls.MVM.Projects.Query;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages
{
    public class PageViewModel : ViewModelNodeBase
    {
        private readonly Page _page;
        private PageLayout _pageLayout;
        private LayoutViewModelBase _activeLayout;
        private ProjectViewModel _project;

        private string _title;
        private bool _isEditingTitle;
        private Size _thumbnailSize;
        private bool _isThumbnail;
        private PageOrientation _pageOrientation;
        private Size _aspectRatio;
        private Size _size;

        public ProjectViewModel Project
        {
            get { return _project; }
            set { Set(() => Project, ref _project, value); }
        }

        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }
        public RelayCommand<string> SetTitleCommand
        {
            get
            {
                // Executes only for a non-empty name that differs from the current title. The
                // comparison is case-sensitive, so with Title "Q1" the value "Q1" is refused while
                // "q1" is accepted.
                return new RelayCommand<string>(value => Title = value, value => !string.IsNullOrEmpty(value) && !value.Equals(Title));
            }
        }

        public bool IsEditingTitle
        {
            get { return _isEditingTitle; }
            set { Set(() => IsEditingTitle, ref _isEditingTitle, value); }
        }

        /// <summary>
        /// Constructor for deserialized page
        /// </summary>
        public PageViewModel(Page page, ProjectViewModel project)
        {
            this.LinkLogicalParent(project);
            Project = project;
            _page = page;
            _pageOrientation = page.Orientation;

            
            // A null aspect ratio or size on the model means the project's default is used. The
            // aspect ratio is written to its field without a change notification, while Size goes
            // through its property.
            if (page.AspectRatio != null)
            {
                _aspectRatio = new Size()
                {
                    Width = page.AspectRatio.Width,
                    Height = page.AspectRatio.Height
                };
            }
            else
            {
                _aspectRatio = project.DefaultAspectRatio;
            }
            if (_page.Size != null)
            {
                Size = new Size(_page.Size.Width, _page.Size.Height);
            }
            else
            {
                Size = project.DefaultPageSize;
            }

            Title = page.Title;

            var layout = page.Layout;
            // Only Canvas and Dashboard layouts get a layout view model, and Load below needs
            // ActiveLayout to have been set by one of these branches.
            if (layout is Canvas)
            {
                ActiveLayout = new DiagramViewModel(this);
            }
            else if (layout is Dashboard)
            {
                ActiveLayout = new DashboardViewModel(this);
            }
            ActiveLayout.Load(layout);
            PageLayout = page.PageLayout;
            IsThumbnail = page.IsThumbnail;
            // This must run after the aspect ratio is settled, because the thumbnail size is
            // derived from it. Later AspectRatio changes do not update ThumbnailSize unless this
            // is called again.
            UpdateThumbnailSize();
        }

        public void UpdateThumbnailSize()
        {
            // Recomputes ThumbnailSize from the current AspectRatio and the ThumbnailHeight
            // constant.
            ThumbnailSize = ProjectDefaultConstants.SizeRatioByHeight(AspectRatio, ProjectDefaultConstants.ThumbnailHeight);
        }

        public Size ThumbnailSize
        {
            get { return _thumbnailSize; }
            set { Set(() => ThumbnailSize, ref _thumbnailSize, value); }
        }

        public PageLayout PageLayout
        {
            get { return _pageLayout; }
            set { Set(() => PageLayout, ref _pageLayout, value); }
        }

        public LayoutViewModelBase ActiveLayout
        {
            get { return _activeLayout; }
            set
            {
                // The outgoing layout is unlinked before the swap and the incoming one is linked
                // after it. Setting the same layout again unlinks and then relinks it, so it stays
                // linked.
                var oldPage = _activeLayout;
                if (oldPage != null) oldPage.UnlinkLogicalParent();
                Set(() => ActiveLayout, ref _activeLayout, value);
                if (value != null) value.LinkLogicalParent(this);
            }
        }

        public bool IsThumbnail
        {
            get { return _isThumbnail; }
            set { Set(() => IsThumbnail, ref _isThumbnail, value); }
        }

        public RelayCommand<PageViewModel> ClosePageCommand
        {
            // The command parameter is the page to close, which need not be this page. The command
            // is enabled only while a project is set.
            get { return new RelayCommand<PageViewModel>(tabViewModel => Project.ClosePage(tabViewModel), tabViewModel => Project != null); }
        }

        public RelayCommand RemovePageCommand
        {
            // Removes this page from its project; the command is disabled while Project is null.
            get { return new RelayCommand(() => Project.RemovePage(this), () => Project != null); }
        }

        public RelayCommand SetThumbnailPageCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Every other page is cleared first and then this page is toggled, so at most
                    // one page ends up flagged. For example, with pages A (thumbnail) and B,
                    // running the command on B leaves A false and B true. Running it on B again
                    // leaves no thumbnail page.
                    foreach (var page in Project.Pages)
                    {
                        if (page != this)
                        {
                            page.IsThumbnail = false;
                        }
                    }
                    IsThumbnail = !IsThumbnail;
                }, () => Project != null);
            }
        }

        public RelayCommand RenamePageTitleCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // This only starts title editing; IsEditingTitle is not cleared here.
                    IsEditingTitle = true;
                });
            }
        }

        public Page BuildPage()
        {
            // Size and aspect ratio are copied into new AtlasSize values, and the layout is
            // rebuilt through ActiveLayout.BuildModel, so this page needs an active layout.
            var page = new Page()
            {
                Title = Title,
                Layout = ActiveLayout.BuildModel(),
                PageLayout = PageLayout,
                IsThumbnail = IsThumbnail,
                Orientation = PageOrientation,
                Size = new AtlasSize(Size.Width, Size.Height),
                AspectRatio = new AtlasSize()
                {
                    Width = AspectRatio.Width,
                    Height = AspectRatio.Height
                }
            };
            return page;
        }

        public PageOrientation PageOrientation
        {
            get { return _pageOrientation; }
            set { Set(() => PageOrientation, ref _pageOrientation, value); }
        }

        public Size AspectRatio
        {
            get { return _aspectRatio; }
            set { Set(() => AspectRatio, ref _aspectRatio, value); }
        }

        public Size Size
        {
            get { return _size; }
            set { Set(() => Size, ref _size, value); }
        }

        public override void Handle(Common.INodeMessage message)
        {
            // Adds nothing beyond the base handling.
            base.Handle(message);
        }
    }
}
