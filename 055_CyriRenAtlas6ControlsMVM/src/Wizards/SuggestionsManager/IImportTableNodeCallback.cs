/*
 * Declares State and a notification made when an ImportTableNode is checked.
 */
namespace CyriRen.Atlas6.Controls.MVM.Wizards.SuggestionsManager
{
    public interface IImportTableNodeCallback
    {
        ApplicationState State { get; }
        void OnTableChecked(ImportTableNode table);
    }
}
