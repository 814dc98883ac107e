namespace CyriRen.Atlas6.Common.PCL
{
    /// <summary>
    /// Ordinals index the rows of AxLedgerPeriod.Labels, so new platforms must be added at the end;
    /// inserting one in the middle would shift later platforms onto other rows.
    /// </summary>
    public enum DataPlatform
    {
        Ax2009 = 0, MsSql, Ax2012, Ax2012R2, Ax2012R3, Ax7, OLAP2008, OLAP2012, OLAP2014, CRM2011, CRM2013, CRM2015,  Mobile, HubSpot, OData, Oracle, MySql, OtherDb, Management, CRM2016, Ax4, OLAP2016, CRM365,
        // Names used by CyriRen.Atlas6.Common (DataPlatforms, AtlasCommon, ClientConfig, LicUtil...), appended so no
        // existing ordinal moves.
        WebService, AxODataServer,
        Sql, CRMOnline, XOrgCloudServices, XOrgAXr2C5, XOrgAXr2R6,
        // Used by CyriRen.Atlas6.ServerServiceLibrary.AX (071).
        NavSp1U2R2, AX4Express, AX_Metadata,
        // Used by CyriRen.Atlas6.ServerServiceLibrary.OLAP (079).
        Olap,
        // Used by CyriRen.Atlas6.ManagementServiceLibrary (063).
        SalesforceOperationsHub,
        // Used by CyriRen.Atlas6.ServerServiceUtils (082): a service with no platform installer of its own.
        Generic,
        // Used by CyriRen.Atlas6.ManagementStudio.MVM (066).
        DB, Trial, LocalDesigner, AgileDataProvider, VirtualDataPortAdmin, Atlas_v3,
        MsSqlExpress, FaDb, SapHana, PostgreSql, MsOle, Excel, HiveMetaStore, OracleNetManaged, MongoDb,
        // Used by CyriRen.Atlas6.Controls.MVM (055) wizards.
        NAV2009, NAV2013, NAV2013_SQL, NAV4_SQL, NAV2016CSIDE_SQL, Relational,
        // Used by CyriRen.Atlas6.Controls.MVM (055) uploads.
        OracleFusion,
        // Used by CyriRen.Atlas6.Controls.MVM (055) root: sample services per platform version.
        PostgreSql93, SqlServer2008, SqlServer2012, SqlServer2014, AmazonAthena, Redshift, Couchbase,
        // Used by CyriRen.Atlas6.Controls.MVM (055) field lookups.
        Ax2012Memory, Ax6CU4, DesktopFlatFile, DesktopBelvorN, DesktopOdbc, DesktopTrailBalance,
        // Used by CyriRen.Atlas6.Controls (054): the icon of Atlas itself, a data platform icon's default.
        Atlas
    }
}
