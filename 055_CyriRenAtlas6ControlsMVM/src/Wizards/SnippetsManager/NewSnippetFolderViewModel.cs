/*
 * Prompt for a new snippet folder's title that passes its Action<string> callback to the base
 * title prompt and adds a settable BackCommand.
 */
using GalaSoft.MvvmLight.Command;

using CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common;
using System;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager
{
    public class NewSnippetFolderViewModel : NewTitlePromptViewModel
    {
        public NewSnippetFolderViewModel(Action<string> setTitleCallback)
            : base(setTitleCallback)
        {
        }

        public RelayCommand BackCommand { get; set; }
    }
}
