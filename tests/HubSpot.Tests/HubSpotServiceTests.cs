/*
 * Each test starts a HubSpotServiceHost in a using block, so the service, its API process and the
 * temporary config folder are torn down per test. Each test then calls the service through a WCF
 * client after Logon. The host's constructor options choose the case: the default setup for
 * session, metadata and query tests, a wrong API key, or no API process at all. Faults are
 * asserted as FaultException<ExceptionDetail>, whose Detail.Type carries the server-side exception
 * type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HubSpot.Tests
{
    public class HubSpotServiceTests
    {
        [Fact]
        public void LogonThenLogoffEndsTheSessionAndTellsTheManagementService()
        {
            using (var host = new HubSpotServiceHost())
            {
                var client = host.Client();
                var credential = HubSpotServiceHost.Credential();

                // Every later call identifies itself by this session's Id.
                Session session = client.Logon(credential);
                Assert.Equal(DataPlatform.HubSpot, host.Service.GetDataPlatform());
                Assert.Equal(session.Id, host.Service.GetServerSession(session.Id).Id);

                // After Logoff, calls with the same Id fault with INVALID_SESSION_MSG, and the
                // management double lists the credential's client session id as removed.
                client.Logoff(session.Id, true);

                var fault = Assert.Throws<FaultException<ExceptionDetail>>(() => client.EntityList(session.Id, false));
                Assert.Equal(ServerServiceBase.INVALID_SESSION_MSG, fault.Message);
                Assert.Equal(new[] { credential.ClientSessionId }, host.Management.Removed);
                client.Close();
            }
        }

        [Fact]
        public void MetadataIsTheDownloadedObjectsAfterTheExclusionAndLookupLists()
        {
            using (var host = new HubSpotServiceHost())
            {
                var client = host.Client();
                Session session = client.Logon(HubSpotServiceHost.Credential());

                var entities = client.EntityList(session.Id, false);

                // The names come from entity_names.txt.
                Assert.Equal(new[] { "Company", "Contact", "Deal" }, entities.Select(e => e.GetName()).OrderBy(n => n));
                var contact = client.Entity(session.Id, "Contact", false);
                // field_names.txt renames, the rest is PascalCase; hs_object_id (all objects) and
                // contacts.associatedcompanyid are in excluded_fields.txt.
                Assert.Equal(new[] { "Id", "FirstName", "LastName", "Email", "JobTitle", "LifecycleStage", "EmailOptOut", "DateOfBirth", "CreatedDate", "ModifiedDate" },
                    contact.Fields.Values.Select(f => f.GetName()));
                // Type names come back as strings: Id as Int64, a date of birth as Date, a
                // creation time as DateTime.
                Assert.Equal("Int64", contact.Fields["Id"].GetFieldType());
                Assert.Equal("Date", contact.Fields["DateOfBirth"].GetFieldType());
                Assert.Equal("DateTime", contact.Fields["CreatedDate"].GetFieldType());
                Assert.Equal("First Name", contact.Fields["FirstName"].GetLabel());
                var deal = entities.Single(e => e.GetName() == "Deal");
                // deals.associatedcompanyid is kept, renamed and typed by field_types.txt.
                Assert.Equal("Int64", deal.Fields["CompanyId"].GetFieldType());
                Assert.Equal("Real", deal.Fields["Amount"].GetFieldType());
                client.Close();
            }
        }

        [Fact]
        public void QueryFiltersAndSortsContactsDownloadedOverSeveralPages()
        {
            using (var host = new HubSpotServiceHost())
            {
                var client = host.Client();
                Session session = client.Logon(HubSpotServiceHost.Credential());

                // Customers, newest id first, over every live contact of the data file (more than
                // one page of HubSpotServerService.PAGE_SIZE).
                var contacts = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "hubspot-data.json")))["objects"]
                    .Single(o => (string)o["name"] == "contacts")["records"]
                    .Where(r => !((bool?)r["archived"] ?? false)).ToList();
                // The live contacts number more than 100, so the expected customers are drawn from
                // more than 100 records.
                Assert.True(contacts.Count > 100);
                // The expected rows: live contacts whose lifecyclestage is "customer", ordered by
                // numeric id descending to match the query's sort.
                var expected = contacts.Where(r => (string)r["properties"]["lifecyclestage"] == "customer")
                    .OrderByDescending(r => long.Parse((string)r["id"])).ToList();

                var query = new ServerQuery();
                var ds = DataSource.Create(DataSourceType.Table, "Contact");
                query.AddDataSource(ds);
                // Descending sort on Id, the only sorted output field, matching the ordering of
                // the expected list.
                var id = FieldOutputField.Create("Id", SortOrder.Descending, ds, Constants.SupportedTypes.INT64);
                var email = FieldOutputField.Create("Email", SortOrder.None, ds, Constants.SupportedTypes.STRING);
                var created = FieldOutputField.Create("CreatedDate", SortOrder.None, ds, Constants.SupportedTypes.DATETIME);
                foreach (var f in new[] { id, email, created })
                    ds.OutputFields.Add(f.Key, f);
                // A range field on LifecycleStage with the value "customer" filters the rows.
                var filter = new FieldString(ds, "LifecycleStage", "customer");
                ds.RangeFields.Add(filter.Key, filter);

                IQueryResult result = client.RunQuery(session.Id, query);

                // The reader is initialised before the first Read.
                result.InitReader();
                // Reading in the expected order checks both order and values; the Read returning
                // false after the loop rules out extra rows.
                foreach (var record in expected)
                {
                    Assert.True(result.Read());
                    Assert.Equal(long.Parse((string)record["id"]), Convert.ToInt64(result.GetValue(id.Key)));
                    Assert.Equal((string)record["properties"]["email"], result.GetValue(email.Key));
                    // HubSpot's millisecond time, as the local time of the same instant.
                    var createdUtc = DateTime.Parse((string)record["properties"]["createdate"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
                    // Both sides are turned to local time, so the comparison is of instants
                    // whatever DateTime Kind the result carries.
                    Assert.Equal(createdUtc.ToLocalTime(), Convert.ToDateTime(result.GetValue(created.Key)).ToLocalTime());
                }

                Assert.False(result.Read());
                // At least one expected record has an id above that of the hundredth live contact
                // in file order.
                Assert.Contains(expected, r => long.Parse((string)r["id"]) > long.Parse((string)contacts[99]["id"]));
                client.Close();
            }
        }

        [Fact]
        public void WrongApiKeyReachesTheCallerAsHubSpotsRefusal()
        {
            using (var host = new HubSpotServiceHost(apiKey: "wrong-key"))
            {
                var client = host.Client();
                Session session = client.Logon(HubSpotServiceHost.Credential());

                var fault = Assert.Throws<FaultException<ExceptionDetail>>(() => client.EntityList(session.Id, false));

                // HubSpot's 401 answer reaches the caller inside an HttpRequestException fault
                // rather than as empty metadata.
                Assert.Contains("401", fault.Message);
                Assert.Equal("System.Net.Http.HttpRequestException", fault.Detail.Type);
                client.Close();
            }
        }

        [Fact]
        public void UnreachableApiReachesTheCallerAfterTheRetries()
        {
            using (var host = new HubSpotServiceHost(startApi: false))
            {
                var client = host.Client();
                Session session = client.Logon(HubSpotServiceHost.Credential());

                // Even an empty query faults, because the API port was never opened.
                var fault = Assert.Throws<FaultException<ExceptionDetail>>(() => client.RunQuery(session.Id, new ServerQuery()));

                Assert.Equal("System.Net.Http.HttpRequestException", fault.Detail.Type);
                client.Close();
            }
        }
    }
}
