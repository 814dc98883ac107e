/*
 * Turns a user name, domain, password and organization URI into a CRM OrganizationServiceProxy,
 * and offers static helpers used around CRM queries. CrmOrgHelperClass builds credentials that
 * suit the auth type, then either trades them for a security token or passes them straight into
 * the proxy, creating it by reflection. CrmUtility covers the other side of a query: it splits
 * dotted Atlas field keys into table and field names, maps output columns to CRM fields, and
 * flattens SDK attribute values into plain numbers and strings. It also copies entities by
 * serialization and checks whether an entity still matches its stored record.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel.Description;

using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Discovery;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Metadata.Query;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Query;

using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.CommonServer;
using AccessDeniedException = System.ServiceModel.Security.SecurityAccessDeniedException;

namespace CyriRen.Atlas6.ServerServiceLibrary.CRM
{
    /// <summary>
    /// CrmOrgHelper creates the Crm organization service proxy and its credentials
    /// </summary>
    public class CrmOrgHelperClass
    {
        /// <summary>
        /// ActiveDirectory gets a NetworkCredential that includes the domain; every other type
        /// fills user-name credentials, where the domain is not used.
        /// </summary>
        public static AuthenticationCredentials GetCredentials<TService>(string userName, string domain, string password,
            IServiceManagement<TService> service, AuthenticationProviderType endpointType)
        {
            AuthenticationCredentials authCredentials = new AuthenticationCredentials();

            if (endpointType == AuthenticationProviderType.ActiveDirectory)
            {
                authCredentials.ClientCredentials.Windows.ClientCredential = new System.Net.NetworkCredential(userName, password, domain);
            }
            else
            {
                authCredentials.ClientCredentials.UserName.UserName = userName;
                authCredentials.ClientCredentials.UserName.Password = password;
            }

            return authCredentials;
        }

        public static TProxy GetProxy<TService, TProxy>(IServiceManagement<TService> serviceManagement, AuthenticationCredentials authCredentials) where TService : class where TProxy : ServiceProxy<TService>
        {
            // Non-Windows auth first exchanges the credentials for a token and calls TProxy's
            // (IServiceManagement, SecurityTokenResponse) constructor; Windows auth calls the
            // (IServiceManagement, ClientCredentials) constructor. Reflection is needed because a
            // generic constraint cannot require a constructor with parameters, and GetConstructor
            // returns null if TProxy lacks the expected one.
            if (serviceManagement.AuthenticationType != AuthenticationProviderType.ActiveDirectory)
            {
                // For Claims based auth, use the token response
                AuthenticationCredentials proxyCredentials = serviceManagement.Authenticate(authCredentials);
                return (TProxy)typeof(TProxy).GetConstructor(new Type[] { typeof(IServiceManagement<TService>), typeof(SecurityTokenResponse) }).Invoke(new object[] { serviceManagement, proxyCredentials.SecurityTokenResponse });
            }

            /*
            * Windows Auth
            */
            return (TProxy)typeof(TProxy).GetConstructor(new Type[] { typeof(IServiceManagement<TService>), typeof(ClientCredentials) }).Invoke(new object[] { serviceManagement, authCredentials.ClientCredentials });
        }

        /// <summary>
        /// CreateManagement reads the endpoint's service configuration from orgUri; that step and
        /// any token exchange in GetProxy make network calls each time a proxy is created.
        /// </summary>
        public static OrganizationServiceProxy CreateCrmServiceProxy(string userName, string domain, string password, Uri orgUri, AuthenticationProviderType authenticationType)
        {
            // Get the service configuration.
            IServiceManagement<IOrganizationService> serviceConfig = ServiceConfigurationFactory.CreateManagement<IOrganizationService>(orgUri);

            // Get the credentials for the endpoint type.
            AuthenticationCredentials credentials = GetCredentials<IOrganizationService>(userName, domain, password, serviceConfig, authenticationType);

            // Get the proxy response
            return GetProxy<IOrganizationService, OrganizationServiceProxy>(serviceConfig, credentials);
        }
    }

    internal class CrmUtility
    {
        /// <summary>
        /// Returns the last dot-separated segment, e.g. "account.name" gives "name"; a key without
        /// a dot is returned whole.
        /// </summary>
        public static string GetFieldName(string fieldKey)
        {
            // Second are fieldname, last
            return fieldKey.Split('.')[fieldKey.Split('.').Count() - 1];
        }

        /// <summary>
        /// Returns the first dot-separated segment, e.g. "account.name" gives "account".
        /// </summary>
        public static string GetTableName(string fieldKey)
        {
            // first are table Name
            return fieldKey.Split('.')[0];
        }

        /// <summary>
        /// Collects the full keys of output fields whose "UniqueField" attribute is true;
        /// Boolean.Parse throws FormatException for any value other than true or false.
        /// </summary>
        internal static List<string> ExtractUniqueFieldKeys(DataSource dataSource)
        {
            List<string> uniqueKeyFields = new List<string>();
            foreach (FieldOutputField output in dataSource.OutputFields.Values)
            {
                if (output.Attributes.ContainsKey("UniqueField") && Boolean.Parse(output.Attributes["UniqueField"]))
                    uniqueKeyFields.Add(output.Key);
            }
            return uniqueKeyFields;
        }

        /// <summary>
        /// Instance variant of ConvertQueryResult without its null check or its Guid and
        /// EntityReference cases; a null argument throws NullReferenceException.
        /// </summary>
        private object ConvertXMLEntityyValue(object result)
        {
            object resultX;

            // Matches on the exact runtime type name, so derived types fall to the default case
            // unchanged.
            switch (result.GetType().ToString())
            {
                case "Microsoft.Xrm.Sdk.Money":
                    resultX = (result as Money).Value;
                    break;
                case "System.String":
                    resultX = result.ToString();
                    break;
                case "Microsoft.Xrm.Sdk.OptionSetValue":
                    resultX = (result as OptionSetValue).Value;
                    //Just return the integer.
                    break;
                case "System.Boolean":
                    resultX = ((result is bool) && ((bool)result)) ? 1 : 0;
                    break;
                default:
                    resultX = result;
                    break;
            }

            return resultX;
        }
        #region CreateQueryDataSourceKeyMapping
        /// <summary>
        /// Generate query column mappings for Atlas to CRM field.
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public static Dictionary<string, AtlasCrmFieldMapping> CreateQueryDataSourceKeyMapping(IServerQuery query)
        {
            // Counts data sources. Columns of the first source are keyed by bare field name, and
            // later sources by "{Name}{i}.{field}"; e.g. a second source named contact with output
            // key "c.fullname" gives "contact1.fullname". Dictionary.Add throws ArgumentException
            // if two columns produce the same key, such as two fields in the first source with the
            // same final segment.
            int i = 0;
            Dictionary<string, int> aliasKeyDictionary = new Dictionary<string, int>();
            Dictionary<string, AtlasCrmFieldMapping> fieldMapping = new Dictionary<string, AtlasCrmFieldMapping>();

            foreach (DataSource dataSource in query.DataSourcesList)
			{
				foreach (var outputField in dataSource.OutputFields)
				{
					// CrmField drops the table prefix from the Atlas key, while AtlasEntity and
					// CrmEntity keep the data source's Key and Name.
					AtlasCrmFieldMapping mapping = new AtlasCrmFieldMapping()
					{
						AtlasEntity = dataSource.Key,
						CrmEntity = dataSource.Name,
						AtlasField = outputField.Key,
						CrmField = GetFieldName(outputField.Key),
						FieldType = outputField.Value.Type
					};

                    fieldMapping.Add((i == 0) ? string.Format("{0}", GetFieldName(outputField.Key)) : string.Format("{0}{1}.{2}", dataSource.Name, i, GetFieldName(outputField.Key)), mapping);
				}
				i++;
			}
            return fieldMapping;
        }
        #endregion

        #region ConvertQueryResult
        /// <summary>
        /// Flattens SDK values for output. Null stays null, Money becomes its decimal,
        /// OptionSetValue its int, and bool becomes 1 or 0. Guid and EntityReference become
        /// hyphenated "D" strings; any other type is returned as is.
        /// </summary>
        public static object ConvertQueryResult(object result)
        {
            object resultX = null;
            if (result != null)
            {
                switch (result.GetType().ToString())
                {
                    case "Microsoft.Xrm.Sdk.Money":
                        resultX = (result as Money).Value;
                        break;
                    case "System.String":
                        resultX = result.ToString();
                        break;
                    case "Microsoft.Xrm.Sdk.OptionSetValue":
                        resultX = (result as OptionSetValue).Value;
                        //Just return the integer.
                        break;
                    case "System.Boolean":
                        resultX = ((result is bool) && ((bool)result)) ? 1 : 0;
                        break;
                    case "System.Guid":
                        resultX = ((Guid)result).ToString("D");
                        break;
                    case "Microsoft.Xrm.Sdk.EntityReference":
                        resultX = (result as EntityReference).Id.ToString("D");
                        break;
                    default:
                        resultX = result;
                        break;
                }
            }
            return resultX;
        }
        #endregion

        /// <summary>
        /// Round-trips the entity through DataContractSerializer in memory, giving a copy that
        /// shares no object references with the original.
        /// </summary>
        public static Microsoft.Xrm.Sdk.Entity DeepClone(Microsoft.Xrm.Sdk.Entity originalEntity)
        {
            Microsoft.Xrm.Sdk.Entity clonedEntity;
            using (MemoryStream memStream = new MemoryStream())
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(Microsoft.Xrm.Sdk.Entity));
                serializer.WriteObject(memStream, originalEntity);

                // Rewinds the stream after writing; without it ReadObject would start at the end
                // and fail.
                memStream.Position = 0;   // don't miss this line
                clonedEntity = (Microsoft.Xrm.Sdk.Entity)serializer.ReadObject(memStream);
            }
            return clonedEntity;
        }

        /// <summary>
        /// Retrieves only the columns present in checkEntity and compares them one by one, stopping
        /// at the first mismatch. A column absent from the stored record counts as null. Any
        /// exception is logged as a warning with code 0 and the method returns true, because
        /// identical starts true.
        /// </summary>
        public static bool IdenticalEntityRecord(Microsoft.Xrm.Sdk.Client.OrganizationServiceProxy orgProxy, Microsoft.Xrm.Sdk.Entity checkEntity, TransactionLog log)
        {
            bool identical = true;
            Microsoft.Xrm.Sdk.Query.ColumnSet cs = new Microsoft.Xrm.Sdk.Query.ColumnSet(checkEntity.Attributes.Keys.ToArray());

            try
            {
                Microsoft.Xrm.Sdk.Entity referenceEntity = orgProxy.Retrieve(checkEntity.LogicalName, checkEntity.Id, cs);

                if (referenceEntity != null)
                {
                    foreach (KeyValuePair<string, Object> attribute in checkEntity.Attributes)
                    {
                        // for optionsetvalue datatype comparision, need check value only, not ref. mem.
                        object referenceValue = referenceEntity.Contains(attribute.Key) ? referenceEntity[attribute.Key] : null;
                        // Object.Equals treats two nulls as equal and otherwise defers to the
                        // stored value's own Equals.
                        if (Object.Equals(referenceValue, attribute.Value) == false)
                        {
                            identical = false;
                            break;
                        }
                    }
                }
                else
                    identical = false;  // not found, not identical
            }
            catch (System.Exception ex)
            {
                log.AddWarningMessage(0, ex.ToString());
                // ignore error
            }
            return identical;
        }
    }
}
