/*
 * Holds shared string constants and small helpers that build the keys and names used across the
 * program. Field keys take the form "dataSourceKey.fieldName", data source keys take the form
 * "type.name", and a child data source key puts the parent field key and a '~' in front. Names
 * with special characters are encoded by wrapping them in square brackets and doubling any ']'.
 * The regex helpers match that bracketed form, optionally preceded by a "T<n>." alias. Nested
 * static classes group attribute, node and type names by the element they describe.
 */
using System;

namespace CyriRen.Atlas6.Common.PCL
{
  public static class Constants
  {
    /// <summary>
    /// The serialized classes use this as their data contract namespace, so changing it changes the
    /// XML names that Server, each Service subtype and LogonCredential are written and read under.
    /// </summary>
    public const string XML_NAMESPACE = "http://www.atlas-schemas.example/Atlas6";

    /// <summary>
    /// Example: ("Ds", "Amount") gives "Ds.Amount". Neither argument is checked; String.Format
    /// writes a null as an empty part, so (null, "Amount") gives ".Amount".
    /// </summary>
    public static string CreateFieldKey(string dataSourceKey, string fieldName)
    {
      return (String.Format("{0}.{1}", dataSourceKey, fieldName));
    }

    /// <summary>
    /// The enum is written as its ToString text. With parent key "P.F", an enum value whose text is
    /// X, and name "Orders", the result is "P.F~X.Orders". The '~' separates the parent part from
    /// the child's own "type.name" part.
    /// </summary>
    public static string CreateChildDataSourceKey(string parentFieldKey, DataSourceType dataSourceType, string dsName)
    {
      return (String.Format(CHILD_DATASOURCE_KEY_FORMAT, parentFieldKey, dataSourceType, dsName));
    }

    /// <summary>
    /// Keys embed the enum member's name, so renaming an enum member changes every key built for
    /// it.
    /// </summary>
    public static string CreateDataSourceKey(DataSourceType dataSourceType, string dsName)
    {
      return (String.Format("{0}.{1}", dataSourceType, dsName));
    }

    public const char FILTER_FIELD_SEPARATOR = ',';
    /// <summary>
    /// CreateFieldKey and CreateDataSourceKey repeat these "{0}.{1}" layouts inline instead of
    /// reading these constants, so a change to either layout must be made in both places.
    /// CreateChildDataSourceKey does read CHILD_DATASOURCE_KEY_FORMAT.
    /// </summary>
    public const string FIELD_KEY_FORMAT = "{0}.{1}";
    public const string DATASOURCE_KEY_FORMAT = "{0}.{1}"; //DataSourceType, dsName
    public const string CHILD_DATASOURCE_KEY_FORMAT = "{0}~{1}.{2}"; //parentFieldKey, DataSourceType, dsName


    // Encoding a name
    public const String ENCODED_NAME_REGEX_PATTERN_MATCH = @"(?<{0}>\[(?:[^\]]|(?:\]\]))+\])";
    /// <summary>
    /// In String.Format only {0} is a placeholder; the square brackets are literal, so "abc"
    /// becomes "[abc]".
    /// </summary>
    public const String ENCODED_NAME_FORMAT_PATTERN = @"[{0}]";

    /// <summary>
    /// The pattern puts one bracketed name into the given named group. It needs an opening '[',
    /// then one or more items that are either a character other than ']' or a doubled "]]", then a
    /// closing ']'. So "[a]]b]" matches as a whole, while "[]" does not match at all.
    /// </summary>
    public static String GetEncodedNamePatternMatchFormat(String groupName)
    {
      return (String.Format(ENCODED_NAME_REGEX_PATTERN_MATCH, groupName));
    }

    // Encode a name so that can be used as a string with special characters
    public static String EncodeName(String name)
    {
      // Only an empty name is returned unchanged, since the match pattern needs at least one
      // character between the brackets; a null name throws here.
      if (name.Length == 0) return (name);
      String encodedName;
      // Doubling each ']' lets the match pattern and DecodeName tell an inner ']' from the closing
      // one: "a]b" becomes "a]]b" and then "[a]]b]".
      encodedName = name.Replace("]", "]]");
      return (String.Format(ENCODED_NAME_FORMAT_PATTERN, encodedName));
    }

    /// <summary>
    /// Aliases are this prefix followed by a number; see GetNewDataSourceAlias.
    /// </summary>
    public static readonly string DATASOURCE_ALIAS_PREFIX = "T";

    /// <summary>
    /// alias, field and fullField are regex group names, not the values being matched. The
    /// arguments are used in format order 3, 0, 1, 2. With groups "a", "f" and "full",
    /// "T3.[Amount]" matches with a = "T3" and f = "[Amount]". A bare "[Amount]" also matches, with
    /// a empty.
    /// </summary>
    public static string GetAliasFieldPattern(string fullField, string alias, string field)
    {
      return String.Format(@"(?<{3}>(?:(?<{0}>{1}\d+)\.)?{2})", alias, DATASOURCE_ALIAS_PREFIX, GetEncodedNamePatternMatchFormat(field), fullField);
    }

    // Decode a name that has been encoded
    public static String DecodeName(String name)
    {
      // Assumes the input came from EncodeName. The first and last characters are dropped whatever
      // they are, and then "]]" is undone, so "[a]]b]" becomes "a]]b" and then "a]b". Inputs of
      // two characters or fewer, such as "[]" or "", come back unchanged, and a null input throws.
      if (name.Length <= 2) return (name);
      return (name.Substring(1, name.Length - 2).Replace("]]", "]"));
    }

    public static string GetNewDataSourceAlias(System.Collections.IDictionary aliasToDsMap)
    {
      // The number comes from the map's current count: an empty map gives "T1" and a map with
      // three entries gives "T4". The map is not changed here, so the caller must add the returned
      // alias before asking again, or the same alias is returned.
      return (String.Format("{0}{1}", DATASOURCE_ALIAS_PREFIX, aliasToDsMap.Count + 1));
    }

    /// <summary>
    /// These are full CLR type names in the form Type.FullName returns, for example
    /// typeof(int).FullName is "System.Int32".
    /// </summary>
    public const string TYPE_STRING = "System.String";
    public const string TYPE_DATETIME = "System.DateTime";
    public const string TYPE_DOUBLE = "System.Double";
    public const string TYPE_INT = "System.Int32";
    public const string TYPE_INT64 = "System.Int64";
    public const string TYPE_DBNULL = "System.DBNull";

    /// <summary>
    /// Endpoint format for the net.pipe scheme. The single {0} is appended after the final
    /// underscore, so each distinct value gives a distinct endpoint.
    /// </summary>
    public const string PIPENAME = @"net.pipe://localhost/Global/Atlas6/ClientService/_{0}";
    /// <summary>
    /// The path is relative and uses a Windows separator; {0} = "abc" gives Cache\abc.cache.
    /// </summary>
    public const string CACHE_FILENAME = "Cache\\{0}.cache";

    public const string STR_DPAPI_ENTROPY = "DPAPI_ENTROPY_PLACEHOLDER";

    public static class DataConnectionAttribute
    {
      public const string REFERS_TO = "RefersTo";
      public const string LOCAL_PATH = "LocalPath";
      public const string SHARED_PATH = "SharedPath";
    }

    /// <summary>
    /// ViewAttributeName and TableAttributeName share their first seven names with identical
    /// values. The table set adds related-field, documentation and created/modified audit names.
    /// </summary>
    public static class ViewAttributeName
    {
      public const string NAME = "Name";
      public const string PRIMARY_INDEX = "PrimaryIndex";
      public const string SECURITY_KEY = "SecurityKey";
      public const string LABEL = "Label";
      public const string TABLE_GROUP = "TableGroup";
      public const string TITLE_FIELD1 = "TitleField1";
      public const string TITLE_FIELD2 = "TitleField2";
      public const string SAVE_DATA_PER_COMPANY = "SaveDataPerCompany";
    }

    public static class TableAttributeName
    {
      public const string NAME = "Name";
      public const string PRIMARY_INDEX = "PrimaryIndex";
      public const string SECURITY_KEY = "SecurityKey";
      public const string LABEL = "Label";
      public const string TABLE_GROUP = "TableGroup";
      public const string TITLE_FIELD1 = "TitleField1";
      public const string TITLE_FIELD2 = "TitleField2";
      public const string RELATED_FIELD = "RelatedField";
      public const string ARRAY_INDEX_RELATED_FIELD = "ArrayIndexRelatedField";
      public const string DEVELOPER_DOCUMENTATION = "DeveloperDocumentation";
      public const string MOD_DATETIME = "ModifiedDateTime";
      public const string MOD_DATE = "ModifiedDate";
      public const string MOD_TIME = "ModifiedTime";
      public const string MOD_BY = "ModifiedBy";
      public const string MOD_TRANS_ID = "ModifiedTransactionId";
      public const string CREATE_DATETIME = "CreatedDateTime";
      public const string CREATE_DATE = "CreatedDate";
      public const string CREATE_TIME = "CreatedTime";
      public const string CREATE_BY = "CreatedBy";
      public const string SAVE_DATA_PER_COMPANY = "SaveDataPerCompany";
    }

    /// <summary>
    /// These are the attribute names read from or written to a relation element.
    /// </summary>
    public static class RelationAttributeName
    {
      public const string TABLE = "Table";
      public const string RELATED_FIELD = "RelatedField";
      public const string VALUE = "Value";
      public const string NAME = "Name";
      public const string FIELD = "Field";
      public const string DIMENSION_FIELD_NAME = "DimensionFieldName";
    }

    /// <summary>
    /// Readers and writers of the data use the string values, and several constant names differ
    /// from their values, for example MANDATORY_FIELD is "Mandatory" and EXCLUDE_AS_SORT_FIELD is
    /// "ExcludeAsSortFields".
    /// </summary>
    public static class FieldAttributeName
    {
      public const string EXTENDED_DATA_TYPE = "ExtendedDataType";
      public const string HELP_TEXT = "HelpText";
      public const string LABEL = "Label";
      public const string NAME = "Name";
      public const string TYPE = "Type";
      public const string ENUM_TYPE = "EnumType";
      public const string STRING_SIZE = "StringSize";
      public const string CONFIGURATION_KEY = "ConfigurationKey";
      public const string VISIBLE = "Visible";
      public const string DATA_SOURCE = "DataSource";
      public const string DATA_SOURCE_ID = "DataSourceId";
      public const string DATA_SOURCE_KEY = "DataSourceKey";
      public const string DATA_FIELD = "DataField";
      public const string ENUM_VALUE = "EnumValue";
      public const string ALLOW_EDIT_ON_CREATE = "AllowEditOnCreate";
      public const string ALLOW_EDIT = "AllowEdit";
      public const string HELP = "Help";
      public const string ID = "Id";
      public const string ARRAY_LENGTH = "ArrayLength";
      public const string EXTENDS = "Extends";
      public const string REFERS_TO = "RefersTo";
      public const string KEY = "Key";
      public const string ARRAY_INDEX = "ArrayIndex";
      public const string MOD_DATETIME = "ModifiedDateTime";
      public const string MOD_BY = "ModifiedBy";
      public const string MOD_TRANS_ID = "ModifiedTransactionId";
      public const string CREATE_DATETIME = "CreatedDateTime";
      public const string CREATE_BY = "CreatedBy";
      public const string MOD_DATE = "ModifiedDate";
      public const string MOD_TIME = "ModifiedTime";
      public const string CREATE_DATE = "CreatedDate";
      public const string CREATE_TIME = "CreatedTime";
      public const string EDM_TYPE = "EdmType";

      // Crm fields
      public const string CRM_TYPE = "CrmType";
      public const string CRM_MONEY = "Money";
      public const string CRM_ENTITY_REF = "EntityReference";

      public const string NUMBER_SEQUENCE = "NumberSequence";
      public const string METHOD_CALL = "MethodCall";
      public const string UNIQUE_FIELD = "UniqueField";
      public const string DEFAULT_VALUE = "DefaultValue";
      public const string DEFAULT_VALUE_FROM_PARENT = "DefaultValueFromParent";
      public const string DEFAULT_VALUE_FROM_CHILD = "DefaultValueFromChild";
      public const string POSITIVE_FIELD_KEY = "PositiveFieldKey";
      public const string NEGATIVE_FIELD_KEY = "NegativeFieldKey";
      public const string OFFSET_ACCOUNT_KEY = "OffsetAccountKey";
      public const string METHOD_NAME = "MethodName";
      public const string DISABLE_FIELD_VALIDATION = "DisableFieldValidation";
      public const string MANDATORY_FIELD = "Mandatory";
      public const string IS_LEDGER_DIMENSION_FIELD = "IsLedgerDimensionField";
      public const string IS_DEFAULT_DIMENSION_FIELD = "IsDefaultDimensionField";
      public const string IS_LEDGER_ACT_TYPE_FIELD = "IsLedgerActTypeField";
      /// <summary>
      /// The constant name and its value are spelled differently, and only the value appears in the
      /// data.
      /// </summary>
      public const string IS_LEDGET_DIMENSION_WITH_SEGMENTS = "IsLedgerDimensionWithSegment";
      public const string DIMENSION_ATTRIBUTE_REC_ID = "DimensionAttributeRecId";
      public const string DIMENSION_FINANCIAL_TAG_CATEGORY = "DimensionFinancialTagCategory";
      public const string LOOKUP_SOURCE = "LookupSource";
      public const string DIMENSION_FIELD_NAME = "DimensionFieldName";
      public const string EXCLUDE_AS_SORT_FIELD = "ExcludeAsSortFields";
      public const string HIERARCHY_LEVEL = "HierarchyLevel";
      public const string PARENT_HIERARCHY = "ParentHierarchy";
      public const string LEVEL_NAME = "LevelName";
      public const string PARENT_LEVEL_UNIQUE_NAME = "ParentLevelUniqueName";
      public const string IS_DIMENSION = "IsDimension";
      public const string DIMENSION_RELATION = "DimensionRelation";
      public const string IS_DYNAMIC_DIMENSION = "IsDynamicDimension";
      public const string DIMENSION_LEGAL_ENTITY = "DimensionLegalEntityProperty";
      public const string DIMENSION_TYPE = "DimensionTypeProperty";
    }

    /// <summary>
    /// Node names for each licence kind and data source, plus the attribute names carried by a
    /// License node.
    /// </summary>
    public static class LicensePool
    {
      public const string LICENSE_POOL_NODE = "LicensePool";

      public const string DESIGNER_NAMED_USER_NODE = "DesignerNamedUser";
      public const string DESIGNER_CONCURRENT_NODE = "DesignerConcurrent";

      public const string STANDARD_NAMED_USER_NODE = "StandardNamedUser";
      public const string STANDARD_CONCURRENT_NODE = "StandardConcurrent";
      public const string MOBILE_CONCURRENT_NODE = "MobileConcurrent";

      public const string DYNAMICS_AX_NODE = "DynamicsAx";
      public const string DATABASE_NODE = "Database";
      public const string CUBES_NODE = "SSASCubes";
      public const string CRM_NODE = "Crm";
      public const string HUBSPOT_NODE = "HubSpot";
      public const string ODATA_NODE = "OData";

      public const string CONCURRENT_LIMIT = "ConcurrentLimit";

      public const string LICENSE_NODE = "License";
      public const string LICENSE_KEY_ATTRIBUTE = "Key";
      public const string LICENSE_TYPE_ATTRIBUTE = "LicenseType";
      public const string DISABLE_UPLOAD_ATTRIBUTE = "DisableUpload";
      public const string DISABLE_AUTOMATION_ATTRIBUTE = "DisableAutomation";
    }

    public static class ManagementServiceLicense
    {
      public const string ManagementServiceLicenseUserName = "AtlasManagementService";
    }

    public static class CommonAttributeName
    {
      public const string RAW_LABEL = "RawLabel";
      public const string RAW_HELP_TEXT = "RawHelpText";
    }

    /// <summary>
    /// TABLE_PREFIX uses the same letter as DATASOURCE_ALIAS_PREFIX, but the two are separate
    /// constants, so changing one does not change the other.
    /// </summary>
    public static class SQLite
    {
      public const string TABLE_PREFIX = "T";
      public const string FIELD_PREFIX = "f";
      public const string PARAM_PREFIX = "p";
      public const string COLUMN_PREFIX = "c";
    }

    public static class GroupName
    {
      public const string AUTO_REPORT = "AutoReport";
      public const string ATLAS_SIMPLE_SUMMARY = "AtlasSimpleSummary";
    }

    public static class Upload
    {
      /// <summary>
      /// This is message text, not a key.
      /// </summary>
      public const string UNIQUE_FIELD_REQUIRED = "At least one unique field is required.";
    }

    /// <summary>
    /// These are the type names that TypeUtil maps to CLR types. Enum, Guid and VarString have no
    /// case there, so they map to string with a null default.
    /// </summary>
    public static class SupportedTypes
    {
      public const string REAL = "Real";
      public const string ENUM = "Enum";
      public const string INT16 = "Int16";
      public const string INT64 = "Int64";
      public const string DATE = "Date";
      public const string STRING = "String";
      public const string INTEGER = "Integer";
      public const string DATETIME = "DateTime";
      public const string TIME = "Time";
      public const string VARSTRING = "VarString";
      public const string GUID = "Guid";
    }
  }
}
