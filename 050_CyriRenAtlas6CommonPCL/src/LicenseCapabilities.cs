using CyriRen.Atlas6.Common.Attributes;

namespace CyriRen.Atlas6.Common.PCL
{
    public enum LicenseCapabilities
    {
        /// <summary>
        /// ManagementService is fixed at 6, so values 3 to 5 are unused and DynamicsAx through
        /// OData take 7 to 11; existing values must not move if they are stored anywhere.
        /// </summary>
        // Every member carries a label: LicensePoolLicense builds its label map from them by reflection.
        [EnumLabel("Designer")] Designer,
        [EnumLabel("Standard")] Standard,
        [EnumLabel("Excel Only")] ExcelOnly,
        [EnumLabel("Management Service")] ManagementService = 6,
        [EnumLabel("Dynamics AX")] DynamicsAx,
        [EnumLabel("Database")] Db,
        [EnumLabel("OLAP Cubes")] Cubes,
        [EnumLabel("Dynamics CRM")] CRM,
        [EnumLabel("Mobile")] Mobile,
        [EnumLabel("HubSpot")] HubSpot,
        [EnumLabel("OData")] OData,
        [EnumLabel("AX Source System Services")] AxSourceSystemServices,
        [EnumLabel("CRM Source System Services")] CrmSourceSystemServices,
        [EnumLabel("Non-AX Relational SQL")] NonAxRelationalSql,
        [EnumLabel("Non-AX OLAP SQL")] NonAxOlapSql,
        [EnumLabel("OData SQL")] ODataSql,
        [EnumLabel("Database")] Database,
        [EnumLabel("SSAS Cubes")] SSASCubes,
        [EnumLabel("Mobile Only")] MobileOnly,
        [EnumLabel("Development")] Development,
        [EnumLabel("Development and Production")] DevelopmentAndProduction,
        [EnumLabel("Development NFR")] DevelopmentNFR,
        [EnumLabel("Development Trial")] DevelopmentTrial,
        [EnumLabel("RD Complete")] RDComplete,
        [EnumLabel("Runtime")] Runtime,
        [EnumLabel("Runtime NFR")] RuntimeNFR,
        [EnumLabel("Runtime Trial")] RuntimeTrial,
        // Used by CyriRen.Atlas6.ManagementServiceLibrary (063).
        [EnumLabel("Administration")] Administration,
        [EnumLabel("Design")] Design,
        [EnumLabel("Design and Runtime")] DesignRuntime,
        [EnumLabel("Automation")] Automation,
        [EnumLabel("Mobile Processor Limited")] MobileProcessorLimited,
    }
}
