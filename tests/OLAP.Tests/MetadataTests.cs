/*
 * Checks the OLAP service's entity metadata through the shared host. It logs on for a session,
 * then reads the entity list and one entity by name, and compares the fields' and groups'
 * attributes with expected values.
 */
using System;
using System.Linq;
using CyriRen.Atlas6.Common.Metadata;
using Xunit;

namespace OLAP.Tests
{
    /// <summary>
    /// Joining the collection gives this class the fixture's single host, so the service is not
    /// started once per test class.
    /// </summary>
    [Collection("OLAP service")]
    public class MetadataTests
    {
        private readonly OlapServiceHost _host;

        public MetadataTests(OlapServiceFixture fixture)
        {
            _host = fixture.Host;
        }

        [Fact]
        public void MeasureGroupsAreTablesWithMeasureAndDimensionFields()
        {
            Guid id = _host.Logon("ann", "corp", "secret").Id;

            var tables = _host.Client.EntityList(id, true);
            Entity sales = _host.Client.Entity(id, "Internet Sales", false);

            // Exactly one table is expected, so any extra entity in the list fails the check.
            Assert.Equal(new[] { "Internet Sales" }, tables.Select(t => t.Attributes["Name"]).ToArray());
            EntityField amount = sales.Fields["[Measures].[Sales Amount]"];
            Assert.Equal("Real", amount.Attributes["Type"]);
            Assert.Equal(bool.TrueString, amount.Attributes["IsMeasureField"]);
            Assert.Equal("Int64", sales.Fields["[Measures].[Order Quantity]"].Attributes["Type"]);
            EntityField customer = sales.Fields["[Customer].[Customer].[Customer]"];
            Assert.Equal("Customer.Customer", customer.Attributes["Label"]);
            Assert.Equal("[Customer].[Customer]", customer.Attributes["ParentLevelUniqueName"]);
            // Only group keys starting with "[" are compared, sorted, so other keys the entity
            // carries do not affect the check.
            Assert.Equal(new[] { "[Customer]", "[Product]", "[Region]" }, sales.Groups.Keys.Where(k => k.StartsWith("[")).OrderBy(k => k).ToArray());
        }
    }
}
