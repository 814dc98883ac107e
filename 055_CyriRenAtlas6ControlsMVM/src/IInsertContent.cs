namespace CyriRen.Atlas6.Controls.MVM
{
    /// <summary>
    /// Content the host is asked to insert into the active page: a file or a new rich-text box.
    /// </summary>
    public interface IInsertContent
    {
    }
}
