namespace CyriRen.Atlas6.Common.PCL
{
    public enum LicenseCapabilities
    {
        /// <summary>
        /// ManagementService is fixed at 6, so values 3 to 5 are unused and DynamicsAx through
        /// OData take 7 to 11; existing values must not move if they are stored anywhere.
        /// </summary>
        Designer, Standard, ExcelOnly, ManagementService = 6, DynamicsAx, Db, Cubes, CRM, Mobile, HubSpot, OData,
        AxSourceSystemServices, CrmSourceSystemServices, NonAxRelationalSql, NonAxOlapSql, ODataSql, Database, SSASCubes, MobileOnly
    }
}
