/*
 * Exercises the DB service through the client proxy of the shared DbServiceHost fixture: entity
 * and enum metadata, a filtered query joined to a child table and read row by row, and uploads
 * whose transaction logs are checked against values read straight from the database. Each test
 * instance logs on in its constructor and logs off in Dispose, so every test gets its own session
 * on the host and database that all tests of the class share. Upload data is built by Rows the way
 * the client sends it, one query over one table plus its rows, with the key fields marked unique.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Contracts.Proxy;
using Xunit;
using Entity = CyriRen.Atlas6.Common.Metadata.Entity;

namespace DB.Tests
{
    /// <summary>The jobs of the Atlas 6 DB service, each through the project's client proxy.</summary>
    public class DbServiceTests : IClassFixture<DbServiceHost>, IDisposable
    {
        private readonly DbServiceHost _host;
        private readonly AtlasServerServiceClient _client;
        private readonly Session _session;

        public DbServiceTests(DbServiceHost host)
        {
            _host = host;
            _client = host.Client();
            // The session returned here is the only credential later calls carry: its Id is passed
            // to every service method below and to Logoff in Dispose.
            _session = _client.Logon(new LogonCredential { UserName = "ann", MachineUserName = "ann", MachineUserDomainName = "corp", ClientSessionId = Guid.NewGuid(), ServiceDataPlatform = DataPlatform.MsSql });
        }

        public void Dispose()
        {
            _client.Logoff(_session.Id, true);
            // Close throws CommunicationException on a faulted channel; Abort then tears it down
            // without the graceful close, so Dispose itself does not throw.
            try { _client.Close(); } catch (CommunicationException) { _client.Abort(); }
        }

        [Fact]
        public void MetadataDescribesTablesFieldsEnumsAndRelationsFromTheModelAndProject()
        {
            // Names are sorted before comparing, so the order in which the service lists entities
            // does not matter.
            Assert.Equal(new[] { "Custgroup", "Custtable", "Custtrans", "Dimensions" },
                         _client.EntityList(_session.Id, false).Select(e => e.Attributes["Name"]).OrderBy(n => n));

            Entity custTable = _client.Entity(_session.Id, "Custtable", true);

            Assert.Equal("Customers", custTable.Attributes["Label"]);
            Assert.Equal("@AT4100", custTable.Attributes["RawLabel"]);
            // a field without its own label takes its inherited type's
            Assert.Equal("Customer account", custTable.Fields["Accountnum"].Attributes["Label"]);
            Assert.Equal("Real", custTable.Fields["Creditmax"].Attributes["Type"]);
            Assert.Equal("Enum", custTable.Fields["Blocked"].Attributes["Type"]);
            // Enums are fetched by id: the field's EnumType attribute gives a name, and
            // EnumNameToId turns that name into the id Enum takes.
            Entity blocked = _client.Enum(_session.Id, _client.EnumNameToId(_session.Id, custTable.Fields["Blocked"].Attributes["EnumType"]));
            Assert.Equal("1", blocked.Fields["Invoice"].Attributes["EnumValue"]);
            // the generated relation and the project's dynamic one
            Assert.Contains(custTable.Relations, r => r.Attributes["Name"] == "CusttransNav" && r.Attributes["Table"] == "Custtrans" && !r.DynamicRelation);
            Assert.Contains(custTable.Relations, r => r.Attributes["Name"] == "CustGroupNav" && r.Attributes["Table"] == "Custgroup" && r.DynamicRelation);
        }

        [Fact]
        public void QueryFiltersSortsAndJoinsCustomersToTheirTransactions()
        {
            var query = new ServerQuery { QueryType = QueryType.Report };
            DataSource customers = DataSource.Create(DataSourceType.DbSource, "Custtable");
            query.AddDataSource(customers);
            FieldOutputField account = Output(customers, FieldOutputField.Create("Accountnum", SortOrder.Descending, customers, "String"));
            FieldOutputField name = Output(customers, FieldOutputField.Create(customers, "Name", "Name", "String"));
            var group = new FieldString("10", customers, "Custgroup");
            customers.RangeFields.Add(group.Key, group);
            // Transactions join through the customer table's CusttransNav relation; the source is
            // linked as a child of customers and also added to the query, and the result comes
            // back as one flat customer-transaction row per voucher.
            DataSource transactions = DataSource.CreateByRelationJoin(DataSourceType.DbSource, "Custtrans", "CusttransNav", customers);
            customers.ChildDataSources.Add(transactions.Key, transactions);
            query.AddDataSource(transactions);
            FieldOutputField voucher = Output(transactions, FieldOutputField.Create(transactions, "Voucher", "Voucher", "String"));
            FieldOutputField amount = Output(transactions, FieldOutputField.Create(transactions, "Amountmst", "Amount", "Real"));

            // The range on Custgroup and the join are applied by the service; only the output
            // fields' values come back, each under its field's Key.
            IQueryResult result = _client.RunQuery(_session.Id, query);

            var rows = new List<string>();
            // InitReader is called before the Read loop, and every value is looked up by its
            // output field's Key rather than by column position.
            result.InitReader();
            while (result.Read())
            {
                // The amount is converted to decimal and formatted with {3:0}, so 1200.00 prints
                // as 1200 and 450.00 as 450.
                rows.Add(string.Format("{0} {1} {2} {3:0}", result.GetValue(account.Key), result.GetValue(name.Key), result.GetValue(voucher.Key), Convert.ToDecimal(result.GetValue(amount.Key))));
            }
            Assert.Equal(3, rows.Count);
            // Accountnum is sorted descending, so 4001 comes first; the two rows of 4000 share
            // that sort key, so their order is not fixed and they are compared after sorting.
            Assert.Equal("4001 Forest Wholesales INV-3 450", rows[0]);
            Assert.Equal(new[] { "4000 Light and Design INV-1 1200", "4000 Light and Design INV-2 800" }, rows.Skip(1).OrderBy(r => r));
        }

        [Fact]
        public void UploadInsertsAndUpdatesRows()
        {
            // The insert adds one new group 30; the update matches customers on Accountnum and
            // Dataareaid, where 4002 exists and 9999 does not.
            QueryResult insert = Rows(QueryType.Add, "Custgroup", new[] { "Custgroup", "Dataareaid", "Name" }, null,
                                      new object[] { "30", "ceu", "Export" });
            QueryResult update = Rows(QueryType.Upload, "Custtable", new[] { "Accountnum", "Dataareaid", "Name" }, new[] { "Accountnum", "Dataareaid" },
                                      new object[] { "4002", "ceu", "Sunset Retail Pty" }, new object[] { "9999", "ceu", "Nobody" });

            // One TransactionLog comes back per upload result, in the order sent: logs[0] for the
            // insert, logs[1] for the update.
            List<TransactionLog> logs = _client.UploadData(_session.Id, new List<IQueryResult> { insert, update });

            Assert.Equal(1, logs[0].InsertedRecords);
            Assert.Equal(1, logs[1].UpdatedRecords);
            // the row without a match is reported and the others are kept
            Assert.Equal("No matching record", logs[1].ErrorMessages[1].Single());
            // Scalar opens its own connection to the file, so these reads see only what the
            // service has committed.
            Assert.Equal("Export", _host.Scalar("SELECT NAME FROM CUSTGROUP WHERE CUSTGROUP = @p0", "30"));
            Assert.Equal("Sunset Retail Pty", _host.Scalar("SELECT NAME FROM CUSTTABLE WHERE ACCOUNTNUM = @p0", "4002"));
        }

        [Fact]
        public void UploadOfABadRowIsReportedAndWritesNothing()
        {
            QueryResult insert = Rows(QueryType.Add, "Custgroup", new[] { "Custgroup", "Dataareaid", "Name" }, null,
                                      new object[] { "40", "ceu", "Staff" }, new object[] { "10", "ceu", "Wholesale again" });

            List<TransactionLog> logs = _client.UploadData(_session.Id, new List<IQueryResult> { insert });

            // the second row repeats group 10's key: it is reported, and the first row is rolled back with it
            Assert.True(logs[0].ContainsError(1));
            Assert.Equal(0, logs[0].InsertedRecords);
            // SQLite returns COUNT(*) as a long, hence 0L rather than 0.
            Assert.Equal(0L, _host.Scalar("SELECT COUNT(*) FROM CUSTGROUP WHERE CUSTGROUP = @p0", "40"));
            // Group 10 keeps its name, so the duplicate row did not overwrite the existing one.
            Assert.Equal("Wholesale", _host.Scalar("SELECT NAME FROM CUSTGROUP WHERE CUSTGROUP = @p0", "10"));
        }

        [Fact]
        public void UploadMatchesRowsByAUniqueFieldThatAnotherRowHoldsAsNull()
        {
            // Scalar is used here to run updates; the value it returns is ignored. Customer 4002
            // gets the memo the upload matches on, and 4001's memo is set to NULL.
            _host.Scalar("UPDATE CUSTTABLE SET MEMO = @p0 WHERE ACCOUNTNUM = @p1", "Key account", "4002");
            _host.Scalar("UPDATE CUSTTABLE SET MEMO = NULL WHERE ACCOUNTNUM = @p0", "4001");
            // With Dataareaid and Memo as the unique fields, the single row matches ceu plus "Key
            // account", which is customer 4002, and writes its Address.
            QueryResult update = Rows(QueryType.Upload, "Custtable", new[] { "Dataareaid", "Memo", "Address" }, new[] { "Dataareaid", "Memo" },
                                      new object[] { "ceu", "Key account", "1 Harbour Road" });

            List<TransactionLog> logs = _client.UploadData(_session.Id, new List<IQueryResult> { update });

            // customer 4001's empty memo does not match, and does not stop the upload
            Assert.Equal(1, logs[0].UpdatedRecords);
            Assert.Equal("1 Harbour Road", _host.Scalar("SELECT ADDRESS FROM CUSTTABLE WHERE ACCOUNTNUM = @p0", "4002"));
        }

        /// <summary>
        /// Registers the field in the data source's OutputFields under its Key and hands it back,
        /// so callers keep it for reading or adding values by key.
        /// </summary>
        private static FieldOutputField Output(DataSource dataSource, FieldOutputField field)
        {
            dataSource.OutputFields.Add(field.Key, field);
            return field;
        }

        /// <summary>Upload data as the client sends it: a query over one table and its rows.</summary>
        private static QueryResult Rows(QueryType queryType, string table, string[] fields, string[] uniqueFields, params object[][] rows)
        {
            var query = new ServerQuery { QueryType = queryType };
            DataSource dataSource = DataSource.Create(DataSourceType.DbSource, table);
            query.AddDataSource(dataSource);
            var outputFields = fields.Select(f => Output(dataSource, FieldOutputField.Create(dataSource, f, f, "String"))).ToList();
            // uniqueFields may be null, as for plain inserts; then no field is marked.
            foreach (var field in outputFields.Where(f => uniqueFields != null && uniqueFields.Contains(f.Name)))
            {
                // Marked fields are the ones the upload matches existing rows on, as the update
                // tests show.
                field.Attributes["UniqueField"] = "true";
            }
            var data = new QueryResult(query);
            foreach (object[] row in rows)
            {
                // Next starts a new row before its values are added under each field's key; a row
                // shorter than fields throws IndexOutOfRangeException, and extra values are
                // ignored.
                data.Next();
                for (int i = 0; i < fields.Length; i++) data.Add(outputFields[i].Key, row[i]);
            }
            return data;
        }
    }
}
