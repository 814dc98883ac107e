/*
 * Holds the settings shared by database-backed services: a server name and a database name, both
 * written straight through to the wrapped IServiceConfigData. Validity and the visibility of the
 * database-name field both depend on the DataPlatform value held by the base class. Each platform
 * has its own rule: the database name must be present, must be absent, or is not checked.
 * AssignFrom copies both names after the base copy.
 */
using System.Windows;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;
using ServiceType = CyriRen.Atlas6.Common.PCL.ServiceType.Service;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig
{
    public abstract class ServiceConfigDataViewModel : CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig.ServiceConfigViewModel, IServiceConfigDataViewModel
    {
        /// <summary>
        /// The class is abstract, so only derived view models such as ServiceConfigDBViewModel are
        /// created. They hold the same config under a narrower interface.
        /// </summary>
        protected ServiceConfigDataViewModel(IServiceConfigData serviceConfig, ServiceViewModel serviceViewModel = null)
            : base(serviceConfig, serviceViewModel)
        {
            ServiceConfig = serviceConfig;
        }

        public IServiceConfigData ServiceConfig { get; private set; }

        public void AssignFrom(IServiceConfigDataViewModel assignFrom)
        {
            base.AssignFrom(assignFrom);
            // The copies go through the properties, so each writes to this instance's config and
            // raises a change.
            DBServerName = assignFrom.DBServerName;
            DatabaseName = assignFrom.DatabaseName;
        }

        public override bool IsServiceDetailsValid
        {
            get
            {
                // This flag holds whether the database-name rule is met for the platform, not
                // whether a name is needed.
                var dbNameRuleMet = false;
                switch (DataPlatform)
                {
                    case DataPlatform.MsSql:
                    case DataPlatform.MsSqlExpress:
                    case DataPlatform.MySql:
                    case DataPlatform.FaDb:
                    case DataPlatform.SapHana:
                    case DataPlatform.PostgreSql:
                    case DataPlatform.OLAP2008:
                    case DataPlatform.OLAP2012:
                    case DataPlatform.OLAP2014:
                    case DataPlatform.OLAP2016:
                        // For these platforms a name is required. MsSql with server "srv" and
                        // database "" is invalid; with database "Sales" it is valid.
                        dbNameRuleMet = !string.IsNullOrEmpty(DatabaseName);
                        break;
                    case DataPlatform.MsOle:
                        // MsOle is the reverse: the settings count as valid only with no database
                        // name. EnabledDatabaseName hides the field for MsOle, so a name left from
                        // another platform keeps MsOle invalid while the field is hidden.
                        dbNameRuleMet = string.IsNullOrEmpty(DatabaseName);
                        break;
                    case DataPlatform.Excel:
                        // Excel accepts any database name, including none, even though the field
                        // is shown.
                        dbNameRuleMet = true;
                        break;
                    case DataPlatform.HiveMetaStore:
                        // Platforms that fall through (these and any not named above) leave the flag
                        // false, so the settings never count as valid for them; the OLAP platforms,
                        // like the SQL ones, need a database name.
                        break;
                    case DataPlatform.OracleNetManaged:
                        break;
                    case DataPlatform.MongoDb:
                        break;
                    default:
                        break;
                }

                // The non-short-circuit & evaluates both sides but gives the same result as a
                // logical AND, so a server name is needed on every platform.
                return !string.IsNullOrEmpty(DBServerName) & dbNameRuleMet;
            }
        }

        public bool EnabledDatabaseName
        {
            // Only these platforms show the name field, which covers every platform that requires a
            // name to count as valid.
            get { return DataPlatform == DataPlatform.MsSql || DataPlatform == DataPlatform.MsSqlExpress || DataPlatform == DataPlatform.MySql || DataPlatform == DataPlatform.SapHana || DataPlatform == DataPlatform.PostgreSql || DataPlatform == DataPlatform.OLAP2008 || DataPlatform == DataPlatform.OLAP2012 || DataPlatform == DataPlatform.OLAP2014 || DataPlatform == DataPlatform.OLAP2016 || DataPlatform == DataPlatform.FaDb || DataPlatform == DataPlatform.Excel; }
        }

        public string DBServerName
        {
            get { return ServiceConfig.DBServerName; }
            set
            {
                ServiceConfig.DBServerName = value;
                RaisePropertyChanged(() => DBServerName);
            }
        }

        public Visibility DbNameVisibility
        {
            // Collapsed, not Hidden, is used, so the absent field takes no layout space. The value
            // is recomputed from EnabledDatabaseName on every read, and no change notification for
            // it is raised here.
            get { return EnabledDatabaseName ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string DatabaseName
        {
            get { return ServiceConfig.DatabaseName; }
            set
            {
                ServiceConfig.DatabaseName = value;
                RaisePropertyChanged(() => DatabaseName);
            }
        }
    }
}
