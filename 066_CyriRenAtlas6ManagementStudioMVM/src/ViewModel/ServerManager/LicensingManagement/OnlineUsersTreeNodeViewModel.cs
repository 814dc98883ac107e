/*
 * A tree node labelled "Online Users" that builds one OnlineUsersViewModel in its constructor and
 * passes itself in. When the node is selected it publishes that view model with the
 * ChangeAdditionalPropertiesView token, and when it is deselected it publishes a null payload, the
 * same way the Activated Licenses node does.
 */
using System.Timers;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement
{
    public class OnlineUsersTreeNodeViewModel : BaseTreeNodeViewModel
    {
        private OnlineUsersViewModel _onlineUsersVm;

        public OnlineUsersTreeNodeViewModel()
        {
            Name = "Online Users";

            _onlineUsersVm = new OnlineUsersViewModel(this);
        }

        public override bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Nothing is published unless the selection really changes.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    RaisePropertyChanged(IsSelectedPropertyName);
                    MessengerInstance.Send(_isSelected ? new NotificationMessage<ViewModelBase>(this, _onlineUsersVm, null) : new NotificationMessage<ViewModelBase>(this, null, null), Constants.MessageToken.ChangeAdditionalPropertiesView);
                    
                }
            }
        }
    }
}
