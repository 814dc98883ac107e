using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.ServiceModel;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonServer;
using CyriRen.Atlas6.ServerServiceLibrary.OData;
using Constants = CyriRen.Atlas6.Common.PCL.Constants;
using Xunit;
using static TestSupport.Queries;

namespace OData.Tests
{
    public class ODataServiceTests
    {
        /// <summary>
        /// Creates an output field of the given type and sort order, adds it to the data source's
        /// output fields under its own key, and returns it so results can be read by that key. With
        /// unique set, the field's UniqueField attribute is bool.TrueString, which marks it as part
        /// of the record's key for updates.
        /// </summary>
        private static FieldOutputField Output(DataSource dataSource, string name, string type, SortOrder sortOrder = SortOrder.None, bool unique = false)
        {
            var field = FieldOutputField.Create(name, sortOrder, dataSource, type);
            if (unique)
            {
                field.Attributes["UniqueField"] = bool.TrueString;
            }
            dataSource.OutputFields.Add(field.Key, field);
            return field;
        }

        [Fact]
        public void LogonSignsInThenLogoffEndsTheSessionAndTellsTheManagementService()
        {
            using (var host = new ODataServiceHost())
            {
                var client = host.Client();
                var credential = ODataServiceHost.Credential();

                Session session = client.Logon(credential);
                // The data platform comes from the shipped config, because this host is built
                // without an override.
                Assert.Equal(DataPlatform.Ax7, host.Service.GetDataPlatform());
                Assert.Equal(ODataServiceHost.Token, ((ODataSession)host.Service.GetServerSession(session.Id)).AuthorizationToken);

                client.Logoff(session.Id, true);

                // After logoff the session id is unknown, so any call with it faults with the
                // invalid-session message.
                var fault = Assert.Throws<FaultException<ExceptionDetail>>(() => client.EntityList(session.Id, false));
                Assert.Equal(ServerServiceBase.INVALID_SESSION_MSG, fault.Message);
                // Removed must hold this client session id and nothing else, so the management
                // service is told of the logoff once.
                Assert.Equal(new[] { credential.ClientSessionId }, host.Management.Removed);
                client.Close();
            }
        }

        [Fact]
        public void RefusedSignInEndsTheSessionTheLicenceCheckOpened()
        {
            using (var host = new ODataServiceHost())
            {
                var client = host.Client();
                var credential = ODataServiceHost.Credential();
                credential.Password = "not-her-password";

                var fault = Assert.Throws<FaultException<ExceptionDetail>>(() => client.Logon(credential));

                Assert.Contains("AADSTS50126", fault.Message);
                // The licence check opened a management session before sign-in failed, and that
                // session is removed as well.
                Assert.Equal(new[] { credential.ClientSessionId }, host.Management.Removed);
                // A refused sign-in leaves no valid user behind on the service.
                Assert.Empty(host.Service.GetValidUsers());
                client.Close();
            }
        }

        [Fact]
        public void MetadataIsTheEntitySetsAndFieldsOfTheServiceMetadata()
        {
            using (var host = new ODataServiceHost())
            {
                var client = host.Client();
                Session session = client.Logon(ODataServiceHost.Credential());

                var entities = client.EntityList(session.Id, true);

                // Ordinal sorting puts names starting with a capital letter first, because code
                // 'D' (68) and 'L' (76) sort before code 'a' (97).
                Assert.Equal(new[] { "DimensionCombinations", "DimensionSet", "Labels", "accounts", "contacts" }, entities.Select(e => e.GetName()).OrderBy(n => n, StringComparer.Ordinal));
                var accounts = client.Entity(session.Id, "accounts", false);
                Assert.Equal("account", accounts.Attributes["SingularEntityName"]);
                // The unique fields come back in key order, company first and account number
                // second.
                Assert.Equal(new[] { "dataAreaId", "accountnumber" }, accounts.GetUniqueFields().Select(f => f.GetName()));
                Assert.Equal("String", accounts.Fields["name"].GetFieldType());
                // The label is the label token that the metadata carries, not a resolved text.
                Assert.Equal("@ATL1003", accounts.Fields["name"].GetLabel());
                Assert.Equal("Real", accounts.Fields["creditlimit"].GetFieldType());
                Assert.Equal("Enum", accounts.Fields["category"].GetFieldType());
                Assert.Equal("Microsoft.Dynamics.DataEntities.AccountCategory", accounts.Fields["category"].Attributes["EnumType"]);
                Assert.Equal("Date", accounts.Fields["establisheddate"].GetFieldType());
                Assert.Equal("DateTime", accounts.Fields["createdon"].GetFieldType());
                Assert.Equal("False", accounts.Fields["createdon"].Attributes["AllowEditOnCreate"]);
                // Single also checks that accounts has exactly one relation.
                var contacts = accounts.Relations.Single();
                Assert.Equal(new[] { "contacts", "True", "contacts" }, new[] { contacts.Attributes["Name"], contacts.Attributes["IsCollection"], contacts.Attributes["Table"] });
                client.Close();
            }
        }

        [Fact]
        public void QueryFiltersAndSortsAccountsReadOverSeveralPages()
        {
            using (var host = new ODataServiceHost())
            {
                var client = host.Client();
                Session session = client.Logon(ODataServiceHost.Credential());

                var query = new ServerQuery { QueryType = QueryType.Report };
                var accounts = DataSource.Create(DataSourceType.Table, "accounts");
                query.AddDataSource(accounts);
                var company = Output(accounts, "dataAreaId", Constants.SupportedTypes.STRING);
                var name = Output(accounts, "name", Constants.SupportedTypes.STRING, SortOrder.Descending);
                var credit = Output(accounts, "creditlimit", Constants.SupportedTypes.REAL);
                // A range value of ">10000" keeps only accounts whose credit limit is above 10000.
                var filter = new FieldString(accounts, "creditlimit", ">10000");
                accounts.RangeFields.Add(filter.Key, filter);

                // Four accounts match, over two pages of the stand-in's three records.
                List<object[]> rows = Rows(client.RunQuery(session.Id, query), company, name, credit);

                // Rows was given company, name and credit in that order, so r[1] is the name, and
                // the names come back in descending order.
                Assert.Equal(new[] { "Northwind Traders", "Fabrikam Supplies", "Contoso Retail", "Contoso GmbH" }, rows.Select(r => (string)r[1]));
                Assert.Equal(new[] { "usmf", "usmf", "usmf", "demf" }, rows.Select(r => (string)r[0]));
                // Each of 75000, 12500.5, 50000 and 30000 is above the 10000 filter, and they are
                // listed in name order, not in credit order.
                Assert.Equal(new[] { 75000m, 12500.5m, 50000m, 30000m }, rows.Select(r => Convert.ToDecimal(r[2])));
                client.Close();
            }
        }

        [Fact]
        public void ALikeFilterWithATrailingWildcardOutsideAxMatchesTheStartOfTheText()
        {
            // The "OData" data platform replaces the shipped Ax7 setting in the service's exe
            // config.
            using (var host = new ODataServiceHost("OData"))
            {
                var client = host.Client();
                Session session = client.Logon(ODataServiceHost.Credential());

                var query = new ServerQuery { QueryType = QueryType.Report };
                var accounts = DataSource.Create(DataSourceType.Table, "accounts");
                query.AddDataSource(accounts);
                var name = Output(accounts, "name", Constants.SupportedTypes.STRING, SortOrder.Ascending);
                // Outside Ax, the trailing * matches any name that begins with the text before it.
                var filter = new FieldString(accounts, "name", "Contoso*");
                accounts.RangeFields.Add(filter.Key, filter);

                List<object[]> rows = Rows(client.RunQuery(session.Id, query), name);

                // Only the two names with that prefix come back, in ascending order.
                Assert.Equal(new[] { "Contoso GmbH", "Contoso Retail" }, rows.Select(r => (string)r[0]));
                client.Close();
            }
        }

        [Fact]
        public void ASortedQueryClosesTheInMemoryDatabaseItSortsIn()
        {
            using (var host = new ODataServiceHost())
            {
                var client = host.Client();
                Session session = client.Logon(ODataServiceHost.Credential());

                var query = new ServerQuery { QueryType = QueryType.Report };
                var contacts = DataSource.Create(DataSourceType.Table, "contacts");
                query.AddDataSource(contacts);
                Output(contacts, "contactnumber", Constants.SupportedTypes.STRING, SortOrder.Ascending);
                // Tracks the SQLite connections by their sender object, so that opened counts
                // distinct connections.
                var open = new HashSet<object>();
                var opened = 0;
                SQLiteConnectionEventHandler collect = (sender, e) =>
                {
                    // HashSet.Add returns false for a connection it already holds, so reopening
                    // the same connection is not counted twice.
                    if (e.EventType == SQLiteConnectionEventType.Opened && open.Add(sender)) opened++;
                    if (e.EventType == SQLiteConnectionEventType.Closed) open.Remove(sender);
                };

                // SQLiteConnection.Changed is static and the service runs in this process, so the
                // handler sees the service's connections, and removing it in finally keeps it from
                // outliving the test.
                SQLiteConnection.Changed += collect;
                try
                {
                    client.RunQuery(session.Id, query);
                }
                finally
                {
                    SQLiteConnection.Changed -= collect;
                }

                // At least one connection opened shows the sort went through SQLite, and the empty
                // set shows every one of them was closed.
                Assert.NotEqual(0, opened);
                Assert.Empty(open);
                client.Close();
            }
        }

        [Fact]
        public void QueryWithAnExpiredTokenSignsInAgainOnce()
        {
            using (var host = new ODataServiceHost())
            {
                var client = host.Client();
                Session session = client.Logon(ODataServiceHost.Credential());
                var signedIn = (ODataSession)host.Service.GetServerSession(session.Id);
                signedIn.AuthorizationToken = "expired-token";

                var query = new ServerQuery { QueryType = QueryType.Report };
                var contacts = DataSource.Create(DataSourceType.Table, "contacts");
                query.AddDataSource(contacts);
                var number = Output(contacts, "contactnumber", Constants.SupportedTypes.STRING, SortOrder.Ascending);
                var filter = new FieldString(contacts, "lastname", "Bauer");
                contacts.RangeFields.Add(filter.Key, filter);

                List<object[]> rows = Rows(client.RunQuery(session.Id, query), number);

                // The query still returns its one matching contact after the service signs in
                // again.
                Assert.Equal(new[] { "P-001" }, rows.Select(r => (string)r[0]));
                Assert.Equal(ODataServiceHost.Token, signedIn.AuthorizationToken);
                client.Close();
            }
        }

        [Fact]
        public void UploadCreatesAndUpdatesRecordsAndLogsEach()
        {
            using (var host = new ODataServiceHost())
            {
                var client = host.Client();
                Session session = client.Logon(ODataServiceHost.Credential());

                // Three new contacts (the batch size is 2) ...
                var insert = new ServerQuery { QueryType = QueryType.Insert };
                var contacts = DataSource.Create(DataSourceType.Table, "contacts");
                insert.AddDataSource(contacts);
                var fields = new[] { "dataAreaId", "contactnumber", "firstname", "lastname", "parentaccountnumber" }
                    .Select(f => Output(contacts, f, Constants.SupportedTypes.STRING)).ToArray();
                var newContacts = new[]
                {
                    new object[] { "usmf", "P-101", "Gus", "Hale", "C-1002" },
                    new object[] { "usmf", "P-102", "Ida", "Kerr", "C-1002" },
                    new object[] { "demf", "P-103", "Jon", "Lutz", "C-1001" },
                };
                // Turns each row into a dictionary that maps fields[i].Key to r[i], matching the
                // values to their fields by position.
                var inserted = new QueryResult(insert, newContacts.Select(r => (IDictionary<string, object>)Enumerable.Range(0, fields.Length).ToDictionary(i => fields[i].Key, i => r[i])).ToList());

                // ... and a new credit limit for one account, found by its key.
                var update = new ServerQuery { QueryType = QueryType.Update };
                var accounts = DataSource.Create(DataSourceType.Table, "accounts");
                update.AddDataSource(accounts);
                // The two unique fields form the key the update uses to find the account.
                var company = Output(accounts, "dataAreaId", Constants.SupportedTypes.STRING, unique: true);
                var account = Output(accounts, "accountnumber", Constants.SupportedTypes.STRING, unique: true);
                var credit = Output(accounts, "creditlimit", Constants.SupportedTypes.REAL);
                var updated = new QueryResult(update, new List<IDictionary<string, object>>
                {
                    new Dictionary<string, object> { { company.Key, "usmf" }, { account.Key, "C-1003" }, { credit.Key, 2500.25 } },
                });

                // Each query result gets one transaction log, in the order they were passed.
                List<TransactionLog> logs = client.UploadData(session.Id, new List<IQueryResult> { inserted, updated });

                // All three inserts are counted in the first log, although a batch size of 2
                // splits them into batches of 2 and 1.
                Assert.Equal(new[] { 3, 0 }, logs.Select(l => l.InsertedRecords));
                Assert.Equal(new[] { 0, 1 }, logs.Select(l => l.UpdatedRecords));
                Assert.All(logs, l => Assert.Empty(l.ErrorMessages));
                var stored = host.Records("contacts").Where(r => ((string)r["contactnumber"]).StartsWith("P-1"))
                    .Select(r => string.Join("/", (string)r["dataAreaId"], (string)r["contactnumber"], (string)r["lastname"], (string)r["parentaccountnumber"]));
                Assert.Equal(new[] { "usmf/P-101/Hale/C-1002", "usmf/P-102/Kerr/C-1002", "demf/P-103/Lutz/C-1001" }, stored);
                var litware = host.Records("accounts").Single(r => (string)r["dataAreaId"] == "usmf" && (string)r["accountnumber"] == "C-1003");
                // The new credit limit of 2500.25 is stored on the account found by its key.
                Assert.Equal(2500.25m, (decimal)litware["creditlimit"]);
                client.Close();
            }
        }

        [Fact]
        public void UploadOfAnExistingRecordLogsTheServicesMessageAndCountsNothing()
        {
            using (var host = new ODataServiceHost())
            {
                var client = host.Client();
                Session session = client.Logon(ODataServiceHost.Credential());

                var insert = new ServerQuery { QueryType = QueryType.Insert };
                var contacts = DataSource.Create(DataSourceType.Table, "contacts");
                insert.AddDataSource(contacts);
                var company = Output(contacts, "dataAreaId", Constants.SupportedTypes.STRING);
                var number = Output(contacts, "contactnumber", Constants.SupportedTypes.STRING);
                var data = new QueryResult(insert, new List<IDictionary<string, object>>
                {
                    new Dictionary<string, object> { { company.Key, "usmf" }, { number.Key, "P-001" } },
                });

                // A single query result gives a single log, which Single checks.
                TransactionLog log = client.UploadData(session.Id, new List<IQueryResult> { data }).Single();

                // The Ax7 error body's inner error message, as the endpoint words it.
                Assert.Equal("A record with the key dataAreaId='usmf',contactnumber='P-001' already exists in 'contacts'.", log.ErrorMessages[0].Single());
                // The rejected insert counts no records, and its error is logged instead of
                // faulting the call.
                Assert.Equal(0, log.InsertedRecords);
                client.Close();
            }
        }
    }
}
