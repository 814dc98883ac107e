/*
 * Holds what a wizard has chosen for a new data connection: a name, a platform, a cache flag and
 * the chosen service. One Create overload copies the name and platform from a service and keeps
 * the service, while the other sets only a name. BuildModel turns the kept service into a
 * DataConnection, so a Service must be set before it is called.
 */
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.Query;
using System;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public class NewDataConnection
    {
        public string Name { get; set; }

        public DataPlatform DataPlatform { get; set; }

        public bool IsCacheConnection { get; set; }

        public ServiceViewModel Service { get; set; }

        public static NewDataConnection Create(ServiceViewModel service)
        {
            return new NewDataConnection()
            {
                Name = service.Name,
                DataPlatform = service.DataPlatform,
                Service = service
            };
        }

        public static NewDataConnection Create(string connectionName)
        {
            return new NewDataConnection()
            {
                Name = connectionName,
            };
        }

        /// <summary>
        /// Throws when Service is unset, as it is after Create(string), so the model can only be
        /// built once a service has been chosen.
        /// </summary>
        public DataConnection BuildModel()
        {
            if (Service == null)
            {
                throw new NullReferenceException("Cannot create connection: Service is not set");
            }

            return new DataConnection(Service.Service);
        }

        /// <summary>
        /// IsCacheConnection is not copied, so the copy always starts with it false.
        /// </summary>
        public NewDataConnection Duplicate()
        {
            return new NewDataConnection()
            {
                Name = Name, 
                DataPlatform = DataPlatform, 
                Service = Service
            };
        }
    }
}
