/*
 * How page content is scaled: fit to page, fit to width, or normal.
 */
namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents
{
    public enum ScaleMode
    {
        FitToPage,
        FitToWidth,
        Normal
    }
}
