/*
 * Edits OData connection settings. Its four properties forward to the wrapped IServiceConfigOData
 * and raise change notifications. The details count as valid only when all four are non-empty, and
 * Service builds an ODataService from the same four values.
 */
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig
{
	public class ServiceConfigODataViewModel : ServiceConfigViewModel, IServiceConfigODataViewModel
	{
		public ServiceConfigODataViewModel(IServiceConfigOData serviceConfig, ServiceViewModel serviceViewModel = null)
            : base(serviceConfig, serviceViewModel)
		{
			ServiceConfig = serviceConfig;
		}

		public IServiceConfigOData ServiceConfig { get; private set; }

		public override Service Service
		{
			get
			{
				// Only these four values are copied into the new ODataService.
				return new ODataService {Url = Url, ClientId = ClientId, Authority = Authority, Resource = Resource};
			}
		}

        public override bool IsServiceDetailsValid
        {
            get { return !string.IsNullOrEmpty(Url) && !string.IsNullOrEmpty(ClientId) && !string.IsNullOrEmpty(Authority) && !string.IsNullOrEmpty(Resource); }
        }

        public void AssignFrom(IServiceConfigODataViewModel assignFrom)
		{
			// Base fields are copied before the four OData fields.
			base.AssignFrom(assignFrom);
			Url = assignFrom.Url;
			ClientId = assignFrom.ClientId;
			Authority = assignFrom.Authority;
			Resource = assignFrom.Resource;
		}

		public string Url
		{
			get { return ServiceConfig.Url; }
			set { this.ServiceConfig.Url = value; RaisePropertyChanged(() => Url); }
		}

		public string ClientId
		{
			get { return ServiceConfig.ClientId; }
			set { this.ServiceConfig.ClientId = value; RaisePropertyChanged(() => ClientId); }
		}

		public string Authority
		{
			get { return ServiceConfig.Authority; }
			set { this.ServiceConfig.Authority = value; RaisePropertyChanged(() => Authority); }
		}

		public string Resource
		{
			get { return ServiceConfig.Resource; }
			set { this.ServiceConfig.Resource = value; RaisePropertyChanged(() => Resource); }
		}
	}
}
