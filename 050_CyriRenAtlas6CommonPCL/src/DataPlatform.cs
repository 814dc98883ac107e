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
        Ax, Ax365, CrmSoap, CrmWebProxy, CrmSoap_2015, CrmWebProxy_2016, SqlServerDatabase, OracleDatabase, MySqlDatabase, OtherDatabase,
        OlapSS, OlapSS2, OlapSS2_2014, OlapSS2_2016, WebService, AxODataServer,
        Axapta2012, Axapta2012R2, Axapta2012Rq, D365, FinOps, Sql, CRMOnline, XOrgCloudServices, XOrgAXr2C5, XOrgAXr2R6
    }
}
