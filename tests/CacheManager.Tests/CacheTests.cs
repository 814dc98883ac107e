/*
 * Tests an in-memory AtlasCacheManager. A source union query and its result are stored as a named
 * cache table with AddTable; ServerQuery objects with a Cache data source of that name are then
 * run with RunQuery. SourceResult builds the union query over three output fields, with rows as a
 * server would return them, and SourceEntities supplies the metadata AddTable also takes. The
 * tests cover filtering and sorting, replacing a table under the same name, month rounding with
 * summing, a datetime range, and reusing one AtlasQueryBuilder. Each test creates and disposes its
 * own cache.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using Xunit;

namespace CyriRen.Atlas6.CacheManager.Tests
{
    public class CacheTests
    {
        /// <summary>
        /// Connection and Table must match between SourceEntities' dictionary keys and the query
        /// SourceResult builds; CacheName is the name the cache queries read.
        /// </summary>
        private const string Connection = "Demo";
        private const string Table = "CustInvoiceJour";
        private const string CacheName = "InvoiceCache";

        /// <summary>
        /// Metadata of the source table the cached query reads, by connection and table name.
        /// </summary>
        private static Dictionary<string, Dictionary<string, Entity>> SourceEntities()
        {
            // Each field gets its own name as its label.
            var entity = new Entity().SetName(Table).SetLabel("Invoices");
            foreach (var f in new[] { "InvoiceId", "InvoiceDate", "Amount" })
                entity.Fields.Add(f, new EntityField().SetName(f).SetLabel(f));
            // The metadata is nested by connection name, then table name, then entity.
            return new Dictionary<string, Dictionary<string, Entity>> { { Connection, new Dictionary<string, Entity> { { Table, entity } } } };
        }

        /// <summary>
        /// A union query over the source table and its result, as the server returns it.
        /// </summary>
        private static QueryResult SourceResult(out UnionQuery union, params object[][] rows)
        {
            // Most tests store InvoiceDate with the DATE type; the datetime range test passes
            // DATETIME instead.
            return SourceResult(Constants.SupportedTypes.DATE, out union, rows);
        }

        private static QueryResult SourceResult(string dateType, out UnionQuery union, params object[][] rows)
        {
            var query = new ServerQuery { DataConnection = new DataConnection { Name = Connection } };
            var invoices = DataSource.Create(DataSourceType.Table, Table);
            query.AddDataSource(invoices);
            // The labels Invoice, Date and Amount differ from the field names; the cache queries
            // below address the columns by field name.
            var fields = new[]
            {
                FieldOutputField.Create(invoices, "InvoiceId", "Invoice", Constants.SupportedTypes.STRING),
                FieldOutputField.Create(invoices, "InvoiceDate", "Date", dateType),
                FieldOutputField.Create(invoices, "Amount", "Amount", Constants.SupportedTypes.REAL),
            };
            union = new UnionQuery();
            union.AddMasterQuery(new MasterQuery(query));
            // Field i becomes union column i, so the i-th value of every row and the column names
            // "0", "1", "2" line up with InvoiceId, InvoiceDate and Amount.
            for (var i = 0; i < fields.Length; i++)
            {
                invoices.OutputFields.Add(fields[i].Key, fields[i]);
                union.Columns.Add(Column.CreateFieldColumn(query, fields[i], i));
            }
            // Each row is an object array of invoice id, date and amount, in that order.
            return QueryResult.CreateUnionResult(union, new[] { "0", "1", "2" }, new List<IList<object>>(rows));
        }

        [Fact]
        public void QueryResultStoredInCacheIsQueriedWithFilterAndSortThenReplaced()
        {
            using (var cache = AtlasCacheManager.CreateMemoryCache())
            {
                UnionQuery union;
                var data = SourceResult(out union,
                    new object[] { "INV-1", new DateTime(2024, 1, 31), 12.5m },
                    new object[] { "INV-2", new DateTime(2024, 2, 29), 5m },
                    new object[] { "INV-3", new DateTime(2024, 3, 15), 20m });
                cache.AddTable(CacheName, union, data, SourceEntities());

                // Cached query: invoices with Amount > 10, newest invoice id first.
                var query = new ServerQuery();
                var ds = DataSource.Create(DataSourceType.Cache, CacheName);
                query.AddDataSource(ds);
                // Sorting InvoiceId descending puts INV-3 before INV-1.
                var id = FieldOutputField.Create("InvoiceId", SortOrder.Descending, ds, Constants.SupportedTypes.STRING);
                var date = FieldOutputField.Create("InvoiceDate", SortOrder.None, ds, Constants.SupportedTypes.DATE);
                var amount = FieldOutputField.Create("Amount", SortOrder.None, ds, Constants.SupportedTypes.REAL);
                foreach (var f in new[] { id, date, amount })
                    ds.OutputFields.Add(f.Key, f);
                // The range ">10" on Amount keeps INV-1 (12.5) and INV-3 (20) and drops INV-2 (5),
                // giving two rows.
                var filter = new FieldString(ds, "Amount", ">10");
                ds.RangeFields.Add(filter.Key, filter);
                // The query counts as a cache query because its data source is of the Cache type.
                Assert.True(AtlasCacheManager.IsCacheQuery(query));

                var result = cache.RunQuery(query);
                result.InitReader();
                Assert.True(result.Read());
                Assert.Equal("INV-3", result.GetValue(id.Key));
                Assert.Equal(new DateTime(2024, 3, 15), result.GetValue(date.Key));
                // The amount is compared as a double, so the test does not depend on which numeric
                // type the cache returns for the decimal source value.
                Assert.Equal(20d, Convert.ToDouble(result.GetValue(amount.Key)));
                Assert.True(result.Read());
                Assert.Equal("INV-1", result.GetValue(id.Key));
                Assert.False(result.Read());

                // Adding a cache of the same name drops the old table and builds it anew.
                data = SourceResult(out union, new object[] { "INV-9", new DateTime(2024, 4, 1), 99m });
                // The same query object is run against the replaced table; a single row means the
                // three old rows are gone.
                cache.AddTable(CacheName, union, data, SourceEntities());
                result = cache.RunQuery(query);
                result.InitReader();
                Assert.True(result.Read());
                Assert.Equal("INV-9", result.GetValue(id.Key));
                Assert.False(result.Read());
            }
        }

        [Fact]
        public void SummaryQueryRoundsDatesThroughCacheFunctionAndGroups()
        {
            using (var cache = AtlasCacheManager.CreateMemoryCache())
            {
                UnionQuery union;
                var data = SourceResult(out union,
                    new object[] { "INV-1", new DateTime(2024, 1, 5), 10m },
                    new object[] { "INV-2", new DateTime(2024, 1, 20), 5m },
                    new object[] { "INV-3", new DateTime(2024, 2, 15), 20m });
                cache.AddTable(CacheName, union, data, SourceEntities());

                // Sum of Amount per month; the month comes from the cache's round() function.
                var query = new ServerQuery();
                var ds = DataSource.Create(DataSourceType.Cache, CacheName);
                query.AddDataSource(ds);
                var month = FieldOutputField.Create("InvoiceDate", SortOrder.Ascending, ds, Constants.SupportedTypes.DATE);
                // Month rounding maps 2024-01-05 and 2024-01-20 to 2024-01-01, whose amounts sum
                // to 10 + 5 = 15, and 2024-02-15 to 2024-02-01 with 20.
                month.DataRounding = DataRoundingType.Month;
                // Amount is summed while the rounded month is not aggregated, so rows are grouped
                // by month.
                var total = FieldOutputField.Create("Amount", Aggregation.Sum, false, Constants.SupportedTypes.REAL, ds);
                ds.OutputFields.Add(month.Key, month);
                ds.OutputFields.Add(total.Key, total);

                var result = cache.RunQuery(query);
                result.InitReader();
                Assert.True(result.Read());
                Assert.Equal(new DateTime(2024, 1, 1), result.GetValue(month.Key));
                Assert.Equal(15d, Convert.ToDouble(result.GetValue(total.Key)));
                Assert.True(result.Read());
                Assert.Equal(new DateTime(2024, 2, 1), result.GetValue(month.Key));
                Assert.Equal(20d, Convert.ToDouble(result.GetValue(total.Key)));
                Assert.False(result.Read());
            }
        }

        [Fact]
        public void DateTimeRangeWithATimeOnlyOnItsLowerBoundKeepsTheWholeUpperDay()
        {
            using (var cache = AtlasCacheManager.CreateMemoryCache())
            {
                UnionQuery union;
                // The date column is stored as DATETIME, so the times of day count in the range.
                var data = SourceResult(Constants.SupportedTypes.DATETIME, out union,
                    new object[] { "INV-1", new DateTime(2024, 1, 5, 9, 0, 0), 1m },
                    new object[] { "INV-2", new DateTime(2024, 1, 5, 18, 0, 0), 2m },
                    new object[] { "INV-3", new DateTime(2024, 1, 6, 8, 0, 0), 3m },
                    new object[] { "INV-4", new DateTime(2024, 1, 7, 10, 0, 0), 4m });
                cache.AddTable(CacheName, union, data, SourceEntities());

                var query = new ServerQuery();
                var ds = DataSource.Create(DataSourceType.Cache, CacheName);
                query.AddDataSource(ds);
                var id = FieldOutputField.Create("InvoiceId", SortOrder.Ascending, ds, Constants.SupportedTypes.STRING);
                ds.OutputFields.Add(id.Key, id);
                // The lower bound has a time and the upper bound only a date. INV-1 at 09:00 on
                // the 5th is before 12:00 and is dropped, INV-2 at 18:00 is kept, INV-3 at 08:00
                // on the 6th is kept because the whole upper day counts, and INV-4 on the 7th is
                // dropped.
                var filter = new FieldString(ds, "InvoiceDate", "2024-01-05 12:00..2024-01-06");
                ds.RangeFields.Add(filter.Key, filter);

                var result = cache.RunQuery(query);
                result.InitReader();
                var ids = new List<object>();
                while (result.Read())
                    ids.Add(result.GetValue(id.Key));
                Assert.Equal(new object[] { "INV-2", "INV-3" }, ids.ToArray());
            }
        }

        [Fact]
        public void BuilderThatBuiltASummaryQueryStillQualifiesTheColumnsOfTheNextQuery()
        {
            using (var cache = AtlasCacheManager.CreateMemoryCache())
            {
                var query = new ServerQuery();
                var ds = DataSource.Create(DataSourceType.Cache, CacheName);
                query.AddDataSource(ds);
                var id = FieldOutputField.Create("InvoiceId", SortOrder.Ascending, ds, Constants.SupportedTypes.STRING);
                ds.OutputFields.Add(id.Key, id);
                // The expected SQL comes from a fresh builder; no table is added, since only
                // statement text is compared.
                var expected = new AtlasQueryBuilder(cache).BuildQuerySqlStatement(query, new Dictionary<string, string>());

                var builder = new AtlasQueryBuilder(cache);
                // The aggregation statement is built on the same builder and then thrown away; the
                // builder's next plain statement must still equal the fresh builder's.
                builder.BuildODataAggregationQuerySqlStatement(query, true);
                Assert.Equal(expected, builder.BuildQuerySqlStatement(query, new Dictionary<string, string>()));
            }
        }
    }
}
