/*
 * Exercises the client service object against the AX data service hosted by one ClientServiceHost
 * fixture that every test in the class shares. Each test makes a service entry on the fixture's AX
 * port and a client configuration holding that service's credentials, then logs on. It drives
 * queries, uploads, a balance or a validation through the same AtlasClientService instance. In
 * finally it logs off and deletes the cache file named after the service's fresh Id. Because the
 * client object is shared, that final logoff keeps one test's sessions from carrying into the
 * next. The tests expect the password "axpass" to be accepted and "wrong" to be refused.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using CyriRen.Atlas6.ClientServiceLibrary;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Client;
using CyriRen.Atlas6.Common.Config;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.Contracts.Contract;
using TestSupport;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// xUnit creates one ClientServiceHost for all tests of this class and hands it to the
    /// constructor, so the AX host and the client object are reused across tests instead of rebuilt
    /// per test.
    /// </summary>
    public class ClientServiceTests : IClassFixture<ClientServiceHost>
    {
        /// <summary>
        /// Same string the host passes to its base constructor and that Service() uses as
        /// InstanceName, so queries naming this DataConnection and ClientCache.Instance(Connection)
        /// reach the service the logon opened.
        /// </summary>
        private const string Connection = "AX CLIENT TEST";
        private readonly ClientServiceHost _host;

        public ClientServiceTests(ClientServiceHost host)
        {
            _host = host;
        }

        /// <summary>The client configuration after the management service has listed one AX service and the user signed in.</summary>
        private ClientConfig Config(Service service, string password)
        {
            var clientConfig = new ClientConfig();
            clientConfig.ServiceLogonDetails.Services = new List<Service> { service };
            // Credentials are keyed by service.Id and RequireAuth is set, so the password argument
            // alone decides whether a test expects LoggedIn or LoggedOut.
            clientConfig.ServiceLogonDetails.LogonCredentialsDictionary[service.Id] = new LogonCredential
            {
                UserName = "admin",
                Password = password,
                MachineUserName = "admin",
                ServiceId = service.Id,
                RequireAuth = true
            };
            return clientConfig;
        }

        /// <summary>
        /// A new Guid per call gives each test its own Cache\{Id}.cache file. SaveCache is set
        /// because the first test expects the logoff to save the cache that the next logon loads.
        /// </summary>
        private AxService Service()
        {
            return new AxService
            {
                Id = Guid.NewGuid(),
                Name = "AX",
                InstanceName = Connection,
                DataPlatform = DataPlatform.Ax2012,
                Server = new Server { ServerName = "localhost" },
                Port = _host.AxPort,
                SaveCache = true
            };
        }

        /// <summary>
        /// Builds a one-table report over CustTrans, restricted by an AccountNum range to one
        /// account, that outputs Voucher in ascending order. The master query has a single field
        /// column, so rows are read with key "0".
        /// </summary>
        private static IMasterQuery CustomerTransactions(string account)
        {
            var query = new ServerQuery { QueryType = QueryType.Report, DataConnection = new DataConnection { Name = Connection } };
            var trans = DataSource.Create(DataSourceType.Table, "CustTrans");
            query.AddDataSource(trans);
            var voucher = Queries.Output(trans, "Voucher", "String", sortOrder: SortOrder.Ascending);
            var range = new FieldString(trans, "AccountNum", account);
            trans.RangeFields.Add(range.Key, range);
            var master = new MasterQuery(query);
            master.Columns.Add(Column.CreateFieldColumn(query, voucher));
            return master;
        }

        [Fact]
        public void LogonQueriesUploadsAndKeepsTheConnectionCache()
        {
            AtlasClientService client = _host.Client;
            Service service = Service();
            ClientConfig clientConfig = Config(service, "axpass");
            // The installer's Atlas label file of the language (@LBL labels); AX labels come from the service.
            string labelFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Label", "de.lbl");
            // File.WriteAllText does not create missing directories, so the Label folder is made
            // first.
            Directory.CreateDirectory(Path.GetDirectoryName(labelFile));
            File.WriteAllText(labelFile, "@LBL199 Erstellen\n");
            try
            {
                // The result is keyed by service Id, one entry per listed service.
                Dictionary<Guid, LogonResult> logon = client.Logon(CultureInfo.GetCultureInfo("en-US"), new ApplicationConfig(), clientConfig);

                Assert.Equal(LogonState.LoggedIn, logon[service.Id].LogonState);
                Assert.True(client.IsLoggedOn());
                // The entity list comes from the service; for en-US the CustTrans entry is
                // expected to carry the English label.
                Assert.Equal("Customer transactions", client.EntityList(Connection).Single(t => t.Attributes["Name"] == "CustTrans").Attributes["Label"]);
                // One call checks both label sources for German: @LBL199 must come from the file
                // written above and @SYS11307 from the AX service.
                Dictionary<string, string> labels = client.GetLabelsByLanguage(Connection, new List<string> { "@LBL199", "@SYS11307" }, "de");
                Assert.Equal("Erstellen", labels["@LBL199"]);
                Assert.Equal("Debitoren", labels["@SYS11307"]);

                // false returns stored values rather than enum labels, as the enum test below
                // shows. Account C-100 has three vouchers, expected in ascending order.
                IQueryResult result = client.RunQuery(CustomerTransactions("C-100"), false);
                var vouchers = new List<object>();
                result.InitReader();
                while (result.Read()) vouchers.Add(result.GetValue("0"));
                Assert.Equal(new object[] { "INV-1001", "INV-1002", "PAY-1001" }, vouchers.ToArray());

                // One CustGroup row is uploaded; the single TransactionLog must report no errors
                // and one inserted record.
                List<TransactionLog> logs = client.UploadData(new List<IQueryResult> { CustomerGroup("CLT", "Client test group") });
                Assert.Empty(logs.Single().ErrorMessages);
                Assert.Equal(1, logs.Single().InsertedRecords);

                client.Logoff();
                Assert.False(client.IsLoggedOn());
                // After logoff the in-memory cache for the connection holds no entity list, so the
                // later assertion proves a reload from the saved file.
                Assert.Null(ClientCache.Instance(Connection).EntityList);

                // The next logon loads the cache the logoff saved for the service.
                client.Logon(CultureInfo.GetCultureInfo("en-US"), new ApplicationConfig(), clientConfig);
                Assert.Contains(ClientCache.Instance(Connection).EntityList, t => t.Attributes["Name"] == "CustTrans");
                Assert.Equal("Debitoren", ClientCache.Instance(Connection).LanguageCodeToLabels["de"]["@SYS11307"]);
            }
            finally
            {
                client.Logoff();
                // Removes the cache file the logoff saved for this service, so no cache is left
                // for a later test to load.
                AtlasFile.Delete(string.Format(@"Cache\{0}.cache", service.Id));
                File.Delete(labelFile);
            }
        }

        /// <summary>
        /// Under Mono a thread keeps the TransactionScope of the last channel it opened as
        /// Transaction.Current, completed once that channel closes (the client service's WCF threads
        /// open and close server proxies), and SQLite's Open reads Transaction.Current: a query's
        /// in-memory tables still open on such a thread.
        /// </summary>
        [Fact]
        public void AQueryRunsOnAThreadWhoseLastChannelHasClosed()
        {
            AtlasClientService client = _host.Client;
            Service service = Service();
            try
            {
                client.Logon(CultureInfo.GetCultureInfo("en-US"), new ApplicationConfig(), Config(service, "axpass"));
                // WCF's ChannelFactory.Open makes no network connection, so an address nothing
                // listens on is enough to reproduce, on this thread, the channel open and close
                // the summary describes.
                var factory = new ChannelFactory<IAtlasClientService>(Atlas6Service.Binding(), new EndpointAddress("net.tcp://localhost:1/"));
                factory.Open();
                factory.Close();

                // The query must still open its in-memory tables and return the first C-100
                // voucher after that close.
                IQueryResult result = client.RunQuery(CustomerTransactions("C-100"), false);
                result.InitReader();
                Assert.True(result.Read());
                Assert.Equal("INV-1001", result.GetValue("0"));
            }
            finally
            {
                client.Logoff();
                AtlasFile.Delete(string.Format(@"Cache\{0}.cache", service.Id));
            }
        }

        [Fact]
        public void ARefusedServiceIsReportedAndCanBeLoggedOnAlone()
        {
            AtlasClientService client = _host.Client;
            Service service = Service();
            try
            {
                // The refused service still gets an entry, marked LoggedOut with a non-empty
                // ErrorMsg.
                LogonResult refused = client.Logon(CultureInfo.GetCultureInfo("en-US"), new ApplicationConfig(), Config(service, "wrong"))[service.Id];

                Assert.Equal(LogonState.LoggedOut, refused.LogonState);
                Assert.False(string.IsNullOrEmpty(refused.ErrorMsg));
                // LogonService logs on just this one service with the right password, taking its
                // ServiceLogonDetails from a fresh configuration.
                Assert.Equal(LogonState.LoggedIn, client.LogonService(service, Config(service, "axpass").ServiceLogonDetails).LogonState);
                // Reading the Blocked field's type confirms the entity metadata was loaded by the
                // single-service logon.
                Assert.Equal("Enum", client.EntityByName(Connection, "CustTable").Fields["Blocked"].Attributes["Type"]);
            }
            finally
            {
                client.Logoff();
                AtlasFile.Delete(string.Format(@"Cache\{0}.cache", service.Id));
            }
        }

        [Fact]
        public void ABalanceFormulaIsSummedOverTheUnionResult()
        {
            AtlasClientService client = _host.Client;
            Service service = Service();
            try
            {
                client.Logon(CultureInfo.GetCultureInfo("en-US"), new ApplicationConfig(), Config(service, "axpass"));
                // A Balance query has no range here, so it covers every CustTrans row.
                var query = new ServerQuery { QueryType = QueryType.Balance, DataConnection = new DataConnection { Name = Connection } };
                var trans = DataSource.Create(DataSourceType.Table, "CustTrans");
                query.AddDataSource(trans);
                var account = Queries.Output(trans, "AccountNum", "String");
                var amount = Queries.Output(trans, "AmountMST", "Real", aggregation: Aggregation.Sum);
                var master = new MasterQuery(query);
                master.Columns.Add(Column.CreateFieldColumn(query, account));
                master.Columns.Add(Column.CreateFieldColumn(query, amount));
                // The union wraps the one master and copies its columns, so [C1] in the formula is
                // the summed AmountMST column, the second of the two.
                var union = new UnionQuery();
                union.AddMasterQuery(master);
                union.Columns.AddRange(master.Columns);

                // The three amounts sum to 3150.75, and the formula doubles that to 6301.5; the
                // comparison uses 6 decimal places of precision.
                Assert.Equal(2 * (1750.50 + 420.00 + 980.25), client.BalanceUnion(union, "[C1] * 2"), 6);
            }
            finally
            {
                client.Logoff();
                AtlasFile.Delete(string.Format(@"Cache\{0}.cache", service.Id));
            }
        }

        [Fact]
        public void EnumValuesAreResolvedToTheirLabelsWhenAsked()
        {
            AtlasClientService client = _host.Client;
            Service service = Service();
            try
            {
                client.Logon(CultureInfo.GetCultureInfo("en-US"), new ApplicationConfig(), Config(service, "axpass"));
                var query = new ServerQuery { QueryType = QueryType.Report, DataConnection = new DataConnection { Name = Connection } };
                var custTable = DataSource.Create(DataSourceType.Table, "CustTable");
                query.AddDataSource(custTable);
                var range = new FieldString(custTable, "AccountNum", "C-300");
                custTable.RangeFields.Add(range.Key, range);
                var master = new MasterQuery(query);
                // Blocked is output as an Enum, the only column, for customer C-300 alone.
                master.Columns.Add(Column.CreateFieldColumn(query, Queries.Output(custTable, "Blocked", "Enum")));

                // false yields the stored value 1 and true its label "Invoice"; the same master
                // query is run both ways.
                IQueryResult raw = client.RunQuery(master, false);
                IQueryResult resolved = client.RunQuery(master, true);

                raw.InitReader();
                resolved.InitReader();
                Assert.True(raw.Read() && resolved.Read());
                Assert.Equal(1, Convert.ToInt32(raw.GetValue("0")));
                Assert.Equal("Invoice", resolved.GetValue("0"));
            }
            finally
            {
                client.Logoff();
                AtlasFile.Delete(string.Format(@"Cache\{0}.cache", service.Id));
            }
        }

        [Fact]
        public void AnUploadedCustomersGroupIsCheckedAgainstTheGroupTable()
        {
            AtlasClientService client = _host.Client;
            Service service = Service();
            try
            {
                client.Logon(CultureInfo.GetCultureInfo("en-US"), new ApplicationConfig(), Config(service, "axpass"));
                // A group no customer uses yet.
                Assert.Equal(1, client.UploadData(new List<IQueryResult> { CustomerGroup("VAL", "Validation group") }).Single().InsertedRecords);
                // An Insert query on CustTable with two rows. C-900 uses the group VAL uploaded
                // just above, and C-901 uses ZZZ, for which no group row has been uploaded.
                var query = new ServerQuery { QueryType = QueryType.Insert, DataConnection = new DataConnection { Name = Connection } };
                var customers = DataSource.Create(DataSourceType.Table, "CustTable");
                query.AddDataSource(customers);
                var account = Queries.Output(customers, "AccountNum", "String");
                var group = Queries.Output(customers, "CustGroup", "String");
                var data = new QueryResult(query);
                foreach (string[] row in new[] { new[] { "C-900", "VAL" }, new[] { "C-901", "ZZZ" } })
                {
                    // Next starts a new row before the Add calls fill it, keyed by each output
                    // field's Key.
                    data.Next();
                    data.Add(account.Key, row[0]);
                    data.Add(group.Key, row[1]);
                }

                // Validation checks the rows' CustGroup values against the group table. Only one
                // message is expected, for ZZZ, so VAL passes because of the earlier upload.
                TransactionLog log = client.PerformClientSideValidation(data);

                Assert.StartsWith("ZZZ does not exist in ", log.ErrorMessages.SelectMany(m => m.Value).Single());
            }
            finally
            {
                client.Logoff();
                AtlasFile.Delete(string.Format(@"Cache\{0}.cache", service.Id));
            }
        }

        /// <summary>
        /// Builds a one-row Insert result for CustGroup holding a group code and its name, the form
        /// UploadData takes.
        /// </summary>
        private static IQueryResult CustomerGroup(string group, string name)
        {
            var query = new ServerQuery { QueryType = QueryType.Insert, DataConnection = new DataConnection { Name = Connection } };
            var dataSource = DataSource.Create(DataSourceType.Table, "CustGroup");
            query.AddDataSource(dataSource);
            var groupField = Queries.Output(dataSource, "CustGroup", "String");
            // Sets the "UniqueField" attribute to "True" on the group field, leaving the name
            // field without it.
            groupField.Attributes["UniqueField"] = bool.TrueString;
            var nameField = Queries.Output(dataSource, "Name", "String");
            var result = new QueryResult(query);
            result.Next();
            result.Add(groupField.Key, group);
            result.Add(nameField.Key, name);
            return result;
        }
    }
}
