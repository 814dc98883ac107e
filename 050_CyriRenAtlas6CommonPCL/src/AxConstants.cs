/*
 * Supplies the string names of AX tables, fields, classes and methods that query code passes
 * around, plus field keys built from those names. Most values are compile-time constants. The
 * date-interval and ledger-period keys are static readonly strings, computed once through
 * Constants.CreateDataSourceKey and Constants.CreateFieldKey when their class is initialised.
 * AxLedgerPeriod maps a DataPlatform to that platform's ledger-period table and field names
 * through a two-dimensional lookup table, which its static constructor fills. Callers get a
 * platform's names by calling an accessor such as PeriodStartKey(platform), and do not read the
 * private fields.
 */
using System;
using System.Collections.Generic;

namespace CyriRen.Atlas6.Common.PCL
{
    /// <summary>
    /// Every value here is a public const or static readonly string. A const is copied into calling
    /// assemblies at compile time, so a changed value reaches them only after they are rebuilt; the
    /// readonly keys are read at run time.
    /// </summary>
    public static class AxConstants
    {
        /// <summary>
        /// Capitalised DataAreaId. Ax7Constants.AX_DATA_AREA_ID_FIELD_NAME holds dataAreaId
        /// instead, so an ordinal, case-sensitive comparison treats the two as different names.
        /// </summary>
        public const string DATA_AREA_ID = "DataAreaId";
        public const string DATA_AREA_TABLE = "DataArea";
        public const string REC_ID = "RecId";

        /// <summary>
        /// Names and labels for the LedgerPeriodCode table. Each *_KEY field combines the same
        /// data-source key, a Table source named LedgerPeriodCode, with one field name, so all four
        /// keys share their data-source part.
        /// </summary>
        public static class AxDateInterval
        {
            public const string LEDGER_PERIOD_CODE = "LedgerPeriodCode";

            public const string CODE_FIELD_NAME = "Code";
            /// <summary>
            /// Static readonly rather than const because the value comes from a method call; it is
            /// built once, when AxDateInterval is initialised.
            /// </summary>
            public static readonly string CODE_FIELD_KEY = Constants.CreateFieldKey(Constants.CreateDataSourceKey(DataSourceType.Table, LEDGER_PERIOD_CODE), CODE_FIELD_NAME);

            public const string TXT_FIELD_NAME = "Txt";
            public static readonly string TXT_KEY = Constants.CreateFieldKey(Constants.CreateDataSourceKey(DataSourceType.Table, LEDGER_PERIOD_CODE), TXT_FIELD_NAME);

            public const string FROM_DATE_FIELD_NAME = "FromDate";
            public const string FROM_DATE_LABEL = "From Date";
            public static readonly string FROM_DATE_KEY = Constants.CreateFieldKey(Constants.CreateDataSourceKey(DataSourceType.Table, LEDGER_PERIOD_CODE), FROM_DATE_FIELD_NAME);

            public const string TO_DATE_FIELD_NAME = "ToDate";
            public const string TO_DATE_LABEL = "To Date";
            public static readonly string TO_DATE_KEY = Constants.CreateFieldKey(Constants.CreateDataSourceKey(DataSourceType.Table, LEDGER_PERIOD_CODE), TO_DATE_FIELD_NAME);

        }

        /// <summary>
        /// Resolves ledger-period table and field names per platform. Ax2009 uses LedgerPeriod with
        /// PeriodStart, PeriodEnd, Commentaries and PeriodCode. Ax2012, Ax2012R2 and Ax2012R3 share
        /// FiscalCalendarPeriod with StartDate, EndDate, Description and Type.
        /// </summary>
        public static class AxLedgerPeriod

        {

            /// <summary>
            /// Gives the column index into Labels, from LedgerPeriod at 0 to CommentariesKey at 8.
            /// The array's width comes from this enum's member count, so adding a member widens
            /// every row, but the new cells stay null until the static constructor sets them.
            /// </summary>
            private enum LedgerLabels { LedgerPeriod, PeriodStart, PeriodEnd, Commentaries, PeriodCode, PeriodCodeNormal, PeriodStartKey, PeriodEndKey, CommentariesKey };



            /// <summary>
            /// The public *_AX4_2009 values fill the Ax2009 row and can also be read directly. The
            /// Ax2012 names below are private and can be reached only through the accessors.
            /// </summary>
            public const string LEDGER_PERIOD_AX4_2009 = "LedgerPeriod";



            public const string PERIOD_START_AX4_2009 = "PeriodStart";



            public static readonly string PERIOD_START_KEY_AX4_2009 = Constants.CreateFieldKey(Constants.CreateDataSourceKey(DataSourceType.Table, LEDGER_PERIOD_AX4_2009), PERIOD_START_AX4_2009);



            public const string PERIOD_END_AX4_2009 = "PeriodEnd";



            public static readonly string PERIOD_END_KEY_AX4_2009 = Constants.CreateFieldKey(Constants.CreateDataSourceKey(DataSourceType.Table, LEDGER_PERIOD_AX4_2009), PERIOD_END_AX4_2009);



            public const string COMMENTARIES_AX4_2009 = "Commentaries";



            public static readonly string COMMENTARIES_KEY_AX4_2009 = Constants.CreateFieldKey(Constants.CreateDataSourceKey(DataSourceType.Table, LEDGER_PERIOD_AX4_2009), COMMENTARIES_AX4_2009);



            public const string PERIOD_CODE_AX4_2009 = "PeriodCode";



            public const string PERIOD_CODE_NORMAL_AX4_2009 = "Normal";



            /// <summary>
            /// The Ax2012 names are private static fields, not consts, so field initialisers set
            /// them in textual order. They must stay above the readonly keys that read them;
            /// otherwise those keys would be built before the names are set.
            /// </summary>
            private static string LEDGER_PERIOD_AX2012 = "FiscalCalendarPeriod";



            private static string PERIOD_START_AX2012 = "StartDate";



            /// <summary>
            /// Built from FiscalCalendarPeriod and StartDate, which are both initialised above. The
            /// same key fills the Ax2012, Ax2012R2 and Ax2012R3 rows.
            /// </summary>
            private static readonly string PERIOD_START_KEY_AX2012 = Constants.CreateFieldKey(Constants.CreateDataSourceKey(DataSourceType.Table, LEDGER_PERIOD_AX2012), PERIOD_START_AX2012);



            private static string PERIOD_END_AX2012 = "EndDate";



            private static readonly string PERIOD_END_KEY_AX2012 = Constants.CreateFieldKey(Constants.CreateDataSourceKey(DataSourceType.Table, LEDGER_PERIOD_AX2012), PERIOD_END_AX2012);



            private static string COMMENTARIES_AX2012 = "Description";



            private static readonly string COMMENTARIES_KEY_AX2012 = Constants.CreateFieldKey(Constants.CreateDataSourceKey(DataSourceType.Table, LEDGER_PERIOD_AX2012), COMMENTARIES_AX2012);



            private static string PERIOD_CODE_AX2012 = "Type";



            private static string PERIOD_CODE_NORMAL_AX2012 = "Operating";




            /// <summary>
            /// Rows are indexed by a DataPlatform's integer value and columns by LedgerLabels. The
            /// row count comes from Enum.GetValues, which covers every platform only while
            /// DataPlatform values run 0, 1, 2 and on without gaps; a value at or past the count
            /// would fall outside the array. Field initialisers run before the static constructor
            /// body, so the array already exists when the constructor fills it.
            /// </summary>
            private static readonly string[,] Labels = new String[Enum.GetValues(typeof(DataPlatform)).Length, Enum.GetValues(typeof(LedgerLabels)).Length];



            /// <summary>
            /// Fills exactly four rows: Ax2009, Ax2012, Ax2012R2 and Ax2012R3, with nine cells
            /// each. Every other platform's row stays all null, so each accessor returns null for,
            /// say, DataPlatform.Ax7 or DataPlatform.Ax4. Any further platform that needs these
            /// names must have its nine cells set here.
            /// </summary>
            static AxLedgerPeriod()
            {
                // Ax2009 row: the public AX4/2009 names and keys.
                Labels[(int)DataPlatform.Ax2009, (int)LedgerLabels.LedgerPeriod] = LEDGER_PERIOD_AX4_2009;



                Labels[(int)DataPlatform.Ax2009, (int)LedgerLabels.PeriodStart] = PERIOD_START_AX4_2009;



                Labels[(int)DataPlatform.Ax2009, (int)LedgerLabels.PeriodEnd] = PERIOD_END_AX4_2009;



                Labels[(int)DataPlatform.Ax2009, (int)LedgerLabels.Commentaries] = COMMENTARIES_AX4_2009;



                Labels[(int)DataPlatform.Ax2009, (int)LedgerLabels.PeriodCode] = PERIOD_CODE_AX4_2009;



                Labels[(int)DataPlatform.Ax2009, (int)LedgerLabels.PeriodCodeNormal] = PERIOD_CODE_NORMAL_AX4_2009;



                Labels[(int)DataPlatform.Ax2009, (int)LedgerLabels.PeriodStartKey] = PERIOD_START_KEY_AX4_2009;



                Labels[(int)DataPlatform.Ax2009, (int)LedgerLabels.PeriodEndKey] = PERIOD_END_KEY_AX4_2009;



                Labels[(int)DataPlatform.Ax2009, (int)LedgerLabels.CommentariesKey] = COMMENTARIES_KEY_AX4_2009;



                // Ax2012 row: the private FiscalCalendarPeriod names. The R2 and R3 rows below
                // repeat the same nine values.
                Labels[(int)DataPlatform.Ax2012, (int)LedgerLabels.LedgerPeriod] = LEDGER_PERIOD_AX2012;



                Labels[(int)DataPlatform.Ax2012, (int)LedgerLabels.PeriodStart] = PERIOD_START_AX2012;



                Labels[(int)DataPlatform.Ax2012, (int)LedgerLabels.PeriodEnd] = PERIOD_END_AX2012;



                Labels[(int)DataPlatform.Ax2012, (int)LedgerLabels.Commentaries] = COMMENTARIES_AX2012;



                Labels[(int)DataPlatform.Ax2012, (int)LedgerLabels.PeriodCode] = PERIOD_CODE_AX2012;



                Labels[(int)DataPlatform.Ax2012, (int)LedgerLabels.PeriodCodeNormal] = PERIOD_CODE_NORMAL_AX2012;



                Labels[(int)DataPlatform.Ax2012, (int)LedgerLabels.PeriodStartKey] = PERIOD_START_KEY_AX2012;



                Labels[(int)DataPlatform.Ax2012, (int)LedgerLabels.PeriodEndKey] = PERIOD_END_KEY_AX2012;



                Labels[(int)DataPlatform.Ax2012, (int)LedgerLabels.CommentariesKey] = COMMENTARIES_KEY_AX2012;



                Labels[(int)DataPlatform.Ax2012R2, (int)LedgerLabels.LedgerPeriod] = LEDGER_PERIOD_AX2012;



                Labels[(int)DataPlatform.Ax2012R2, (int)LedgerLabels.PeriodStart] = PERIOD_START_AX2012;



                Labels[(int)DataPlatform.Ax2012R2, (int)LedgerLabels.PeriodEnd] = PERIOD_END_AX2012;



                Labels[(int)DataPlatform.Ax2012R2, (int)LedgerLabels.Commentaries] = COMMENTARIES_AX2012;



                Labels[(int)DataPlatform.Ax2012R2, (int)LedgerLabels.PeriodCode] = PERIOD_CODE_AX2012;



                Labels[(int)DataPlatform.Ax2012R2, (int)LedgerLabels.PeriodCodeNormal] = PERIOD_CODE_NORMAL_AX2012;



                Labels[(int)DataPlatform.Ax2012R2, (int)LedgerLabels.PeriodStartKey] = PERIOD_START_KEY_AX2012;



                Labels[(int)DataPlatform.Ax2012R2, (int)LedgerLabels.PeriodEndKey] = PERIOD_END_KEY_AX2012;



                Labels[(int)DataPlatform.Ax2012R2, (int)LedgerLabels.CommentariesKey] = COMMENTARIES_KEY_AX2012;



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
            /// Each accessor reads one cell: the platform selects the row and the label selects the
            /// column. Example: LedgerPeriod(DataPlatform.Ax2012R3) reads row 4, column 0 and
            /// returns FiscalCalendarPeriod, while LedgerPeriod(DataPlatform.MsSql) reads row 1 and
            /// returns null.
            /// </summary>
            public static string LedgerPeriod(DataPlatform dataPlatform)
            {
                return Labels[(int)dataPlatform, (int)LedgerLabels.LedgerPeriod];
            }



            /// <summary>
            /// Returns PeriodStart for Ax2009 and StartDate for the three Ax2012 rows.
            /// </summary>
            public static string Periodstart(DataPlatform dataPlatform)
            {
                return Labels[(int)dataPlatform, (int)LedgerLabels.PeriodStart];
            }



            public static string PeriodEnd(DataPlatform dataPlatform)
            {
                return Labels[(int)dataPlatform, (int)LedgerLabels.PeriodEnd];
            }



            public static string Commentaries(DataPlatform dataPlatform)
            {
                return Labels[(int)dataPlatform, (int)LedgerLabels.Commentaries];
            }



            /// <summary>
            /// Gives the period-code field: PeriodCode on Ax2009 and Type on the Ax2012 rows.
            /// PeriodCodeNormal returns the paired value for that field, Normal or Operating.
            /// </summary>
            public static string PeriodCode(DataPlatform dataPlatform)
            {
                return Labels[(int)dataPlatform, (int)LedgerLabels.PeriodCode];
            }



            public static string PeriodCodeNormal(DataPlatform dataPlatform)
            {
                return Labels[(int)dataPlatform, (int)LedgerLabels.PeriodCodeNormal];
            }



            /// <summary>
            /// Returns a prebuilt field key rather than a bare field name; for any Ax2012 row this
            /// is the key made from FiscalCalendarPeriod and StartDate.
            /// </summary>
            public static string PeriodStartKey(DataPlatform dataPlatform)
            {
                return Labels[(int)dataPlatform, (int)LedgerLabels.PeriodStartKey];
            }



            public static string PeriodEndKey(DataPlatform dataPlatform)
            {
                return Labels[(int)dataPlatform, (int)LedgerLabels.PeriodEndKey];
            }



            public static string CommentariesKey(DataPlatform dataPlatform)
            {
                return Labels[(int)dataPlatform, (int)LedgerLabels.CommentariesKey];
            }
        }

        /// <summary>
        /// Class names held as strings, with their casing kept exactly as shown (date2str, infoLog,
        /// xDataArea). LABEL here holds Label, while AxMethodNameConstants.LABEL holds label.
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
        /// Callers get the value, not the constant's name: IS_TIME_TYPE holds isTypeTime and
        /// ADD_ORDERED_BY_FIELD holds addOrderByField. Casing varies from member to member
        /// (AddLink, AOTgetProperties, Name, Next), so copy each value exactly when adding one.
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
            public const string AOT_GET_PROPERTIES = "AOTgetProperties";
            public const string TREE_NODE_NAME = "treeNodeName";
            public const string ADD_SORT_FIELD = "addSortField";
            public const string ADD_ORDERED_BY_FIELD = "addOrderByField";
            public const string ADD_GROUP_BY_FIELD = "addGroupByField";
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
            public const string TYPE_ID="typeId";
            public const string EXTEND = "extend";
            public const string ENUM_ID = "enumId";
            public const string HELP_LABEL_ID = "helpLabelId";
            public const string LABEL_LABEL = "labelLabel";
            public const string LABEL_LABEL_ID = "labelLabelId";
            public const string GET = "get";
            public const string NEXT = "Next";
            public const string RESET = "reset";
            public const string SET_DEFAULT_COMPANY = "setDefaultCompany";
            public const string AOT_NAME="AOTname";
            public const string CONFIGURATION_KEY_ID = "configurationKeyId";
            public const string CONFIGURATION_KEY_NAME = "configurationKeyName";
            public const string VALUES = "values";
            public const string INDEX_TO_NAME = "index2Name";
            public const string INDEX_TO_SYMBOL = "index2Symbol";
            public const string INDEX_TO_VALUE = "index2Value";
            public const string INDEX_TO_LABEL = "index2Label";
            public const string INDEX_TO_LABEL_ID = "index2LabelId";
            public const string INDEX_TO_CONFIGURATION_KEY = "index2ConfigurationKey";
            public const string ENUM_OBJECT = "enumObject";
            public const string PARM_NUMBER_SEQUENCE_CODE = "parmNumberSequenceCode";
            /// <summary>
            /// Same text as NumberSequence.NUM.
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
            public const string IS_TIME_TYPE = "isTypeTime";
            public const string FIELD_SIZE="fieldSize";
        }

        /// <summary>
        /// Audit field names, matching by text the ModifiedDateTime, ModifiedBy,
        /// ModifiedTransactionId, CreatedDateTime and CreatedBy members of EntityProperties.
        /// </summary>
        public static class AxTableOptionalFields
        {
            public const string MOD_DATETIME = "ModifiedDateTime";
            public const string MOD_BY = "ModifiedBy";
            public const string MOD_TRANS_ID = "ModifiedTransactionId";
            public const string CREATE_DATETIME = "CreatedDateTime";
            public const string CREATE_BY = "CreatedBy";
        }

        /// <summary>
        /// DATA_AREA_FIELD has the same text as AxConstants.DATA_AREA_TABLE. The scope table and
        /// its scope field both hold NumberSequenceScope.
        /// </summary>
        public static class NumberSequence
        {
            public const string AX_NUMBER_SEQUENCE_TABLE = "NumberSequenceTable";
            /// <summary>
            /// A literal company value, Shared, not a field or table name like its neighbours.
            /// </summary>
            public const string AX_SHARED_DATAAREA_ID = "Shared";
            public const string DATA_AREA_FIELD = "DataArea";
            public const string NUMBERSEQUENCE_FIELD = "NumberSequence";
            public const string AX_NUMBER_SEQUENCE_TABLE_SCOPE = "NumberSequenceScope";
            public const string NUMBERSEQUENCE_SCOPE_FIELD = "NumberSequenceScope";
            public const string NEW_GET_NUM_FROM_ID = "newGetNumFromId";
            public const string NUM = "num";
        }
    }
}
