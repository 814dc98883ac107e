using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.Metadata;
using Xunit;

namespace AX.Tests
{
    /// <summary>
    /// Tests in this collection share one running service and one set of AX data, so the data
    /// changes made by one test are seen by the others.
    /// </summary>
    [Collection("AX service")]
    public class MetadataTests
    {
        private readonly AxServiceHost _host;

        public MetadataTests(AxServiceFixture fixture)
        {
            _host = fixture.Host;
        }

        [Fact]
        public void TablesEnumsAndRelationsComeFromTheAot()
        {
            Guid id = _host.Logon("admin", "", "axpass").Id;

            List<Entity> tables = _host.Client.EntityList(id, true);
            Entity custTable = _host.Client.Entity(id, "CustTable", false);
            // Enums are fetched by id, so the name is first resolved through EnumNameToId.
            Entity blocked = _host.Client.Enum(id, _host.Client.EnumNameToId(id, "CustVendorBlocked"));

            Assert.Equal("Customer transactions", tables.Single(t => t.Attributes["Name"] == "CustTrans").Attributes["Label"]);
            Assert.Equal("String", custTable.Fields["AccountNum"].Attributes["Type"]);
            Assert.Equal("CustAccount", custTable.Fields["AccountNum"].Attributes["ExtendedDataType"]);
            Assert.Equal("Enum", custTable.Fields["Blocked"].Attributes["Type"]);
            // The relation is matched by its field pair rather than its name.
            Assert.Contains(custTable.Relations, r => r.FieldRelationships.Any(f => f.FkField == "CustGroup" && f.PkField == "CustGroup"));
            // The order compared is the enumeration order of the enum's Fields.
            Assert.Equal(new[] { "No", "Invoice", "All" }, blocked.Fields.Values.Select(f => f.Attributes["Name"]).ToArray());
        }
    }
}
