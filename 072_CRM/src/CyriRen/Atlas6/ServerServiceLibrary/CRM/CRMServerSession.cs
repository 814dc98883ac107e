/*
 * Holds one Dynamics CRM 2011 organization service connection for a logged-on session. LogonToCrm
 * builds the proxy through CrmOrgHelperClass, stores the caller's CRM user id from a WhoAmI
 * request, and turns known failure types into readable exceptions. CrmOrganizationObject hands
 * that same proxy to callers. For non-ActiveDirectory auth it re-authenticates the proxy on each
 * access and rebuilds it from Username, Domain and Password if that throws. With ActiveDirectory
 * auth the property returns the field as it is, so LogonToCrm must run first or callers get null.
 */
using System;
using System.ServiceModel;
using System.Diagnostics;

using CyriRen.Atlas6.CommonServer;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common;

using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Sdk.Discovery;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.ServerServiceLibrary.CRM
{
    #region CRM 2011
    [DataContract(Namespace="http://www.cyriren.com.au/Atlas6")]
    class CRMServerSession : ServerSession
    {
        /// <summary>
        /// Null until LogonToCrm runs; replaced in place when CrmOrganizationObject has to rebuild
        /// it.
        /// </summary>
        OrganizationServiceProxy crmOrgSrvProxy;
        /// <summary>
        /// Set only by the constructor and reused for every proxy creation, so a session always
        /// talks to one organization.
        /// </summary>
        readonly Uri organizationUri;

        public AuthenticationProviderType CrmAuthType { get; set; }
        public int TimeZoneBias { get; set; }
        public Guid UserId { get; set; }
        public System.ServiceModel.Description.ClientCredentials clientCrential { get; set; }

        /// <summary>
        /// CRMServerSession constructor
        /// </summary>
        /// <param name="logonCredential"></param>
        public CRMServerSession(LogonCredential logonCredential, Uri connectUri, AuthenticationProviderType crmAuthType)
            :base(logonCredential)
        {
            CrmAuthType = crmAuthType;
            organizationUri = connectUri;
        }

        public void LogonToCrm(LogonCredential loginCredential)
        {
            try
            {
                //Connect to CRM
                crmOrgSrvProxy = CrmOrgHelperClass.CreateCrmServiceProxy(loginCredential.UserName, loginCredential.Domain, 
                    loginCredential.Password, organizationUri, CrmAuthType);

                //Who Am I
                WhoAmIRequest crmReq = new WhoAmIRequest();
                // WhoAmI is a cheap call that proves the credentials work and returns the
                // authenticated user's CRM id, which is kept in UserId.
                WhoAmIResponse crmResp = (WhoAmIResponse)crmOrgSrvProxy.Execute(crmReq);
                UserId = crmResp.UserId;
            }
            catch (Exception ex)
            {
                // Each branch logs the original exception before throwing; access-denied and fault
                // replies are reported as an unregistered account and carry no inner exception.
                if (ex is System.ServiceModel.Security.SecurityAccessDeniedException || ex is System.ServiceModel.FaultException)
                {
                    AtlasEventLog.Write(ex);
                    throw new Exception("User account is not registered in this Crm system.");
                }
                else if (ex is System.ServiceModel.Security.MessageSecurityException)
                {
                    AtlasEventLog.Write(ex);
                    throw new Exception("Unabled to logon to CRM, password is invalid", ex);
                }
                else if (ex is System.ArgumentNullException)
                {
                    AtlasEventLog.Write(ex);
                    throw new Exception("Unabled to logon to CRM, User name is invalid", ex);
                }
                else
                {
                    AtlasEventLog.Write(ex);
                    // Bare throw keeps the original stack trace for unrecognised failures.
                    throw;
                }
            }
        }

        public OrganizationServiceProxy CrmOrganizationObject
        {
            get
            {
                try
                {
                    // Claims-based proxies call Authenticate to refresh their security token on
                    // every access; a null proxy also throws here and so falls into the rebuild
                    // path.
                    if (CrmAuthType != AuthenticationProviderType.ActiveDirectory)
                        crmOrgSrvProxy.Authenticate();
                }
                catch (Exception)
                {
                    // The old proxy is disposed before the field is overwritten with a fresh one
                    // built from the session's stored credentials.
                    DisposeCrmOrgProxy();
                    crmOrgSrvProxy = CrmOrgHelperClass.CreateCrmServiceProxy(Username, Domain, Password, organizationUri, CrmAuthType);
                }
                return crmOrgSrvProxy;
            }
        }

        /// <summary>
        /// Close and dispose the crmOrganization Object
        /// </summary>
        public void DisposeCrmOrgProxy()
        {
            // Nothing to release if logon never created a proxy; dispose errors are logged at
            // information level and swallowed.
            if (crmOrgSrvProxy != null)
            {
                try
                {
                    crmOrgSrvProxy.Dispose();
                }
                catch (Exception)
                {
                    AtlasEventLog.Write("Fail to dispose crmOrgProxy", EventLogEntryType.Information);
                }
            }
        }
    }
    #endregion
}
