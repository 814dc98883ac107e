/*
 * Calls the Atlas6 worksheet functions directly on an Atlas6Functions object connected to an
 * in-memory Excel, with the client service of the shared ClientServiceFixture behind them. Each
 * test writes criteria or names into cells and passes "=cell" or "=name" references as arguments,
 * which the functions read from the workbook.
 */
using System;
using Atlas6.Formulas;
using Extensibility;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace AddIns.Tests
{
    /// <summary>
    /// Ties the "Client service" collection to one ClientServiceFixture, created once and shared by
    /// every test class in it.
    /// </summary>
    [CollectionDefinition("Client service")]
    public class ClientServiceCollection : ICollectionFixture<ClientServiceFixture>
    {
    }

    /// <summary>
    /// The Excel automation add-in's worksheet functions (025) as Excel calls them once the add-in
    /// is connected: their arguments name cells of a workbook built in the in-memory Excel.
    /// </summary>
    [Collection("Client service")]
    public class FormulaTests
    {
        private readonly Application _excel = new Application();
        private readonly Atlas6Functions _functions = new Atlas6Functions();

        public FormulaTests()
        {
            Array custom = new object[0];
            // xUnit builds a new instance for each test, so every test gets its own Excel and a
            // freshly connected functions object.
            _functions.OnConnection(_excel, ext_ConnectMode.ext_cm_AfterStartup, null, ref custom);
        }

        [Fact]
        public void Atlas6GivesTheFormulaOverTheFilteredBalance()
        {
            _excel.Range["B1"].Value2 = "C-100";

            object result = _functions.Atlas6(ClientServiceFixture.Connection, "T.[CustTrans]", "", "Sum(AmountMST)", "[C0] * 2", "", "AccountNum", "=B1");

            // [C0] * 2 doubles the first column: a C-100 sum of 1750.5 gives 3501.
            Assert.Equal(3501.0, result);
        }

        [Fact]
        public void Atlas6SumsTheJoinedTableOverTheFilteredParent()
        {
            _excel.Range["B1"].Value2 = "C-300";

            // "=" joins CustTrans to CustTable as an inner join (AX join mode 0).
            object result = _functions.Atlas6(ClientServiceFixture.Connection, "T.[CustTable],T.[CustTrans]", "AccountNum=1.AccountNum", "Sum(1.AmountMST)", "[C0] * 2", "", "AccountNum", "=B1");

            // 1960.5 is [C0] * 2 over a C-300 sum of 980.25.
            Assert.Equal(1960.5, result);
        }

        [Fact]
        public void Atlas6RejectsFilterFieldsWithoutCriteria()
        {
            _excel.Range["A1"].Value2 = "AccountNum";

            // The filter field comes from A1 with no criteria argument after it; the error comes
            // back as the cell value, not as an exception.
            object result = _functions.Atlas6(ClientServiceFixture.Connection, "T.[CustTrans]", "", "Sum(AmountMST)", "[C0]", "", "=A1");

            Assert.Equal("Filter fields 'AccountNum' must have criteria", result);
        }

        [Fact]
        public void Atlas6CacheNamesTheCacheFromACellWithTheSuffix()
        {
            _excel.Range["B2"].Value2 = "Sales";
            _excel.ActiveWorkbook.Names.Add("CacheName", _excel.Range["B2"]);

            // "=CacheName" resolves through the workbook name to B2, giving "Sales", and the
            // number is appended in brackets.
            Assert.Equal("Sales(7)", _functions.Atlas6Cache("=CacheName", 7));
        }

        [Fact]
        public void Atlas6LabelTranslatesTheLabelOfTheConnection()
        {
            _excel.Range["C1"].Value2 = "de";

            Assert.Equal("Debitoren", _functions.Atlas6Label(ClientServiceFixture.Connection, "@SYS11307", "=C1"));
        }
    }
}
