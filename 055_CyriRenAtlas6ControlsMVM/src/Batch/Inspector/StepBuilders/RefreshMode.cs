/*
 * The two refresh choices for a batch step: all, or by name.
 */
namespace CyriRen.Atlas6.Controls.MVM.Batch.Inspector.StepBuilders
{
    public enum RefreshMode
    {
        All,
        Name
    }
}
