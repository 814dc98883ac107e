using System.Collections.Generic;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel
{
    /// <summary>
    /// Delegate providing access to Active Directory domain list used by host computer
    /// </summary>
    public delegate List<AdDomain> GetDomainListStrategy(out bool valid, IMessenger msgInstance);
}
