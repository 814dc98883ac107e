/*
 * Tree node for the enterprise dashboard, which owns an EnterpriseViewModel and sends it to the
 * details panel when the node is selected. It also listens for the ConnectedToManagementService
 * message. If the node is already selected when a connection arrives, it sends the dashboard
 * again, because setting IsSelected to true a second time would not fire.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;


namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager
{  
    public class EnterpriseTreeNodeViewModel : BaseTreeNodeViewModel
    {
        private readonly EnterpriseViewModel _enterpriseVm;
        #region Constructors
        public EnterpriseTreeNodeViewModel() 
        {
            Name = "Enterprise Dashboard";
            _enterpriseVm = new EnterpriseViewModel(this);
            // register with messenger service to respond to notification once this object is instantiated
            Messenger.Default.Register<IManagementService>(this, Constants.MessageToken.ConnectedToManagementService, (proxy) =>
            {
                // The proxy argument is not used, and an unselected node ignores the connection.
                if (_isSelected)
                    Messenger.Default.Send(new NotificationMessage<ViewModelBase>(this, _enterpriseVm, null), Constants.MessageToken.ChangeAdditionalPropertiesView);
            });
        }
        #endregion
        #region ToString
        /// <summary>
        /// Returns the display name set in the constructor.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
        #endregion // ToString
        #region IsSelected

        #region Textbook Code: IsSelected Property
        public override bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    RaisePropertyChanged(IsSelectedPropertyName);
                    if(_isSelected)
                    {
                        Messenger.Default.Send(new NotificationMessage<ViewModelBase>(this, _enterpriseVm, null), Constants.MessageToken.ChangeAdditionalPropertiesView);
                    }
                }
            }
        }
        #endregion
        #endregion // IsSelected

    }
}
