/*
 * Builds the top "License Management" tree node, whose children exist only while a management
 * service connection is up. On the connect message it rebuilds the list with online users at 0,
 * all users at 1 and a newly created license allocation node at 2, and it expands that node. On
 * the disconnect message it cleans up the first two children and empties the list. The license
 * allocation node handles the disconnect message through its own registration.
 */
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement
{
    public class LicensingManagementTreeNodeViewModel : BaseTreeNodeViewModel
    {
        private LicenseAllocationTreeNodeViewModel _licenseAllocationTreeNodeVm;
        private readonly ObservableCollection<BaseTreeNodeViewModel> _nodeList = new ObservableCollection<BaseTreeNodeViewModel>();

        public LicensingManagementTreeNodeViewModel()
        {
            Name = "License Management";

            MessengerInstance.Register<IManagementService>(this, Constants.MessageToken.ConnectedToManagementService,
                proxy =>
                {
                    // Clearing first keeps a repeated connect message from adding a second set of
                    // children.
                    _nodeList.Clear();
                    _nodeList.Add(new OnlineUsersTreeNodeViewModel());
                    _nodeList.Add(new AllUsersTreeNodeViewModel());
                    // A new allocation node is built on each connect, so its own page and child
                    // nodes start fresh.
                    _licenseAllocationTreeNodeVm = new LicenseAllocationTreeNodeViewModel();
                    _nodeList.Add(_licenseAllocationTreeNodeVm);
                    // Expanding it makes its three license children visible as soon as the
                    // connection is made.
                    _licenseAllocationTreeNodeVm.IsExpanded = true;
                });

            MessengerInstance.Register<ConnectionDetailsViewModel>(this, Constants.MessageToken.DisconnectedFromManagementService,
                msg =>
                {
                    // Only the two user nodes are cleaned up here because the allocation node
                    // cleans up its own children when it receives the same message.
                    if (OnlineUsersViewModel != null)
                    {
                        OnlineUsersViewModel.Cleanup();
                    }

                    if (AllUsersViewModel != null)
                    {
                        AllUsersViewModel.Cleanup();
                    }

                    _nodeList.Clear();
                });
        }

        public ObservableCollection<BaseTreeNodeViewModel> NodeList { get { return _nodeList; } }
        public OnlineUsersTreeNodeViewModel OnlineUsersViewModel { get { return NodeList.Count <= 0 ? null : NodeList[0] as OnlineUsersTreeNodeViewModel; } }
        public AllUsersTreeNodeViewModel AllUsersViewModel { get { return NodeList.Count <= 1 ? null : NodeList[1] as AllUsersTreeNodeViewModel; } }
        /// <summary>
        /// Reads the field rather than the list, so it keeps returning the last node created even
        /// after the list is cleared.
        /// </summary>
        public LicenseAllocationTreeNodeViewModel LicenseAllocationViewModel { get { return _licenseAllocationTreeNodeVm; } }
    }
}
