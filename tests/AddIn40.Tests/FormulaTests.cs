/*
 * Runs the Atlas40 formula round trip against the Server fixture. A balance query is built from
 * arguments and a sheet cell, and a table query is built by hand. Both are turned into formula
 * text, the client service evaluates their queries, and the formula text is parsed back into a
 * query type and an argument list. The other tests feed FormulaSplit and QueryTypeFromFormula
 * hand-written formulas: one with unbalanced brackets, one naming no Atlas function, and one whose
 * last argument begins with the letters that end the function name.
 */
using System.Collections.Generic;
using System.Linq;
using AtlasFormulas;
using CyriRen.Atlas40.AIExcel;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace AddIn40.Tests
{
    /// <summary>
    /// Balance and Table formulas as 001's FormulaBuilder builds them for the Excel add-in to insert
    /// (ThisAddIn.InsertBalanceFormula / InsertTableFormula write them into the active cell), their
    /// values from the client service, and the add-in reading a formula back into its query type
    /// and arguments (014's ExcelFormulaQueryBuilder) when the cell is designed again.
    /// </summary>
    public class FormulaTests : IClassFixture<Server>
    {
        private readonly Server _server;

        public FormulaTests(Server server)
        {
            _server = server;
        }

        [Fact]
        public void InsertedBalanceAndTableFormulasAreCalculatedAndReadBack()
        {
            var excel = new ApplicationClass();
            excel.Workbooks.Add();
            // The balance query's filter criterion "=B1" refers to this cell.
            excel.get_Range("B1").Value2 = "1001";
            Query balance = QueryBuilder.BalanceQuery("AX", "dat", "T.CustTrans", "sum|AmountMST|0", string.Empty,
                Enumerable.Repeat(string.Empty, 5).ToList(), "AccountNum", new List<string> { "=B1" }, null, excel);
            Query table = Table("ARP-0001");

            string balanceFormula = FormulaBuilder.BuildBalanceFormula(balance, false);
            string tableFormula = FormulaBuilder.BuildTableFormula(table, false);
            QueryResult result = _server.Client.QueryGet(table);
            // The reader is initialised and moved to the first row before GetValue reads from it.
            result.InitReader();
            result.Read();

            // The in-memory sheet has no calculation engine: the values are what the formulas' queries return.
            Assert.Equal(845.25, _server.Client.Balance(balance), 2);
            Assert.Equal("ARP-0001", result.GetValue("Table.CustTrans.Voucher"));
            Assert.Equal(QueryType.Balance, ExcelFormulaQueryBuilder.QueryTypeFromFormula(balanceFormula));
            Assert.Equal(QueryType.Table, ExcelFormulaQueryBuilder.QueryTypeFromFormula(tableFormula));
            string[] arguments = ExcelFormulaQueryBuilder.FormulaSplit(balanceFormula, QueryType.Balance);
            // The first four arguments come back as given, except that the aggregation "sum" reads
            // back as "Sum".
            Assert.Equal(new[] { "AX", "dat", "T.CustTrans", "Sum|AmountMST|0" }, arguments.Take(4).ToArray());
            // The last two are the filter field and its criterion, kept as the reference "=B1",
            // not the cell's value.
            Assert.Equal(new[] { "AccountNum", "=B1" }, arguments.Skip(arguments.Length - 2).ToArray());
        }

        [Fact]
        public void AFormulaWithUnmatchedBracketsOrNoAtlasFunctionIsNotTakenForAQuery()
        {
            // Two brackets open and only one closes, so FormulaSplit throws instead of returning
            // arguments.
            var error = Assert.Throws<System.Exception>(() => ExcelFormulaQueryBuilder.FormulaSplit("=AtlasBalance(\"AX\",ROUND(B1,2)", QueryType.Balance));

            Assert.Equal("Invalid Atlas formula. Make sure formula brackets are correctly matched", error.Message);
            Assert.Equal(QueryType.Invalid, ExcelFormulaQueryBuilder.QueryTypeFromFormula("=AtlasNothing(1)"));
        }

        [Fact]
        public void AnArgumentHoldingTheSuffixLettersIsReadBackAsEntered()
        {
            string[] arguments = ExcelFormulaQueryBuilder.FormulaSplit(
                "=AtlasBalanceIM(\"AX\",\"dat\",\"T.CustTrans\",\"Sum|AmountMST|0\",\"CustGroup\",\"IMPORT\")", QueryType.Balance);

            // The function name ends in "IM" and the last argument starts with those letters; the
            // argument must still come back whole.
            Assert.Equal(new[] { "AX", "dat", "T.CustTrans", "Sum|AmountMST|0", "CustGroup", "IMPORT" }, arguments);
        }

        /// <summary>
        /// A Table query on CustTrans in company dat with one Voucher column (calculation
        /// "%Voucher") and a string range on Voucher holding the given voucher.
        /// </summary>
        private static Query Table(string voucher)
        {
            var query = new QueryImpl { QueryType = QueryType.Table, DataConnection = new DataConnection { Name = "AX" } };
            query.DataAreaId = "dat";
            var trans = new DataSource(DataSourceType.Table, "CustTrans");
            query.AddDataSource(trans);
            var field = new FieldOutputField("Voucher", Aggregation.None, false, "String", "Voucher", trans);
            trans.OutputFields.Add(field.Key, field);
            var column = new Column(field, 0) { Calculation = "%Voucher" };
            query.Columns.Add(column);
            var range = new FieldString(voucher, trans, "Voucher");
            trans.RangeFields.Add(range.Key, range);
            return query;
        }
    }
}
