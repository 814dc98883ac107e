/*
 * Tests the drill-down and lookup logic beneath the WPF pane. It covers which drill-down a cell's
 * context resolves, how a new one is saved, how the lookup pane marks and writes values, and how a
 * rename reaches a lookup's return location. The lookup tests run real queries at the AX service
 * through a controller from CustomerUploads. Each test instance opens that controller's net.tcp
 * host in the constructor and closes it in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.DrillDown.AddDrillDown;
using CyriRen.Atlas6.Controls.MVM.DrillDown.ContextPane;
using Moq;
using TestSupport;
using Xunit;

namespace ControlsMVM.Tests
{
    /// <summary>
    /// The drill-down pane for the selected cell of a result (ContextPaneViewModel.Update, a WPF view
    /// model, and its drill-down pages need WPF too): the host reports what the cell belongs to, the
    /// pane's context picks the drill-down to show, and for a lookup result the lookup pane runs the
    /// lookup query and writes the row the user picks into the cell.
    /// </summary>
    public class DrillDownTests : IClassFixture<AxClientFixture>, IDisposable
    {
        private readonly CustomerUploads _uploads;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own host and port.
        /// </summary>
        public DrillDownTests(AxClientFixture ax)
        {
            _uploads = new CustomerUploads(ax);
        }

        public void Dispose()
        {
            _uploads.Dispose();
        }

        [Fact]
        public void ACellOfAColumnWithADrillDownOpensTheColumnsDrillDownAndANewOneIsSavedWithTheQuery()
        {
            // A report list holds two plain columns; each cell's context is built from the report
            // and one of them.
            var report = ClientQuery.CreateReport(ReportType.ReportList);
            var amount = ReportColumn.CreateReportColumn(Column.CreateFormatColumn(""));
            var voucher = ReportColumn.CreateReportColumn(Column.CreateFormatColumn(""));
            Project byQuery = ProjectSelectorViewModel.CreateProject("Customer");
            Project byAmount = ProjectSelectorViewModel.CreateProject("Amount analysis");
            // Only the amount column carries its own drill-down; the voucher column has none, so
            // its cell falls back to the report's query-level one.
            report.ContextQueries.Add(new Dataview(byQuery));
            amount.ContextQueries.Add(new Dataview(byAmount));

            ContextInfo amountCell = ContextInfo.Build(new DrillDownContext { Query = report, Column = amount });
            ContextInfo voucherCell = ContextInfo.Build(new DrillDownContext { Query = report, Column = voucher });

            Assert.Equal(ContextLevel.Column, amountCell.Level);
            Assert.Same(byAmount, amountCell.GetDrillDown());
            Assert.Equal(ContextLevel.Query, voucherCell.Level);
            Assert.Same(byQuery, voucherCell.GetDrillDown());

            // Adding a drill-down: a side bar project with one side page, saved with the query.
            Project sideBar = ProjectSelectorViewModel.CreateDefaultProject();
            // The voucher cell's context is at query level, so the new project replaces the
            // report's single context query rather than attaching to the column, and saving hands
            // the report to the controller's SaveDrillDown.
            voucherCell.UpdateDrillDown(sideBar);
            var atlas = new Mock<IAtlasController>();
            voucherCell.SaveContextDrillDown(atlas.Object);

            Assert.Equal(PageOrientation.Side, sideBar.Pages.Single().Orientation);
            Assert.Same(sideBar, report.ContextQueries.Single().Project);
            atlas.Verify(a => a.SaveDrillDown(report));
        }

        [Fact]
        public void TheLookupPaneOfACellMarksTheCellsValueAndWritesThePickedRowBack()
        {
            AtlasController atlas = _uploads.Controller(new Dictionary<string, object[]>());
            var server = new ServerQuery { QueryType = QueryType.Report, DataConnection = new DataConnection { Name = AxClientFixture.Connection } };
            var groups = DataSource.Create(DataSourceType.Table, "CustGroup");
            server.AddDataSource(groups);
            var master = new MasterQuery(false);
            master.AddServerQuery(server);
            var union = new UnionQuery();
            union.AddMasterQuery(master);
            foreach (var field in new[] { Queries.Output(groups, "CustGroup", "String", SortOrder.Ascending), Queries.Output(groups, "Name", "String") })
            {
                // Each field gets the next column index, 0 then 1, and the same column object
                // joins both the master and the union, so the lookup reads what the server
                // returns.
                var column = Column.CreateFieldColumn(server, field, master.Columns.Count);
                master.Columns.Add(column);
                union.Columns.Add(column);
            }
            ClientQuery lookup = ClientQuery.CreateLookup();
            lookup.ContentControlTitle = "Customer groups";
            lookup.UnionQuery = union;
            // GetActiveSelection returns this object, and the verify below checks that
            // InsertLookupValue receives that same object.
            object cell = new object();
            Mock.Get(atlas.Core).Setup(c => c.GetActiveSelection()).Returns(cell);

            // The last argument supplies the cell's current value, "RET", which the pane marks
            // among the results.
            var pane = new LookupContextItemViewModel(lookup, atlas, () => "RET");
            pane.Run(atlas);

            Assert.Equal("", pane.ErrorMessage);
            DataRowView[] rows = pane.DataView.Cast<DataRowView>().ToArray();
            // The first item of each row is the mark: the RET row matches the cell's value and is
            // True, and rows follow the ascending CustGroup sort.
            Assert.Equal(new[] { "True RET Retail", "False WHS Wholesale" }, rows.Select(r => string.Join(" ", r.Row.ItemArray)));

            // Toggling the WHS row writes its CustGroup value to the cell and moves the mark to
            // it, leaving RET unmarked.
            pane.ToggleSelectedRowsCommand.Execute(rows[1]);

            Mock.Get(atlas.AtlasAddIn).Verify(a => a.InsertLookupValue(lookup, cell, "WHS"));
            Assert.Equal(new object[] { false, true }, rows.Select(r => r.Row[0]));
        }

        [Fact]
        public void AnAsteriskInsertedFromTheLookupPaneOfALookupWithANumberColumnIsWrittenToTheCell()
        {
            AtlasController atlas = _uploads.Controller(new Dictionary<string, object[]>());
            var server = new ServerQuery { QueryType = QueryType.Report, DataConnection = new DataConnection { Name = AxClientFixture.Connection } };
            var customers = DataSource.Create(DataSourceType.Table, "CustTable");
            server.AddDataSource(customers);
            var master = new MasterQuery(false);
            master.AddServerQuery(server);
            var union = new UnionQuery();
            union.AddMasterQuery(master);
            foreach (var field in new[] { Queries.Output(customers, "AccountNum", "String", SortOrder.Ascending), Queries.Output(customers, "CreditMax", "Real") })
            {
                var column = Column.CreateFieldColumn(server, field, master.Columns.Count);
                master.Columns.Add(column);
                union.Columns.Add(column);
            }
            ClientQuery lookup = ClientQuery.CreateLookup();
            lookup.ContentControlTitle = "Customers";
            lookup.UnionQuery = union;
            object cell = new object();
            Mock.Get(atlas.Core).Setup(c => c.GetActiveSelection()).Returns(cell);

            // CreditMax makes the lookup's second column numeric; the asterisk is still written as
            // the text "*".
            var pane = new LookupContextItemViewModel(lookup, atlas, () => "");
            pane.Run(atlas);
            Assert.Equal("", pane.ErrorMessage);

            pane.InsertAsteriskCommand.Execute(null);

            Mock.Get(atlas.AtlasAddIn).Verify(a => a.InsertLookupValue(lookup, cell, "*"));
        }

        [Fact]
        public void ALookupThatWritesToARenamedContentIsSavedWithTheNewName()
        {
            ClientQuery lookup = ClientQuery.CreateLookup();
            lookup.ContentControlTitle = "Customer groups";
            var group = ReportColumn.CreateReportColumn(Column.CreateFormatColumn(""));
            group.LookupReturnLocation = "=Orders.CustGroup";
            lookup.Lookup.Columns.Add(group);
            var saved = new List<string>();

            // The rename turns "=Orders.CustGroup" into "=Sales.CustGroup"; the callback gets each
            // rewritten query with its title, and saved holding one entry shows it ran once for
            // the one lookup.
            ReferenceOperations.UpdateReferencesInQueries("Orders", "Sales", new[] { lookup },
                (name, query) => saved.Add(name + " " + query.Lookup.Columns[0].LookupReturnLocation), null, null);

            Assert.Equal(new[] { "Customer groups =Sales.CustGroup" }, saved);
        }
    }
}
