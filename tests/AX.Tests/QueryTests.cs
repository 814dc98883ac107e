/*
 * Integration tests that run report and balance queries through the AX service client and check
 * the rows it returns. Each test logs on to get a session id and builds a ServerQuery with one
 * CustTrans data source. It declares output fields through TestSupport's Queries.Output and adds
 * filters with Filter. Rows then turns the result into object arrays whose entries follow the
 * order of the fields passed to it. The last test checks that a failed query for another company
 * does not change which company later queries in the same session read.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using Xunit;
using static TestSupport.Queries;

namespace AX.Tests
{
    /// <summary>
    /// Shares the one AxServiceFixture with the other classes of the "AX service" collection, whose
    /// tests xUnit does not run in parallel.
    /// </summary>
    [Collection("AX service")]
    public class QueryTests
    {
        private readonly AxServiceHost _host;

        public QueryTests(AxServiceFixture fixture)
        {
            _host = fixture.Host;
        }

        /// <summary>
        /// Adds a string range on the named field of the data source, stored under the range's own
        /// key.
        /// </summary>
        internal static void Filter(DataSource dataSource, string name, string value)
        {
            var range = new FieldString(dataSource, name, value);
            dataSource.RangeFields.Add(range.Key, range);
        }

        [Fact]
        public void RunQueryAppliesTheFilterAndTheSort()
        {
            Guid id = _host.Logon("admin", "", "axpass").Id;
            var query = new ServerQuery { QueryType = QueryType.Report };
            var trans = DataSource.Create(DataSourceType.Table, "CustTrans");
            query.AddDataSource(trans);
            var voucher = Output(trans, "Voucher", "String");
            // Newest date first: the expected vouchers INV-1002, PAY-1001, INV-1001 are in
            // descending TransDate order.
            var date = Output(trans, "TransDate", "Date", sortOrder: SortOrder.Descending);
            Filter(trans, "AccountNum", "C-100");

            List<object[]> rows = Rows(_host.Client.RunQuery(id, query), voucher, date);

            Assert.Equal(new object[] { "INV-1002", "PAY-1001", "INV-1001" }, rows.ConvertAll(r => r[0]).ToArray());
        }

        [Fact]
        public void BalanceSumsTheAmountsPerAccount()
        {
            Guid id = _host.Logon("admin", "", "axpass").Id;
            var query = new ServerQuery { QueryType = QueryType.Balance };
            var trans = DataSource.Create(DataSourceType.Table, "CustTrans");
            query.AddDataSource(trans);
            var account = Output(trans, "AccountNum", "String", sortOrder: SortOrder.Ascending);
            var amount = Output(trans, "AmountMST", "Real", aggregation: Aggregation.Sum);

            List<object[]> rows = Rows(_host.Client.RunQuery(id, query), account, amount);

            Assert.Equal(3, rows.Count);
            // rows[0] is C-100 because accounts sort ascending; Convert.ToDecimal makes the summed
            // amount comparable with the decimal literal whatever numeric type the service
            // returns.
            Assert.Equal(new object[] { "C-100", 1750.50m }, new[] { rows[0][0], Convert.ToDecimal(rows[0][1]) });
            Assert.Equal(new object[] { "C-300", 980.25m }, new[] { rows[2][0], Convert.ToDecimal(rows[2][1]) });
        }

        [Fact]
        public void AFailingQueryForAnotherCompanyLeavesTheSessionOnItsOwnCompany()
        {
            Guid id = _host.Logon("admin", "", "axpass").Id;
            var query = new ServerQuery { QueryType = QueryType.Report };
            query.Attributes[AtlasQueryAttributeName.CrossCompany] = bool.FalseString;
            var trans = DataSource.Create(DataSourceType.Table, "CustTrans");
            query.AddDataSource(trans);
            Output(trans, "Voucher", "String");
            // Not a date: the query for nzl stops with an error.
            Filter(trans, "TransDate", "someday");
            CompanyOperations.SetDataAreaId(query, "nzl");

            Assert.ThrowsAny<Exception>(() => _host.Client.RunQuery(id, query));

            // The same session reads CustTable again and must still see its own company's customer
            // name for C-100.
            Assert.Contains("C-100=Harbour Foods", UploadTests.Names(_host, id, "CustTable", "AccountNum", "Name"));
        }
    }
}
