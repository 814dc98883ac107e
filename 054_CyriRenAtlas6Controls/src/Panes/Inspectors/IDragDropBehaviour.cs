namespace CyriRen.Atlas6.Controls.Panes.Inspectors
{
    /// <summary>
    /// Marks a class of attached properties that give list items drag and drop.
    /// </summary>
    public interface IDragDropBehaviour
    {
    }
}
