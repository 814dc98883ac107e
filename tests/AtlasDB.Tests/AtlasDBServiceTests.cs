/*
 * Runs the DB service's operations over WCF against one service host that xUnit shares across the
 * class, while each test instance logs on again and passes its session id to every call. Queries
 * are built from data sources, output columns and range fields, and their results are flattened by
 * Rows into "|"-joined strings for comparison. The expected rows, sums and labels follow the
 * sample database and label files that the host sets up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasContracts.Proxy;
using Xunit;

namespace AtlasDB.Tests
{
    /// <summary>
    /// The jobs of the Atlas DB service (032) through 035's AtlasServerServiceClient, against the
    /// service host (033) running under mono-service with the shipped sample project and labels.
    /// </summary>
    public class AtlasDBServiceTests : IClassFixture<AtlasDBServiceHost>
    {
        private readonly AtlasServerServiceClient _client;
        /// <summary>
        /// Set per test instance by the logon below; every AOT, label and query call needs it.
        /// </summary>
        private readonly Guid _sessionId;

        public AtlasDBServiceTests(AtlasDBServiceHost host)
        {
            _client = host.Client();
            // Only the session id of this logon is kept; LogonOpensASession... makes its own logon
            // to inspect the licence record.
            _sessionId = _client.Logon(@"host\ann", "ann", "host", false, string.Empty, Guid.NewGuid()).Id;
        }

        /// <summary>
        /// The field name is passed twice, as field and as label; order sets the column's position
        /// in the query.
        /// </summary>
        private static Column FieldColumn(DataSource dataSource, string name, string type, SortOrder sortOrder, Aggregation aggregation, int order)
        {
            var field = new FieldOutputField(name, aggregation, false, type, name, dataSource) { SortOrder = sortOrder };
            return new Column(field, order);
        }

        /// <summary>
        /// InitReader comes before the first Read. Values are formatted with the invariant culture
        /// so numbers compare the same on any machine, e.g. keys Accountnum and Amountmst give
        /// "4000|2000".
        /// </summary>
        private static List<string> Rows(QueryResult result, params string[] keys)
        {
            var rows = new List<string>();
            result.InitReader();
            while (result.Read())
            {
                rows.Add(string.Join("|", keys.Select(key => Convert.ToString(result.GetValue(key), System.Globalization.CultureInfo.InvariantCulture))));
            }
            return rows;
        }

        [Fact]
        public void LogonOpensASessionThatIsCountedForServerBasedLicensing()
        {
            // The client-side id is what the licence list is keyed by; the server assigns its own
            // session id, checked against it below.
            Guid clientSessionId = Guid.NewGuid();
            Session session = _client.Logon(@"host\bob", "bob", "host", false, string.Empty, clientSessionId);

            Assert.NotEqual(Guid.Empty, session.Id);
            Assert.True(_client.IsServerBasedLicensing());
            // Single also fails if the logon was counted more than once.
            LicenseSession licenseSession = _client.GetValidUsers().Single(user => user.Id == clientSessionId);
            Assert.Equal(session.Id, licenseSession.ServerSessionId);
            Assert.Equal(@"host\bob", licenseSession.UserName);
        }

        [Fact]
        public void LicenceValidationGoesToTheLicensingServerAndFailsWhenItDoesNotAnswer()
        {
            // The licensing server named in Config.xml is a loopback port nothing listens on.
            Assert.ThrowsAny<FaultException>(() => _client.ValidateLicense(new License(), "ann", string.Empty, string.Empty, string.Empty, Guid.NewGuid()));
        }

        [Fact]
        public void TableListHasTheGeneratedEntities()
        {
            Assert.Equal(new[] { "Custgroup", "Custtable", "Custtrans", "Dimensions" },
                         _client.AotTableList(_sessionId).Select(table => table.Attributes["Name"]).OrderBy(name => name));
        }

        [Fact]
        public void TableCarriesLabelsEnumsInheritedTypesRelationsAndTheAutoReportGroup()
        {
            Aot table = _client.AotTable(_sessionId, "Custtable", false);

            Assert.Equal("Customers", table.Attributes["Label"]);
            // 121 is the full field count of the sample Custtable.
            Assert.Equal(121, table.Fields.Count);
            Assert.Equal("@AT4101", table.Fields["Accountnum"].Attributes["RawLabel"]);
            Assert.Equal("Enum", table.Fields["Blocked"].Attributes["Type"]);
            Assert.Equal("CustVendorBlocked", table.Fields["Blocked"].Attributes["EnumType"]);
            // Custgroup has no label of its own: it takes the one of its inherited type CustGroupId.
            Assert.Equal("Customer group", table.Fields["Custgroup"].Attributes["Label"]);
            Assert.Equal("Real", table.Fields["Creditmax"].Attributes["Type"]);
            // Single requires exactly one generated and exactly one dynamic relation.
            AxRelation generated = table.Relations.Single(relation => !relation.DynamicRelation);
            Assert.Equal("CusttransNav", generated.Attributes["Name"]);
            Assert.Equal("Custtrans", generated.Attributes["Table"]);
            AxRelation dynamic = table.Relations.Single(relation => relation.DynamicRelation);
            Assert.Equal("Custgroup", dynamic.Attributes["Table"]);
            // The primary-key fields of the dynamic relation, in order: the group and the company.
            Assert.Equal(new[] { "Custgroup", "Dataareaid" }, dynamic.FieldRelationships.Select(pair => pair.PkField));
            Assert.Equal(new[] { "Accountnum", "Blocked", "Custgroup", "Name" }, table.Groups["AutoReport"].Fields.Keys.OrderBy(name => name));
        }

        [Fact]
        public void EnumHasItsValues()
        {
            Aot blocked = _client.AotEnum(_sessionId, 1);

            Assert.Equal("CustVendorBlocked", blocked.Attributes["Name"]);
            // Enum values are expected in their stored order, not sorted.
            Assert.Equal(new[] { "No=0", "Invoice=1", "All=2" }, blocked.Fields.Values.Select(value => value.Attributes["Name"] + "=" + value.Attributes["EnumValue"]));
        }

        [Fact]
        public void LabelsComeFromTheLabelFileOfTheLanguage()
        {
            // A label missing from the German file comes back as its own id; a null language reads
            // the standard file.
            Dictionary<string, string> german = _client.GetLabelsByLanguage(_sessionId, new List<string> { "@AT4100", "@AT4999" }, "DE");
            Dictionary<string, string> standard = _client.GetLabelsByLanguage(_sessionId, new List<string> { "@AT4100" }, null);

            Assert.Equal("Debitoren", german["@AT4100"]);
            Assert.Equal("@AT4999", german["@AT4999"]);
            Assert.Equal("Customers", standard["@AT4100"]);
        }

        [Fact]
        public void QueryJoinsFiltersAndSorts()
        {
            Query query = new QueryImpl();
            var customers = new DataSource(DataSourceType.Table, "Custtable");
            var transactions = new DataSource(DataSourceType.Table, "Custtrans", "Table.Custtable.CusttransNav", null, "Transactions");
            var groups = new DataSource(DataSourceType.Table, "Custgroup", "Table.Custtable.CustGroupNav", null, "Group");
            query.AddDataSource(customers);
            query.AddDataSource(transactions);
            query.AddDataSource(groups);
            // Besides being added to the query, the joined sources are registered as children of
            // customers, keyed by their navigation path.
            customers.ChildDataSources.Add(transactions.Key, transactions);
            customers.ChildDataSources.Add(groups.Key, groups);
            query.Columns = new List<Column>
            {
                FieldColumn(customers, "Accountnum", "String", SortOrder.Descending, Aggregation.None, 0),
                FieldColumn(transactions, "Voucher", "String", SortOrder.Ascending, Aggregation.None, 1),
                FieldColumn(groups, "Name", "String", SortOrder.NoOrder, Aggregation.None, 2)
            };
            // Amounts from 400 up of the customers in group 10.
            var amount = new FieldString("400..", transactions, "Amountmst");
            // Each range carries its field type in Attributes["Type"], as the ranges in all these
            // tests do.
            amount.Attributes["Type"] = "Real";
            transactions.RangeFields.Add(amount.Key, amount);
            var group = new FieldString("10", customers, "Custgroup");
            group.Attributes["Type"] = "String";
            customers.RangeFields.Add(group.Key, group);

            QueryResult result = _client.QueryGet(_sessionId, query);

            // Account sorts descending first, so 4001 precedes 4000; within 4000 vouchers ascend.
            // Joined columns are keyed by navigation path, "~" and field.
            Assert.Equal(new[] { "4001|INV-3|Wholesale", "4000|INV-1|Wholesale", "4000|INV-2|Wholesale" },
                         Rows(result, "Table.Custtable.Accountnum", "Table.Custtable.CusttransNav~Table.Custtrans.Voucher", "Table.Custtable.CustGroupNav~Table.Custgroup.Name"));
        }

        [Fact]
        public void AnExclusionRangeOnAnEnumFieldTakesTheElementName()
        {
            Query query = new QueryImpl();
            var customers = new DataSource(DataSourceType.Table, "Custtable");
            query.AddDataSource(customers);
            query.Columns = new List<Column> { FieldColumn(customers, "Accountnum", "String", SortOrder.Ascending, Aggregation.None, 0) };
            // Every customer but those blocked for invoicing.
            var blocked = new FieldString("!Invoice", customers, "Blocked");
            // The range gives the element name "Invoice" with "!", not its value 1; 4001 is the
            // customer the sample blocks for invoicing.
            blocked.Attributes["Type"] = "Enum";
            customers.RangeFields.Add(blocked.Key, blocked);

            QueryResult result = _client.QueryGet(_sessionId, query);

            Assert.Equal(new[] { "4000", "4002" }, Rows(result, "Table.Custtable.Accountnum"));
        }

        [Fact]
        public void QueryGroupsByTheFieldsItDoesNotSum()
        {
            Query query = new QueryImpl();
            var transactions = new DataSource(DataSourceType.Table, "Custtrans");
            query.AddDataSource(transactions);
            query.Columns = new List<Column>
            {
                FieldColumn(transactions, "Accountnum", "String", SortOrder.Ascending, Aggregation.None, 0),
                FieldColumn(transactions, "Amountmst", "Real", SortOrder.NoOrder, Aggregation.Sum, 1)
            };

            QueryResult result = _client.QueryGet(_sessionId, query);

            // Rows are grouped by account, the unsummed field, e.g. 4000: 1200 + 800 = 2000.
            Assert.Equal(new[] { "4000|2000", "4001|450", "4002|350" }, Rows(result, "Table.Custtrans.Accountnum", "Table.Custtrans.Amountmst"));
        }

        [Fact]
        public void BalanceEvaluatesTheFormulaOverTheSummedFields()
        {
            Query query = new QueryImpl();
            var transactions = new DataSource(DataSourceType.Table, "Custtrans");
            query.AddDataSource(transactions);
            query.Columns = new List<Column>
            {
                FieldColumn(transactions, "Amountmst", "Real", SortOrder.NoOrder, Aggregation.Sum, 0),
                FieldColumn(transactions, "Settleamountmst", "Real", SortOrder.NoOrder, Aggregation.Sum, 1),
                new Column(ColumnType.CalculatedField, "Open balance", 2) { Calculation = "Amountmst - Settleamountmst" }
            };
            // The comma list selects accounts 4000 and 4002 only, so 4001's rows are left out:
            // sums 2350 and 1100, difference 1250.
            var account = new FieldString("4000,4002", transactions, "Accountnum");
            account.Attributes["Type"] = "String";
            transactions.RangeFields.Add(account.Key, account);

            // (1200 + 800 + 300 + 50) - (200 + 800 + 100 + 0)
            Assert.Equal(1250.0, _client.Balance(_sessionId, query), 6);
        }
    }
}
