using System;
using System.IO;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using Xunit;

namespace CyriRen.Atlas6.Common.Tests
{
    public class QueryModelTests
    {
        [Fact]
        public void QueryResultRoundTripsThroughDataContractSerializer()
        {
            var query = new ServerQuery();
            var customers = DataSource.Create(DataSourceType.Table, "CustTable", "Customers");
            query.AddDataSource(customers);
            var account = FieldOutputField.Create(customers, "AccountNum", "Account", Constants.SupportedTypes.STRING);
            var balance = FieldOutputField.Create(customers, "Balance", "Balance", Constants.SupportedTypes.REAL);
            customers.OutputFields.Add(account.Key, account);
            customers.OutputFields.Add(balance.Key, balance);

            var result = new QueryResult(query);
            result.Next();
            result.Add(account.Key, "C-001");
            result.Add(balance.Key, 12.5m);
            result.Next();
            result.Add(account.Key, "C-002");
            result.Add(balance.Key, null);

            // The reporting contract returns IQueryResult, so the serializer is typed by the interface.
            var serializer = new DataContractSerializer(typeof(IQueryResult), new[] { typeof(QueryResult), typeof(ServerQuery) });
            IQueryResult read;
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, result);
                stream.Position = 0;
                read = (IQueryResult)serializer.ReadObject(stream);
            }

            Assert.Equal(new[] { account.Key, balance.Key }, read.ColumnNames);
            Assert.Equal("CustTable", read.ServerQuery.PrimaryDataSource.Name);
            read.InitReader();
            Assert.True(read.Read());
            Assert.Equal("C-001", read.GetValue(account.Key));
            Assert.Equal(12.5m, read.GetValue(balance.Key));
            Assert.True(read.Read());
            Assert.Equal("C-002", read.GetValue(account.Key));
            Assert.Null(read.GetValue(balance.Key));
            Assert.False(read.Read());
        }
    }
}
