// Stand-in for the Dynamics AX .NET Business Connector (Microsoft.Dynamics.BusinessConnectorNet.dll)
// and the AX object server it talks to. Dynamics AX can't be had here, so this assembly answers the
// calls of the Atlas AX services (parts 038 and 071) from a data file of its own.
//
// WHERE THE DATA COMES FROM
//   The appSetting "AxStandInData" of the host program, else the environment variable
//   "AxStandInData", else "axdata.xml" in the program's base directory. A relative path is taken
//   from the base directory. A missing file makes LogonAs throw ServerUnavailableException. The
//   file is loaded once per process and path; all sessions share the rows in memory (like a
//   database); changes are never written back to the file.
//
// DATA FILE FORMAT (see axdata.xml beside this file for a sample)
//   <AxStandIn Version="2009|2012" ObjectServer="host:port" DefaultCompany="dat" DefaultLanguage="en-us" FirstRecId="5637144576">
//     <Companies> <Company Id="dat" Name="..." IsVirtual="0"/> </Companies>        -> kernel table DataArea
//     <Users> <User Id="Admin" NetworkAlias="alice" NetworkDomain="CONTOSO" Password="..." Language="en-us"
//                   Company="dat" Companies="dat,ceu" Access="NoAccess|View|Edit|Add|Delete">
//               <TableAccess Table="CustTrans" Access="View"/> </User> </Users>     -> kernel table UserInfo
//     <Labels> <Label Id="@SYS7149" en-us="Customer account" de="Debitorenkonto"/> </Labels>
//     <ConfigurationKeys> <ConfigurationKey Id="1" Name="LedgerBasic"/> </ConfigurationKeys>
//     <Aot>
//       <Table Name=".." Id=".." Label="@.." SaveDataPerCompany="Yes|No" System="Yes" ...>  (also <View>, <Map>)
//         <Field Name=".." Id=".." Type="String|VarString|Integer|Int64|Real|Date|DateTime|Time|Enum|Guid"
//                ExtendedDataType=".." EnumType=".." Label=".." HelpText=".." Mandatory="Yes" AllowEdit="No" .../>
//         <FieldGroup Name=".." Label=".."> <DataField Name=".."/> </FieldGroup>
//         <Index Name=".." AllowDuplicates="No"> <DataField Name=".."/> </Index>
//         <Relation Name=".." Table=".."> <Link Field=".." RelatedField=".."/> <Link RelatedField=".." Value=".."/> </Relation>
//         <Method Name=".." Field=".."/>  (Field: a display method returning that field's stored value)
//       </Table>
//       <Enum Name=".." Id=".." Label=".."> <Element Name=".." EnumValue="0" Label=".."/> </Enum>
//       <Type Name=".." Id=".." Type=".." Extends=".." StringSize=".." ArrayLength="1" Label=".." HelpText="..">
//         <Relation Table=".." RelatedField=".."/> <ArrayElement Name=".." Label=".."> <Relation .../> </ArrayElement> </Type>
//       <MenuItem Kind="Display|Output|Action" Name=".." Label=".." HelpText=".."/>
//     </Aot>
//     <Rows> <CustTable DataAreaId="dat" AccountNum="1001" CustGroup="10"/>  (one element per row, named
//            after its table; attributes are field values, <Field Name="Dimension[2]">x</Field> for array
//            elements; enum values by number or symbol; dates as yyyy-MM-dd; RecId is given if missing) </Rows>
//   </AxStandIn>
//   Version: the AX kernel answered for; it must match the platform the service is set to (only
//   Global::isSysId differs: an int before 2012, a bool from 2012). ObjectServer: when set, LogonAs
//   with another object server throws ServerUnavailableException. LogonAs finds the user by
//   NetworkAlias (or Id) and NetworkDomain (empty: any); a Password, when given, must match the
//   credential; Access is the user's right on every table unless a TableAccess says otherwise.
//   Every attribute of an AOT element is one AOT property of its node (AOTgetProperties shows them
//   with the usual defaults first). Tables go under \Data Dictionary\Tables (System="Yes": under
//   \System Documentation\Tables), views, maps, base enums, extended data types and menu items
//   under their usual AOT folders; each table node has the folders Fields, Field Groups, Indexes,
//   Relations, Delete Actions and Methods. Every table has the system fields RecId (65534) and
//   DataAreaId (61448); per-company tables see the rows of the session's company only.
//
// WHAT IT DOES
//   X++ kernel and system classes the services call, over that data: TreeNode, Dictionary,
//   DictTable/SysDictTable, DictField/SysDictField, DictType/SysDictType, DictEnum/SysDictEnum,
//   DictRelation, Query/QueryBuildDataSource/QueryBuildRange/QueryBuildFieldList, QueryRun, List,
//   ListEnumerator, Args, xSession, Appl, Infolog, NumberSeq (over NumberSequenceTable rows),
//   SecurityRights, and the static methods Global::curExt2dataareaid/enumName2Id/isSysId/isTypeTime,
//   sysLabel::labelId2String, xUserInfo::find, xDataArea::checkAccessible, TreeNode::findNode,
//   DateTimeUtil::get/setSystemDateTime, Atlas4SupportFunction::get/setSystemDate,
//   NumberSeq::newGetNumFromId, SecurityRights::construct. Application code (table methods,
//   other classes, jobs, AOT queries) is not there: calling it raises XppException (a table method
//   declared with a Field returns that field).
//   Queries: ranges in the X++ range syntax (a,b  !a  a..b  <a  >a  wildcards  "literal"; ranges on
//   one field are alternatives), addLink/addRelation joins with joinMode 0 inner, 1 outer, 2 exists,
//   3 not exists; addSortField/addOrderByField(field, 0 asc | 1 desc); orderMode 1 = group by the
//   sort fields (plus addGroupByField); addField(field, function) with 0 avg, 1 sum, 2 min, 3 max,
//   4 count, 5 none; QueryRun.addPageRange(first position from 1, number of records). A view with no
//   rows of its own over one table shows that table's rows through its fields' DataField.
//   Records: Insert checks unique indexes (AllowDuplicates="No"); Update and Delete need a
//   "select forupdate" and a transaction; ValidateField checks the field's table/EDT relation
//   (not one back to the field itself, as on a new CustGroup.CustGroup), ValidateWrite the mandatory fields (messages in the infolog). ttsAbort, and any X++ error
//   inside a transaction, undo the transaction's changes.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;

namespace Microsoft.Dynamics.BusinessConnectorNet
{
    public class Axapta : IDisposable
    {
        internal const string DataFileSetting = "AxStandInData";

        private static string _boundSystem;
        private AxSession _session;

        internal AxSession Session
        {
            get
            {
                if (_session == null)
                    throw new BusinessConnectorException("The Business Connector session is not logged on.");
                return _session;
            }
        }

        #region Logon

        /// <summary>
        /// Logs on as the user whose NetworkAlias (or Id) and NetworkDomain match. A user with a
        /// Password in the data file must give it in the credential.
        /// </summary>
        public void LogonAs(string user, string domain, NetworkCredential credential, string company,
                            string language, string objectServer, string configuration)
        {
            if (_session != null)
                throw new BusinessConnectorException("The Business Connector session is already logged on.");

            var store = OpenStore();
            if (!string.IsNullOrEmpty(store.ObjectServer) && !string.IsNullOrEmpty(objectServer)
                && !string.Equals(store.ObjectServer, objectServer, StringComparison.OrdinalIgnoreCase))
                throw new ServerUnavailableException(string.Format("The AX object server {0} is not available.", objectServer));

            // As with the real connector, a process stays bound to the first system it logged on to.
            string system = ((objectServer ?? string.Empty) + "|" + (configuration ?? string.Empty)).ToLowerInvariant();
            lock (typeof(Axapta))
            {
                if (_boundSystem != null && _boundSystem != system)
                    throw new LogonSystemChangedException(string.Format(
                        "This process is already logged on to another AX system ({0}); it can't log on to {1}.", _boundSystem, system));
            }

            var account = store.Users.FirstOrDefault(u =>
                (string.Equals(u.NetworkAlias, user, StringComparison.OrdinalIgnoreCase) || string.Equals(u.Id, user, StringComparison.OrdinalIgnoreCase))
                && (string.IsNullOrEmpty(domain) || string.IsNullOrEmpty(u.NetworkDomain) || string.Equals(u.NetworkDomain, domain, StringComparison.OrdinalIgnoreCase)));
            if (account == null)
                throw new LogonFailedException(string.Format("{0}\\{1} is not a Microsoft Dynamics AX user.", domain, user));
            if (account.Password != null && (credential == null || credential.Password != account.Password))
                throw new LogonFailedException(string.Format("Logon failed for {0}\\{1}: wrong password.", domain, user));

            var session = new AxSession
            {
                Store = store,
                User = account,
                Language = (string.IsNullOrEmpty(language) ? account.Language : language).ToLowerInvariant()
            };
            session.Company = new[] { company, account.Company, store.DefaultCompany }.FirstOrDefault(c => !string.IsNullOrEmpty(c));
            if (!session.CompanyAccessible(session.Company))
                throw new LogonFailedException(string.Format("User {0} has no access to company {1}.", account.Id, session.Company));

            lock (typeof(Axapta))
            {
                if (_boundSystem == null) _boundSystem = system;
            }
            _session = session;
        }

        private static AxStore OpenStore()
        {
            string path = null;
            try { path = ConfigurationManager.AppSettings[DataFileSetting]; }
            catch (ConfigurationErrorsException) { }
            if (string.IsNullOrEmpty(path)) path = Environment.GetEnvironmentVariable(DataFileSetting);
            if (string.IsNullOrEmpty(path)) path = "axdata.xml";
            path = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
            if (!File.Exists(path))
                throw new ServerUnavailableException("The AX stand-in data file " + path + " does not exist (setting " + DataFileSetting + ").");
            try
            {
                return AxStore.Get(path);
            }
            catch (Exception ex) when (ex is InvalidDataException || ex is System.Xml.XmlException || ex is XppException || ex is FormatException)
            {
                throw new ServerUnavailableException("The AX stand-in data file " + path + " can't be read: " + ex.Message, ex);
            }
        }

        /// <summary>Ends the session; an open transaction is rolled back.</summary>
        public bool Logoff()
        {
            if (_session == null) return false;
            if (_session.TtsLevel > 0) _session.TtsAbort();
            _session = null;
            return true;
        }

        /// <summary>Releases the connector object; a session still logged on is logged off.</summary>
        public void Dispose()
        {
            Logoff();
        }

        /// <summary>Refreshes the client's metadata caches; the stand-in has none.</summary>
        public void Refresh()
        {
            _ = Session;
        }

        #endregion

        #region Transactions

        public void TTSBegin()
        {
            Session.TtsBegin();
        }

        public void TTSCommit()
        {
            lock (Session.Store.Sync) { Session.TtsCommit(); }
        }

        public void TTSAbort()
        {
            Session.TtsAbort();
        }

        #endregion

        #region Objects and records

        public AxaptaObject CreateAxaptaObject(string className, params object[] paramList)
        {
            lock (Session.Store.Sync)
            {
                return (AxaptaObject)Wrap(Kernel.Create(this, className, Unwrap(paramList)));
            }
        }

        public AxaptaRecord CreateAxaptaRecord(string recordName)
        {
            lock (Session.Store.Sync)
            {
                var table = Session.Store.Table(recordName);
                if (table == null) throw Session.Error(string.Format("Table {0} does not exist.", recordName));
                return new AxaptaRecord(this, table);
            }
        }

        public object CallStaticClassMethod(string className, string methodName, params object[] paramList)
        {
            lock (Session.Store.Sync)
            {
                return Wrap(Kernel.CallStatic(this, className, methodName, Unwrap(paramList)));
            }
        }

        /// <summary>Static table methods are application code, which the stand-in does not have.</summary>
        public object CallStaticRecordMethod(string recordName, string methodName, params object[] paramList)
        {
            var table = Session.Store.Table(recordName);
            if (table == null) throw Session.Error(string.Format("Table {0} does not exist.", recordName));
            throw Session.Error(string.Format("Method '{0}' in table '{1}' is not available (the AX stand-in has no application code).", methodName, recordName));
        }

        /// <summary>Jobs are application code, which the stand-in does not have.</summary>
        public void CallJob(string jobName, AxaptaObject argsObject)
        {
            throw Session.Error(string.Format("Job '{0}' does not exist (the AX stand-in has no application code).", jobName));
        }

        /// <summary>The session's global objects: "Appl" and "Infolog".</summary>
        public AxaptaObject GetObject(string objectName)
        {
            switch ((objectName ?? string.Empty).ToLowerInvariant())
            {
                case "appl": return new AxaptaObject(this, new ApplObj());
                case "infolog": return new AxaptaObject(this, new InfologObj());
                default: throw Session.Error(string.Format("Global object '{0}' is not available in the AX stand-in.", objectName));
            }
        }

        #endregion

        internal object Wrap(object value)
        {
            var x = value as XObject;
            return x != null ? new AxaptaObject(this, x) : value;
        }

        internal object[] Unwrap(object[] args)
        {
            if (args == null) return new object[0];
            return args.Select(a => a is AxaptaObject o ? o.Target : a).ToArray();
        }
    }
}
