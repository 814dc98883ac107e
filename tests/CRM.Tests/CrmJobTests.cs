/*
 * Exercises the CRM service's jobs in-process, each test opening and disposing its own
 * CrmServiceHost. Entity metadata read from contact.metadata.xml by DataContractSerializer goes
 * through ToAtlasEntity, which also fills the process-wide ServerCache the tests read back. Query
 * ranges are turned into FetchXML and parsed with LINQ to XML, and uploads run through the WCF
 * client on a session registered without a CRM connection, so each row's failure ends up in the
 * transaction log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.ServerServiceLibrary.CRM;
using Xunit;
using static TestSupport.Queries;

namespace CRM.Tests
{
    /// <summary>
    /// The CRM SDK's own connection setup (ServiceConfigurationFactory) stops under Mono, so these
    /// tests run the service's jobs up to that connection and the code that works behind it.
    /// </summary>
    public class CrmJobTests
    {
        [Fact]
        public void EntityMetadataBecomesAnAtlasEntityWithFieldsRelationsAndEnums()
        {
            using (var host = new CrmServiceHost())
            using (var stream = System.IO.File.OpenRead(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "contact.metadata.xml")))
            {
                // The file in the test output folder is a serialized SDK EntityMetadata, read as
                // the SDK's own type.
                var metadata = (Microsoft.Xrm.Sdk.Metadata.EntityMetadata)new System.Runtime.Serialization.DataContractSerializer(typeof(Microsoft.Xrm.Sdk.Metadata.EntityMetadata)).ReadObject(stream);

                var entity = host.Server.ToAtlasEntity(metadata);

                Assert.Equal("Contact", entity.Attributes["Label"]);
                // Customer lookups and fields that can't be read are left out.
                Assert.Equal(new[] { "accountid", "contactid", "lastname", "preferredcontactmethodcode" }, entity.Fields.Keys.ToArray());
                Assert.Equal("String", entity.Fields["lastname"].Attributes["Type"]);
                // Editability is stored as the string form of a bool.
                Assert.Equal(bool.TrueString, entity.Fields["lastname"].Attributes["AllowEdit"]);
                // A lookup field is typed as a Guid.
                Assert.Equal("Guid", entity.Fields["accountid"].Attributes["Type"]);
                Assert.Equal("contact_preferredcontactmethodcode", entity.Fields["preferredcontactmethodcode"].Attributes["EnumType"]);
                // Assert.Single both checks the count and returns the one relation.
                var relation = Assert.Single(entity.Relations);
                // Name, local field, target table and related field compared as one array, so a
                // mismatch shows all four.
                Assert.Equal(new[] { "account_primary_contact", "accountid", "account", "accountid" },
                             new[] { relation.Attributes["Name"], relation.Attributes["Field"], relation.Attributes["Table"], relation.Attributes["RelatedField"] });
                // The option set is an Atlas enum in the cache, its values in option-value order.
                var enumEntity = CyriRen.Atlas6.CommonServer.ServerCache.Instance.GetEnum((int)CyriRen.Atlas6.CommonServer.ServerCache.Instance.GetEnumIdBasedOnEnumName("contact_preferredcontactmethodcode"));
                // GetEnumIdBasedOnEnumName result is cast to int for GetEnum.
                Assert.Equal(new[] { "Any=1", "Email=2" }, enumEntity.Fields.Values.Select(f => f.Attributes["Name"] + "=" + f.Attributes["EnumValue"]).ToArray());
                // Same, not Equal: the cache holds the very object ToAtlasEntity returned.
                Assert.Same(entity, CyriRen.Atlas6.CommonServer.ServerCache.Instance.GetEntity("contact"));
            }
        }

        [Fact]
        public void QueryFilterBecomesFetchXmlConditions()
        {
            using (var host = new CrmServiceHost())
            {
                var query = new ServerQuery { QueryType = QueryType.Report };
                var contact = DataSource.Create(DataSourceType.CRM, "contact");
                query.AddDataSource(contact);
                // Output comes from the statically imported TestSupport.Queries; the fullname
                // column sorts ascending.
                Output(contact, "fullname", "String", SortOrder.Ascending);
                Output(contact, "lastname", "String");
                // "Con*" has a trailing wildcard and becomes begins-with Con; "Smith" becomes an
                // exact eq.
                var range = new FieldString(contact, "lastname", "Con*,Smith");
                range.Attributes["Type"] = "String";
                contact.RangeFields.Add(range.Key, range);

                // The page asserted below comes from the last argument, 1.
                XElement fetch = XElement.Parse(FetchXmlQueryLibrary.GenerateFetchXML(query, host.Server, null, 1));

                XElement entity = fetch.Element("entity");
                Assert.Equal("logical", (string)fetch.Attribute("mapping"));
                Assert.Equal("1", (string)fetch.Attribute("page"));
                Assert.Equal("contact", (string)entity.Attribute("name"));
                // Attributes follow the order the output fields were added.
                Assert.Equal(new[] { "fullname", "lastname" }, entity.Elements("attribute").Select(a => (string)a.Attribute("name")).ToArray());
                // Each comma-separated value is one condition of an "or" filter on the field.
                XElement filter = entity.Element("filter");
                Assert.Equal("or", (string)filter.Attribute("type"));
                Assert.Equal(new[] { "lastname begins-with Con", "lastname eq Smith" },
                             filter.Elements("condition").Select(c => c.Attribute("attribute").Value + " " + c.Attribute("operator").Value + " " + c.Attribute("value").Value).ToArray());
            }
        }

        [Fact]
        public void UploadLogReportsEveryRowThatCouldNotBeCreated()
        {
            using (var host = new CrmServiceHost())
            {
                // The session passes ValidateSession but has no CRM connection, so every row of
                // the upload fails.
                Guid sessionId = host.Server.SessionWithoutConnection();
                var query = new ServerQuery { QueryType = QueryType.Insert };
                var contact = DataSource.Create(DataSourceType.CRM, "contact");
                query.AddDataSource(contact);
                var lastname = Output(contact, "lastname", "String");
                var rows = new QueryResult(query);
                foreach (string name in new[] { "Smith", "Jones" })
                {
                    // Next starts a new row before its values are added.
                    rows.Next();
                    rows.Add(lastname.Key, name);
                }

                List<TransactionLog> logs = host.Client.UploadData(sessionId, new List<IQueryResult> { rows });

                TransactionLog log = Assert.Single(logs);
                // No row could be created without a connection.
                Assert.Equal(0, log.InsertedRecords);
                // One error entry per row, two rows here, each expected to hold two messages.
                Assert.Equal(2, log.ErrorMessages.Count);
                Assert.All(log.ErrorMessages.Values, messages => Assert.Equal(2, messages.Count));
            }
        }

        [Fact]
        public void ALookupNamesTheEntityItPointsTo()
        {
            using (var host = new CrmServiceHost())
            using (var stream = System.IO.File.OpenRead(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "contact.metadata.xml")))
            {
                var metadata = (Microsoft.Xrm.Sdk.Metadata.EntityMetadata)new System.Runtime.Serialization.DataContractSerializer(typeof(Microsoft.Xrm.Sdk.Metadata.EntityMetadata)).ReadObject(stream);
                var accountLookup = (Microsoft.Xrm.Sdk.Metadata.LookupAttributeMetadata)metadata.Attributes.Single(a => a.LogicalName == "accountid");
                // The file's lookup is given account as its target here, so ToAtlasEntity has a
                // target to name.
                accountLookup.Targets = new[] { "account" };

                var entity = host.Server.ToAtlasEntity(metadata);

                Assert.Equal("account", entity.Fields["accountid"].Attributes["EntityReference"]);
            }
        }

        [Fact]
        public void AnInsertWithAUniqueFieldTriesEveryRow()
        {
            using (var host = new CrmServiceHost())
            {
                Guid sessionId = host.Server.SessionWithoutConnection();
                var query = new ServerQuery { QueryType = QueryType.Insert };
                var contact = DataSource.Create(DataSourceType.CRM, "contact");
                query.AddDataSource(contact);
                var lastname = Output(contact, "lastname", "String");
                // Marking lastname unique must not stop the upload after the first failing row.
                lastname.Attributes["UniqueField"] = bool.TrueString;
                var rows = new QueryResult(query);
                foreach (string name in new[] { "Smith", "Jones" })
                {
                    rows.Next();
                    rows.Add(lastname.Key, name);
                }

                List<TransactionLog> logs = host.Client.UploadData(sessionId, new List<IQueryResult> { rows });

                // Each row reaches the missing connection, as in the upload without a unique field.
                TransactionLog log = Assert.Single(logs);
                Assert.Equal(2, log.ErrorMessages.Count);
                Assert.All(log.ErrorMessages.Values, messages => Assert.Equal(2, messages.Count));
            }
        }
    }
}
