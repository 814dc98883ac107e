/*
 * Defines the messages raised for project page events: requests for the add-new-page wizard, pages
 * added, removed or closed, and changes of the active page. Four of them share
 * ProjectPageMessageBase, which carries the project and the page. The wizard message carries only
 * the project.
 */
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages;

namespace CyriRen.Atlas6.Controls.MVM.Projects
{
    /// <summary>
    /// Abstract, so only the concrete event types are created. Both properties have public setters
    /// and can be reassigned after construction.
    /// </summary>
    public abstract class ProjectPageMessageBase : INodeMessage
    {
        public ProjectViewModel Project { get; set; }
        public PageViewModel Page { get; set; }

        public ProjectPageMessageBase(ProjectViewModel project, PageViewModel page)
        {
            Project = project;
            Page = page;
        }
    }

    public class ProjectAddNewPageWizardMessage : INodeMessage
    {
        public ProjectAddNewPageWizardMessage(ProjectViewModel project)
        {
            this.Project = project;
        }

        public ProjectViewModel Project { get; set; }
    }

    public class ProjectAddedPageMessage : ProjectPageMessageBase
    {
        public ProjectAddedPageMessage(ProjectViewModel project, PageViewModel page) : base(project, page) { }
    }

    public class ProjectRemovedPageMessage : ProjectPageMessageBase
    {
        public ProjectRemovedPageMessage(ProjectViewModel project, PageViewModel page) : base(project, page) { }
    }

    public class ProjectClosedPageMessage : ProjectPageMessageBase
    {
        public ProjectClosedPageMessage(ProjectViewModel project, PageViewModel page) : base(project, page) { }
    }

    public class ActivePageChangedMessage : ProjectPageMessageBase
    {
        public ActivePageChangedMessage(ProjectViewModel project, PageViewModel page) : base(project, page) { }
    }
}
