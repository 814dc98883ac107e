/*
 * Receives a content container dropped onto a layout.
 */
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Containers;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Layouts
{
    public interface ILayoutDropListener
    {
        void DropContainer(IContentContainer container);
    }
}
