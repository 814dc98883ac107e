/*
 * Defines string constants, grouped into nested static classes, for attribute, table, field,
 * class, method, relation and type names, and one lookup that picks ledger-period table and field
 * names by DataPlatform. Most members are public const strings, which C# copies into each
 * referencing assembly at compile time. Changing a value therefore takes effect in other projects
 * only after they are rebuilt. AxLedgerPeriod is the only nested class with logic. Its static
 * constructor fills a two-dimensional table once, and its accessors read one cell of that table
 * per call.
 */
using System;
using System.Collections.Generic;

namespace CyriRen.Atlas40.AtlasCommon
{
    /// <summary>
    /// Root container for the groups below, plus two top-level names. A value may appear under
    /// several nested classes, and each copy is a separate literal that must be edited on its own.
    /// </summary>
    public static class AxConstants
    {
        /// <summary>
        /// Shared field names kept at the top level rather than inside a group.
        /// </summary>
        public const string DATA_AREA_ID = "DataAreaId";
        public const string REC_ID = "RecId";

        /// <summary>
        /// Attribute names read from or written to field definitions. Several values repeat in
        /// AxTableAttributeName and AXTableOptionalFields, where they are separate copies of the
        /// same text.
        /// </summary>
        public static class AxFieldAttributeName
        {
            public const string EXTENDED_DATA_TYPE = "ExtendedDataType";
            public const string HELP_TEXT = "HelpText";
            public const string LABEL = "Label";
            public const string NAME = "Name";
            public const string TYPE = "Type";
            public const string STRING_SIZE = "StringSize";
            public const string CONFIGURATION_KEY = "ConfigurationKey";
            public const string VISIBLE = "Visible";

            /// <summary>
            /// Names for field binding and behaviour settings, such as data source, enum value,
            /// editability and key relations.
            /// </summary>
            public const string ENUM_TYPE = "EnumType";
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
            /// <summary>
            /// These five strings are identical to those in AXTableOptionalFields and to the
            /// like-named members of AxTableAttributeName.
            /// </summary>
            public const string MOD_DATETIME = "ModifiedDateTime";
            public const string MOD_BY = "ModifiedBy";
            public const string MOD_TRANS_ID = "ModifiedTransactionId";
            public const string CREATE_DATETIME = "CreatedDateTime";
            public const string CREATE_BY = "CreatedBy";

            /// <summary>
            /// Separate date and time attribute names, kept alongside the combined DateTime names
            /// above.
            /// </summary>
            public const string MOD_DATE = "ModifiedDate";
            public const string MOD_TIME = "ModifiedTime";
            public const string CREATE_DATE = "CreatedDate";
            public const string CREATE_TIME = "CreatedTime";

            public const string NUMBER_SEQUENCE = "NumberSequence";
            public const string METHOD_CALL = "MethodCall";
            public const string UNIQUE_FIELD = "UniqueField";

            /// <summary>
            /// Three default-value attribute names: one plain and two that name a parent or child
            /// source.
            /// </summary>
            public const string DEFAULT_VALUE = "DefaultValue";
            public const string DEFAULT_VALUE_FROM_PARENT = "DefaultValueFromParent";
            public const string DEFAULT_VALUE_FROM_CHILD = "DefaultValueFromChild";

            /// <summary>
            /// Key attribute names; the two posting-field names and the offset account name end in
            /// "Key", as the ledger dimension names below do.
            /// </summary>
            public const string POSITIVE_FIELD_KEY = "PositiveFieldKey";
            public const string NEGATIVE_FIELD_KEY = "NegativeFieldKey";
            public const string OFFSET_ACCOUNT_KEY = "OffsetAccountKey";


            public const string METHOD_NAME = "MethodName";
            public const string DISABLE_FIELD_VALIDATION = "DisableFieldValidation";
            /// <summary>
            /// The constant name ends in FIELD, but the string is just "Mandatory".
            /// </summary>
            public const string MANDATORY_FIELD = "Mandatory";
            public const string IS_LEDGER_DIMENSION_FIELD = "IsLedgerDimensionField";
            public const string IS_DEFAULT_DIMENSION_FIELD = "IsDefaultDimensionField";
            public const string IS_LEDGER_ACT_TYPE_FIELD = "IsLedgerActTypeField";

            /// <summary>
            /// The identifier is used as it stands; its value ends in the singular "Segment".
            /// </summary>
            public const string IS_LEDGET_DIMENSION_WITH_SEGMENTS = "IsLedgerDimensionWithSegment";
            public const string DIMENSION_ATTRIBUTE_REC_ID = "DimensionAttributeRecId";
            public const string LOOKUP_SOURCE = "LookupSource";
            public const string DIMENSION_FIELD_NAME = "DimensionFieldName";

            /// <summary>
            /// A static field, not a const, so its value is read at run time instead of being
            /// inlined into callers. It also cannot appear in switch case labels or attribute
            /// arguments. The value is plural: "ExcludeAsSortFields".
            /// </summary>
            public static string EXCLUDE_AS_SORT_FIELD = "ExcludeAsSortFields";

        }

        /// <summary>
        /// Picks ledger-period table and field names by DataPlatform. Ax4 and Ax2009 share one set
        /// of names, and Ax2012, Ax2012R2 and Ax2012R3 share a second set.
        /// </summary>
        public static class AxLedgerPeriod
        {
            /// <summary>
            /// Names for the Ax4 and Ax2009 rows, public so callers can also use them directly.
            /// </summary>
            public const string LEDGER_PERIOD_AX4_2009 = @"LedgerPeriod";
            public const string PERIOD_START_AX4_2009 = @"PeriodStart";
            public const string PERIOD_END_AX4_2009 = @"PeriodEnd";
            public const string COMMENTARIES_AX4_2009 = @"Commentaries";
            public const string PERIOD_CODE_AX4_2009 = @"PeriodCode";
            public const string PERIOD_CODE_NORMAL_AX4_2009 = @"Normal";

            /// <summary>
            /// Each key has the form "Table.&lt;table&gt;.&lt;field&gt;". For example, "Table." +
            /// "LedgerPeriod" + "." + "PeriodStart" gives PERIOD_START_KEY_AX4_2009.
            /// </summary>
            public const string PERIOD_START_KEY_AX4_2009 = @"Table.LedgerPeriod.PeriodStart";
            public const string PERIOD_END_KEY_AX4_2009 = @"Table.LedgerPeriod.PeriodEnd";
            public const string COMMENTARIES_KEY_AX4_2009 = @"Table.LedgerPeriod.Commentaries";

            /// <summary>
            /// Names for the three Ax2012 rows. They are private, so callers reach them only
            /// through the accessors below. They are static fields, so their initializers run
            /// before the static constructor body that copies them into Labels.
            /// </summary>
            private static string LEDGER_PERIOD_AX2012 = @"FiscalCalendarPeriod";
            private static string PERIOD_START_AX2012 = @"StartDate";
            private static string PERIOD_END_AX2012 = @"EndDate";
            private static string COMMENTARIES_AX2012 = @"Description";
            private static string PERIOD_CODE_AX2012 = @"Type";
            private static string PERIOD_CODE_NORMAL_AX2012 = @"Operating";

            /// <summary>
            /// Same key form as above, built on the FiscalCalendarPeriod table name and its
            /// StartDate, EndDate and Description fields.
            /// </summary>
            private static string PERIOD_START_KEY_AX2012 = @"Table.FiscalCalendarPeriod.StartDate";
            private static string PERIOD_END_KEY_AX2012 = @"Table.FiscalCalendarPeriod.EndDate";
            private static string COMMENTARIES_KEY_AX2012 = @"Table.FiscalCalendarPeriod.Description";
            
            /// <summary>
            /// Column index into Labels. Members take default numbering, so LedgerPeriod is 0 and
            /// CommentariesKey is 8, which gives nine columns.
            /// </summary>
            private enum LedgerLabels
            {
                LedgerPeriod,
                PeriodStart,
                PeriodEnd,
                Commentaries,
                PeriodCode,
                PeriodCodeNormal,
                PeriodStartKey,
                PeriodEndKey,
                CommentariesKey
            }

            /// <summary>
            /// Rows are indexed by (int)DataPlatform and columns by (int)LedgerLabels. Sizing by
            /// member count means the rows line up only when DataPlatform values run from 0 to one
            /// less than its member count. A larger value makes an accessor throw
            /// IndexOutOfRangeException.
            /// </summary>
            private static readonly string[,] Labels = new string[Enum.GetValues(typeof(DataPlatform)).Length, Enum.GetValues(typeof(LedgerLabels)).Length];
            

            /// <summary>
            /// Runs once, before the first accessor call, and after the static initializers above
            /// have allocated Labels and set the private name fields. Any DataPlatform row that is
            /// not assigned here keeps null in every cell, so its accessors return null.
            /// </summary>
            static AxLedgerPeriod()
            {
                // The chained assignment evaluates right to left and stores the same string in
                // both the Ax4 row and the Ax2009 row. Each line below does this for one column.
                Labels[(int)DataPlatform.Ax2009, (int)LedgerLabels.LedgerPeriod] = Labels[(int)DataPlatform.Ax4, (int)LedgerLabels.LedgerPeriod] = LEDGER_PERIOD_AX4_2009;
                Labels[(int)DataPlatform.Ax2009, (int)LedgerLabels.PeriodStart] = Labels[(int)DataPlatform.Ax4, (int)LedgerLabels.PeriodStart] = PERIOD_START_AX4_2009;
                Labels[(int)DataPlatform.Ax2009, (int)LedgerLabels.PeriodEnd] = Labels[(int)DataPlatform.Ax4, (int)LedgerLabels.PeriodEnd] = PERIOD_END_AX4_2009;
                Labels[(int)DataPlatform.Ax2009, (int)LedgerLabels.Commentaries] = Labels[(int)DataPlatform.Ax4, (int)LedgerLabels.Commentaries] = COMMENTARIES_AX4_2009;
                Labels[(int)DataPlatform.Ax2009, (int)LedgerLabels.PeriodCode] = Labels[(int)DataPlatform.Ax4, (int)LedgerLabels.PeriodCode] = PERIOD_CODE_AX4_2009;
                Labels[(int)DataPlatform.Ax2009, (int)LedgerLabels.PeriodCodeNormal] = Labels[(int)DataPlatform.Ax4, (int)LedgerLabels.PeriodCodeNormal] = PERIOD_CODE_NORMAL_AX4_2009;
                Labels[(int)DataPlatform.Ax2009, (int)LedgerLabels.PeriodStartKey] = Labels[(int)DataPlatform.Ax4, (int)LedgerLabels.PeriodStartKey] = PERIOD_START_KEY_AX4_2009;
                Labels[(int)DataPlatform.Ax2009, (int)LedgerLabels.PeriodEndKey] = Labels[(int)DataPlatform.Ax4, (int)LedgerLabels.PeriodEndKey] = PERIOD_END_KEY_AX4_2009;
                Labels[(int)DataPlatform.Ax2009, (int)LedgerLabels.CommentariesKey] = Labels[(int)DataPlatform.Ax4, (int)LedgerLabels.CommentariesKey] = COMMENTARIES_KEY_AX4_2009;


                // The Ax2012 row takes the FiscalCalendarPeriod names. The R2 and R3 blocks that
                // follow store exactly the same nine strings.
                Labels[(int)DataPlatform.Ax2012, (int)LedgerLabels.LedgerPeriod] = LEDGER_PERIOD_AX2012;
                Labels[(int)DataPlatform.Ax2012, (int)LedgerLabels.PeriodStart] = PERIOD_START_AX2012;
                Labels[(int)DataPlatform.Ax2012, (int)LedgerLabels.PeriodEnd] = PERIOD_END_AX2012;
                Labels[(int)DataPlatform.Ax2012, (int)LedgerLabels.Commentaries] = COMMENTARIES_AX2012;
                Labels[(int)DataPlatform.Ax2012, (int)LedgerLabels.PeriodCode] = PERIOD_CODE_AX2012;
                Labels[(int)DataPlatform.Ax2012, (int)LedgerLabels.PeriodCodeNormal] = PERIOD_CODE_NORMAL_AX2012;
                Labels[(int)DataPlatform.Ax2012, (int)LedgerLabels.PeriodStartKey] = PERIOD_START_KEY_AX2012;
                Labels[(int)DataPlatform.Ax2012, (int)LedgerLabels.PeriodEndKey] = PERIOD_END_KEY_AX2012;
                Labels[(int)DataPlatform.Ax2012, (int)LedgerLabels.CommentariesKey] = COMMENTARIES_KEY_AX2012;

                
                // The Ax2012R2 row repeats the Ax2012 strings column for column.
                Labels[(int)DataPlatform.Ax2012R2, (int)LedgerLabels.LedgerPeriod] = LEDGER_PERIOD_AX2012;
                Labels[(int)DataPlatform.Ax2012R2, (int)LedgerLabels.PeriodStart] = PERIOD_START_AX2012;
                Labels[(int)DataPlatform.Ax2012R2, (int)LedgerLabels.PeriodEnd] = PERIOD_END_AX2012;
                Labels[(int)DataPlatform.Ax2012R2, (int)LedgerLabels.Commentaries] = COMMENTARIES_AX2012;
                Labels[(int)DataPlatform.Ax2012R2, (int)LedgerLabels.PeriodCode] = PERIOD_CODE_AX2012;
                Labels[(int)DataPlatform.Ax2012R2, (int)LedgerLabels.PeriodCodeNormal] = PERIOD_CODE_NORMAL_AX2012;
                Labels[(int)DataPlatform.Ax2012R2, (int)LedgerLabels.PeriodStartKey] = PERIOD_START_KEY_AX2012;
                Labels[(int)DataPlatform.Ax2012R2, (int)LedgerLabels.PeriodEndKey] = PERIOD_END_KEY_AX2012;
                Labels[(int)DataPlatform.Ax2012R2, (int)LedgerLabels.CommentariesKey] = COMMENTARIES_KEY_AX2012;


                // The Ax2012R3 row repeats the Ax2012 strings column for column.
                Labels[(int)DataPlatform.Ax2012R3, (int)LedgerLabels.LedgerPeriod] = LEDGER_PERIOD_AX2012;
                Labels[(int)DataPlatform.Ax2012R3, (int)LedgerLabels.PeriodStart] = PERIOD_START_AX2012;
                Labels[(int)DataPlatform.Ax2012R3, (int)LedgerLabels.PeriodEnd] = PERIOD_END_AX2012;
                Labels[(int)DataPlatform.Ax2012R3, (int)LedgerLabels.Commentaries] = COMMENTARIES_AX2012;
                Labels[(int)DataPlatform.Ax2012R3, (int)LedgerLabels.PeriodCode] = PERIOD_CODE_AX2012;
                Labels[(int)DataPlatform.Ax2012R3, (int)LedgerLabels.PeriodCodeNormal] = PERIOD_CODE_NORMAL_AX2012;
                Labels[(int)DataPlatform.Ax2012R3, (int)LedgerLabels.PeriodStartKey] = PERIOD_START_KEY_AX2012;
                Labels[(int)DataPlatform.Ax2012R3, (int)LedgerLabels.PeriodEndKey] = PERIOD_END_KEY_AX2012;
                Labels[(int)DataPlatform.Ax2012R3, (int)LedgerLabels.CommentariesKey] = COMMENTARIES_KEY_AX2012;
            }

            /// <summary>
            /// Example: LedgerPeriod(DataPlatform.Ax2012R2) reads Labels[(int)Ax2012R2, 0] and
            /// returns "FiscalCalendarPeriod". With Ax4 or Ax2009 it returns "LedgerPeriod".
            /// </summary>
            public static string LedgerPeriod(DataPlatform dataPlatform)
            {
                return Labels[(int)dataPlatform, (int)LedgerLabels.LedgerPeriod];
            }

            /// <summary>
            /// Reads column 1 of the platform's row. Returns "PeriodStart" for the Ax4 and Ax2009
            /// rows and "StartDate" for the Ax2012 rows.
            /// </summary>
            public static string Periodstart(DataPlatform dataPlatform)
            {
                return Labels[(int)dataPlatform, (int)LedgerLabels.PeriodStart];
            }

            /// <summary>
            /// Reads column 2: "PeriodEnd" or "EndDate", depending on the platform's row.
            /// </summary>
            public static string PeriodEnd(DataPlatform dataPlatform)
            {
                return Labels[(int)dataPlatform, (int)LedgerLabels.PeriodEnd];
            }

            /// <summary>
            /// Reads column 3: "Commentaries" or "Description", depending on the platform's row.
            /// </summary>
            public static string Commentaries(DataPlatform dataPlatform)
            {
                return Labels[(int)dataPlatform, (int)LedgerLabels.Commentaries];
            }

            /// <summary>
            /// Reads column 4: "PeriodCode" for Ax4 and Ax2009, and "Type" for the Ax2012 rows.
            /// </summary>
            public static string PeriodCode(DataPlatform dataPlatform)
            {
                return Labels[(int)dataPlatform, (int)LedgerLabels.PeriodCode];
            }

            /// <summary>
            /// Reads column 5, the string paired with PeriodCode in this table: "Normal" for Ax4
            /// and Ax2009, and "Operating" for the Ax2012 rows.
            /// </summary>
            public static string PeriodCodeNormal(DataPlatform dataPlatform)
            {
                return Labels[(int)dataPlatform, (int)LedgerLabels.PeriodCodeNormal];
            }

            /// <summary>
            /// Reads column 6. For Ax2012R3 it returns "Table.FiscalCalendarPeriod.StartDate".
            /// </summary>
            public static string PeriodStartKey(DataPlatform dataPlatform)
            {
                return Labels[(int)dataPlatform, (int)LedgerLabels.PeriodStartKey];
            }

            /// <summary>
            /// Reads column 7, the "Table.&lt;table&gt;.&lt;field&gt;" key for the period end field
            /// of the platform's row.
            /// </summary>
            public static string PeriodEndKey(DataPlatform dataPlatform)
            {
                return Labels[(int)dataPlatform, (int)LedgerLabels.PeriodEndKey];
            }

            /// <summary>
            /// Reads column 8, the last column, which holds the key for the commentaries or
            /// description field.
            /// </summary>
            public static string CommentariesKey(DataPlatform dataPlatform)
            {
                return Labels[(int)dataPlatform, (int)LedgerLabels.CommentariesKey];
            }

        }

        /// <summary>
        /// Holds the same five strings as the MOD_ and CREATE_ members of AxFieldAttributeName, as
        /// separate literals. Changing one copy does not change the others.
        /// </summary>
        public static class AXTableOptionalFields
        {
            public const string MOD_DATETIME = "ModifiedDateTime";
            public const string MOD_BY = "ModifiedBy";
            public const string MOD_TRANS_ID = "ModifiedTransactionId";
            public const string CREATE_DATETIME = "CreatedDateTime";
            public const string CREATE_BY = "CreatedBy";
        }

        /// <summary>
        /// Class and function names held as strings. Each keeps its exact casing, for example the
        /// lowercase "date2str" and "infoLog".
        /// </summary>
        public static class AxClassNameConstants
        {
            public const string DATE_2_STR = "date2str";
            public const string DICT_TABLE = "DictTable";
            public const string DICTIONARY = "Dictionary";
            public const string TREE_NODE = "TreeNode";
            public const string LABEL = "Label";
            public const string DICT_VIEW = "DictView";
            public const string DICT_FIELD = "DictField";
            public const string SYS_DICT_TABLE = "SysDictTable";
            public const string SYS_DICT_FIELD = "SysDictField";
            public const string SYS_DICT_TYPE = "SysDictType";
            public const string SYS_DICT_ENUM = "SysDictEnum";
            public const string DICT_ENUM = "DictEnum";
            public const string DICT_TYPE = "DictType";
            /// <summary>
            /// The only entry here with the "Atlas40" prefix in its value.
            /// </summary>
            public const string LABEL_SEARCH = "Atlas40LabelSearch";
            public const string QUERY = "Query";
            public const string QUERY_RUN = "QueryRun";
            public const string NUMBER_SEQ = "NumberSeq";
            public const string INFO_LOG = "infoLog";
            public const string X_DATAAREA = "xDataArea";
            public const string GLOBAL = "Global";
            public const string DICT_RELATION = "DictRelation";
        }

        /// <summary>
        /// Attribute names for raw label and help text, used by neither the field nor the table
        /// groups.
        /// </summary>
        public static class AxCommonAttributeName
        {
            public const string RAW_LABEL = "RawLabel";
            public const string RAW_HELP_TEXT = "RawHelpText";
        }

        /// <summary>
        /// Names for the LedgerPeriodCode table. Keys follow the same
        /// "Table.&lt;table&gt;.&lt;field&gt;" form as AxLedgerPeriod, for example
        /// "Table.LedgerPeriodCode.Code".
        /// </summary>
        public static class AxDateInterval
        {
            public const string LEDGER_PERIOD_CODE = @"LedgerPeriodCode";
            public const string CODE_FIELD_NAME = @"Code";
            public const string CODE_FIELD_KEY = @"Table.LedgerPeriodCode.Code";
            /// <summary>
            /// TXT_FIELD_NAME has a field name but no matching key or label constant in this group.
            /// </summary>
            public const string TXT_FIELD_NAME = @"Txt";
            public const string FROM_DATE_FIELD_NAME = @"FromDate";
            public const string FROM_DATE_KEY = @"Table.LedgerPeriodCode.FromDate";
            /// <summary>
            /// These two label values are display text containing spaces, not field names.
            /// </summary>
            public const string FROM_DATE_LABEL = @"From Date";
            public const string TO_DATE_FIELD_NAME = @"ToDate";
            public const string TO_DATE_KEY = @"Table.LedgerPeriodCode.ToDate";
            public const string TO_DATE_LABEL = @"To Date";

        }

        /// <summary>
        /// Two group names held as verbatim strings.
        /// </summary>
        public static class AxGroupName
        {
            public const string AUTO_REPORT = @"AutoReport";
            public const string ATLAS_SIMPLE_SUMMARY = @"AtlasSimpleSummary";
        }

        /// <summary>
        /// Method names held as strings. Casing varies between entries, for example "AddLink" and
        /// "AddDataSource" against "addField" and "addSortField", and each value keeps its exact
        /// text.
        /// </summary>
        public static class AxMethodNameConstants
        {
            public const string ENUM_NAME = "enumName";
            public const string TYPE_NAME = "typeName";
            public const string ALLOW_EDIT_ON_CREATE = "allowEditOnCreate";
            public const string ALLOW_EDIT = "allowEdit";
            public const string MANDATORY = "mandatory";
            public const string VISIBLE = "visible";
            public const string BASE_TYPE = "baseType";
            public const string ID = "id";
            public const string CURRENT = "current";
            public const string MOVE_NEXT = "moveNext";
            public const string IS_EXTENDED_FROM = "isExtendedFrom";
            public const string GET_ENUMERATOR = "getEnumerator";
            public const string FIND_NODE = "findNode";
            /// <summary>
            /// This name ends in the plural "AOTgetProperties", while AOT_GET_PROPERTY below is the
            /// singular "AOTgetProperty"; the two are distinct strings.
            /// </summary>
            public const string AOT_GET_PROPERTIES = "AOTgetProperties";
            public const string TREE_NODE_NAME = "treeNodeName";

            public const string ADD_SORT_FIELD = "addSortField";
            public const string JOIN_MODE = "joinMode";
            public const string FETCH_MODE = "fetchMode";
            public const string RELATIONS = "relations";
            public const string ADD_LINK = "AddLink";
            public const string AOT_GET_PROPERTY = "AOTgetProperty";
            public const string AOT_FIND_CHILD = "AOTfindChild";
            public const string AOT_CHILD_NODE_COUNT = "AOTChildNodeCount";
            public const string AOT_FIRST_CHILD = "AOTFirstChild";
            public const string APPL_OBJECT_ID = "applObjectId";
            public const string AOT_NEXT_SIBLING = "AOTnextSibling";
            /// <summary>
            /// The name-to-id conversions use the digit 2 in their values, as in "fieldName2Id",
            /// even where the constant spells TO.
            /// </summary>
            public const string FIELD_NAME_TO_ID = "fieldName2Id";
            public const string ENUM_NAME_2_ID = "enumName2Id";
            public const string TABLE_NAME_TO_ID = "tableName2Id";
            public const string TABLE_NAME = "tableName";
            public const string TYPE_NAME_TO_ID = "typeName2Id";
            public const string SYMBOL_TO_VALUE = "symbol2Value";
            public const string VALUE_TO_NAME = "value2Name";
            public const string LABEL = "label";
            public const string HELP = "help";
            public const string EXTRACT_STRING = "extractString";
            public const string TABLE_NEXT = "tableNext";
            public const string IS_VIEW = "isView";
            public const string IS_MAP = "isMap";
            public const string NAME = "Name";
            public const string SEARCH_LABEL = "searchLabel";
            public const string ADD_DATA_SOURCE = "AddDataSource";
            public const string ADD_RANGE = "AddRange";
            public const string VALUE = "value";
            public const string ADD_FIELD = "addField";
            public const string ORDER_MODE = "orderMode";
            public const string FIELDS = "Fields";
            public const string TYPE_ID = "typeId";
            public const string EXTEND = "extend";
            public const string ENUM_ID = "enumId";
            public const string HELP_LABEL_ID = "helpLabelId";
            public const string LABEL_LABEL = "labelLabel";
            public const string LABEL_LABEL_ID = "labelLabelId";
            public const string GET = "get";
            public const string NEXT = "Next";

            public const string RESET = "reset";
            public const string SET_DEFAULT_COMPANY = "setDefaultCompany";
            public const string AOT_NAME = "AOTname";

            public const string CONFIGURATION_KEY_ID = "configurationKeyId";
            public const string CONFIGURATION_KEY_NAME = "configurationKeyName";
            public const string VALUES = "values";
            /// <summary>
            /// The index2 family of method names: name, symbol, value, label, label id and
            /// configuration key.
            /// </summary>
            public const string INDEX_TO_NAME = "index2Name";
            public const string INDEX_TO_SYMBOL = "index2Symbol";
            public const string INDEX_TO_VALUE = "index2Value";
            public const string INDEX_TO_LABEL = "index2Label";
            public const string INDEX_TO_LABEL_ID = "index2LabelId";
            public const string INDEX_TO_CONFIGURATION_KEY = "index2ConfigurationKey";
            public const string ENUM_OBJECT = "enumObject";
            public const string PARM_NUMBER_SEQUENCE_CODE = "parmNumberSequenceCode";
            /// <summary>
            /// "num" is also held, as a separate literal, in NumberSequence.NUM.
            /// </summary>
            public const string NUM = "num";
            public const string TEXT = "text";
            public const string CLEAR = "Clear";
            public const string ENABLE_POSITION_PAGING = "enablePositionPaging";

            public const string ADD_PAGE_RANGE = "addPageRange";
            public const string RIGHTS = "rights";
            public const string CHECK_ACCESSIBLE = "checkAccessible";
            public const string ALLOW_CROSS_COMPANY = "allowCrossCompany";
            public const string ADD_COMPANY_RANGE = "addCompanyRange";
            public const string LOAD_NAME_RELATION = "loadNameRelation";
            public const string ADD_RELATION = "addRelation";
            /// <summary>
            /// The constant name reads IS_TIME_TYPE while its value is "isTypeTime"; callers
            /// receive the value.
            /// </summary>
            public const string IS_TIME_TYPE = "isTypeTime";
}

        /// <summary>
        /// Attribute names for relation entries. NAME and VALUE repeat strings found in other
        /// groups.
        /// </summary>
        public static class AxRelationAttributeName
        {
            public const string TABLE = "Table";
            public const string RELATED_FIELD = "RelatedField";
            public const string VALUE = "Value";
            public const string NAME = "Name";
            public const string FIELD = "Field";
        }

        /// <summary>
        /// Table-level attribute names, including both the combined DateTime and the separate Date
        /// and Time forms for the modified and created names.
        /// </summary>
        public static class AxTableAttributeName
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
        /// Type names held as strings, prefixed AX_. They include both "String" and "VarString",
        /// and both "Date" and "DateTime".
        /// </summary>
        public static class AxType
        {
            public const string AX_REAL = "Real";
            public const string AX_ENUM = "Enum";
            public const string AX_INT64 = "Int64";
            public const string AX_DATE = "Date";
            public const string AX_STRING = "String";
            public const string AX_INTEGER = "Integer";
            public const string AX_DATETIME = "DateTime";
            public const string AX_TIME = "Time";
            public const string AX_VARSTRING = "VarString";
        }

        /// <summary>
        /// Every value here also appears, under the same constant name, in AxTableAttributeName.
        /// </summary>
        public static class AxViewAttributeName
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

        /// <summary>
        /// Table, field and method names for number sequences.
        /// </summary>
        public static class NumberSequence
        {
            public const string AX_NUMBER_SEQUENCE_TABLE = "NumberSequenceTable";
            /// <summary>
            /// The data area id string "Shared", kept beside DATA_AREA_FIELD.
            /// </summary>
            public const string AX_SHARED_DATAAREA_ID = "Shared";
            public const string DATA_AREA_FIELD = "DataArea";
            public const string NUMBERSEQUENCE_FIELD = "NumberSequence";
            public const string AX_NUMBER_SEQUENCE_TABLE_SCOPE = "NumberSequenceScope";
            /// <summary>
            /// Holds the same string as AX_NUMBER_SEQUENCE_TABLE_SCOPE just above, so one text
            /// serves as both a table name and a field name.
            /// </summary>
            public const string NUMBERSEQUENCE_SCOPE_FIELD = "NumberSequenceScope";
            public const string NEW_GET_NUM_FROM_ID = "newGetNumFromId";
            /// <summary>
            /// Same value as AxMethodNameConstants.NUM, kept as a separate literal.
            /// </summary>
            public const string NUM = "num";
        }
    }
}
