using CyriRen.Atlas40.Excel35Upgrade;
using Xunit;

namespace Atlas40.Tests
{
    public class Excel35UpgradeTests
    {
        [Fact]
        public void OldBalanceAndTableFormulasAreRewrittenToAtlas40()
        {
            string balance = ClassUpdate.stringUpgradeBalance(
                "=AxaptaBalance(\"V35\",AXLreference,\"LedgerBalancesTrans\",\"AmountMST,-1\",\",,0\",\"AccountNum,Dim\",A1,B1)");
            Assert.Equal(
                "AtlasBalance(\"V40\",AXLreference,\"Table.LedgerBalancesTrans\",\"Sum|CreditMST+DebitMST|1\",\"\",\"\",\"\",\"\",\"\",\"\",\"AccountNum|Dim\",A1,B1)",
                balance);

            string table = ClassUpdate.stringUpgradeTable("=AxaptaTable(\"V35\",AXLreference,\"CustTable\",\"Name\")");
            Assert.Equal("=AtlasTable(\"V40\",AXLreference,\"Table.CustTable\",\"%Name\",\"\",\"\",\"\",\"\",\"\",\"\")", table);
        }
    }
}
