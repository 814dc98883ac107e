/*
 * Excel worksheet functions, exposed through COM, that turn cell arguments into queries for a
 * client service. Excel hands the Application object to OnConnection, and most public functions
 * pass that stored object to ExcelCore.ResolveParameters to turn each argument into a string. They
 * then get a shared proxy from GetClient, build a Query through QueryBuilder and return the
 * service's answer. Errors in the query functions are written to AtlasEventLog and rethrown. The
 * static registration methods add the registry keys under the class CLSID that COM and Excel look
 * up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Extensibility;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using Microsoft.Office.Interop.Excel;

namespace AtlasFormulas
{
    /// <summary>
    /// AutoDual generates a class interface covering every public method, which is how Excel's
    /// automation layer reaches the worksheet functions below.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class AtlasFunctions : IDTExtensibility2
    {
        /// <summary>
        /// Null until OnConnection runs; every argument resolution and query build receives it.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Application _excelApplication;
        /// <summary>
        /// One proxy cached per add-in instance and reused by every function call after the first
        /// successful creation.
        /// </summary>
        private ClientServiceResilientProxy _client;

        /// <summary>
        /// Creates the proxy on first use. If creation throws, the exception is logged and the
        /// field is returned still null, so the next call tries to create it again.
        /// </summary>
        private ClientServiceResilientProxy GetClient()
        {
            try
            {
                if (_client == null)
                {
                    _client = ClientService.Client(true);
                }

                return _client;
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
            }

            return _client;
        }


        /// <summary>
        /// Run during COM registration of the assembly. The Programmable subkey is what lets Excel
        /// list the class as an automation add-in whose public methods work as worksheet functions.
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterFunction(Type type)
        {
            Registry.ClassesRoot.CreateSubKey(GetSubKeyName(type));

            // fix for .NET 2.0 addins
            RegistryKey key = Registry.ClassesRoot.CreateSubKey(
                "CLSID\\{" + type.GUID.ToString().ToUpper() + "}\\InprocServer32");
            // CreateSubKey returns null when the key cannot be opened or created, so the value is
            // set only on success. The default value of InprocServer32 names the DLL that COM
            // loads in-process, here the CLR shim under the Windows directory.
            if (key != null)
                key.SetValue("", System.Environment.GetEnvironmentVariable("WINDIR") + @"\System32\mscoree.dll");
        }

        /// <summary>
        /// Removes only the Programmable key. Passing false stops DeleteSubKey from throwing when
        /// the key is already gone.
        /// </summary>
        [ComUnregisterFunction]
        public static void UnregisterFunction(Type type)
        {
            Registry.ClassesRoot.DeleteSubKey(GetSubKeyName(type), false);
        }

        /// <summary>
        /// Guid.ToString gives lowercase hyphenated digits, which are uppercased and wrapped in
        /// braces, giving a path of the form CLSID\{GUID}\Programmable.
        /// </summary>
        private static string GetSubKeyName(Type type)
        {
            return "CLSID\\{" + type.GUID.ToString().ToUpper() + "}\\Programmable";
        }


        /// <summary>
        /// Called by the host when the add-in loads. The cast throws if the host object is not an
        /// Excel Application.
        /// </summary>
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            _excelApplication = (Microsoft.Office.Interop.Excel.Application)application;
        }

        /// <summary>
        /// The remaining IDTExtensibility2 callbacks do nothing but must exist to satisfy the
        /// interface.
        /// </summary>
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


        /// <summary>
        /// Returns the string the service gives for a top-N cache query grouped by one field and
        /// sorted by another.
        /// </summary>
        public String AtlasTopN(object dataConnection, object company, object datasource, object groupedField, object aggregatedFields, object sortField, params object[] filters)
        {
            String v;

            try
            {                
                String filter = null;
                List<String> constraints = new List<String>();

                // The trailing arguments are split only when there are at least two. For
                // ("A","B","C"), filter becomes "A" and constraints becomes ["B","C"]. For a
                // single ("A"), filter stays null, constraints stays empty and "A" is ignored.
                if (filters.Length > 1)
                {
                    filter = ExcelCore.ResolveParameters(filters[0],_excelApplication);

                    for (int j = 1; j < filters.Length; j++)
                    {
                        constraints.Add(ExcelCore.ResolveParameters(filters[j], _excelApplication));
                    }
                }

                // The client comes from GetClient and can be null if proxy creation failed. It is
                // handed to QueryBuilder as well as used to run the query.
                var client = GetClient();

                String resolvedDataConnection = ExcelCore.ResolveParameters(dataConnection, _excelApplication);
                String resolvedCompany = ExcelCore.ResolveParameters(company, _excelApplication);
                String resolvedDatasource = ExcelCore.ResolveParameters(datasource, _excelApplication);
                String resolvedGroupedField = ExcelCore.ResolveParameters(groupedField, _excelApplication);
                String resolvedAggregatedFields = ExcelCore.ResolveParameters(aggregatedFields, _excelApplication);
                String resolvedSortField = ExcelCore.ResolveParameters(sortField, _excelApplication);

                Query query = QueryBuilder.CacheTopNFormulaQuery(resolvedDataConnection, resolvedCompany, resolvedDatasource, resolvedGroupedField, resolvedAggregatedFields, resolvedSortField, filter, constraints, client, _excelApplication);
                v = client.RunCacheQuery(query);
            }
            catch (Exception ex)
            {
                // The bare throw rethrows the original exception with its stack trace after
                // logging, so the caller still sees the failure.
                AtlasEventLog.Write(ex);
                throw;
            }
            
            return v;
        }

        /// <summary>
        /// Returns a single numeric balance. It takes the same leading and filter arguments as the
        /// other functions, plus five fixed snapshot slots.
        /// </summary>
        public Double AtlasBalance(object dataConnection, object company, object datasource, object balanceFormula, object defaultDrillDown, object snapshots0, object snapshots1, object snapshots2, object snapshots3, object snapshots4, params object[] filters)
        {
            Double v;

            try
            {
                String filter = null;
                List<String> constraints = new List<String>();

                if (filters.Length > 1)
                {
                    filter = ExcelCore.ResolveParameters(filters[0], _excelApplication);

                    for (int j = 1; j < filters.Length; j++)
                    {
                        constraints.Add(ExcelCore.ResolveParameters(filters[j], _excelApplication));
                    }
                }

                String resolvedDataConnection = ExcelCore.ResolveParameters(dataConnection, _excelApplication);
                String resolvedCompany = ExcelCore.ResolveParameters(company, _excelApplication);
                String resolvedDatasource = ExcelCore.ResolveParameters(datasource, _excelApplication);
                String resolvedBalanceFormula = ExcelCore.ResolveParameters(balanceFormula, _excelApplication);
                String resolvedDefaultDrillDown = ExcelCore.ResolveParameters(defaultDrillDown, _excelApplication);

                ClientServiceResilientProxy client = GetClient();

                // All five snapshot slots are resolved and passed in positional order, even ones
                // the user left blank, so QueryBuilder always receives a list of five.
                List<string> snapshots = new List<string>
                {
                    ExcelCore.ResolveParameters(snapshots0, _excelApplication),
                    ExcelCore.ResolveParameters(snapshots1, _excelApplication),
                    ExcelCore.ResolveParameters(snapshots2, _excelApplication),
                    ExcelCore.ResolveParameters(snapshots3, _excelApplication),
                    ExcelCore.ResolveParameters(snapshots4, _excelApplication)
                };

                Query balanceQuery = QueryBuilder.BalanceQuery(resolvedDataConnection, resolvedCompany, resolvedDatasource, resolvedBalanceFormula, resolvedDefaultDrillDown, snapshots, filter, constraints, client, _excelApplication);
                // The proxy's Balance call returns the double directly, with no conversion here.
                v = client.Balance(balanceQuery);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                throw;
            }

            return v;
        }

        /// <summary>
        /// Returns only the first string from the service's table result. It returns an empty
        /// string when the service gives null or nothing, and the literal "Error" when no query
        /// could be built.
        /// </summary>
        public string AtlasTable(object dataConnection, object company, object datasource, object tableFormula, object defaultDrillDown, object snapshots0, object snapshots1, object snapshots2, object snapshots3, object snapshots4, params object[] filters)
        {
            String result;

            try
            {
                String filter = null;
                List<String> constraints = new List<String>();

                if (filters.Length > 1)
                {
                    filter = ExcelCore.ResolveParameters(filters[0], _excelApplication);

                    for (int j = 1; j < filters.Length; j++)
                    {
                        constraints.Add(ExcelCore.ResolveParameters(filters[j], _excelApplication));
                    }
                }

                ClientServiceResilientProxy client = GetClient();

                List<string> snapshots = new List<string>
                {
                    ExcelCore.ResolveParameters(snapshots0, _excelApplication),
                    ExcelCore.ResolveParameters(snapshots1, _excelApplication),
                    ExcelCore.ResolveParameters(snapshots2, _excelApplication),
                    ExcelCore.ResolveParameters(snapshots3, _excelApplication),
                    ExcelCore.ResolveParameters(snapshots4, _excelApplication)
                };

                String resolvedDataConnection = ExcelCore.ResolveParameters(dataConnection, _excelApplication);
                String resolvedCompany = ExcelCore.ResolveParameters(company, _excelApplication);
                String resolvedDatasource = ExcelCore.ResolveParameters(datasource, _excelApplication);
                // Despite the variable name, this holds the resolved tableFormula argument.
                String resolvedBalanceFormula = ExcelCore.ResolveParameters(tableFormula, _excelApplication);
                String resolvedDefaultDrillDown = ExcelCore.ResolveParameters(defaultDrillDown, _excelApplication);

                Query tableQuery = QueryBuilder.TableQuery(resolvedDataConnection, resolvedCompany, resolvedDatasource, resolvedBalanceFormula, resolvedDefaultDrillDown, snapshots, filter, constraints, client, _excelApplication);

                // A null query from TableQuery means the service is never called, and the cell
                // shows the text "Error".
                if (tableQuery != null)
                {
                    string[] studies = client.Table(tableQuery);

                    // Any elements after the first in the returned array are discarded.
                    if (studies != null && studies.Length > 0)
                    {
                        result = studies[0];
                    }
                    else
                    {
                        result = string.Empty;
                    }
                }
                else
                {
                    result = "Error";
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Looks up one label in the given language. This method has no try/catch, so exceptions
        /// propagate without being logged.
        /// </summary>
        public String AtlasLabel(object dataConnection, object label, object language)
        {
            String resolvedLabel = ExcelCore.ResolveParameters(label, _excelApplication);
            String resolvedLanguage = ExcelCore.ResolveParameters(language, _excelApplication);
            String resolvedDataPack = ExcelCore.ResolveParameters(dataConnection, _excelApplication);

            // The resolved dataConnection is the first argument, and a one-element list carries
            // the single label being requested.
            Dictionary<string, string> labels = GetClient().GetLabelsByLanguage(resolvedDataPack, new List<string> {resolvedLabel}, resolvedLanguage);
            // Yields null when the service returns an empty dictionary.
            return labels.Values.FirstOrDefault();
        }

        /// <summary>
        /// Returns the returnValue argument exactly as passed. No argument is resolved and the
        /// service is not called.
        /// </summary>
        public Object AtlasLookup(object dataConnection, object company, object datasource, object fields, object aggregatedFields, object sortFields, object returnValue, object returnField, object recordLimit, object snapshots0, object snapshots1, object snapshots2, object snapshots3, object snapshots4, params object[] filters)
        {
            return returnValue;
        }

        /// <summary>
        /// Same flow as AtlasTopN but with possibly several grouped fields and no sort field, built
        /// through CacheFormulaQuery.
        /// </summary>
        public String AtlasCache(object dataConnection, object company, object datasource, object groupedFields, object aggregatedFields, params object[] filters)
        {
            String v;

            try
            {
                String filter = null;
                List<String> constraints = new List<String>();

                if (filters.Length > 1)
                {
                    filter = ExcelCore.ResolveParameters(filters[0], _excelApplication);

                    for (int j = 1; j < filters.Length; j++)
                    {
                        constraints.Add(ExcelCore.ResolveParameters(filters[j], _excelApplication));
                    }
                }

                ClientServiceResilientProxy client = GetClient();

                String resolvedDataConnection = ExcelCore.ResolveParameters(dataConnection, _excelApplication);
                String resolvedCompany = ExcelCore.ResolveParameters(company, _excelApplication);
                String resolvedDatasource = ExcelCore.ResolveParameters(datasource, _excelApplication);
                String resolvedGroupedFields = ExcelCore.ResolveParameters(groupedFields, _excelApplication);
                String resolvedAggregatedFields = ExcelCore.ResolveParameters(aggregatedFields, _excelApplication);

                // Filter and constraints follow the same split as the other functions: the first
                // trailing argument is the filter only when two or more are given.
                Query query = QueryBuilder.CacheFormulaQuery(resolvedDataConnection, resolvedCompany, resolvedDatasource, resolvedGroupedFields, resolvedAggregatedFields, filter, constraints, client, _excelApplication);
                v = client.RunCacheQuery(query);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                throw;
            }

            return v;
        }
    }
}
