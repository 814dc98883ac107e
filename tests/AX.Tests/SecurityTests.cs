/*
 * Checks that a user with view rights only is refused an insert through the AX service upload,
 * gets the refusal as the log's error message, and still reads the table unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using Xunit;

namespace AX.Tests
{
    [Collection("AX service")]
    public class SecurityTests
    {
        private readonly AxServiceHost _host;

        public SecurityTests(AxServiceFixture fixture)
        {
            _host = fixture.Host;
        }

        [Fact]
        public void AUserWithViewRightsOnlyIsRefusedAnInsert()
        {
            Guid id = _host.Logon("viewer", "CONTOSO", "axpass").Id;
            var upload = new List<IQueryResult>
            {
                UploadTests.Rows(QueryType.Insert, "CustGroup", new[] { "CustGroup", "Name" }, "CustGroup", new object[] { "NEW", "Refused" })
            };

            List<TransactionLog> logs = _host.Client.UploadData(id, upload);

            // The first log belongs to the only upload; its first error entry holds exactly one
            // message.
            Assert.Equal("Insufficient access rights to perform the operation.", logs[0].ErrorMessages[0].Single());
            // The viewer still reads the table, and the row is not there.
            Assert.DoesNotContain(UploadTests.Names(_host, id, "CustGroup", "CustGroup", "Name"), n => n.StartsWith("NEW="));
            // An existing group still reads, so the refusal concerns the insert, not the session.
            Assert.Contains("WHS=Wholesale", UploadTests.Names(_host, id, "CustGroup", "CustGroup", "Name"));
        }
    }
}
