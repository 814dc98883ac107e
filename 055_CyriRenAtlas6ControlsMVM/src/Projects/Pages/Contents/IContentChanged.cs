namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents
{
    /// <summary>
    /// One change made inside a content (a column moved, a group added ...), carried up by
    /// ContainerContentChanged.
    /// </summary>
    public interface IContentChanged
    {
    }
}
