using System;
using Atlas6.FormulasThreaded;
using Xunit;

namespace AddIns.Tests
{
    /// <summary>
    /// The Excel-DNA function Atlas6IM (026): its criteria name cells of the Excel the add-in is
    /// loaded in (the in-memory Excel); what it can't evaluate is raised to Excel, not returned.
    /// </summary>
    [Collection("Client service")]
    public class ThreadedFormulaTests
    {
        private static object Atlas6IM(string tables, string calculation, object filter, object par0)
        {
            return Atlas6FormulasThreaded.Atlas6IM(ClientServiceFixture.Connection, tables, "", "Sum(AmountMST)", calculation, "", filter, par0,
                null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
        }

        [Fact]
        public void Atlas6IMGivesTheFormulaOverTheFilteredBalance()
        {
            ExcelDna.Integration.Integration.ExcelApplication().Range["D4"].Value2 = "C-200";

            Assert.Equal(420.0, Atlas6IM("T.[CustTrans]", "[C0]", "AccountNum", "=D4"));
        }

        [Fact]
        public void Atlas6IMRaisesATableItCannotRead()
        {
            var error = Assert.Throws<Exception>(() => Atlas6IM("T.CustTrans", "[C0]", null, null));

            Assert.Equal("Failed to parse table formula: 'T.CustTrans'", error.Message);
        }
    }
}
