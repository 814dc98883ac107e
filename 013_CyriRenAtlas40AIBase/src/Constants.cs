/*
 * Holds the shared string keys and small enums of the add-in: ribbon control ids, label and screen
 * tip tokens, XML element and attribute names, document naming constants, and the enums for add-in
 * mode, row state, calculation mode and upload type. There is no logic here. Every member is a
 * const or an enum value, so the compiler copies each value into the code that uses it, and that
 * code must be rebuilt after a value changes.
 */
using System;

namespace CyriRen.Atlas40.AIBase
{
    /// <summary>
    /// Ribbon constants
    /// </summary>
    /// <remarks>Ribbon's C# always lag behind the XML ones</remarks>
    public static class RibbonIds
    {
        /// <summary>
        /// Each value is a ribbon control id. The value, spelling included, is what counts:
        /// renaming a constant does not change the id, but editing a value changes the id that
        /// every user of the constant sends.
        /// </summary>
        public const string MODE_ID = "mode";
        public const string DESIGNER_MODE_ID = "designerMode";
        public const string CONTEXT_MODE_ID = "contextMode";
        public const string UPLOAD_MODE_ID = "uploadMode";
        public const string DOCUMENT_FIELDS_ID = "documentFields";
        public const string FIELD_LIST_ID = "fieldList";
        public const string ADD_FIELDS_ID = "addFields";
        public const string ADD_PROPERTIES_ID = "addProperties";
		public const string NAVIGATION_PANE_ID = "navigationPane";
        public const string CACHE_ID = "cache";
        public const string CACHE_MENU_ITEM_ID = "cacheMenuItem";
        public const string REPORT_RANKING_ID = "reportRanking";
        public const string APPLICATION_ELEMENT_ID = "applicationElement";

        public const string LABEL_ID = "label";
        public const string PROPERTY_VALUE_ID = "propertyValue";
		public const string BALANCE_FREE_FORMAT_MENU_ITEM_ID = "balanceFreeFormatMenuItem";
		public const string BALANCE_ID = "balance";
        public const string FIELD_ID = "field";
        public const string LOOKUP_ID = "lookup";
        public const string SUMMARY_STRUCTURED_MENU_ITEM_ID = "summaryStructuredMenuItem";
        public const string LIST_ID = "list";
        public const string SUMMARY_ID = "summary";
        public const string MATRIX_ID = "matrix";
		public const string PIVOT_TABLE_ID = "pivotTable";
        /// <summary>
        /// These separator ids spell "Seperator" in their values, and any id compared with them
        /// must use the same spelling.
        /// </summary>
        public const string TRANSACTION_LIST_SEPERATOR = "transactionListSeperator";
        public const string SUMMARISED_SEPERATOR = "summarisedSeperator";
        public const string SAVED_QUERY_ID = "savedQuery";
        public const string DESIGN_ID = "design";
        /// <summary>
        /// This differs from FREE_FORMAT_MENU_SEPERATOR below: "freeFormatSeperator" against
        /// "freeFormatMenuSeperator", so the two are not interchangeable.
        /// </summary>
        public const string FREE_FORMAT_MENU_SEPERATOR_ID = "freeFormatSeperator";
        public const string BALANCE_MENU_ITEM_ID = "balanceMenuItem";
        public const string FIELD_MENU_ITEM_ID = "fieldMenuItem";
        public const string LOOKUP_MENU_ITEM_ID = "lookupMenuItem";
        public const string REPORT_TYPE_MENU_SEPERATOR_ID = "reportTypeSeperator";
        public const string LIST_MENU_ITEM_ID = "listMenuItem";
        public const string SUMMARY_MENU_ITEM_ID = "summaryMenuItem";
        public const string MATRIX_MENU_ITEM_ID = "matrixMenuItem";
        public const string PIVOT_TABLE_MENU_ITEM_ID = "pivotTableMenuItem";
        public const string CONTEXT_MENU_SEPERATOR_ID = "contextSeperator";
        public const string DRILL_DOWN_ID = "drillDown";
        public const string VIEW_TRANSACTION_ID = "viewTransaction";
		/// <summary>
		/// One run-query menu item id per report type: list, summary, matrix and pivot table.
		/// </summary>
		public const string LIST_RUN_QUERY_ID = "listRunQueryMenuItem";
		public const string SUMMARY_RUN_QUERY_ID = "summaryRunQueryMenuItem";
		public const string MATRIX_RUN_QUERY_ID = "matrixRunQueryMenuItem";
		public const string PIVOT_TABLE_RUN_QUERY_ID = "pivotTableRunQueryMenuItem";
		public const string PREFERENCE_ID = "preference";
		public const string SESSION_DATE_ID = "sessionDate";
		public const string REFRESH_ID = "refresh";
		public const string AUTOMATIC_CALC_ID = "automaticCalc";
		public const string MANUAL_CALC_ID = "manualCalc";
		public const string FREE_FORMAT_MENU_SEPERATOR = "freeFormatMenuSeperator";
		public const string RECALCULATE_ID = "recalculate";
		public const string REPORTS_SEPERATOR_ID = "reportsSeperator";
        public const string CACHE_SEPERATOR_ID = "cacheSeperator";
        public const string REPORT_REFRESH_ID = "reportRefresh";
		public const string DATACONNECTION_ID = "dataConnection";
        public const string FLUSH_RECORDS_ID = "flushRecords";
        public const string FLUSH_AOT_ID = "flushAot";
		public const string SETTINGS_COMPATIBILITY_MENU_ITEM = "compatibilityMode";
		public const string HELP_WEBSITE_ID = "cmdGlobeWebSite";
		public const string HELP_ONLINE_HELP_ID = "cmdOnlineHelp";
		public const string HELP_MENU_ITEM = "helpMenuItem";
		public const string ABOUT_ID = "about";

        public const string REFRESH_RIBBON_ID = "refreshRibbon";

        /// <summary>
        /// RibbonLabels has constants with these same names, and with UPLOAD_MAIN_TABLE and its
        /// kin, but they hold label tokens, not ids; qualify with the class name to get the right
        /// one.
        /// </summary>
        public const string BATCH_TASKS = "batchTask";
        public const string BATCH_PROCESSING = "batchProcessing";

		/// <summary>
		/// Group ids all carry the "grp" prefix.
		/// </summary>
		public const string GROUP_REPORTING_OPTIONS = "grpReportingOptions";
		public const string GROUP_REPORTING_DESIGN = "grpReportingDesign";
        public const string GROUP_UPLOAD = "grpUpload";
        public const string GROUP_SAVEDQUERY = "grpSavedQuery";
        public const string GROUP_HELP = "grpHelp";

        public const string REPORTING_OPTIONS_TASK_PANES = "lblTaskPanes";

        public const string UPLOAD_MAIN_TABLE = "mainTable";
        public const string UPLOAD_MAIN_TABLE_INSERT_SEPARATOR = "mainTableInsertSeparator";
        /// <summary>
        /// The value is "mainTableAppend", not an insert id, and MAIN_TABLE_APPEND_MENU_ITEM_ID
        /// below adds "MenuItem" to the same stem, as the table columns and find and replace items
        /// do.
        /// </summary>
        public const string UPLOAD_MAIN_TABLE_INSERT = "mainTableAppend";
        public const string UPLOAD_MAIN_TABLE_UPDATE_SEPARATOR = "mainTableUpdateSeparator";
        public const string UPLOAD_MAIN_TABLE_TABLE_COLUMNS = "mainTableTableColumns";    
        public const string UPLOAD_MAIN_TABLE_FIND_REPLACE = "mainTableFindReplace";
        
        public const string TEMPLATEDESIGN_ID = "templateDesign";
        public const string JOURNALSEPERATOR_ID = "journalSeperator";
        public const string JOURNALMENUITEM_ID = "journalMenuItem";
        public const string TABLESEPERATOR_ID = "tableSeperator";

        public const string MAIN_TABLE_APPEND_MENU_ITEM_ID = "mainTableAppendMenuItem";
        public const string MAIN_TABLE_TABLECOLUMNS_MENU_ITEM_ID = "mainTableTableColumnsMenuItem";
        public const string MAIN_TABLE_FINDREPLACE_MENU_ITEM_ID = "mainTableFindReplaceMenuItem";
        public const string UPLOAD_JOURNAL = "journal";
 	}
	/// <summary>
	/// Ribbon labels
	/// </summary>
	/// <remarks>Ribbon's C# lag behind the XML ones</remarks>
	public static class RibbonLabels
	{
		public const string TEMPLATES_DESIGN = "@LBL238";
			
        public const string GROUP_REPORTOPTIONS = "@LBL131";
        public const string GROUP_REPORTDESIGN = "@LBL299";
        public const string GROUP_UPLOAD = "@LBL390";
        public const string GROUP_SAVEDQUERY = "@LBL139";
        public const string GROUP_HELP = "@LBL81";
        
        public const string DRILL_DOWN_LABEL = "@LBL349";
        public const string VIEW_TRANSACTION_LABEL = "@LBL349";

        public const string SESSION_DATE_LABEL = "@LBL68";
        public const string REFRESH_LABEL = "@LBL133";

        public const string REPORTS_LABEL = "@LBL47";
        public const string RECALCULATE_LABEL = "@LBL152";

        public const string DATACONNECTIONCHANGE_LABEL = "@LBL144";

        public const string AUTOMATIC_CALCULATION_TICKBOX_LABEL = "@LBL165";
        public const string MANUAL_TICKBOX_LABEL = "@LBL322";
		public const string FLUSH_CACHED_DATA_BASE_RECORDS_LABEL = "@LBL315";
		public const string FLUSH_CACHED_APPLICATION_OBJECT_INFORMATION_LABEL = "@LBL314";

		public const string LABEL_TASK_PANES = "@LBL51";
		public const string MODE_LABEL = "@LBL51";
		public const string DESIGNER_LABEL = "@LBL218";
		public const string CONTEXT_LABEL = "@LBL57";

		public const string NAVIGATION_PANE_LABEL = "@LBL340";
		public const string FREE_LABEL = "@LBL98";
		public const string FORMAT_LABEL = "@LBL7";
		public const string BALANCE_LABEL = "@LBL1";
		public const string FIELD_LABEL = "@LBL40";
		public const string LOOKUP_LABEL = "@LBL162";
        public const string REPORT_TYPE_LABEL = "@LBL271";
        public const string LIST_LABEL = "@LBL44";
        public const string SUMMARY_LABEL = "@LBL84";
        public const string MATRIX_LABEL = "@LBL142";
		public const string PIVOT_TABLE_LABEL = "@LBL225";
        public const string TRANSACTION_LIST_LABEL = "@LBL63";
        public const string SUMMARISED_LABEL = "@LBL370";
        public const string STRUCTURED_LABEL = "@LBL286";
        public const string CACHE_LABEL = "@LBL275";
        public const string REPORT_RANKING_LABEL = "@LBL353";
        public const string APPLICATION_ELEMENT_LABEL = "@LBL227";
		public const string DOCUMENT_FIELDS_LABEL = "@LBL260";
        public const string FIELD_LIST_LABEL = "@LBL391";
		public const string ADD_FIELDS_LABEL = "@LBL261";
		public const string ADD_PROPERTY_LABEL = "@LBL127";

        public const string LABEL_LABEL = "@LBL111";
        public const string PROPERTY_VALUE_LABEL = "@LBL101";
        
		public const string UPLOAD_LABEL = "@LBL11";
        /// <summary>
        /// These hold tokens, while the RibbonIds constants of the same names hold ids.
        /// </summary>
        public const string UPLOAD_MAIN_TABLE_INSERT_SEPARATOR =  "@LBL333";
        public const string UPLOAD_MAIN_TABLE_INSERT = "@LBL176";
        public const string UPLOAD_MAIN_TABLE_UPDATE_SEPARATOR = "@LBL338";
        public const string UPLOAD_MAIN_TABLE_TABLE_COLUMNS = "@LBL342";
        public const string UPLOAD_MAIN_TABLE_FIND_REPLACE = "@LBL90";

        public const string BATCH_TASKS = "@LBL93";
		public const string BATCH_PROCESSING = "@LBL19";


        public const string UPLOAD_MAIN_TABLE = "@LBL53";
        public const string UPLOAD_JOURNAL = "@LBL46";



		
		/// <summary>
		/// Same token as GROUP_SAVEDQUERY above, just as HELP_LABEL below matches GROUP_HELP.
		/// </summary>
		public const string SAVED_QUERY_LABEL = "@LBL139";
		public const string DESIGN_LABEL = "@LBL78";

        public const string HELP_LABEL = "@LBL81";
        public const string HELP_WEBSITE = "CyriRen web site";    
        public const string HELP_USER_OPTIONS = "@LBL184"; // Preferences
        public const string HELP_ABOUT = "@LBL182"; // About
		public const string PREFERENCE_LABEL = "@LBL186";
		public const string ONLINE_HELP = "@LBL206";
    }

	public static class RibbonScreenTipLabels
	{
		public const string DESIGNER_SCREENTIP = "@LBL281";
		public const string CONTEXT_SCREENTIP = "@LBL57";

        public const string IMPORT_SCREENTIP = "@LBL49";
        public const string VIEW_TRANSACTION_SCREENTIP = "@LBL110";

		public const string RUN_QUERY_SCREENTIP2 = "@LBL349";
		public const string RUN_QUERY_MENU_SCREENTIP = "@LBL204";

		public const string FREE_FORMAT_BALANCE_SCREENTIP = "@LBL125";
        /// <summary>
        /// Same token as UPLOAD_MAIN_TABLE_TABLE_COLUMNS in RibbonLabels.
        /// </summary>
        public const string FREE_FORMAT_COLUMN_SCREENTIP = "@LBL342";
        public const string FREE_FORMAT_LOOKUP_SCREENTIP = "@LBL372";

        public const string STRUCTURED_SCREENTIP = "@LBL148";
        
        public const string DOC_FIELDS_CACHE_SCREENTIP = "@LBL387";
        public const string DOC_FIELDS_REPORT_RANK_SCREENTIP = "@LBL301";
        public const string DOC_FIELDS_ADD_FIELDS_SCREENTIP = "@LBL391";
        public const string DOC_FIELDS_LABEL_SCREENTIP = "@LBL230";
        public const string DOC_FIELDS_PROPERTY_VALUE_1 = "@LBL373";
        public const string DOC_FIELDS_PROPERTY_VALUE_2 = "@LBL122";

		public const string DESIGN_MENU_SCREENTIP = "@LBL145";
		public const string DESIGN_SCREENTIP = "@LBL143";

		public const string SESSION_DATE_SCREENTIP = "@LBL115";

		public const string REFRESH_SCREENTIP = "@LBL321";
		public const string REFRESH_AUTOMATIC_MAN = "@LBL184";
		public const string REFRESH_RECALCULATE = "@LBL8";
		/// <summary>
		/// REFRESH_REPORT_1 equals REPORTS_LABEL and REFRESH_REPORT_2 equals STRUCTURED_LABEL.
		/// </summary>
		public const string REFRESH_REPORT_1 = "@LBL47";
		public const string REFRESH_REPORT_2 = "@LBL286";
		public const string REFRESH_FLUSH_REC = "@LBL256";
		public const string REFRESH_FUSH_AOT = "@LBL221";

        public const string DATA_CONNECTION_CHANGE = "@LBL144";
	}
    /// <summary>
    /// Constants for XML documents
    /// </summary>
    public static class XmlConstants
    {
        /// <summary>
        /// Element-related constants
        /// </summary>
        public static class Element
        {
            /// <summary>
            /// Element names for the add-in's XML. XML names are case-sensitive, so "Query" and
            /// "query" are different elements.
            /// </summary>
            public const string ATLAS = "Atlas";
            public const string QUERY = "Query";
            public const string OUTPUT = "Output";
            public const string OUTPUTOBJECT = "OutputObject";
            public const string REPORT = "Report";
        }

        /// <summary>
        /// Attribute-related constants
        /// </summary>
        public static class Attribute
        {
            /// <summary>
            /// Attribute names are lower camel case and, like the element names, must match
            /// exactly.
            /// </summary>
            public const string DATA = "data";
            public const string ID = "id";
            public const string NAME = "name";
            public const string TYPE = "type";
            public const string REFRESHGROUP = "refreshGroup";
        }
    }

    public static class Constants
    {
        public const string DOCUMENT_PROPERTY_PREFIX = "Document";
        public const string ATLAS = "Atlas";
        /// <summary>
        /// A composite format string with two placeholders: string.Format(CONTENT_CONTROL_TITLE,
        /// "Query", 7) gives "AtlasQuery_7".
        /// </summary>
        public const string CONTENT_CONTROL_TITLE = "Atlas{0}_{1}";
    }
    /// <summary>
    /// Designer is 0, Context 1 and Upload 2, the reverse of TaskPaneBehaviour's CONTEXT 0 and
    /// DESIGNER 1, so an AddInMode cast to int does not line up with that table's indexes.
    /// </summary>
    public enum AddInMode {  Designer, Context, Upload, }
    /// <summary>
    ///	Row state
    /// </summary>
	public enum RowStateEnum
	{
		/// <summary>
		/// Data is 0, so a default RowStateEnum reads as Data.
		/// </summary>
		Data,
		Empty,
		Total,
		NoData
    };
    /// <summary>
    /// Automatic is 0 and therefore the default value.
    /// </summary>
    public enum CalculationMode { Automatic, Manual };
    /// <summary>
    /// Type of Atlas Export
    /// </summary>
    public enum UploadTypeInDocu { Table, Journal, All }; 
}
