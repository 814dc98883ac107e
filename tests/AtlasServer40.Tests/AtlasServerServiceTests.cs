/*
 * Calls the AX data service through one AtlasServerHost shared by every test in the class: the
 * Server fixture is created once and disposed after the last test. Each test logs on afresh and
 * uses the session id it gets back. Queries are assembled by hand with Output and Range and then
 * run through QueryGet, Balance or UploadData. Upload builds a one-row QueryResult ready for
 * UploadData; Select and Column read single columns back so the tests can check what was written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using Xunit;

namespace AtlasServer40.Tests
{
    /// <summary>
    /// The jobs of the Atlas 4.0 AX data service (038), called through 035's client over net.tcp,
    /// on the Dynamics AX stand-in's data file that the service ships (010/AtlasServerAxData.xml).
    /// </summary>
    public class AtlasServerServiceTests : IClassFixture<AtlasServerServiceTests.Server>
    {
        /// <summary>
        /// xUnit creates this fixture once for the class and disposes it after the last test, which
        /// shuts down the host.
        /// </summary>
        public sealed class Server : IDisposable
        {
            public readonly AtlasServerHost Host = new AtlasServerHost("Atlas AX2009 TEST Service");
            public void Dispose() { Host.Dispose(); }
        }

        private readonly AtlasServerHost _host;

        public AtlasServerServiceTests(Server server)
        {
            _host = server.Host;
        }

        [Fact]
        public void LogonOpensAnAxSessionInTheUsersCompany()
        {
            // An empty domain is passed for the admin user; the reader test below uses the CONTOSO
            // domain.
            Session session = _host.Logon("admin", "", "axpass");

            Assert.NotEqual(Guid.Empty, session.Id);
            Assert.Equal("dat", _host.Client.CompanyDefaultGet(session.Id));
            Assert.Equal("EN-US", _host.Client.GetDefaultLanguageCode(session.Id));
        }

        [Fact]
        public void LogonWithAWrongPasswordIsRefused()
        {
            // A refused logon reaches the client as FaultException<ExceptionDetail>, and the
            // server's message text is carried in fault.Message.
            var fault = Assert.Throws<FaultException<ExceptionDetail>>(() => _host.Logon("admin", "", "wrong"));
            Assert.Contains("wrong password", fault.Message);
        }

        [Fact]
        public void MetadataListsTablesAndDescribesATableAndAnEnum()
        {
            Guid id = _host.Logon("admin", "", "axpass").Id;

            List<Aot> tables = _host.Client.AotTableList(id);
            Aot custTable = _host.Client.AotTable(id, "CustTable", false);
            // The enum is looked up by its id, which EnumNameToId resolves from the name first.
            Aot blocked = _host.Client.AotEnum(id, _host.Client.EnumNameToId(id, "CustVendorBlocked"));

            Assert.Contains(tables, t => t.Attributes["Name"] == "CustTrans");
            Assert.Equal("Customers", custTable.Attributes["Label"]);
            Assert.Equal("String", custTable.Fields["AccountNum"].Attributes["Type"]);
            Assert.Equal("CustVendorBlocked", custTable.Fields["Blocked"].Attributes["EnumType"]);
            // The enum values are compared in the order the Fields dictionary yields them.
            Assert.Equal(new[] { "No", "Invoice", "All" }, blocked.Fields.Values.Select(f => f.Attributes["Name"]).ToArray());
        }

        [Fact]
        public void AMainTableLookupLeavesTheTableItRelatesToWithoutARelatedField()
        {
            Guid id = _host.Logon("admin", "", "axpass").Id;

            // The main-table lookup from CustTrans via AccountNum marks RelatedField on its
            // result; the AotTable call that follows must return CustTable without that attribute.
            Aot mainTable = _host.Client.AotMainTable(id, "CustTrans", "AccountNum");
            Aot custTable = _host.Client.AotTable(id, "CustTable", false);

            Assert.Equal("AccountNum", mainTable.Attributes["RelatedField"]);
            Assert.False(custTable.Attributes.ContainsKey("RelatedField"));
        }
    
        [Fact]
        public void LabelsComeFromTheLabelFilesThenFromAx()
        {
            Guid id = _host.Logon("admin", "", "axpass").Id;

            // @ATL100 is only in the shipped .ald files, @SYS11904 only in AX.
            Assert.Equal("Saldovortrag", _host.Client.GetLabelByLanguage(id, "@ATL100", "de"));
            Assert.Equal("Debitorengruppen", _host.Client.GetLabelByLanguage(id, "@SYS11904", "de"));
        }

        [Fact]
        public void QueryGetAppliesTheRangeAndTheSortOrder()
        {
            Guid id = _host.Logon("admin", "", "axpass").Id;
            var query = new QueryImpl { QueryType = QueryType.Report };
            var trans = new DataSource(DataSourceType.Table, "CustTrans");
            query.AddDataSource(trans);
            // Sorting TransDate descending orders the three vouchers of account 1001 newest first.
            Output(trans, "TransDate", "Date").SortOrder = SortOrder.Descending;
            Output(trans, "Voucher", "String");
            Range(trans, "AccountNum", "1001");

            QueryResult result = _host.Client.QueryGet(id, query);

            // Result values are addressed as the data source key plus "." plus the field name, the
            // same form Upload uses when it adds values.
            Assert.Equal(new[] { "ARI-0002", "ARP-0001", "ARI-0001" }, Column(result, "Table.CustTrans.Voucher"));
        }

        [Fact]
        public void BalanceSumsTheAmountsInTheRange()
        {
            Guid id = _host.Logon("admin", "", "axpass").Id;
            var query = new QueryImpl { QueryType = QueryType.Balance };
            var trans = new DataSource(DataSourceType.Table, "CustTrans");
            query.AddDataSource(trans);
            // With Sum aggregation and the AccountNum range, Balance returns a single number; it
            // is compared to two decimal places.
            Output(trans, "AmountMST", "Real").Aggregation = Aggregation.Sum;
            Range(trans, "AccountNum", "1001");

            Assert.Equal(845.25, _host.Client.Balance(id, query), 2);
        }

        [Fact]
        public void UploadDataInsertsAndUpdatesInOneTransaction()
        {
            Guid id = _host.Logon("admin", "", "axpass").Id;
            QueryResult insert = Upload(QueryType.Insert, "CustGroup", new[] { "CustGroup", "Name" }, "CustGroup", "40", "Export");
            QueryResult update = Upload(QueryType.Update, "CustTable", new[] { "AccountNum", "Name" }, "AccountNum", "1003", "Coastal Cycles Ltd");

            // Both uploads go in one call, and one TransactionLog comes back per QueryResult, in
            // the same order.
            List<TransactionLog> logs = _host.Client.UploadData(id, new List<QueryResult> { insert, update });

            Assert.All(logs, log => Assert.Empty(log.ErrorMessages));
            Assert.Equal(1, logs[0].InsertedRecords);
            Assert.Equal(1, logs[1].UpdatedRecords);
            // The inserted group and the renamed customer are read back with plain report queries.
            Assert.Equal(new[] { "Export" }, Column(Select(id, "CustGroup", "Name", "CustGroup", "40"), "Table.CustGroup.Name"));
            Assert.Equal(new[] { "Coastal Cycles Ltd" }, Column(Select(id, "CustTable", "Name", "AccountNum", "1003"), "Table.CustTable.Name"));
        }

        [Fact]
        public void AUserWithViewRightsOnlyIsRefusedAnUpload()
        {
            Guid id = _host.Logon("reader", "CONTOSO", "axpass").Id;
            QueryResult insert = Upload(QueryType.Insert, "CustGroup", new[] { "CustGroup", "Name" }, "CustGroup", "50", "Refused");

            TransactionLog log = _host.Client.UploadData(id, new List<QueryResult> { insert }).Single();

            // ErrorMessages[0] holds exactly one message, the access-rights refusal.
            Assert.Equal("Insufficient access rights to perform the operation.", log.ErrorMessages[0].Single());
            // An empty column shows that the refused insert wrote nothing.
            Assert.Empty(Column(Select(id, "CustGroup", "Name", "CustGroup", "50"), "Table.CustGroup.Name"));
        }

        /// <summary>
        /// Adds an output field with no aggregation, whose label is the field name, keyed by
        /// field.Key. It returns the field so callers can set its sort order or aggregation
        /// afterwards.
        /// </summary>
        private static FieldOutputField Output(DataSource dataSource, string name, string type)
        {
            var field = new FieldOutputField(name, Aggregation.None, false, type, name, dataSource);
            dataSource.OutputFields.Add(field.Key, field);
            return field;
        }

        /// <summary>
        /// The value is passed through as the range text of a FieldString on the named field.
        /// </summary>
        private static void Range(DataSource dataSource, string name, string value)
        {
            var field = new FieldString(value, dataSource, name);
            dataSource.RangeFields.Add(field.Key, field);
        }

        /// <summary>
        /// values are given in the same order as fields. values[0] is also used as the unique
        /// field's range value, so callers list the unique field first, and that value must be a
        /// string for the cast.
        /// </summary>
        private static QueryResult Upload(QueryType type, string table, string[] fields, string uniqueField, params object[] values)
        {
            var query = new QueryImpl { QueryType = type };
            var dataSource = new DataSource(DataSourceType.Table, table);
            query.AddDataSource(dataSource);
            // Every query built here carries DelayedCommit set to "True".
            query.Attributes[AtlasQueryAttributeName.DelayedCommit] = bool.TrueString;
            foreach (string name in fields)
            {
                FieldOutputField field = Output(dataSource, name, "String");
                if (name == uniqueField)
                {
                    // The unique field is flagged, and a range on the same value narrows the query
                    // to that one record.
                    field.Attributes["UniqueField"] = bool.TrueString;
                    Range(dataSource, name, (string)values[0]);
                }
            }
            var result = new QueryResultImpl(query);
            // Next starts a row, which must exist before the Add calls put values into it.
            result.Next();
            for (int i = 0; i < fields.Length; i++)
                result.Add(dataSource.Key + "." + fields[i], values[i]);
            return result;
        }

        private QueryResult Select(Guid id, string table, string field, string rangeField, string rangeValue)
        {
            var query = new QueryImpl { QueryType = QueryType.Report };
            var dataSource = new DataSource(DataSourceType.Table, table);
            query.AddDataSource(dataSource);
            Output(dataSource, field, "String");
            Range(dataSource, rangeField, rangeValue);
            return _host.Client.QueryGet(id, query);
        }

        /// <summary>
        /// InitReader resets the reader, then every row is read. Convert.ToString turns a null
        /// value into an empty string, so the array has one entry per row.
        /// </summary>
        private static string[] Column(QueryResult result, string key)
        {
            var values = new List<string>();
            result.InitReader();
            while (result.Read())
                values.Add(Convert.ToString(result.GetValue(key)));
            return values.ToArray();
        }
    }
}
