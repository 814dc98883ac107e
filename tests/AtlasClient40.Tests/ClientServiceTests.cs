/*
 * Runs the client service's jobs against an in-process AX data service host. The Server fixture
 * starts one host and logs one client on to the connection "AX", and xUnit shares it across the
 * class. Two tests create their own host to observe logon and logoff on a fresh client. The
 * helpers assemble queries: CustTrans and Cached build one-data-source queries, Output and Range
 * add fields keyed by their Key, and Column reads one result column as strings. One test skips the
 * service and builds a cache directly with AtlasCacheManager.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CyriRen.Atlas40.AtlasClientServiceLibrary;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using AtlasServer40.Tests;
using Xunit;
using DataConnection = CyriRen.Atlas40.AtlasCommon.Client.DataConnection;

namespace AtlasClient40.Tests
{
    /// <summary>
    /// The jobs of the Atlas 4.0 client service (016) on the service object, as its host serves it
    /// (Mono's named-pipe client can't reach the host, and the pipe address needs WMI): logged on
    /// through net.tcp to the AX data service (038) and its AX stand-in's data.
    /// </summary>
    public class ClientServiceTests : IClassFixture<ClientServiceTests.Server>
    {
        /// <summary>
        /// xUnit creates this once for the class and disposes it after the last test; the logon
        /// test also constructs its own copy.
        /// </summary>
        public sealed class Server : IDisposable
        {
            public readonly AtlasServerHost Host = new AtlasServerHost("Atlas AX2009 TEST Service");
            public readonly AtlasClientService Client;

            public Server()
            {
                // Host is a field initializer, so it already exists when NewClient reads its
                // endpoint port.
                Client = NewClient(Host);
                // The config's connection name "AX" matches the server key NewClient registers; an
                // unknown name makes logon fail.
                Client.Logon(Environment.UserName, "admin", "", false, CultureInfo.InvariantCulture, "axpass", Config("AX"));
            }

            public void Dispose()
            {
                // Logs off before the host is disposed, so the logoff can still reach it.
                Client.Logoff();
                Host.Dispose();
            }
        }

        private readonly AtlasClientService _client;

        public ClientServiceTests(Server server)
        {
            _client = server.Client;
        }

        private static AtlasClientService NewClient(AtlasServerHost host)
        {
            var settings = new AtlasConnectionSettings();
            settings.Servers = new Dictionary<string, ConnectionSettingsServer>(StringComparer.OrdinalIgnoreCase)
            {
                { "AX", new ConnectionSettingsServer { Name = "AX", ServerName = "localhost", Port = host.Client.Endpoint.Address.Uri.Port.ToString() } }
            };
            return new AtlasClientService(settings);
        }

        private static AtlasUserConfig Config(string connectionName)
        {
            // The Guid gives every config a distinct title.
            var config = new AtlasUserConfig { Title = "Client tests " + Guid.NewGuid().ToString("N") };
            config.DataConnections.Add(new DataConnection { ConnectionName = connectionName, ServerName = "localhost" });
            return config;
        }

        [Fact]
        public void LogonOpensTheConfiguredConnectionsAndLogoffClosesThem()
        {
            // A separate Server is used, so its Dispose logs off without touching the shared
            // client.
            using (var server = new Server())
            {
                AtlasClientService client = server.Client;

                Assert.True(client.IsLoggedOn());
                Assert.Equal(new[] { "AX" }, client.DataConnections().Select(dc => dc.ConnectionName).ToArray());
                Assert.Equal("AX", client.ConnectionNameDefault());
                // Each connection is reported as name:platform, e.g. "AX:AX2009".
                Assert.Equal("AX:AX2009", client.GetDataPlatforms());
            }
        }

        [Fact]
        public void LogonToAConnectionTheSettingsDoNotKnowFailsAndLeavesTheClientLoggedOff()
        {
            using (var host = new AtlasServerHost("Atlas AX2009 TEST Service"))
            {
                AtlasClientService client = NewClient(host);

                // Assert.Throws requires exactly Exception, not a subclass.
                var error = Assert.Throws<Exception>(() => client.Logon(Environment.UserName, "admin", "", false, CultureInfo.InvariantCulture, "axpass", Config("Nowhere")));

                Assert.StartsWith("Connection to Atlas Windows Service was successful, login(s) to AX failed.", error.Message);
                Assert.False(client.IsLoggedOn());
            }
        }

        [Fact]
        public void LabelsAndAxMetadataComeFromTheDataService()
        {
            Aot custTable = _client.AotTable("AX", "CustTable", false);
            // The enum id is looked up by name first, then passed to AotEnum.
            Aot blocked = _client.AotEnum("AX", _client.EnumNameToId("AX", "CustVendorBlocked"));

            Assert.Equal("Debitorengruppen", _client.GetLabelByLanguage("AX", "@SYS11904", "de"));
            Assert.Contains(_client.AotTableList("AX"), t => t.Attributes["Name"] == "CustTrans");
            Assert.Equal("Customers", custTable.Attributes["Label"]);
            // Compared in the order of blocked.Fields.Values.
            Assert.Equal(new[] { "No", "Invoice", "All" }, blocked.Fields.Values.Select(f => f.Attributes["Name"]).ToArray());
        }

        [Fact]
        public void QueryGetAndBalanceRunOnTheDataService()
        {
            // The report query outputs Voucher; the balance query has no Voucher output and sums
            // AmountMST instead.
            Query query = CustTrans(QueryType.Report, "1001");
            Query balance = CustTrans(QueryType.Balance, "1001");
            Output(balance.PrimaryDataSource, "AmountMST", "Real").Aggregation = Aggregation.Sum;

            // Sorting makes the check independent of row order; result keys are the data source
            // key, here "Table.CustTrans", plus "." and the field name.
            Assert.Equal(new[] { "ARI-0001", "ARI-0002", "ARP-0001" }, Column(_client.QueryGet(query), "Table.CustTrans.Voucher").OrderBy(v => v).ToArray());
            // Compared to two decimal places.
            Assert.Equal(845.25, _client.Balance(balance), 2);
        }

        [Fact]
        public void ACachedQueryIsAnsweredFromTheClientCache()
        {
            // The cache takes its columns from the query's report columns.
            Query source = CustTrans(QueryType.Table, "1001");
            Output(source.PrimaryDataSource, "AmountMST", "Real");
            // Each output field becomes a report column at the next position, 0 then 1, which the
            // cache then takes over.
            foreach (FieldOutputField field in source.PrimaryDataSource.OutputFields.Values)
                source.Columns.Add(new Column(field, source.Columns.Count));

            string cacheName = _client.RunCacheQuery(source);
            // Two queries on the same cache: one lists vouchers and one totals the amount.
            Query cached = Cached(cacheName);
            Output(cached.PrimaryDataSource, "Voucher", "String");
            Query total = Cached(cacheName);
            FieldOutputField amount = Output(total.PrimaryDataSource, "AmountMST", "Real");
            amount.Aggregation = Aggregation.Sum;
            // A balance on a cache totals the fields of its calculated column.
            var balance = new Column(ColumnType.CalculatedField, "Balance", 0);
            balance.Fields.Add(amount);
            total.Columns.Add(balance);

            Assert.Equal("CacheList_1", cacheName);
            // Three cached rows, one for each voucher listed below.
            Assert.Equal(3, _client.GetCacheData("AX", cacheName).Count());
            // A cache data source has its own key, so the result key is built from
            // PrimaryDataSource.Key.
            Assert.Equal(new[] { "ARI-0001", "ARI-0002", "ARP-0001" }, Column(_client.QueryGet(cached), cached.PrimaryDataSource.Key + ".Voucher").OrderBy(v => v).ToArray());
            Assert.Equal(845.25, _client.Balance(total), 2);
        }

        [Fact]
        public void ACacheRangeFromADateTimeToADateTakesBothWholeEnds()
        {
            // Builds a two-column Table query and an Aot describing CustTrans fields by name and
            // type, which AddCache receives along with the rows.
            var query = new QueryImpl { QueryType = QueryType.Table };
            var trans = new DataSource(DataSourceType.Table, "CustTrans");
            query.AddDataSource(trans);
            FieldOutputField voucher = Output(trans, "Voucher", "String");
            FieldOutputField created = Output(trans, "CreatedDateTime", "DateTime");
            query.Columns.Add(new Column(voucher, 0));
            query.Columns.Add(new Column(created, 1));
            var aot = new Aot();
            aot.Attributes["Name"] = "CustTrans";
            foreach (var field in new[] { voucher, created })
            {
                var axField = new AxField();
                axField.Attributes["Name"] = field.Name;
                axField.Attributes["Type"] = field.Type;
                aot.Fields.Add(field.Name, axField);
            }
            // Row i gets voucher V(i+1): V1 Jan 1 08:00, V2 Jan 1 12:00, V3 Jan 5 09:00, V4 Jan 6
            // 09:00.
            var rows = new[] { new DateTime(2020, 1, 1, 8, 0, 0), new DateTime(2020, 1, 1, 12, 0, 0), new DateTime(2020, 1, 5, 9, 0, 0), new DateTime(2020, 1, 6, 9, 0, 0) }
                .Select((date, i) => new Dictionary<string, object> { { voucher.Key, "V" + (i + 1) }, { created.Key, date } });
            using (var cacheManager = new CyriRen.Atlas40.AtlasClientServiceLibrary.CacheManager.AtlasCacheManager())
            {
                string cacheName = cacheManager.AddCache("Created", query, new QueryResultImpl(query, rows), new Dictionary<string, Aot> { { "CustTrans", aot } });
                Query cached = Cached(cacheName);
                FieldOutputField cachedVoucher = Output(cached.PrimaryDataSource, "Voucher", "String");
                cached.Columns.Add(new Column(cachedVoucher, 0));
                // From 10:00 on the first day to the end of the fifth day.
                Range(cached.PrimaryDataSource, "CreatedDateTime", "2020-01-01 10:00..2020-01-05");

                // V1 is before 10:00 and V4 falls on the sixth; V3 at 09:00 is kept because a
                // date-only end covers the whole day, leaving V2 and V3.
                Assert.Equal(new[] { "V2", "V3" }, Column(cacheManager.RunQuery(cached), cachedVoucher.Key).OrderBy(v => v).ToArray());
            }
        }

        [Fact]
        public void UploadDataIsWrittenByTheDataService()
        {
            var query = new QueryImpl { QueryType = QueryType.Insert, DataConnection = new CyriRen.Atlas40.AtlasCommon.Type.DataConnection { Name = "AX" } };
            var dataSource = new DataSource(DataSourceType.Table, "CustGroup");
            query.AddDataSource(dataSource);
            // CustGroup is marked as the unique field and also ranged on "60", the value being
            // inserted.
            Output(dataSource, "CustGroup", "String").Attributes["UniqueField"] = bool.TrueString;
            Output(dataSource, "Name", "String");
            Range(dataSource, "CustGroup", "60");
            var data = new QueryResultImpl(query);
            // Next starts a row, then Add sets its values under data source key plus field name.
            data.Next();
            data.Add(dataSource.Key + ".CustGroup", "60");
            data.Add(dataSource.Key + ".Name", "Client upload");

            // One result goes in, and Single expects exactly one transaction log back.
            TransactionLog log = _client.UploadData(new List<QueryResult> { data }).Single();

            Assert.Empty(log.ErrorMessages);
            Assert.Equal(1, log.InsertedRecords);
        }

        [Fact]
        public void TheSystemDateIsSetAndReadOnTheDataService()
        {
            _client.SetSystemDate("AX", new DateTime(2026, 3, 31));

            // .Date drops any time part in the value read back.
            Assert.Equal(new DateTime(2026, 3, 31), _client.GetSystemDate("AX").Date);
        }

        private static Query CustTrans(QueryType type, string account)
        {
            var query = new QueryImpl { QueryType = type, DataConnection = new CyriRen.Atlas40.AtlasCommon.Type.DataConnection { Name = "AX" } };
            var trans = new DataSource(DataSourceType.Table, "CustTrans");
            query.AddDataSource(trans);
            // Balance queries get no Voucher output; the caller adds the summed field.
            if (type != QueryType.Balance)
                Output(trans, "Voucher", "String");
            // Filters AccountNum on the given value, e.g. "1001".
            Range(trans, "AccountNum", account);
            return query;
        }

        private static Query Cached(string cacheName)
        {
            var query = new QueryImpl { QueryType = QueryType.Table, DataConnection = new CyriRen.Atlas40.AtlasCommon.Type.DataConnection { Name = "AX" } };
            // The cache data source is named by the cache name, with no fields; callers add them.
            query.AddDataSource(new DataSource(DataSourceType.Cache, cacheName));
            return query;
        }

        private static FieldOutputField Output(DataSource dataSource, string name, string type)
        {
            var field = new FieldOutputField(name, Aggregation.None, false, type, name, dataSource);
            dataSource.OutputFields.Add(field.Key, field);
            return field;
        }

        private static void Range(DataSource dataSource, string name, string value)
        {
            // The string is the range expression, a single value like "1001" or a span like
            // "a..b".
            var field = new FieldString(value, dataSource, name);
            dataSource.RangeFields.Add(field.Key, field);
        }

        private static string[] Column(QueryResult result, string key)
        {
            var values = new List<string>();
            // InitReader comes before the Read loop; Convert.ToString turns a null value into an
            // empty string.
            result.InitReader();
            while (result.Read())
                values.Add(Convert.ToString(result.GetValue(key)));
            return values.ToArray();
        }
    }
}
