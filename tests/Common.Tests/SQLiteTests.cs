/*
 * Builds a three-column union result over CustInvoiceJour by hand, copies it to SQLite with
 * QueryResultOperations.ToSQLite, and reads it back through the returned connection. It checks
 * that a string, a date, a decimal and a null come back.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.Query;
using Xunit;

namespace CyriRen.Atlas6.Common.Tests
{
    public class SQLiteTests
    {
        [Fact]
        public void QueryResultCopiedToSQLiteReadsBack()
        {
            var query = new ServerQuery();
            var invoices = DataSource.Create(DataSourceType.Table, "CustInvoiceJour");
            query.AddDataSource(invoices);
            var fields = new[]
            {
                FieldOutputField.Create(invoices, "InvoiceId", "Invoice", Constants.SupportedTypes.STRING),
                FieldOutputField.Create(invoices, "InvoiceDate", "Date", Constants.SupportedTypes.DATE),
                FieldOutputField.Create(invoices, "Amount", "Amount", Constants.SupportedTypes.REAL),
            };
            var union = new UnionQuery();
            // Each field is stored on the data source under its key. Its union column gets index
            // i, which is the position of its value in every row.
            for (var i = 0; i < fields.Length; i++)
            {
                invoices.OutputFields.Add(fields[i].Key, fields[i]);
                union.Columns.Add(Column.CreateFieldColumn(query, fields[i], i));
            }
            // The column names "0", "1" and "2" line up with the three fields. The null Amount in
            // the second row checks that a missing value survives the copy.
            var result = QueryResult.CreateUnionResult(union, new[] { "0", "1", "2" }, new List<IList<object>>
            {
                new object[] { "INV-1", new DateTime(2024, 1, 31), 12.5m },
                new object[] { "INV-2", new DateTime(2024, 2, 29), null },
            });

            string tableName;
            // ToSQLite returns the open connection and, through out, the name of the table it
            // filled.
            using (var connection = QueryResultOperations.ToSQLite(result, out tableName))
            using (var command = connection.CreateCommand())
            {
                // The table's columns are named c0 to c2 after the column indexes. ORDER BY c0
                // fixes the row order so INV-1 comes first.
                command.CommandText = "SELECT c0, c1, c2 FROM " + tableName + " ORDER BY c0";
                using (var reader = command.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal("INV-1", reader.GetString(0));
                    Assert.Equal(new DateTime(2024, 1, 31), reader.GetDateTime(1));
                    // The decimal 12.5m is read back as the double 12.5.
                    Assert.Equal(12.5, reader.GetDouble(2));
                    Assert.True(reader.Read());
                    Assert.Equal("INV-2", reader.GetString(0));
                    Assert.True(reader.IsDBNull(2));
                    Assert.False(reader.Read());
                }
            }
        }
    }
}
