/*
 * Common ViewModelBase parent shared by page entries and control entries in the tree.
 */
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.Controls.MVM.DocumentProperties.Navigation
{
   public abstract class ItemBaseViewModel : ViewModelBase
   {
      protected ItemBaseViewModel()
      {
      }
   }
}
