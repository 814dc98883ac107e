/*
 * Runs a report whose account filter reaches a value through two chained document parameters. It
 * refreshes through the ribbon, renames the middle parameter and refreshes again, checking the
 * rows the host writes each time.
 */
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using Xunit;

namespace ControlsMVM.Tests
{
    /// <summary>
    /// Document parameters: a report filter that refers to a parameter takes its value when the
    /// document refreshes (following parameters that refer to other parameters), and renaming the
    /// parameter rewrites the reports that refer to it.
    /// </summary>
    public class ParameterTests : IClassFixture<AxClientFixture>
    {
        private readonly AxClientFixture _ax;

        public ParameterTests(AxClientFixture ax)
        {
            _ax = ax;
        }

        /// <summary>
        /// Expects exactly one server query in the primary master and one range field on it; Single
        /// throws otherwise.
        /// </summary>
        private static FieldString AccountFilter(ClientQuery query)
        {
            return query.UnionQuery.PrimaryMasterQuery.ServerQueries.Single().GetRangeFields().Single();
        }

        [Fact]
        public void AReportFilteredByAParameterFollowsItsValueAndItsRename()
        {
            var host = new ControllerHost(_ax.Logon(RefreshTests.Standard()));
            host.Controller.Initialize().Wait();
            host.Documents.SaveParameter(new DocumentParameter { Name = "Customer", Value = "C-200" });
            // The filter refers to Account, which refers to Customer, so the first refresh filters
            // on C-200.
            host.Documents.SaveParameter(new DocumentParameter { Name = "Account", Value = "=Customer" });
            var statement = RefreshTests.Vouchers("Statement", string.Empty);
            AccountFilter(statement).SetRefersTo("=Account");
            host.Documents.SaveQuery("Statement", statement);

            host.Click(r => r.RefreshAll);
            Assert.Equal(new[] { "INV-1003" }, host.Document.Reports["Statement"]);

            // After the rename the filter must follow "=Client"; changing Customer to C-300 shows
            // the chain is still read through the new name.
            host.Controller.RenameParameter(host.Documents.GetParameter("Account"), "Client");
            host.Documents.GetParameter("Customer").Value = "C-300";
            host.Click(r => r.RefreshAll);

            Assert.Null(host.Documents.GetParameter("Account"));
            Assert.Equal("=Client", AccountFilter(host.Documents.GetQuery("Statement")).GetRefersTo());
            Assert.Equal(new[] { "INV-1004" }, host.Document.Reports["Statement"]);
            // Errors gathers every error InsertReport received across both refreshes.
            Assert.Empty(host.Document.Errors);
        }
    }
}
