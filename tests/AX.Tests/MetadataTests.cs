/*
 * Checks the metadata the service serves from its data file: the table list with labels, a table's
 * fields with their types and relations, an enum's values, and the table that a field's extended
 * type relates to. Both tests log on through the host shared by the "AX service" collection and
 * query through its client. The second test writes an extended copy of the shipped data file,
 * points the service at it for one logon only, and puts the shipped file back before it queries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.CommonServer;
using Xunit;

namespace AX.Tests
{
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
            // The enum is fetched by the id that EnumNameToId returns for its name, so the
            // name-to-id lookup is exercised as well.
            Entity blocked = _host.Client.Enum(id, _host.Client.EnumNameToId(id, "CustVendorBlocked"));

            Assert.Equal("Customer transactions", tables.Single(t => t.Attributes["Name"] == "CustTrans").Attributes["Label"]);
            Assert.Equal("String", custTable.Fields["AccountNum"].Attributes["Type"]);
            Assert.Equal("CustAccount", custTable.Fields["AccountNum"].Attributes["ExtendedDataType"]);
            Assert.Equal("Enum", custTable.Fields["Blocked"].Attributes["Type"]);
            Assert.Contains(custTable.Relations, r => r.FieldRelationships.Any(f => f.FkField == "CustGroup" && f.PkField == "CustGroup"));
            // The values are compared as an ordered array, so the order of Fields.Values is part
            // of what is checked.
            Assert.Equal(new[] { "No", "Invoice", "All" }, blocked.Fields.Values.Select(f => f.Attributes["Name"]).ToArray());
        }

        [Fact]
        public void TwoFieldsRelatedToOneTableEachKeepTheirRelatedField()
        {
            // The first logon loads the table list in the background; let it finish on the shipped data.
            _host.Logon("admin", "", "axpass");
            // At most 100 waits of 50 ms, about five seconds; if the list is still null after
            // that, the test carries on without failing here.
            for (int i = 0; i < 100 && ServerCache.Instance.TableList == null; i++) Thread.Sleep(50);

            // The shipped data plus an order table whose customer account and delivery name both relate to CustTable.
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AxData.xml");
            XDocument data = XDocument.Load(shipped);
            // The added CustName type relates to CustTable's Name field. SalesTable's CustAccount
            // field keeps the shipped CustAccount type, which the last assert expects to relate
            // through AccountNum.
            data.Root.Element("Aot").Add(
                XElement.Parse("<Type Name=\"CustName\" Id=\"1009\" Type=\"String\" StringSize=\"60\"><Relation Table=\"CustTable\" RelatedField=\"Name\" /></Type>"),
                XElement.Parse("<Table Name=\"SalesTable\" Id=\"366\"><Field Name=\"CustAccount\" Id=\"1\" Type=\"String\" ExtendedDataType=\"CustAccount\" />"
                               + "<Field Name=\"DeliveryName\" Id=\"2\" Type=\"String\" ExtendedDataType=\"CustName\" /></Table>"));
            string dataFile = Path.Combine(Path.GetTempPath(), "axdata-" + Guid.NewGuid().ToString("N") + ".xml");
            data.Save(dataFile);
            try
            {
                Guid id;
                // Only this logon sees the extended file. The variable is restored in finally, so
                // later tests on the shared service read the shipped data even if the logon
                // throws.
                Environment.SetEnvironmentVariable("AxStandInData", dataFile);
                try
                {
                    id = _host.Logon("admin", "", "axpass").Id;
                }
                finally
                {
                    Environment.SetEnvironmentVariable("AxStandInData", shipped);
                }

                // CustAccount is asked for both before and after DeliveryName, so a result kept
                // for one field of SalesTable can't be handed back for the other field that
                // relates to the same table.
                _host.Client.MainTable(id, "SalesTable", "CustAccount");
                Entity name = _host.Client.MainTable(id, "SalesTable", "DeliveryName");
                Entity accountAgain = _host.Client.MainTable(id, "SalesTable", "CustAccount");

                Assert.Equal("CustTable", name.Attributes["Name"]);
                Assert.Equal("Name", name.Attributes["RelatedField"]);
                Assert.Equal("AccountNum", accountAgain.Attributes["RelatedField"]);
            }
            finally
            {
                File.Delete(dataFile);
            }
        }
    }
}
