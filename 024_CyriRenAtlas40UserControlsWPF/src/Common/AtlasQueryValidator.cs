/*
 * Checks a query against AX table metadata that it fetches from the client service. Each data
 * source of the query is looked up by connection and name, and a missing one becomes an error.
 * With checkFields, each column field tied to a data source that was found is checked for
 * existence. Validators are shared per client through a static map, and each one caches the
 * metadata it fetched, keyed by connection and data source name. Only found entries are cached, so
 * a missing data source is requested again on every call.
 */
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF.Common
{
    /// <summary>
    /// Checks a query against the AX metadata of its data connection: every data source must
    /// exist and, when asked, every field the columns output. One validator per client; it
    /// keeps the metadata it read until ClearAotCache.
    /// </summary>
    public class AtlasQueryValidator
    {
        /// <summary>
        /// Keyed by the proxy object, so each proxy instance gets one validator that lives as long
        /// as this static map. The Dictionary has no locking.
        /// </summary>
        private static readonly Dictionary<ClientServiceResilientProxy, AtlasQueryValidator> _instances = new Dictionary<ClientServiceResilientProxy, AtlasQueryValidator>();

        private readonly ClientServiceResilientProxy _client;
        private readonly Dictionary<string, Aot> _aotCache = new Dictionary<string, Aot>();

        private AtlasQueryValidator(ClientServiceResilientProxy client)
        {
            _client = client;
        }

        public static AtlasQueryValidator GetInstance(ClientServiceResilientProxy client)
        {
            AtlasQueryValidator validator;
            if (!_instances.TryGetValue(client, out validator))
            {
                validator = new AtlasQueryValidator(client);
                _instances[client] = validator;
            }
            return validator;
        }

        /// <summary>
        /// Without this, cached entries are reused for the validator's whole life, even after the
        /// AX metadata changes.
        /// </summary>
        public void ClearAotCache()
        {
            _aotCache.Clear();
        }

        /// <summary>
        /// The data sources that do not exist and, with checkFields, the output fields their data
        /// source lacks.
        /// </summary>
        public List<AtlasQueryValidatorError> ValidateQuery(Query query, bool checkFields)
        {
            List<AtlasQueryValidatorError> errors = new List<AtlasQueryValidatorError>();
            ValidateDataSourcesExists(query, errors, checkFields);
            return errors;
        }

        public void ValidateDataSourcesExists(Query query, List<AtlasQueryValidatorError> errors, bool checkFields)
        {
            string connectionName = query.DataConnection.Name;
            // Maps each data source's Key, not its name, to the metadata found, so that fields can
            // be matched by DataSourceKey.
            Dictionary<string, Aot> aots = new Dictionary<string, Aot>();
            foreach (DataSource dataSource in query.DataSources)
            {
                Aot aot = GetAot(connectionName, dataSource.Name);
                if (aot == null)
                {
                    errors.Add(new AtlasQueryValidatorError(string.Format("Data source {0} does not exist", dataSource.Name)));
                }
                else
                {
                    aots[dataSource.Key] = aot;
                }
            }

            // Without checkFields, only the data source errors are returned.
            if (!checkFields)
            {
                return;
            }
            foreach (Column column in query.Columns)
            {
                foreach (FieldOutputField field in column.Fields)
                {
                    Aot aot;
                    // Skips fields with no DataSourceKey, fields whose data source was not found,
                    // and method calls. Example: field Qty on a data source whose Aot lacks Qty
                    // adds "<Name attribute>.Qty".
                    if (field.DataSourceKey != null && aots.TryGetValue(field.DataSourceKey, out aot)
                        && !field.IsMethodCall && !aot.Fields.ContainsKey(field.Name))
                    {
                        errors.Add(new AtlasQueryValidatorError(string.Format("{0}.{1}", aot.Attributes["Name"], field.Name)));
                    }
                }
            }
        }

        private Aot GetAot(string connectionName, string dataSourceName)
        {
            // Example: connection "Main" and data source "Sales" give the key "Main|Sales".
            string key = connectionName + "|" + dataSourceName;
            Aot aot;
            if (!_aotCache.TryGetValue(key, out aot))
            {
                // A service fault counts as a missing data source; other exceptions reach the
                // caller.
                try
                {
                    aot = _client.AotByName(connectionName, dataSourceName);
                }
                catch (System.ServiceModel.FaultException)
                {
                    aot = null;
                }
                // Nulls are not cached, so a data source that appears later is found on the next
                // call.
                if (aot != null)
                {
                    _aotCache[key] = aot;
                }
            }
            return aot;
        }
    }
}
