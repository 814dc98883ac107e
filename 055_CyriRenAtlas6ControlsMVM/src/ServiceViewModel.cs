/*
 * Wraps a Service for data binding by copying its instance name and platform into settable
 * properties and building two display labels in the constructor. CreateSample builds a placeholder
 * service of a platform-specific subtype, so a view model can be shown without a real connection.
 * The explicit IEquatable<string> lets a view model be matched against a connection name, compared
 * case-insensitively with Name.
 */
using System;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class ServiceViewModel : ViewModelBase, IEquatable<string>
    {
        private readonly Service _service;
        /// <summary>
        /// A null service is accepted, in which case Name, Label and DataPlatformLabel stay null
        /// and DataPlatform keeps the enum's default value.
        /// </summary>
        public ServiceViewModel(Service service)
        {
            _service = service;
            if (Service != null)
            {
                Name = Service.InstanceName;
                DataPlatform = Service.DataPlatform;
                DataPlatformLabel = GetDataPlatformLabel();
                Label = GetServiceLabel();
            }
        }

        /// <summary>
        /// Picks the service subtype by platform: the PostgreSql and SqlServer values give
        /// AxService, OLAP versions give OlapService, CRM versions give CrmService, Athena, MySql,
        /// Redshift and SapHana give DbService, MongoDb and Couchbase both give MobileService, and
        /// OData gives ODataService. Excel yields a null view model, and any unlisted platform
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static ServiceViewModel CreateSample(DataPlatform platform, string name)
        {
            Service service;
            switch (platform)
            {
                case DataPlatform.PostgreSql93:
                case DataPlatform.SqlServer2008:
                case DataPlatform.SqlServer2012:
                case DataPlatform.SqlServer2014:
                case DataPlatform.PostgreSql:
                    service = new AxService { InstanceName = name };
                    break;
                case DataPlatform.OLAP2008:
                case DataPlatform.OLAP2012:
                case DataPlatform.OLAP2014:
                    service = new OlapService { InstanceName = name };
                    break;
                case DataPlatform.CRM2011:
                case DataPlatform.CRM2013:
                case DataPlatform.CRM2015:
                    service = new CrmService { InstanceName = name };
                    break;
                case DataPlatform.AmazonAthena:
                case DataPlatform.MySql:
                case DataPlatform.Redshift:
                case DataPlatform.SapHana:
                    service = new DbService { InstanceName = name };
                    break;
                case DataPlatform.MongoDb:
                    service = new MobileService { InstanceName = name };
                    break;
                case DataPlatform.Couchbase:
                    service = new MobileService { InstanceName = name };
                    break;
                case DataPlatform.OData:
                    service = new ODataService { InstanceName = name };
                    break;
                case DataPlatform.Excel:
                    service = null;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unsupported platform: " + platform);
            }
            // The object initializer runs after the constructor, so DataPlatform ends up as the
            // requested platform, while the labels were already built from the new service's own
            // DataPlatform.
            return service == null ? null : new ServiceViewModel(service) { DataPlatform = platform };
        }

        /// <summary>
        /// OLAP-group platforms are labelled with the cube name from the service, which is cast to
        /// OlapService; every other platform uses its entry in DataPlatformDescription.
        /// </summary>
        private string GetDataPlatformLabel()
        {
            //default to blanks 
            var label = string.Empty; 
            if (DataPlatforms.DataPlatformGroup(Service.DataPlatform) == DataPlatformGroup.OLAP)
            {
              label = ((OlapService)Service).BackendCubeName;
            }
            else
            {
                label = Service != null
                    ? DataPlatforms.DataPlatformDescription[Service.DataPlatform]
                    : "(No service)";
            }
            
            return label;
        }

        public Service Service
        {
            get { return _service; }
        }

        public string Name { get; set; }

        public string DataPlatformLabel { get; set; }

        public string Label { get; set; }

        public DataPlatform DataPlatform { get; set; }

        private string GetServiceLabel()
        {
            return Service != null ? Service.InstanceName : "(No service)";
        }

        bool IEquatable<string>.Equals(string connectionName)
        {
            return EqualsConnection(connectionName);
        }
        /// <summary>
        /// Compares using InvariantCultureIgnoreCase, so "Sales" and "SALES" match; the explicit
        /// IEquatable&lt;string&gt;.Equals above forwards here.
        /// </summary>
        public bool EqualsConnection(string connectionName)
        {
            return Name.Equals(connectionName, StringComparison.InvariantCultureIgnoreCase);
        }

       
    }
}
