/*
 * A leaf tree node named "Named Licenses" that owns one NamedLicensesViewModel built with a back
 * reference to the node. Each change of selection sends that page on the
 * ChangeAdditionalPropertiesView token, or a null page when the node is deselected.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Threading;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement
{
    public class NamedLicensesTreeNodeViewModel : BaseTreeNodeViewModel
    {
        private NamedLicensesViewModel _viewModel = null;

        public NamedLicensesTreeNodeViewModel()
        {
            Name = "Named Licenses";

            _viewModel = new NamedLicensesViewModel(this);
        }

        public override bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // The equality check means a setter call that does not change the value sends no
                // message.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    RaisePropertyChanged(IsSelectedPropertyName);

                    MessengerInstance.Send(_isSelected ? new NotificationMessage<ViewModelBase>(this, _viewModel, null) : new NotificationMessage<ViewModelBase>(this, null, null), Constants.MessageToken.ChangeAdditionalPropertiesView);
                }
            }
        }
    }
}
