/*
 * Service configuration contract for data sources that adds a database server and a database name;
 * the DB and OLAP contracts build on it.
 */
#region

using CyriRen.Atlas6.Common.ServiceConfig;

#endregion

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig
{
    public interface IServiceConfigDataViewModel : IServiceConfigViewModel
    {
        string DBServerName { get; set; }

        string DatabaseName { get; set; }

        void AssignFrom(IServiceConfigDataViewModel assignFrom);
    }
}
