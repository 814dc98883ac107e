/*
 * Declares one service: showing a popup described by a ShowDialogParameter.
 */
namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary
{
    public interface ISnippetsLibraryManagerCallback
    {
        void ShowPopup(ShowDialogParameter parameter);
    }
}
