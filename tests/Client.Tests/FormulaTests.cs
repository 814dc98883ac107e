/*
 * Checks how DbClauseEvaluator turns a formula over [C0] and [C1] into an SQL expression. Each
 * test loads one row into an in-memory SQLite table T0 and builds the clause from the two columns
 * and their types. It then selects that clause and compares the scalar returned. Values are
 * spliced into the INSERT text as SQL literals, so texts and timestamps arrive quoted.
 */
using System;
using System.Data.SQLite;
using CyriRen.Atlas6.ClientServiceLibrary.Compiler;
using CyriRen.Atlas6.Common.SQLite;
using Perceiveit.Data.Query;
using Xunit;

namespace Client.Tests
{
    public class FormulaTests
    {
        /// <summary>The formula's clause, selected from a one-row table T0 of the given column types and values.</summary>
        private static object Evaluate(string formula, string[] types, string[] values)
        {
            using (var connection = new SQLiteConnection("Data Source=:memory:"))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "CREATE TABLE T0 (c0, c1); INSERT INTO T0 VALUES (" + values[0] + ", " + values[1] + ")";
                    command.ExecuteNonQuery();
                    var columns = new DBClause[] { DBField.Field("T0", "c0"), DBField.Field("T0", "c1") };
                    DBClause clause = new DbClauseEvaluator().BuildDbClause(formula, new[] { "Amount", "Quantity" }, columns, types);
                    command.CommandText = DBQuery.Select(clause).From("T0").ToSQL();
                    return command.ExecuteScalar();
                }
            }
        }

        [Fact]
        public void ANumberFormulaBecomesSqlOverTheColumns()
        {
            // 10.0 * 2 + 6 / 4 = 20 + 1.5 = 21.5, so the Integer column is divided without
            // truncating to 1.
            Assert.Equal(21.5, Convert.ToDouble(Evaluate("[C0] * 2 + [C1] / 4", new[] { "Real", "Integer" }, new[] { "10.0", "6" })));
        }

        [Fact]
        public void DateMinusDateCountsWholeDays()
        {
            // The two timestamps are nine days and nine hours apart, and the expected 9 shows the
            // partial day is dropped.
            Assert.Equal(9L, Convert.ToInt64(Evaluate("[C0] - [C1]", new[] { "Date", "Date" }, new[] { "'2024-03-10 18:00:00'", "'2024-03-01 09:00:00'" })));
        }

        [Fact]
        public void TextPlusTextJoinsTheTexts()
        {
            // With both types String, + concatenates, keeping the second value's leading space.
            Assert.Equal("Alder Hardware", Evaluate("[C0] + [C1]", new[] { "String", "String" }, new[] { "'Alder'", "' Hardware'" }));
        }
    }
}
