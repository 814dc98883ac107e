/*
 * Exercises DynamicLinqGenerator on queries built in code over a DataTable or a list of row
 * dictionaries. FilterResult applies the data source's range fields and the column sort.
 * RunBalance evaluates the calculated balance column. RunTable formats a calculated column for
 * each row. Result columns are keyed by "Table.<table>.<field>" names held in the constants. The
 * DataTable columns and the range-field keys must use exactly these names for the generator to
 * match them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using Xunit;

namespace Atlas40.Tests
{
    public class DynamicLinqGeneratorTests
    {
        private const string Account = "Table.CustTrans.AccountNum";
        private const string Amount = "Table.CustTrans.AmountMST";
        private const string Settled = "Table.CustTrans.SettleAmountMST";

        /// <summary>
        /// The data source is handed back through out so the test can add range fields to it after
        /// the query is built.
        /// </summary>
        private static Query BuildQuery(out DataSource custTrans)
        {
            Query query = new QueryImpl();
            custTrans = new DataSource(DataSourceType.Table, "CustTrans");
            query.AddDataSource(custTrans);

            // The calculation names fields by their bare names. Over all four rows, the amounts
            // sum to 100+250+75+10=435 and the settled amounts to 40+0+75+5=120, giving the 315
            // asserted below.
            Column balance = new Column(ColumnType.CalculatedField, "Open balance", 3) { Calculation = "AmountMST-SettleAmountMST" };
            // Each column's index matches its position in the list, 0 to 3. AccountNum carries the
            // descending sort that FilterResult applies.
            query.Columns = new List<Column>
            {
                new Column(new FieldOutputField("AccountNum", SortOrder.Descending, custTrans, "String"), 0),
                new Column(new FieldOutputField("AmountMST", Aggregation.Sum, false, "Real", "Amount", custTrans), 1),
                new Column(new FieldOutputField("SettleAmountMST", Aggregation.Sum, false, "Real", "Settled", custTrans), 2),
                balance
            };
            return query;
        }

        private static DataTable Transactions()
        {
            DataTable table = new DataTable("CustTrans");
            table.Columns.Add(Account, typeof(string));
            table.Columns.Add(Amount, typeof(double));
            table.Columns.Add(Settled, typeof(double));
            table.Rows.Add("C-100", 100.0, 40.0);
            table.Rows.Add("C-200", 250.0, 0.0);
            table.Rows.Add("D-300", 75.0, 75.0);
            table.Rows.Add("C-400", 10.0, 5.0);
            return table;
        }

        [Fact]
        public void FiltersSortsAndBalancesATable()
        {
            DataSource custTrans;
            Query query = BuildQuery(out custTrans);
            QueryResult data = new QueryResultImpl(query, Transactions());
            DynamicLinqGenerator generator = new DynamicLinqGenerator();

            // Accounts starting with "C" and amounts from 50 up, sorted by account, descending.
            custTrans.RangeFields.Add(Account, new FieldString("C*", custTrans, "AccountNum"));
            custTrans.RangeFields.Add(Amount, new FieldString("50..", custTrans, "AmountMST"));
            DataTable filtered = generator.FilterResult(data, query).ToDataTable();
            // Of the four rows, D-300 fails the "C*" prefix and C-400's 10 is below 50; C-100 and
            // C-200 pass, and descending account order puts C-200 first.
            Assert.Equal(new[] { "C-200", "C-100" }, filtered.Rows.Cast<DataRow>().Select(r => (string)r[Account]));

            // Balance: sum(AmountMST) - sum(SettleAmountMST) over every row.
            Assert.Equal(435.0 - 120.0, generator.RunBalance(data, query));
        }

        [Fact]
        public void ATableFormulaIsFilledWhenADateTimeFieldOfTheRowIsEmpty()
        {
            Query query = new QueryImpl();
            DataSource custTrans = new DataSource(DataSourceType.Table, "CustTrans");
            query.AddDataSource(custTrans);
            var amount = new FieldOutputField("AmountMST", Aggregation.None, false, "Real", custTrans);
            var created = new FieldOutputField("CreatedDateTime", Aggregation.None, false, "DateTime", custTrans);
            custTrans.OutputFields.Add(amount.Key, amount);
            custTrans.OutputFields.Add(created.Key, created);
            query.Columns = new List<Column> { new Column(ColumnType.CalculatedField, "Amount", 0) { Calculation = "%AmountMST" } };
            // The table definition mirrors both output fields by name and type under the table
            // name "CustTrans", and is passed to RunTable beside the data.
            var aot = new CyriRen.Atlas40.AtlasCommon.AxType.Aot();
            aot.Attributes["Name"] = "CustTrans";
            foreach (var field in new[] { amount, created })
            {
                var axField = new CyriRen.Atlas40.AtlasCommon.AxType.AxField();
                axField.Attributes["Name"] = field.Name;
                axField.Attributes["Type"] = field.Type;
                aot.Fields.Add(field.Name, axField);
            }
            // AX's empty date (1900-01-01) is read as no value.
            var row = new Dictionary<string, object> { { amount.Key, 120.5 }, { created.Key, new DateTime(1900, 1, 1) } };
            QueryResult data = new QueryResultImpl(query, new[] { row });

            // The expected text uses the current culture's N2 format, so 120.5 becomes "120.50"
            // under en-US; a single row gives a single string.
            Assert.Equal(new[] { string.Format("{0:N2}", 120.5) }, new DynamicLinqGenerator().RunTable(data, query, new List<CyriRen.Atlas40.AtlasCommon.AxType.Aot> { aot }));
        }
    }
}
