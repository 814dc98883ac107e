/*
 * Opens a separate ADOMD connection to the analysis server for each logon. The connection is built
 * from the service connection string, with the logged-on user's domain identity and impersonation
 * settings added. The open connection stays on the session until logoff closes it.
 */
using System.Data.Common;
using System.Runtime.Serialization;
using Microsoft.AnalysisServices.AdomdClient;
using CyriRen.Atlas6.CommonServer;

using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.ServerServiceLibrary.OLAP
{
    /// <summary>
    /// Class for storing items which are shared between all sessions.
    /// </summary>
    [DataContract(Namespace = "http://www.atlas-vendor.example/Atlas6")]
    internal class OLAPServerSession : ServerSession
    {
        public OLAPServerSession(LogonCredential logonCredential, string connectionString)
            : base(logonCredential)
        {
            var connectionStringBuilder = new DbConnectionStringBuilder();
            connectionStringBuilder.ConnectionString = connectionString;
            // For domain CORP and user jsmith the value becomes CORP\jsmith. Keys set through the
            // builder replace any keys of the same name already in the configured string.
            connectionStringBuilder["EffectiveUserName"] = string.Format("{0}\\{1}", logonCredential.Domain, logonCredential.UserName);
            connectionStringBuilder["Encrypt Password"] = logonCredential.Password;
            connectionStringBuilder["Impersonation Level"] = "Impersonate";
            string connectionStringWithUserName = connectionStringBuilder.ConnectionString;
            OLAPConnection = new AdomdConnection(connectionStringWithUserName);
            OLAPConnection.Open();
        }

        public AdomdConnection OLAPConnection { get; private set; }
    }
}
