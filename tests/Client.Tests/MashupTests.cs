/*
 * Joins two in-memory query results with MashupOperation, with no data service involved. A
 * customers report and a balance query are related by account number in a MasterQuery that also
 * sorts the rows and adds a calculated column. The combined rows are read back as text and
 * compared.
 */
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.ClientServiceLibrary.Mashup;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using TestSupport;
using Xunit;

namespace Client.Tests
{
    public class MashupTests
    {
        /// <summary>
        /// Each row begins with Next, and its values are added by field key in the order of fields,
        /// so every row array must match fields position by position.
        /// </summary>
        private static IQueryResult Result(ServerQuery query, FieldOutputField[] fields, params object[][] rows)
        {
            var result = new QueryResult(query);
            foreach (object[] row in rows)
            {
                result.Next();
                for (int i = 0; i < fields.Length; i++)
                {
                    result.Add(fields[i].Key, row[i]);
                }
            }
            return result;
        }

        [Fact]
        public void TwoResultsAreJoinedSortedAndCalculated()
        {
            var customers = new ServerQuery { QueryType = QueryType.Report };
            var custTable = DataSource.Create(DataSourceType.Table, "CustTable");
            customers.AddDataSource(custTable);
            var account = Queries.Output(custTable, "AccountNum", "String");
            var name = Queries.Output(custTable, "Name", "String");

            var balances = new ServerQuery { QueryType = QueryType.Balance };
            var custTrans = DataSource.Create(DataSourceType.Table, "CustTrans");
            balances.AddDataSource(custTrans);
            var transAccount = Queries.Output(custTrans, "AccountNum", "String");
            var amount = Queries.Output(custTrans, "AmountMST", "Real", aggregation: Aggregation.Sum);

            var master = new MasterQuery();
            master.AddServerQuery(customers);
            master.AddServerQuery(balances);
            // Joins server query 0 (customers) to server query 1 (balances) as an inner join on
            // AccountNum; the key fields are added at matching positions of the two lists.
            var relation = new ServerQueryRelation { PrimaryServerQueryIndex = 0, SecondaryServerQueryIndex = 1, JoinMode = DataSourceJoinMode.Inner };
            relation.PrimaryKeyRelation.Add(account);
            relation.ForeignKeyRelation.Add(transAccount);
            master.ServerQueryRelations.Add(relation);
            var nameColumn = Column.CreateFieldColumn(customers, name);
            nameColumn.SortOrder = SortOrder.Ascending;
            master.Columns.Add(nameColumn);
            master.Columns.Add(Column.CreateFieldColumn(balances, amount));
            // Column 2 is computed from column 1, the summed amount, doubled.
            master.Columns.Add(Column.CreateFormatColumn("[C1] * 2"));

            // Account C-200 has no balance row and is left out by the inner join. The balance for
            // "c-100" still pairs with C-100, so the expected rows show account matching ignores
            // case.
            IQueryResult result = new MashupOperation().PerformMashup(master, new List<IQueryResult>
            {
                Result(customers, new[] { account, name }, new object[] { "C-300", "Kestrel Cafe" }, new object[] { "C-100", "Alder Hardware" }, new object[] { "C-200", "No sales" }),
                Result(balances, new[] { transAccount, amount }, new object[] { "c-100", 1750.5m }, new object[] { "C-300", 980.25m })
            });

            var rows = new List<string>();
            result.InitReader();
            while (result.Read())
            {
                // Invariant culture keeps the decimal point fixed whatever the machine's culture,
                // and the three column keys are joined with "|".
                rows.Add(string.Join("|", new[] { "0", "1", "2" }.Select(key => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", result.GetValue(key)))));
            }
            // Rows are sorted by name, and the third column doubles the amount: 1750.5 * 2 =
            // 3501.0 and 980.25 * 2 = 1960.50.
            Assert.Equal(new[] { "Alder Hardware|1750.5|3501.0", "Kestrel Cafe|980.25|1960.50" }, rows);
        }
    }
}
