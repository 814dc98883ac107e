using System.Collections.Generic;
using System.Linq;
using AtlasFormulas;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace AtlasClient40.Tests
{
    /// <summary>
    /// The Atlas 4.0 worksheet functions' query building (001): AtlasBalance arguments, read from
    /// an in-memory sheet, become a query, which runs through the client service object and is
    /// written back as a formula in the new and the old layout.
    /// </summary>
    public class FormulaTests : IClassFixture<ClientServiceTests.Server>
    {
        private readonly ClientServiceTests.Server _server;

        public FormulaTests(ClientServiceTests.Server server)
        {
            _server = server;
        }

        [Fact]
        public void BalanceArgumentsBecomeAQueryThatRunsAndIsWrittenBackAsAFormula()
        {
            var excel = new Application();
            excel.get_Range("B1").Value2 = "1001";
            var snapshots = Enumerable.Repeat(string.Empty, 5).ToList();

            Query query = QueryBuilder.BalanceQuery("AX", "dat", "T.CustTrans", "sum|AmountMST|0", string.Empty, snapshots,
                "AccountNum", new List<string> { "=B1" }, null, excel);

            Assert.Equal(QueryType.Balance, query.QueryType);
            Assert.Equal("dat", query.DataAreaId);
            Assert.Equal(Aggregation.Sum, query.PrimaryDataSource.OutputFields.Values.Single().Aggregation);
            Assert.Equal("1001", query.PrimaryDataSource.RangeFields.Values.Single().Value);
            Assert.Equal(845.25, _server.Client.Balance(query), 2);
            // Written back, the criteria cell stays a reference; the old layout names the table type in full.
            Assert.Equal("=AtlasBalance(\"AX\",\"dat\",\"T.CustTrans\",\"Sum|AmountMST|0\",\"\",\"\",\"\",\"\",\"\",\"\",\"AccountNum\",B1)",
                FormulaBuilder.BuildBalanceFormula(query, false));
            Assert.Equal("=AtlasBalance(\"AX\",\"dat\",\"Table.CustTrans\",\"Sum|AmountMST|0\",\"\",\"\",\"\",\"\",\"\",\"\",\"AccountNum\",B1)",
                FormulaBuilder.BuildBalanceFormula(query, true));
        }
    }
}
