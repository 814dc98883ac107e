/*
 * Data source contract extended with a project name, plus copying from another instance of the
 * same contract.
 */
#region

using CyriRen.Atlas6.Common.ServiceConfig;

#endregion

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig
{
    public interface IServiceConfigDBViewModel : IServiceConfigDataViewModel
    {
        string AtlasProjectName { get; set; }

        void AssignFrom(IServiceConfigDBViewModel assignFrom);
    }
}
