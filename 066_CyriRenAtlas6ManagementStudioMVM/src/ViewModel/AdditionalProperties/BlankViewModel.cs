/*
 * Empty properties page with no state of its own; the pane starts on a shared instance of it.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties
{
    public class BlankViewModel : PropertiesPageViewModelBase
    {
        public BlankViewModel()
        {
        }
    }
}
