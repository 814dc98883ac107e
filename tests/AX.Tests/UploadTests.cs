/*
 * Tests of the AX service's UploadData: several table uploads sent in one call are committed or
 * rolled back together, and a failure for another company leaves the session on its own company.
 * Rows builds one upload per table as a QueryResult over a ServerQuery whose columns are all
 * string output fields. Names reads a table back as sorted "key=value" strings so the tests can
 * check what was stored. Both helpers are internal static and are used by QueryTests and
 * SecurityTests as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using TestSupport;
using Xunit;

namespace AX.Tests
{
    [Collection("AX service")]
    public class UploadTests
    {
        private readonly AxServiceHost _host;

        public UploadTests(AxServiceFixture fixture)
        {
            _host = fixture.Host;
        }

        /// <summary>An upload of one table: the given columns, one row per value array.</summary>
        internal static IQueryResult Rows(QueryType queryType, string table, string[] columns, string uniqueColumn, params object[][] rows)
        {
            var query = new ServerQuery { QueryType = queryType };
            // The whole upload runs in one AX transaction.
            query.Attributes[AtlasQueryAttributeName.IgnoreForeignKeysAndConstraints] = bool.TrueString;
            var dataSource = DataSource.Create(DataSourceType.Table, table);
            query.AddDataSource(dataSource);
            // Every column is declared as a String output field, whatever its type in the table.
            var fields = columns.Select(c => Queries.Output(dataSource, c, "String")).ToArray();
            // Only the field named by uniqueColumn gets the UniqueField flag; if no column has
            // that name, none is flagged.
            foreach (var field in fields.Where(f => f.Name == uniqueColumn))
            {
                field.Attributes["UniqueField"] = bool.TrueString;
            }
            var result = new QueryResult(query);
            foreach (object[] row in rows)
            {
                // Next opens a new row before its values are added.
                result.Next();
                for (int i = 0; i < fields.Length; i++)
                {
                    // Values pair with columns by position, so each value array needs at least as
                    // many entries as there are columns, or the index throws.
                    result.Add(fields[i].Key, row[i]);
                }
            }
            return result;
        }

        internal static List<string> Names(AxServiceHost host, Guid id, string table, string keyField, string valueField)
        {
            var query = new ServerQuery { QueryType = QueryType.Report };
            var dataSource = DataSource.Create(DataSourceType.Table, table);
            query.AddDataSource(dataSource);
            var key = Queries.Output(dataSource, keyField, "String", sortOrder: SortOrder.Ascending);
            var value = Queries.Output(dataSource, valueField, "String");
            // Rows come sorted by the key field, each as key and value joined by "=", e.g.
            // "C-100=Harbour Foods".
            return Queries.Rows(host.Client.RunQuery(id, query), key, value).ConvertAll(r => r[0] + "=" + r[1]);
        }

        [Fact]
        public void InsertAndUpdateAreCommittedTogether()
        {
            Guid id = _host.Logon("admin", "", "axpass").Id;
            var upload = new List<IQueryResult>
            {
                Rows(QueryType.Insert, "CustGroup", new[] { "CustGroup", "Name" }, "CustGroup", new object[] { "VIP", "Key accounts" }),
                Rows(QueryType.Update, "CustTable", new[] { "AccountNum", "Name" }, "AccountNum", new object[] { "C-200", "Kestrel Cafe and Bar" })
            };

            List<TransactionLog> logs = _host.Client.UploadData(id, upload);

            // The indexes below take the logs to be in the order of the uploads: logs[0] for
            // CustGroup, logs[1] for CustTable.
            Assert.All(logs, log => Assert.Empty(log.ErrorMessages));
            Assert.Equal(1, logs[0].InsertedRecords);
            Assert.Equal(1, logs[1].UpdatedRecords);
            Assert.Contains("VIP=Key accounts", Names(_host, id, "CustGroup", "CustGroup", "Name"));
            Assert.Contains("C-200=Kestrel Cafe and Bar", Names(_host, id, "CustTable", "AccountNum", "Name"));
        }

        [Fact]
        public void AFailingRowRollsTheWholeUploadBack()
        {
            Guid id = _host.Logon("admin", "", "axpass").Id;
            var upload = new List<IQueryResult>
            {
                Rows(QueryType.Insert, "CustGroup", new[] { "CustGroup", "Name" }, "CustGroup", new object[] { "TMP", "Temporary" }),
                // C-100 exists: the unique index AccountIdx refuses the row.
                Rows(QueryType.Insert, "CustTable", new[] { "AccountNum", "Name", "CustGroup" }, "AccountNum", new object[] { "C-100", "Duplicate", "WHS" })
            };

            List<TransactionLog> logs = _host.Client.UploadData(id, upload);

            // The messages are grouped in lists per key; all of them are joined to search for the
            // text.
            Assert.Contains("The record already exists", string.Join(" ", logs[1].ErrorMessages.Values.SelectMany(m => m)));
            // Even the CustGroup insert, which had no error of its own, reports no inserted
            // record.
            Assert.All(logs, log => Assert.Equal(0, log.InsertedRecords));
            Assert.DoesNotContain(Names(_host, id, "CustGroup", "CustGroup", "Name"), n => n.StartsWith("TMP="));
            Assert.Contains("C-100=Harbour Foods", Names(_host, id, "CustTable", "AccountNum", "Name"));
        }

        [Fact]
        public void AFailingUploadForAnotherCompanyLeavesTheSessionOnItsOwnCompany()
        {
            Guid id = _host.Logon("admin", "", "axpass").Id;
            // The field name is misspelt, so the upload for nzl stops with an error.
            var upload = new List<IQueryResult>
            {
                Rows(QueryType.Update, "CustTable", new[] { "DataAreaId", "AccountNum", "Nmae" }, "AccountNum", new object[] { "nzl", "C-100", "Kiwi Foods" })
            };

            // The DataAreaId column carries nzl, so this upload targets that company, and the
            // failure reaches the caller as an exception rather than a log entry.
            Assert.ThrowsAny<Exception>(() => _host.Client.UploadData(id, upload));

            Assert.Contains("C-100=Harbour Foods", Names(_host, id, "CustTable", "AccountNum", "Name"));
        }
    }
}
