using System.Collections.Generic;
using System.Threading;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel
{
    /// <summary>
    /// Delegate, provides access to Active Directory user select
    /// </summary>
    public delegate List<UserViewModelWrapper> GetActiveDirectoryUsersStrategy(
        string domain,
        string nameFilter,
        Dictionary<string, UserViewModel> _currentSelectionDict,
        CancellationTokenSource _cancelationTokenSource);
}
