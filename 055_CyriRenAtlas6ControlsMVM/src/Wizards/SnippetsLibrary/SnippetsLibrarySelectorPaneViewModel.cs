/*
 * Wraps a snippets library selector so it can be shown as a pane with a back action; the back
 * command is assigned from outside, not by the constructor.
 */
using System;
using GalaSoft.MvvmLight; // Base class for observable objects.
using GalaSoft.MvvmLight.Command;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary
{
    public class SnippetsLibrarySelectorPaneViewModel : ViewModelBase
    {
        public SnippetsLibrarySelectorPaneViewModel(SnippetsLibrarySelectorViewModel library)
        {
            Library = library;
        }

        public SnippetsLibrarySelectorViewModel Library { get; set; }
        public RelayCommand BackCommand { get; set; }

        public static SnippetsLibrarySelectorPaneViewModel Sample
        {
            get
            {
                try
                {
                    return new SnippetsLibrarySelectorPaneViewModel(
                        SnippetsLibrarySelectorViewModel.SampleNormal);
                }
                catch (Exception e)
                {
                    // Any failure building the sample is rethrown as a plain Exception whose
                    // message is the original's full text, stack trace included.
                    throw new Exception(e.ToString());
                }
            }
        }
    }
}
