/*
 * Read-only shape of a content container: its title, error text and the content it shows, all
 * exposed only through getters.
 */
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Containers
{
    public interface IContentContainer
    {
        string Title { get; }
        string Error { get; }
        ContentViewModelBase DisplayedContent { get; }
    }
}
