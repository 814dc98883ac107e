/*
 * A tree node for server licences that owns its own ServerLicensesViewModel. When the node is
 * selected or deselected, it uses the messenger to tell the additional-properties area to show
 * that view model or clear it.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement
{
    public class ServerLicensesTreeNodeViewModel : BaseTreeNodeViewModel
    {
        #region Private Fields

        private readonly ServerLicensesViewModel _viewModel;

        #endregion

        #region Constructors

        public ServerLicensesTreeNodeViewModel()
        {
            this.Name = "Server Licenses";
            // The node passes itself to the page view model it owns, so the two are linked from
            // the start.
            _viewModel = new ServerLicensesViewModel(this);
        }

        #endregion

        #region Properties

        public override bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Setting the same value again does nothing, so no repeat change notification or
                // view message is sent.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    RaisePropertyChanged(IsSelectedPropertyName);

                    // Selecting the node sends its view model as the content, and deselecting
                    // sends null so the properties view is cleared.
                    MessengerInstance.Send(
                        _isSelected
                            ? new NotificationMessage<ViewModelBase>(this, _viewModel, null)
                            : new NotificationMessage<ViewModelBase>(this, null, null)
                        , Constants.MessageToken.ChangeAdditionalPropertiesView);
                }
            }
        }

        #endregion
    }
}
