/*
 * Runs the real controller's Refresh and Refresh All ribbon handlers against the AX test service
 * and checks what the document double recorded. Each test wraps a client signed on with a standard
 * licence in a ControllerHost and waits for the controller to initialize. It then saves reports
 * built by Vouchers into the host's DocumentQueryManager and raises a ribbon click. The first test
 * checks that a manual-refresh report waits for Refresh All. The second feeds a write back as a
 * changed value and counts the writes.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using Moq;
using TestSupport;
using Xunit;

namespace ControlsMVM.Tests
{
    /// <summary>
    /// The ribbon's Refresh and Refresh All, through the controller, its refresh logic and query
    /// runner, over the client service and the AX data service.
    /// </summary>
    public class RefreshTests : IClassFixture<AxClientFixture>
    {
        private readonly AxClientFixture _ax;

        public RefreshTests(AxClientFixture ax)
        {
            _ax = ax;
        }

        /// <summary>A list report of one customer's transaction vouchers, as the new-query wizard saves it in the document.</summary>
        public static ClientQuery Vouchers(string title, string account)
        {
            // The connection name is the one the fixture passes to its AX host, so the report runs
            // against that service.
            var server = new ServerQuery { QueryType = QueryType.Report, DataConnection = new DataConnection { Name = AxClientFixture.Connection } };
            var trans = DataSource.Create(DataSourceType.Table, "CustTrans");
            server.AddDataSource(trans);
            var voucher = Queries.Output(trans, "Voucher", "String", SortOrder.Ascending);
            var range = new FieldString(trans, "AccountNum", account);
            // The range keeps only the given account's transactions and is stored under its own
            // key.
            trans.RangeFields.Add(range.Key, range);
            var master = new MasterQuery(server);
            master.Columns.Add(Column.CreateFieldColumn(server, voucher));

            var query = ClientQuery.CreateReport(ReportType.ReportList);
            query.ContentControlTitle = title;
            query.UnionQuery = new UnionQuery();
            query.UnionQuery.AddMasterQuery(master);
            // The union repeats the master's columns, so each written row holds just the voucher.
            query.UnionQuery.Columns.AddRange(master.Columns);
            return query;
        }

        /// <summary>The licence the client app read for a standard (non-designer) user.</summary>
        public static License Standard()
        {
            return new License { LicenseCapabilities = LicenseCapabilities.Standard };
        }

        [Fact]
        public void RefreshRerunsTheDocumentsReportsButManualOnesOnlyOnRefreshAll()
        {
            var host = new ControllerHost(_ax.Logon(Standard()));
            // Wait() blocks until initialization ends, so the clicks below reach a controller the
            // licence has already enabled.
            host.Controller.Initialize().Wait();
            host.Documents.SaveQuery("Harbour", Vouchers("Harbour", "C-100"));
            var manual = Vouchers("Kestrel", "C-200");
            manual.IsManualRefresh = true;
            host.Documents.SaveQuery("Kestrel", manual);

            host.Click(r => r.Refresh);

            // Account C-100 has three vouchers, written in ascending order.
            Assert.Equal(new[] { "INV-1001", "INV-1002", "PAY-1001" }, host.Document.Reports["Harbour"]);
            // A missing key means Kestrel was never written at all, not that it was written empty.
            Assert.False(host.Document.Reports.ContainsKey("Kestrel"));

            host.Click(r => r.RefreshAll);

            Assert.Equal(new[] { "INV-1003" }, host.Document.Reports["Kestrel"]);
            Assert.Empty(host.Document.Errors);
        }

        [Fact]
        public void AValueTheRefreshWritesIntoTheDocumentDoesNotStartAnotherRefresh()
        {
            var host = new ControllerHost(_ax.Logon(Standard()));
            host.Controller.Initialize().Wait();
            var report = Vouchers("Harbour", "C-100");
            host.Documents.SaveQuery("Harbour", report);
            // Every value change maps to Harbour, so a change could start Harbour's refresh again.
            host.AddIn.Setup(a => a.GetQueriesAffectedByValueChange(It.IsAny<object>())).Returns(new List<ClientQuery> { report });
            var writes = 0;
            host.Document.Written += name =>
            {
                // The host reports the cells the report was written to as a changed value.
                if (++writes == 1)
                {
                    host.Core.Raise(c => c.ValueChanged += null, (object)name);
                }
            };

            host.Click(r => r.RefreshAll);

            // A single write means the value change raised during Refresh All started no further
            // refresh.
            Assert.Equal(1, writes);
        }
    }
}
