/*
 * Single notification method for listeners told to update.
 */
namespace CyriRen.Atlas6.Controls.MVM.Panes
{
    public interface IUpdateListener
    {
        void Update();
    }
}
