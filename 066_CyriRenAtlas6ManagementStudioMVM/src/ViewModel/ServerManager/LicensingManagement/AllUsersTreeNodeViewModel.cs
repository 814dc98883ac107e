/*
 * A tree node labelled "Activated Licenses" that builds one AllUsersViewModel in its constructor
 * and passes itself in. Building that view model already queries the server through its
 * RefreshPage call. When the node is selected it publishes the view model with the
 * ChangeAdditionalPropertiesView token, and when it is deselected it publishes a null payload.
 */
using System.Timers;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement
{
    public class AllUsersTreeNodeViewModel : BaseTreeNodeViewModel
    {
        private AllUsersViewModel _allUsersVm;

        public AllUsersTreeNodeViewModel()
        {
            Name = "Activated Licenses";
            _allUsersVm = new AllUsersViewModel(this);
        }

        public override bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Nothing is sent unless the value really changes, so setting the same selection
                // twice publishes no second message.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    RaisePropertyChanged(IsSelectedPropertyName);
                    MessengerInstance.Send(_isSelected ? new NotificationMessage<ViewModelBase>(this, _allUsersVm, null) : new NotificationMessage<ViewModelBase>(this, null, null), Constants.MessageToken.ChangeAdditionalPropertiesView);
                }
            }
        }
    }
}
