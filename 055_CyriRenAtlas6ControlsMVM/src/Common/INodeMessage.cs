namespace CyriRen.Atlas6.Controls.MVM.Common
{
    /// <summary>
    /// A message passed up the logical node tree; each node handles it or hands it to its parent.
    /// </summary>
    public interface INodeMessage
    {
    }
}
