/*
 * Content container contract as a node in the logical tree, with settable displayed content and
 * error text so callers can swap content or record a problem.
 */
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Containers
{
    public interface IContentContainer : INode
    {
        ContentViewModelBase DisplayedContent { get; set; }
        string Error { get; set; }
    }
}
