/*
 * Abstract base for editor tabs: each tab must apply filter text, and may react to activation or
 * deactivation.
 */
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Editor {
    public abstract class TabViewModelBase : ViewModelBase {
        abstract internal void SetFilterText(string filterText);

        internal virtual void TabActivated() {  }

        internal virtual void TabDeactivated() {  }
    }
}
