/*
 * Declares the host contract for picking suggestions: edit, select, import a titled
 * AtlasDataSourceList, or start a new one. It also exposes the host's DataPlatform and connection.
 */
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.CommonClient;
using System;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SuggestionsManager
{
    public interface ISuggestionListSelectorCallback
    {
        void OnEdit(Suggestion suggestion);
        void OnSelected(Suggestion suggestion);
        void OnImport(String suggestionTitle, AtlasDataSourceList list);
        void OnNew();

        DataPlatform Platform { get; }
        String Connection { get; }   
    }
}
