/*
 * Pointer modes for page content: none, pan, or text selection.
 */
namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents
{
    public enum SelectionMode
    {
        None,
        Pan,
        TextSelection
    }
}
