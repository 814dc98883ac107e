// The view models were written against a forked MVVM Light ViewModelBase that carried busy and
// validation state; 057's base adds those members, and the view models of this namespace find this one
// before the one of GalaSoft.MvvmLight.

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel
{
    public abstract class ViewModelBase : CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ViewModelBase
    {
    }
}
