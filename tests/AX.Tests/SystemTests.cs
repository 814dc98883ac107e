/*
 * Checks per-session system calls on the shared host: labels looked up in a given language, the
 * system date in a zone other than UTC, and a company's ledger periods read through the
 * query-result reader.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.Query;
using Xunit;

namespace AX.Tests
{
    [Collection("AX service")]
    public class SystemTests
    {
        private readonly AxServiceHost _host;

        public SystemTests(AxServiceFixture fixture)
        {
            _host = fixture.Host;
        }

        [Fact]
        public void LabelsComeFromTheLabelFilesThenFromAxInTheAskedLanguage()
        {
            Guid id = _host.Logon("admin", "", "axpass").Id;

            // @ATL100 is only in the shipped .ald files, @SYS11307 only in AX.
            Dictionary<string, string> german = _host.Client.GetLabelsByLanguage(id, new List<string> { "@ATL100", "@SYS11307" }, "de");
            // Null is passed as the language, and in that case the test expects the English label.
            Dictionary<string, string> users = _host.Client.GetLabelsByLanguage(id, new List<string> { "@SYS11307" }, null);

            Assert.Equal("Eroeffnungssaldo", german["@ATL100"]);
            Assert.Equal("Debitoren", german["@SYS11307"]);
            Assert.Equal("Customers", users["@SYS11307"]);
        }

        [Fact]
        public void SystemDateIsTodayOutsideUtc()
        {
            Guid id = _host.Logon("admin", "", "axpass").Id;
            string zone = Environment.GetEnvironmentVariable("TZ");
            // TZ is changed and the cached zone data cleared, so both this test's DateTime.Now and
            // the in-process service see New York time. The old value is restored in finally, and
            // the cache is cleared again; if that value is null, setting it removes the variable.
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            TimeZoneInfo.ClearCachedData();
            try
            {
                Assert.Equal(DateTime.Now.Date, _host.Client.GetSystemDate(id));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void DateIntervalListsTheLedgerPeriodsOfTheAskedCompany()
        {
            Guid id = _host.Logon("admin", "", "axpass").Id;

            // The company id is passed in lower case.
            IQueryResult periods = _host.Client.GetDateInterval(id, "nzl");

            Assert.Equal(1, periods.Count());
            // The reader is initialised before the first Read, which moves onto the single period
            // row. Values are then fetched by their Table.DataSource.Field keys.
            periods.InitReader();
            Assert.True(periods.Read());
            Assert.Equal("CM", periods.GetValue("Table.LedgerPeriodCode.Code"));
            Assert.Equal(new DateTime(2026, 3, 31), periods.GetValue("Table.LedgerPeriodCode.ToDate"));
        }
    }
}
