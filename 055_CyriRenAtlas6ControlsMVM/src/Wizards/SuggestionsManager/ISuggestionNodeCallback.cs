/*
 * Declares per-node suggestion actions. Each receives the SuggestionNode, and OnRename also takes
 * the name.
 */
namespace CyriRen.Atlas6.Controls.MVM.Wizards.SuggestionsManager
{
    public interface ISuggestionNodeCallback
    {
        void OnSelected(SuggestionNode suggestionNode);
        void OnDuplicate(SuggestionNode suggestionNode);
        void OnDelete(SuggestionNode suggestionNode);
        void OnExport(SuggestionNode suggestionNode);
        void OnRename(SuggestionNode suggestionNode, string name);
    }
}
