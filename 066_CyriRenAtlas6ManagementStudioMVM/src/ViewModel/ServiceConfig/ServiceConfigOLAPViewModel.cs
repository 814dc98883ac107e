/*
 * Edits OLAP settings. It adds a cube name to the server and database fields it inherits from
 * ServiceConfigDataViewModel, and requires that name for the details to be valid. Service builds
 * an OlapService from those three values.
 */
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig
{
	public class ServiceConfigOLAPViewModel : ServiceConfigDataViewModel, IServiceConfigOLAPViewModel
	{
		public ServiceConfigOLAPViewModel(IServiceConfigOLAP serviceConfig, ServiceViewModel serviceViewModel = null)
            : base(serviceConfig, serviceViewModel)
		{
			ServiceConfig = serviceConfig;
		}

		public IServiceConfigOLAP ServiceConfig { get; private set; }

		public override Service Service
		{
			get
			{
				// DBServerName and DatabaseName come from the base class, and CubeName comes from
				// this config.
				return new OlapService {BackendServerName = DBServerName, BackendDatabaseName = DatabaseName, BackendCubeName = CubeName};
			}
		}

		public void AssignFrom(IServiceConfigOLAPViewModel assignFrom)
		{
			base.AssignFrom(assignFrom);
			CubeName = assignFrom.CubeName;
		}

	    public override bool IsServiceDetailsValid
	    {
	        // Applies the base rule, which is not shown here, and also requires a non-empty cube
	        // name.
	        get { return base.IsServiceDetailsValid && !string.IsNullOrEmpty(CubeName); }
	    }

	    public string CubeName
		{
			get { return ServiceConfig.CubeName; }
			set { this.ServiceConfig.CubeName = value; }
		}
	}
}
