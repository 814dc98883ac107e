using System.Linq;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM;
using TestSupport;
using Xunit;

namespace ControlsMVM.Tests
{
    /// <summary>
    /// A document cache: the cache list's refresh fills the cache from the AX service into the
    /// client's local cache, the document's refresh runs a report that reads from it, and the
    /// cache list's usage count names that report. (The cache list pane itself holds WPF help, which Mono cannot load, so the
    /// controller calls it makes are made here.)
    /// </summary>
    public class CacheListTests : IClassFixture<AxClientFixture>
    {
        private readonly AxClientFixture _ax;

        public CacheListTests(AxClientFixture ax)
        {
            _ax = ax;
        }

        private static ClientQuery TransactionsCache()
        {
            var server = new ServerQuery { QueryType = QueryType.Report, DataConnection = new DataConnection { Name = AxClientFixture.Connection } };
            var trans = DataSource.Create(DataSourceType.Table, "CustTrans");
            server.AddDataSource(trans);
            var master = new MasterQuery(server);
            foreach (var field in new[] { "Voucher", "AccountNum", "AmountMST" })
            {
                master.Columns.Add(Column.CreateFieldColumn(server, Queries.Output(trans, field, field == "AmountMST" ? "Real" : "String")));
            }
            var cache = ClientQuery.CreateCache();
            cache.ContentControlTitle = "Trans_Cache";
            cache.UnionQuery = new UnionQuery();
            cache.UnionQuery.AddMasterQuery(master);
            cache.UnionQuery.Columns.AddRange(master.Columns);
            return cache;
        }

        private static ClientQuery LargeAmounts()
        {
            var server = new ServerQuery { QueryType = QueryType.Report, DataConnection = new DataConnection { Name = AxClientFixture.Connection } };
            var cached = DataSource.Create(DataSourceType.Cache, "Trans_Cache");
            server.AddDataSource(cached);
            var voucher = Queries.Output(cached, "Voucher", "String", SortOrder.Ascending);
            var range = new FieldString(cached, "AmountMST", ">1000");
            cached.RangeFields.Add(range.Key, range);
            var master = new MasterQuery(server);
            master.Columns.Add(Column.CreateFieldColumn(server, voucher));
            var report = ClientQuery.CreateReport(ReportType.ReportList);
            report.ContentControlTitle = "Large";
            report.UnionQuery = new UnionQuery();
            report.UnionQuery.AddMasterQuery(master);
            report.UnionQuery.Columns.AddRange(master.Columns);
            return report;
        }

        [Fact]
        public void ARefreshedCacheIsReadByAReportThatTheCacheListCounts()
        {
            var host = new ControllerHost(_ax.Logon(RefreshTests.Standard()));
            host.Controller.Initialize().Wait();
            var cache = TransactionsCache();
            host.Documents.SaveQuery("Trans_Cache", cache);
            host.Documents.SaveQuery("Large", LargeAmounts());

            // The cache list's refresh of one cache (CacheListViewModel's RefreshCacheCommand).
            Assert.False(host.Controller.RefreshQueries(new RefreshParameter(new[] { cache }, false, true)).HasErrors);
            host.Click(r => r.Refresh);

            Assert.Empty(host.Document.Errors);
            Assert.Equal(new[] { "INV-1001", "INV-1002" }, host.Document.Reports["Large"]);
            Assert.Equal(new[] { "Large" }, host.Controller.GetCacheUsage("Trans_Cache").Queries.Select(q => q.ContentControlTitle));
        }
    }
}
