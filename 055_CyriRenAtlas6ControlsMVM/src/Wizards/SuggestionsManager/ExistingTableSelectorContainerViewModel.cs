/*
 * Pairs a table selector with a title and a back command, so a wizard page can host the selector.
 * Sample builds one from the selector's sample data. Construction errors in Sample are rethrown
 * with the full text of the original exception as the message.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.Wizards.SuggestionsManager.TableSelector;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SuggestionsManager
{
    public class ExistingTableSelectorContainerViewModel : ViewModelBase
    {
        public TableSelectorViewModel TableSelector { get; set; }

        public RelayCommand BackCommand { get; set; }

        public string Title { get; set; }

        public static ExistingTableSelectorContainerViewModel Sample
        {
            get
            {
                try
                {
                    return new ExistingTableSelectorContainerViewModel("Suggestions",TableSelectorViewModel.SampleNormal)
                    {
                        BackCommand = new RelayCommand(() => { }),
                    };
                }
                catch (Exception ex)
                {
                    // The new message holds the original exception's ToString, including its stack
                    // trace.
                    throw new Exception(ex.ToString());
                }
            }
        }

        public ExistingTableSelectorContainerViewModel(string title, TableSelectorViewModel tableSelector)
        {
            Title = title;
            this.TableSelector = tableSelector;
        }
    }
}
