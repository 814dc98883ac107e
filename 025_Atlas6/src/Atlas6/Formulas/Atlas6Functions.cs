/*
 * Exposes worksheet functions to Excel through a COM add-in. Excel hands its Application object to
 * OnConnection, and each function uses it to resolve cell or literal arguments into strings before
 * calling the Atlas service. Atlas6 turns those strings into a union query with
 * FormulaToQueryBuilder, which looks up table metadata through GetEntity and its cache, then runs
 * the query as a single balance or as a table. The service client is created on first use and
 * shared by every function. The static register and unregister methods write and remove the COM
 * registry keys.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using System;
using Extensibility;
using Microsoft.Win32;
using CyriRen.Atlas6.Common;
using System.Linq;
using CyriRen.Atlas6.Common.Metadata;
using AtlasFormulas;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Client.Shared.Proxy;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser;
using CyriRen.Atlas6.Contracts.Contract;

namespace Atlas6.Formulas
{
    /// <summary>
    /// AutoDual with ComVisible exposes the public methods to COM, so Excel can call them as
    /// worksheet functions.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class Atlas6Functions : IDTExtensibility2
    {
        /// <summary>
        /// Set only in OnConnection; until Excel connects the add-in it is null and argument
        /// resolution has no Application to use.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Application _excelApplication;
        /// <summary>
        /// Created lazily by GetClient; GetEntity reads it directly, so GetClient must have run
        /// first, as Atlas6 does before building the query.
        /// </summary>
        private ClientServiceResilientProxy _client;
        /// <summary>
        /// Keyed by "connection_table" and case-insensitive, so "GL_Accounts" and "gl_accounts"
        /// share one entry; nothing shown ever clears it.
        /// </summary>
        private Dictionary<string, Entity> EntitiesCache { get; set; } = new Dictionary<string, Entity>(StringComparer.InvariantCultureIgnoreCase);
        

        public Atlas6Functions()
        {
        }

        #region ExcelFunctions
        public object Atlas6(object connections, object tables, object relations, object outputFields, object calculation, object context, params object[] filters)
        {
            try
            {
                string resolvedConnections = ExcelCore.ResolveParameters(connections, _excelApplication);
                string resolvedTables = ExcelCore.ResolveParameters(tables, _excelApplication);
                string resolvedRelations = ExcelCore.ResolveParameters(relations, _excelApplication);
                string resolvedOutputFields = ExcelCore.ResolveParameters(outputFields, _excelApplication);
                string resolvedCalculation = ExcelCore.ResolveParameters(calculation, _excelApplication);
                string resolvedContext = ExcelCore.ResolveParameters(context, _excelApplication);
                string resolvedFields = null;
                List<string> criteria = new List<string>();

                // The first filter argument names the fields and every later one is a criterion:
                // {"Account", "4000", "5000"} gives fields "Account" and criteria ["4000",
                // "5000"].
                if (filters.Length > 0)
                {
                    resolvedFields = ExcelCore.ResolveParameters(filters[0], _excelApplication);
                    // A field list with no criteria is rejected; the catch below turns the
                    // exception into the cell text.
                    if (filters.Length == 1)
                    {
                        throw new Exception($"Filter fields '{resolvedFields}' must have criteria");
                    }
                    for (int i = 1; i < filters.Length; i++)
                    {
                        criteria.Add(ExcelCore.ResolveParameters(filters[i], _excelApplication));
                    }
                }

                var client = GetClient();

                var formulaBuilder = GetFormulaBuilder(client);
                var clientQuery = formulaBuilder.BuildAtlasFormulaQuery(resolvedConnections, resolvedTables, resolvedRelations, resolvedOutputFields,
                    resolvedCalculation, resolvedContext, resolvedFields, criteria);

                var formula = clientQuery.Formula;
                switch (formula.Type)
                {
                    // A single value is a balance that the formula's style turns into one value; a
                    // table result is returned as the service gives it.
                    case FormulaType.SingleValue:
                        var data = client.BalanceUnion(clientQuery.UnionQuery, formula.Formula);
                        return formula.Style.GetValue(data);
                    case FormulaType.Table:
                        return client.TableUnion(clientQuery.UnionQuery, formula.Formula);
                    default:
                        throw new Exception($"Unsupported formula type: {formula.Type}");
                }
            }
            catch (Exception ex)
            {
                // Any failure, including unsupported formula types, shows up as the exception
                // message in the cell instead of an error value.
                return ex.Message;
            }
        }

        private FormulaToQueryBuilder GetFormulaBuilder(IAtlasClientService client)
        {
            return new FormulaToQueryBuilder(GetEntity, s => null);
        }

        public object Atlas6Cache(object cacheNamePar, [Optional] object suffix)
        {
            try
            {
                string resolvedCacheName = ExcelCore.ResolveParameters(cacheNamePar, _excelApplication);
                // An omitted optional argument arrives from Excel as Missing, so both it and null
                // get a generated unique suffix.
                if (suffix == null || suffix is System.Reflection.Missing)
                {
                    suffix = QueryToFormulaBuilder.GetUniqueCacheSuffix();
                }

                // With cache name "Sales" and suffix 3 the result is "Sales(3)".
                return $"{resolvedCacheName}({suffix})";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private Entity GetEntity(string connectionName, string tableName)
        {
            var dictionaryKey = $"{connectionName}_{tableName}";

            EntitiesCache.TryGetValue(dictionaryKey, out var entity);
            // A lookup that misses, or a null entry, goes to the service; a null result is
            // returned but not stored, so the next call asks again.
            if(entity == null)
            {
                entity = _client.EntityByName(connectionName, tableName);
                if(entity != null)
                {
                    //Cache only non-null
                    EntitiesCache[dictionaryKey] = entity;
                }
            }
            return entity;
        }

        #endregion

        /// <summary>
        /// Excel Functions for Lookup
        /// </summary>
        public object Atlas6Lookup(object connections, object tables, object relations, object serverRelations, object outputFields, object masterColumns, object unionColumns, object lookupColumn, object lookupValue, params object[] filters)
        {
            return lookupValue;
        }

        public string Atlas6Label(object dataConnection, object label, object language)
        {
            string resolvedLabel = ExcelCore.ResolveParameters(label, this._excelApplication);
            string resolvedLanguage = ExcelCore.ResolveParameters(language, this._excelApplication);
            string resolvedDataConnection = ExcelCore.ResolveParameters(dataConnection, this._excelApplication);
            // Asks for one label and returns the first translated value, or null if none came
            // back; unlike Atlas6, exceptions here are not caught.
            return GetClient().GetLabelsByLanguage(resolvedDataConnection, new List<string> { resolvedLabel }, resolvedLanguage).Values.FirstOrDefault();
        }

        private ClientServiceResilientProxy GetClient()
        {
            try
            {
                if (_client == null)
                {
                     // If creation throws, the error is logged and the field stays null, so the
                     // next call tries again and this one returns null.
                     _client = ClientService.Client(true);
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.AddInForExcel);
            }
            return _client;
        }

        #region OfficeFunctions
        [ComRegisterFunction]
        public static void RegisterFunction(Type type)
        {
            // The Programmable key marks the class as an automation add-in that Excel can list.
            Registry.ClassesRoot.CreateSubKey(GetSubKeyName(type));
            RegistryKey rk = Registry.ClassesRoot.CreateSubKey(@"CLSID\{" + type.GUID.ToString().ToUpper() + @"}\InprocServer32");
            if (rk != null)
            {
                // The InprocServer32 default value points COM at the .NET runtime loader in the
                // Windows system folder.
                rk.SetValue("", Environment.GetEnvironmentVariable("WINDIR") + @"\System32\mscoree.dll");
            }
        }

        [ComUnregisterFunction]
        public static void UnregisterFunction(Type type)
        {
            // Passing false means a missing key does not throw during unregistration.
            Registry.ClassesRoot.DeleteSubKey(GetSubKeyName(type), false);
        }
        private static string GetSubKeyName(Type type)
        {
            return @"CLSID\{" + type.GUID.ToString().ToUpper() + @"}\Programmable";
        }

        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            _excelApplication = (Microsoft.Office.Interop.Excel.Application)application;
        }

        public void OnDisconnection(ext_DisconnectMode removeMode, ref Array custom)
        {
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }


        public void OnStartupComplete(ref Array custom)
        {
        }

        public void OnBeginShutdown(ref Array custom)
        {
        }
        #endregion
    }

}
