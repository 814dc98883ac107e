using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.CommonServer;

namespace CyriRen.Atlas6.ServerServiceLibrary.OData
{
    /// <summary>
    /// A user's session with the OData service; holds the bearer token sent with every request,
    /// which ODataService.UpdateAuthorizationToken renews.
    /// </summary>
    [DataContract(Namespace = "http://www.atlas-vendor.example/Atlas6")]
    public class ODataSession : ServerSession
    {
        public ODataSession(LogonCredential logonCredential)
            : base(logonCredential)
        {
        }

        public string AuthorizationToken { get; set; }
    }
}
