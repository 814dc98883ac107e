/*
 * Ax7 names for the company field, the legal-entity table and its key and name fields. The field
 * name is lower-case dataAreaId, unlike AxConstants.DATA_AREA_ID.
 */
namespace CyriRen.Atlas6.Common.PCL.Query

{
    public static class Ax7Constants

    {

        public const string AX_DATA_AREA_ID_FIELD_NAME = "dataAreaId";




        public const string COMPANY_TABLE_NAME        = "LegalEntities";

        public const string COMPANY_TABLE_NAME_FIELD_NAME  = "LegalEntityId";

        public const string COMPANY_TABLE_LABEL_FIELD_NAME = "Name";

        

    }

}
