/*
 * View model for the merge-fields wizard step. It holds the query being built and the link
 * builder, and builds help content from that link builder.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldSelector;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.MergeFields
{
    public class MergeFieldsViewModel : ViewModelBase
    {
        public MergeFieldsViewModel(NewQuery query, LinkBuilderViewModel linkBuilder)
        {
            Query = query;
            LinkBuilder = linkBuilder;
            // This must run after LinkBuilder is assigned, because the help view model is built
            // from it.
            Help = new MergeHelpViewModel(LinkBuilder);
        }

        public NewQuery Query { get; set; }
        public LinkBuilderViewModel LinkBuilder { get; set; }
        public MergeHelpViewModel Help { get; set; }

        public static MergeFieldsViewModel Sample
        {
            get
            {
                try
                {
                    // Design-time instance with no query, built from one of the link builder's
                    // named samples.
                    return new MergeFieldsViewModel(null, LinkBuilderViewModel.Samples["true|true"]);
                }
                catch (Exception ex)
                {
                    // Rethrows with the full text of the original exception, including its stack
                    // trace, as the message.
                    throw new Exception(ex.ToString());
                }
            }
        }

        public RelayCommand NextCommand { get; set; }
    }
}
