/*
 * Checks ClassUpdate's string rewriting of older workbook formulas. The balance and table calls
 * become their newer forms with the version tag changed and the table name prefixed with "Table.".
 * Comma-separated arguments become pipe-separated parts, padded with empty string arguments. Cell
 * references pass through unchanged.
 */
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
            // Here "AmountMST,-1" comes out as "Sum|CreditMST+DebitMST|1", "AccountNum,Dim" as
            // "AccountNum|Dim", and the ",,0" argument becomes six empty strings.
            Assert.Equal(
                "=AtlasBalance(\"V40\",AXLreference,\"Table.LedgerBalancesTrans\",\"Sum|CreditMST+DebitMST|1\",\"\",\"\",\"\",\"\",\"\",\"\",\"AccountNum|Dim\",A1,B1)",
                balance);

            string table = ClassUpdate.stringUpgradeTable("=AxaptaTable(\"V35\",AXLreference,\"CustTable\",\"Name\")");
            Assert.Equal("=AtlasTable(\"V40\",AXLreference,\"Table.CustTable\",\"%Name\",\"\",\"\",\"\",\"\",\"\",\"\")", table);
        }

        [Fact]
        public void EachSheetQualifiedBalanceCallOfAFormulaIsRewritten()
        {
            string balance = ClassUpdate.stringUpgradeBalance(
                "=Atlas.xla!AxaptaBalance(\"V35\",AXLreference,\"CustTrans\",\"AmountMST,0\",\",,0\",\"AccountNum\",A1)" +
                "+'C:\\Atlas\\Atlas.xla'!AxaptaBalance(\"V35\",AXLreference,\"VendTrans\",\"AmountMST,1\",\",,0\",\"AccountNum\",B1)");
            // Both workbook prefixes, the bare file name and the quoted path, are dropped, and
            // each call in the sum is rewritten on its own.
            Assert.Equal(
                "=AtlasBalance(\"V40\",AXLreference,\"Table.CustTrans\",\"Sum|AmountMST|0\",\"\",\"\",\"\",\"\",\"\",\"\",\"AccountNum\",A1)" +
                "+AtlasBalance(\"V40\",AXLreference,\"Table.VendTrans\",\"Sum|AmountMST|1\",\"\",\"\",\"\",\"\",\"\",\"\",\"AccountNum\",B1)",
                balance);
        }
    }
}
