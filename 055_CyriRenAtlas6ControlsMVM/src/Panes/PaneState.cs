/*
 * Three states a pane can be in: drill down, upload or properties.
 */
namespace CyriRen.Atlas6.Controls.MVM.Panes
{
    public enum PaneState
    {
        DrillDown,
        Upload,
        Properties
    }
}
