/*
 * Runs the generated entity classes and LLBLGen's DataAccessAdapter against a throwaway SQLite
 * file. The constructor creates the file and runs schema.sql from the test output folder, and
 * xUnit builds a new instance per test, so each test starts on empty tables in a file of its own.
 * Dispose clears the SQLite connection pools before deleting the file, so that no pooled
 * connection still holds it open. One test saves customers and fetches them back filtered and
 * sorted; the other saves a customer with its transactions through the relation and reads a
 * left-joined typed list.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using CyriRen.Atlas.DBGeneratedCode.DatabaseSpecific;
using CyriRen.Atlas.DBGeneratedCode.EntityClasses;
using CyriRen.Atlas.DBGeneratedCode.FactoryClasses;
using CyriRen.Atlas.DBGeneratedCode.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using Xunit;

namespace DBGeneratedCode.Tests
{
    /// <summary>The generated entities against a SQLite database made from 031's schema.sql.</summary>
    public class AdapterTests : IDisposable
    {
        private readonly string _dbPath;
        private readonly string _connectionString;

        public AdapterTests()
        {
            _dbPath = Path.Combine(Path.GetTempPath(), "atlasdb-" + Guid.NewGuid().ToString("N") + ".db");
            // Version=3 selects the SQLite 3 format; the file is created on the first Open.
            _connectionString = "Data Source=" + _dbPath + ";Version=3;";
            using (var connection = new SQLiteConnection(_connectionString))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                // The whole script is one command text, which System.Data.SQLite runs statement by
                // statement.
                command.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql"));
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            SQLiteConnection.ClearAllPools();
            File.Delete(_dbPath);
        }

        /// <summary>
        /// The account and data area passed to the constructor form the customer's key; name and
        /// credit limit are set as properties.
        /// </summary>
        private static CusttableEntity Customer(string account, string area, string name, decimal creditMax)
        {
            return new CusttableEntity(account, area) { Name = name, Creditmax = creditMax };
        }

        [Fact]
        public void SavedEntitiesAreFetchedByPredicateInSortOrder()
        {
            using (var adapter = new DataAccessAdapter(_connectionString))
            {
                adapter.SaveEntity(Customer("C-1", "ceu", "Adams", 100m));
                adapter.SaveEntity(Customer("C-2", "ceu", "Baker", 250.5m));
                adapter.SaveEntity(Customer("C-3", "dat", "Clark", 50m));
                // C-4 is saved, renamed and saved again; the second save updates the same row, so
                // the fetch finds one customer, named Aaron.
                CusttableEntity changed = Customer("C-4", "ceu", "Dunn", 10m);
                adapter.SaveEntity(changed);
                changed.Name = "Aaron";
                adapter.SaveEntity(changed);

                var customers = new EntityCollection<CusttableEntity>(new CusttableEntityFactory());
                // The filter keeps data area ceu, dropping C-3; 0 as the item limit returns every
                // match, and Name descending gives Baker, Adams, Aaron.
                var filter = new RelationPredicateBucket(CusttableFields.Dataareaid == "ceu");
                adapter.FetchEntityCollection(customers, filter, 0, new SortExpression(CusttableFields.Name | SortOperator.Descending));

                Assert.Equal(new[] { "Baker", "Adams", "Aaron" }, new[] { customers[0].Name, customers[1].Name, customers[2].Name });
                Assert.Equal(3, customers.Count);
                Assert.Equal(250.5m, customers[0].Creditmax);
                // Fetched entities come back neither new nor dirty, so saving them unchanged would
                // write nothing.
                Assert.False(customers[0].IsNew);
                Assert.False(customers[0].IsDirty);
            }
        }

        [Fact]
        public void TransactionsAreFetchedWithTheirCustomerThroughTheRelation()
        {
            using (var adapter = new DataAccessAdapter(_connectionString))
            {
                CusttableEntity adams = Customer("C-1", "ceu", "Adams", 0m);
                // a transaction added to the navigator takes the customer's key (the FK fields are synced)
                adams.CusttransNav.Add(new CusttransEntity { Recid = 1, Amountmst = 12.5m, Voucher = "V1" });
                adams.CusttransNav.Add(new CusttransEntity { Recid = 2, Amountmst = 30m, Voucher = "V2" });
                adapter.SaveEntity(adams);
                adapter.SaveEntity(Customer("C-2", "ceu", "Baker", 0m));

                // Three result columns: the customer's name under alias c, voucher and amount
                // under alias t, the aliases the relation below gives the two tables.
                var fields = new ResultsetFields(3);
                fields.DefineField(CusttableFields.Name, 0, "CustomerName", "c");
                IEntityField2 voucher = CusttransFields.Voucher;
                fields.DefineField(voucher, 1, "Voucher", "t");
                fields.DefineField(CusttransFields.Amountmst, 2, "Amount", "t");
                var bucket = new RelationPredicateBucket();
                // A left join on account and data area, so a customer with no transactions still
                // yields a row.
                bucket.Relations.Add(CusttableEntity.Relations.CusttransEntityUsingAccountnumDataareaid, "c", "t", JoinHint.Left);
                bucket.PredicateExpression.Add(CusttableFields.Dataareaid.SetObjectAlias("c") == "ceu");
                var sort = new SortExpression(CusttableFields.Name.SetObjectAlias("c") | SortOperator.Ascending);
                // A secondary sort on voucher descending within each customer puts Adams's V2
                // before V1.
                sort.Add((EntityField2)voucher | SortOperator.Descending);
                var table = new DataTable();
                // true allows duplicate rows and null passes no group-by clause.
                adapter.FetchTypedList(fields, table, bucket, 0, sort, true, null);

                Assert.Equal(3, table.Rows.Count);
                Assert.Equal(new object[] { "Adams", "V2", 30m }, table.Rows[0].ItemArray);
                Assert.Equal(new object[] { "Adams", "V1", 12.5m }, table.Rows[1].ItemArray);
                // the left join keeps the customer without transactions
                Assert.Equal(new object[] { "Baker", DBNull.Value, DBNull.Value }, table.Rows[2].ItemArray);
            }
        }
    }
}
