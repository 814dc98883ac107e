/*
 * Lets a view model trigger automatic layout of the link diagram view.
 */
namespace CyriRen.Atlas6.Controls.MVM.LinkVisualisation
{
    public interface ILinkVisualisationView
    {
        void AutoLayout();
    }
}
