/*
 * Integration tests that send report queries over the "Internet Sales" entity to the shared OLAP
 * service and check the rows it returns and the MDX it builds. Each test logs on with its own
 * session and loads the entity's metadata before it queries. CustomersStartingWithA builds the
 * query that two of the tests share. The generator test calls MdxGenerator directly, without going
 * through the client.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.ServerServiceLibrary.OLAP;
using Xunit;
using static TestSupport.Queries;

namespace OLAP.Tests
{
    [Collection("OLAP service")]
    public class QueryTests
    {
        /// <summary>
        /// The same level name is used as an output field and as the range field, so one field is
        /// both sorted and filtered.
        /// </summary>
        private const string Customer = "[Customer].[Customer].[Customer]";
        private const string SalesAmount = "[Measures].[Sales Amount]";
        private readonly OlapServiceHost _host;

        public QueryTests(OlapServiceFixture fixture)
        {
            _host = fixture.Host;
        }

        /// <summary>Customers whose name starts with "A", by name descending, with their sales.</summary>
        private static ServerQuery CustomersStartingWithA(out FieldOutputField customer, out FieldOutputField amount)
        {
            var query = new ServerQuery { QueryType = QueryType.Report };
            var sales = DataSource.Create(DataSourceType.Table, "Internet Sales");
            query.AddDataSource(sales);
            // The descending sort appears as BDESC inside Order in the generated MDX.
            customer = Output(sales, Customer, "String", SortOrder.Descending);
            amount = Output(sales, SalesAmount, "Real");
            // The "A*" range becomes a FILTER on LEFT(NAME, 1) = 'A' inside a sub-select, as the
            // expected MDX in the generator test shows.
            var range = new FieldString(sales, Customer, "A*");
            sales.RangeFields.Add(range.Key, range);
            return query;
        }

        [Fact]
        public void RunQueryReturnsTheFilteredSortedRows()
        {
            Guid id = _host.Logon("ann", "corp", "secret").Id;
            _host.Client.Entity(id, "Internet Sales", false);
            FieldOutputField customer, amount;
            ServerQuery query = CustomersStartingWithA(out customer, out amount);

            IQueryResult result = _host.Client.RunQuery(id, query);

            var rows = new List<object[]>();
            // InitReader is called before the first Read.
            result.InitReader();
            while (result.Read())
            {
                rows.Add(new[] { result.GetValue(customer.Key), result.GetValue(amount.Key) });
            }
            // The names come back in descending order, so "Alpine Ski House" comes first and
            // "Adatum" last.
            Assert.Equal(new[] { "Alpine Ski House", "Adventure Works", "Adatum" }, rows.ConvertAll(r => (string)r[0]).ToArray());
            Assert.Equal(new[] { 1440.5, 2475.25, 30.0 }, rows.ConvertAll(r => Convert.ToDouble(r[1])).ToArray());
        }

        [Fact]
        public void AMeasureFilterWithNoDimensionFiltersTheTotal()
        {
            Guid id = _host.Logon("ann", "corp", "secret").Id;
            _host.Client.Entity(id, "Internet Sales", false);
            var query = new ServerQuery { QueryType = QueryType.Report };
            var sales = DataSource.Create(DataSourceType.Table, "Internet Sales");
            query.AddDataSource(sales);
            FieldOutputField amount = Output(sales, SalesAmount, "Real");
            // This range is on the measure itself, and no dimension is output.
            var range = new FieldString(sales, SalesAmount, ">1000");
            sales.RangeFields.Add(range.Key, range);

            List<object[]> rows = Rows(_host.Client.RunQuery(id, query), amount);

            // There is no dimension on rows, so a single total row comes back.
            Assert.Equal(new[] { 6920.75 }, rows.ConvertAll(r => Convert.ToDouble(r[0])).ToArray());
        }

        [Fact]
        public void MdxGeneratorPutsTheFilterInASubSelectAndTheSortInOrder()
        {
            // The service's metadata fills the server cache the generator reads.
            Assert.NotNull(_host.Client.Entity(_host.Logon("ann", "corp", "secret").Id, "Internet Sales", false));
            FieldOutputField customer, amount;
            ServerQuery query = CustomersStartingWithA(out customer, out amount);
            IList<FieldOutputField> measures, dimensions;
            Reporting.ExtractMeasuresAndDimensionsFromQuery(query, out measures, out dimensions);

            // "Sales" matches the cube name that the host's ServiceFolder("Sales") writes into
            // Config.xml.
            string mdx = MdxGenerator.Generate("Sales", query, measures, dimensions);

            Assert.Equal(
                "SELECT { [Measures].[Sales Amount] } ON COLUMNS,  NON EMPTY{Order( {[Customer].[Customer].[Customer]},[Customer].[Customer].CurrentMember.NAME,BDESC )} ON ROWS "
                + "FROM ( SELECT {FILTER( [Customer].[Customer].[Customer], LEFT( [Customer].[Customer].CurrentMember.NAME ,1) = 'A' ) }  ON COLUMNS FROM [Sales]) ",
                mdx);
        }
    }
}
