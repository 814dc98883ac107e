/*
 * Builds the "License Allocation" tree node, which owns one LicenseAllocationViewModel page and
 * three child nodes for named, concurrent and server licenses. The children sit at fixed positions
 * 0, 1 and 2 of NodeList, and the typed accessors read them back by position. When the disconnect
 * message arrives, each child still present is asked to clean up and the list is then emptied.
 * Selecting the node publishes its page on the ChangeAdditionalPropertiesView token, and
 * deselecting it publishes a null page.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;
using System.Windows.Threading;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement
{
    public class LicenseAllocationTreeNodeViewModel : BaseTreeNodeViewModel
    {
        private LicenseAllocationViewModel _viewModel = null;
        /// <summary>
        /// Child order in this list is the contract the typed accessors below depend on.
        /// </summary>
        private readonly ObservableCollection<BaseTreeNodeViewModel> _nodeList = new ObservableCollection<BaseTreeNodeViewModel>();

        public LicenseAllocationTreeNodeViewModel()
        {
            Name = "License Allocation";

            // The page gets a back reference to this node so it can reach the tree side.
            _viewModel = new LicenseAllocationViewModel(this);

            // Adding in this order puts named at index 0, concurrent at 1 and server at 2;
            // reordering these lines would make the accessors return null through the failed
            // casts.
            _nodeList.Add(new NamedLicensesTreeNodeViewModel());
            _nodeList.Add(new ConcurrentLicensesTreeNodeViewModel());
            _nodeList.Add(new ServerLicensesTreeNodeViewModel());

            // The children are not recreated here after a disconnect, so the list stays empty
            // until a new node is built.
            MessengerInstance.Register<ConnectionDetailsViewModel>(this, Constants.MessageToken.DisconnectedFromManagementService,
                msg =>
                {
                    if (NamedLicensesTreeNodeVm != null)
                    {
                        NamedLicensesTreeNodeVm.Cleanup();
                    }

                    if (ConcurrentLicensesTreeNodeVm != null)
                    {
                        ConcurrentLicensesTreeNodeVm.Cleanup();
                    }

                    if (ServerLicensesTreeNodeVm != null)
                    {
                        ServerLicensesTreeNodeVm.Cleanup();
                    }

                    // Clearing has to come after the Cleanup calls, because the accessors read the
                    // list and would return null once it is empty; a repeated disconnect message
                    // therefore skips all Cleanup calls.
                    _nodeList.Clear();
            });        
        }

        public ObservableCollection<BaseTreeNodeViewModel> NodeList { get { return _nodeList; } }
        /// <summary>
        /// Returns null when the list is too short or the item at that index is not of the expected
        /// type; for example, with Count 1 this returns the named node while the concurrent and
        /// server accessors return null.
        /// </summary>
        public NamedLicensesTreeNodeViewModel NamedLicensesTreeNodeVm { get { return NodeList.Count <= 0 ? null : NodeList[0] as NamedLicensesTreeNodeViewModel; } }
        public ConcurrentLicensesTreeNodeViewModel ConcurrentLicensesTreeNodeVm { get { return NodeList.Count <= 1 ? null : NodeList[1] as ConcurrentLicensesTreeNodeViewModel; } }
        public ServerLicensesTreeNodeViewModel ServerLicensesTreeNodeVm { get { return NodeList.Count <= 2 ? null : NodeList[2] as ServerLicensesTreeNodeViewModel; } }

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

                    // The message content is this node's page when selected and null when
                    // deselected, so a listener can tell which case applies from the content
                    // alone.
                    MessengerInstance.Send(_isSelected ? new NotificationMessage<ViewModelBase>(this, _viewModel, null) : new NotificationMessage<ViewModelBase>(this, null, null), Constants.MessageToken.ChangeAdditionalPropertiesView);
                }
            }
        }
    }
}
