/*
 * Dashboard pane that holds one piece of content, keeps that content's logical parent pointing at
 * the pane, and passes node messages up the tree. Setting DisplayedContent unlinks the previous
 * content before the new content is linked. The first content placed into an untitled pane also
 * supplies the pane's title.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Containers
{
    public class DashboardPaneViewModel : ViewModelBase, IContentContainer, INode
    {
        public string PaneId { get; set; }

        private ContentViewModelBase _displayedContent;
        public ContentViewModelBase DisplayedContent
        {
            get { return _displayedContent; }
            set
            {
                // The old content is unlinked even when value is the same instance. The link call
                // below then restores it, so reassigning the same content leaves it linked.
                var oldValue = _displayedContent;
                if (oldValue != null)
                {
                    oldValue.UnlinkLogicalParent();
                }
                Set(() => DisplayedContent, ref _displayedContent, value);
                // Title defaults to the content Id only when the pane has no title and had no
                // content before. For example, an untitled pane receiving content with Id "Sales"
                // gets the title "Sales", while later replacements keep whatever title is already
                // set.
                if (string.IsNullOrEmpty(Title) && oldValue == null && DisplayedContent != null)
                {
                    Title = DisplayedContent.Id;
                }
                if (value != null)
                {
                    value.LinkLogicalParent(this);
                }
            }
        }

        private bool _isInRenameMode;
        public bool IsInRenameMode
        {
            get { return _isInRenameMode; }
            set { Set(() => IsInRenameMode, ref _isInRenameMode, value); }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }

        private string _error;
        public string Error
        {
            get { return _error; }
            set { Set(() => Error, ref _error, value); }
        }

        public INode LogicalParent { get; set; }

        public void Handle(INodeMessage message)
        {
            var containerContentChanged = message as ContainerContentChanged;
            if (containerContentChanged != null)
            {
                // Content-changed messages are stamped with this pane as their container before
                // being handed to ParentHandle, so the message leaves here naming the pane it came
                // from.
                containerContentChanged.Container = this;
            }
            this.ParentHandle(message);
        }
    }
}
