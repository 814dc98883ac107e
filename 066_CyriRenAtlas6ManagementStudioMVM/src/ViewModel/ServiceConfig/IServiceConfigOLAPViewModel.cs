/*
 * Data source contract extended with a cube name, plus copying from another instance of the same
 * contract.
 */
#region

using CyriRen.Atlas6.Common.ServiceConfig;

#endregion

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig
{
    public interface IServiceConfigOLAPViewModel : IServiceConfigDataViewModel
    {
        string CubeName { get; set; }

        void AssignFrom(IServiceConfigOLAPViewModel assignFrom);
    }
}
