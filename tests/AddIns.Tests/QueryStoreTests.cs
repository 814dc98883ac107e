/*
 * Checks that an AddinQueryManager built over the active workbook's custom XML parts keeps queries
 * in those parts. Each test makes managers through Store, so a second manager sees only what the
 * parts hold. One save is read back by name and in the saved list. A second save under the same
 * name still leaves one part. Setting ActiveState to false hides every stored query. xUnit makes a
 * new class instance, and so a new Application, for each test.
 */
using System.Linq;
using CyriRen.Atlas6.AddIn.Base;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace AddIns.Tests
{
    /// <summary>
    /// The add-ins' query store (039's AddinQueryManager) in the custom XML parts of a workbook built
    /// in the in-memory Excel, as each add-in hands it its active document's parts. The add-in
    /// classes themselves can't load under Mono (AddInBase.SetWindowOwner names WPF's Window).
    /// </summary>
    public class QueryStoreTests
    {
        private readonly Application _excel = new Application();

        private AddinQueryManager Store()
        {
            return new AddinQueryManager(new CustomXMLPartsSource(_excel.ActiveWorkbook.CustomXMLParts));
        }

        [Fact]
        public void AQuerySavedInTheWorkbookIsReadBackFromItsCustomXmlParts()
        {
            var query = ClientQuery.CreateReport(ReportType.ReportList);
            query.ContentControlTitle = "Sales";

            Store().SaveQuery("Sales", query);

            Assert.Equal(1, _excel.ActiveWorkbook.CustomXMLParts.Count);
            // A fresh manager over the same parts shows that the query came from the workbook, not
            // from state kept in the first manager.
            var read = Store();
            Assert.Equal("Sales", read.GetQuery("Sales").ContentControlTitle);
            Assert.Equal(new[] { "Sales" }, read.GetSavedQueries().Select(q => q.ContentControlTitle));
        }

        [Fact]
        public void SavingUnderTheSameNameReplacesTheStoredQuery()
        {
            var store = Store();
            var first = ClientQuery.CreateReport(ReportType.ReportList);
            first.ContentControlTitle = "Sales";
            store.SaveQuery("Sales", first);
            var second = ClientQuery.CreateLookup();
            second.ContentControlTitle = "Sales";

            store.SaveQuery("Sales", second);

            // Still one part after two saves: the second replaced the first. The presentation type
            // shows which of the two queries won.
            Assert.Equal(1, _excel.ActiveWorkbook.CustomXMLParts.Count);
            Assert.IsType<LookupPresentation>(store.GetQuery("Sales").Presentation);
        }

        [Fact]
        public void AnInactiveStoreReadsNoQueries()
        {
            var store = Store();
            var query = ClientQuery.CreateReport(ReportType.ReportList);
            query.ContentControlTitle = "Sales";
            store.SaveQuery("Sales", query);

            // The saved part stays in the workbook. Once ActiveState returns false, lookups answer
            // as if nothing were stored: GetQuery gives null and GetSavedQueries gives an empty
            // sequence.
            store.ActiveState = () => false;

            Assert.Null(store.GetQuery("Sales"));
            Assert.Empty(store.GetSavedQueries());
        }
    }
}
