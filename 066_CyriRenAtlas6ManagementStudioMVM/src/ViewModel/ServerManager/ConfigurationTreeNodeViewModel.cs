/*
 * Tree node for the configuration page, which owns a ConfigurationViewModel and sends it to the
 * details panel when the node is selected, but only while a connection is reported.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager
{  
    public class ConfigurationTreeNodeViewModel : BaseTreeNodeViewModel
    {
        private readonly ConfigurationViewModel _configVm;

        public ConfigurationTreeNodeViewModel()
        {
            Name = "Configuration";
            _configVm = new ConfigurationViewModel(this);     
        }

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
                    // Deselection sends nothing, so the panel keeps whatever the newly selected
                    // node sends.
                    if (_isSelected)
                    {
                        // Sends null instead of the configuration view model while
                        // ConnectionDetailsViewModelStatic reports no connection, so settings
                        // cannot be shown before a service is reached.
                        ViewModelBase vm = ViewModelLocator.ConnectionDetailsViewModelStatic.IsConnected ? _configVm : null;
                        Messenger.Default.Send(new NotificationMessage<ViewModelBase>(this, vm, null), Constants.MessageToken.ChangeAdditionalPropertiesView);
                    }
                }
            }
        }
        #endregion
        #endregion // IsSelected

    }
}
