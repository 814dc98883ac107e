/*
 * Declares the selected SnippetNode2 and the MvvmLight RelayCommand for loading a snippet, both
 * shared by a snippet folder group and its host.
 */
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary
{
    public interface ISnippetFolderGroupCallback
    {   
        SnippetNode2 SelectedSnippet { get;  set; }
        RelayCommand LoadSnippetCommand { get; }
    }
}
