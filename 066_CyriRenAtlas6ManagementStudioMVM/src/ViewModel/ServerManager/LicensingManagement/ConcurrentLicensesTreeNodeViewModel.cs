/*
 * Tree node for concurrent licenses that tells the UI which details view to show when its
 * selection changes; the constructor creates one ConcurrentLicensesViewModel, handing it this
 * node, and keeps it for the node's life.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement
{
    public class ConcurrentLicensesTreeNodeViewModel : BaseTreeNodeViewModel
    {
        private ConcurrentLicensesViewModel _viewModel;

        public ConcurrentLicensesTreeNodeViewModel()
        {
            Name = "Concurrent Licenses";
            _viewModel = new ConcurrentLicensesViewModel(this);
        }

        public override bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    RaisePropertyChanged(IsSelectedPropertyName);

                    // Selecting sends that kept view model under ChangeAdditionalPropertiesView,
                    // while deselecting sends null content so listeners can clear the panel;
                    // nothing is sent unless the value actually changed.
                    MessengerInstance.Send(
                        _isSelected
                            ? new NotificationMessage<ViewModelBase>(this, _viewModel, null)
                            : new NotificationMessage<ViewModelBase>(this, null, null),
                        Constants.MessageToken.ChangeAdditionalPropertiesView);
                }
            }
        }
    }
}
