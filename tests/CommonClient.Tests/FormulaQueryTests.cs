/*
 * Parses Atlas6 worksheet formulas into queries with FormulaToQueryBuilder and turns them back
 * into text with QueryToFormulaBuilder. The builder's lookup returns a fixed Entity from Table for
 * any connection and table, so no data service is needed.
 */
using System;
using System.Globalization;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser;
using Xunit;

namespace CyriRen.Atlas6.CommonClient.Tests
{
    public class FormulaQueryTests
    {
        /// <summary>
        /// Arguments come in pairs, a name followed by a type, so an even count is needed. For
        /// example, Table("AccountNum","String","AmountMST","Real") gives two fields, AccountNum
        /// typed String and AmountMST typed Real.
        /// </summary>
        private static Entity Table(params string[] fieldTypes)
        {
            var entity = new Entity();
            for (var i = 0; i < fieldTypes.Length; i += 2)
            {
                var field = new EntityField();
                field.Attributes["Type"] = fieldTypes[i + 1];
                entity.Fields[fieldTypes[i]] = field;
            }
            return entity;
        }

        [Fact]
        public void WorksheetFormulaBecomesQueryAndBack()
        {
            const string formula = "Atlas6(\"AX\",\"T.[CustTable],T.[CustTrans]\",\"AccountNum=1.AccountNum\",\"AccountNum,Sum(1.AmountMST)\",\"[C0]+[C1]\",\"\",\"AccountNum\",\"C-001\")";
            var builder = new FormulaToQueryBuilder((connection, table) => Table("AccountNum", "String", "AmountMST", "Real"), null);

            // The Atlas6 call is wrapped in "=" and "*2". Rebuilding the query gives back the bare
            // call without the multiplier, so the builder picks out the call alone.
            var query = builder.ParseFormula("=" + formula + "*2", cell => cell.ToString(), name => null);

            Assert.Equal("[C0]+[C1]", query.Formula.Formula);
            Assert.Equal(formula, new QueryToFormulaBuilder().BuildAtlasFormulaUDF(query));
        }

        [Fact]
        public void MistakeInTheTableArgumentIsReported()
        {
            var builder = new FormulaToQueryBuilder((connection, table) => Table("AccountNum", "String"), null);

            // The table argument has no closing bracket. Parsing throws a plain Exception whose
            // message quotes the bad argument.
            var error = Assert.Throws<Exception>(() => builder.ParseFormula(
                "=Atlas6(\"AX\",\"T.[CustTable\",\"\",\"AccountNum\",\"[C0]\",\"\")", cell => cell.ToString(), name => null));

            Assert.Equal("Failed to parse table formula: 'T.[CustTable'", error.Message);
        }

        [Fact]
        public void NativeFormulaWritesTheCachedNumberWithADecimalPointUnderADecimalCommaCulture()
        {
            const string formula = "Atlas6(\"AX\",\"T.[CustTable]\",\"\",\"Sum(AmountMST)\",\"[C0]\",\"\")";
            var builder = new FormulaToQueryBuilder((connection, table) => Table("AmountMST", "Real"), null);
            var query = builder.ParseFormula("=" + formula, cell => cell.ToString(), name => null);

            // The culture is saved here and restored in finally, so the de-DE setting, which
            // writes 1234.5 as 1234,5, does not leak into other tests.
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                var native = new QueryToFormulaBuilder().BuildAtlasFormulaNative(query, 1234.5);

                // The cached value becomes the last argument. The expected "1234.5" shows it is
                // written with a decimal point even under de-DE.
                Assert.EndsWith("),1234.5)", native);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
