/*
 * Holds the application's user-interface text as string properties on AtlasLabel, with one shared
 * object reachable through Instance. The constructor fills the labels with built-in English text
 * through InitializeLable. A caller can later pass UpdateLabel a function that receives the
 * UILabel key array and returns a key-to-text dictionary. Each label tied to a key takes the
 * returned text when the key is present and otherwise falls back to a value already on the object;
 * other labels are reset to fixed text or rebuilt from Presentation. After that pass, one
 * PropertyChanged event with a null property name tells bound views to reread every property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace CyriRen.Atlas6.Common.PCL
{
    /// <summary>
    /// INotifyPropertyChanged is raised only as a whole-object refresh from NotifyUpdated. The
    /// auto-properties raise nothing when set one at a time, so a direct assignment reaches a bound
    /// view only at the next UpdateLabel call.
    /// </summary>
    public class AtlasLabel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for Instance. It stays null until the getter first runs, and nothing in
        /// this class ever resets it.
        /// </summary>
        static AtlasLabel _instance;
        /// <summary>
        /// Shared object that callers use for bindings and for UpdateLabel. The constructor is
        /// public, so AtlasLabel objects created separately keep their own copies of the text and
        /// are not touched when the shared object is updated.
        /// </summary>
        public static AtlasLabel Instance
        {
            get
            {
                // Once the object exists, this test skips the creation path, and every later read
                // returns the stored object.
                if (_instance == null)
                {
                    {
                        if (_instance == null)
                        {
                            // Construction runs InitializeLable, so the first caller gets the
                            // built-in English text before any UpdateLabel call.
                            _instance = new AtlasLabel();
                        }
                    }
                }
                // Every caller after the first receives this same object, so label changes made on
                // it through UpdateLabel are seen by all holders of Instance.
                return _instance;
            }
        }

        /// <summary>
        /// Replaces label text with text supplied by the caller. getLabels is called once with the
        /// UILabel array and must return a dictionary from key to text. Neither the delegate nor
        /// its result may be null; a null dictionary throws NullReferenceException at the first
        /// ContainsKey. Keys missing from the dictionary leave their labels as they are, so an
        /// empty dictionary changes only the labels set to fixed text or rebuilt from Presentation.
        /// Repeated calls are allowed, and each starts from whatever the previous call left.
        /// </summary>
        public void UpdateLabel(Func<IList<string>, Dictionary<string, string>> getLabels)
        {
            // The whole key array goes out in one call and the answer is held as one dictionary,
            // so every label below is a local lookup rather than another call to getLabels.
            var label = getLabels(UILabel);
            // Page and the other plain literals in this method are written on every call
            // regardless of the dictionary, so getLabels cannot change those labels.
            Page = "Page";
            // Presentation is never assigned in this method. Presentations and the other
            // Presentation-based strings below are rebuilt from whatever Presentation holds, which
            // is "Presentation" after construction, so Presentations becomes "Presentations".
            Presentations = Presentation + "s";
            // Text found under the key gets a colon appended: if the dictionary maps @LBL168 to
            // "Deck", PresentationColon becomes "Deck:". When the key is absent, the current value
            // ("Presentation:" after construction) is kept.
            PresentationColon = label.ContainsKey("@LBL168") ? string.Format("{0}:", label["@LBL168"]) : PresentationColon;
            // The ContainsKey-then-indexer pattern used throughout never throws
            // KeyNotFoundException, because the indexer runs only after ContainsKey has confirmed
            // the key.
            PresentationeMenu = label.ContainsKey("@LBL167") ? label["@LBL167"] : PresentationeMenu;
            // FileMenu, ExitMenu and SnapToGridMenu are written with the same literals
            // InitializeLable uses, so these lines restore those defaults if a caller changed them
            // directly.
            FileMenu = "_FILE";
            // PageMenu, ViewMenu and HelpMenu take the dictionary text as is. HelpMenu shares
            // @LBL11 with RibbonHelpGroup and RibbonHelpButton further down, so one entry renames
            // all three.
            PageMenu = label.ContainsKey("@LBL165") ? label["@LBL165"] : PageMenu;
            ViewMenu = label.ContainsKey("@LBL172") ? label["@LBL172"] : ViewMenu;
            HelpMenu = label.ContainsKey("@LBL11") ? label["@LBL11"] : HelpMenu;
            SaveMenu = label.ContainsKey("@LBL178") ? label["@LBL178"] : SaveMenu;
            // @LBL175 feeds three labels in this method. DuplicatePresentationMenu and Duplicate
            // take the text as is, while DuplicateEllipsis adds "...", so a value of "Copy" gives
            // "Copy", "Copy" and "Copy...".
            DuplicatePresentationMenu = label.ContainsKey("@LBL175") ? label["@LBL175"] : DuplicatePresentationMenu;
            PublishMenu = label.ContainsKey("@LBL176") ? label["@LBL176"] : PublishMenu;
            ExitMenu = "E_xit";
            ShowGridLinesMenu = label.ContainsKey("@LBL190") ? label["@LBL190"] : ShowGridLinesMenu;
            SnapToGridMenu = "_Snap to grid";
            ShowItemHeaderMenu = label.ContainsKey("@LBL191") ? label["@LBL191"] : ShowItemHeaderMenu;
            ShowRulerMenu = label.ContainsKey("@LBL182") ? label["@LBL182"] : ShowRulerMenu;
            // NewPresentation and LoadPresentation read separate keys. When those keys are absent
            // they keep "New..." and "Import..." from InitializeLable.
            NewPresentation = label.ContainsKey("@LBL173") ? label["@LBL173"] : NewPresentation;
            LoadPresentation = label.ContainsKey("@LBL174") ? label["@LBL174"] : LoadPresentation;
            // WorkspaceLabel gets a colon with no trailing space, so dictionary text "Area" yields
            // "Area:", whereas the built-in default is "Workspace: " with a space.
            WorkspaceLabel = label.ContainsKey("@LBL164") ? string.Format("{0}:", label["@LBL164"]) : WorkspaceLabel;
            // These three strings are rebuilt from Presentation on every call. With the default
            // Presentation they read "This Presentation only", "Share across all Presentations"
            // and "All Presentations".
            ThisPresentationOnly = string.Format("This {0} only", Presentation);
            ShareAcrossAllPresentations = string.Format("Share across all {0}s", Presentation);
            AllPresentations = string.Format("All {0}s", Presentation);
            ViewAllPrresentations = label.ContainsKey("@LBL195") ? label["@LBL195"] : ViewAllPrresentations;
            CloseAndSave = "Save and Close";
            CloseAndDiscardChange = label.ContainsKey("@LBL180") ? label["@LBL180"] : CloseAndDiscardChange;
            CreateToVersion = label.ContainsKey("@LBL185") ? label["@LBL185"] : CreateToVersion;
            // RevertToVersion and ManageVersions are fixed text here. ManageVersions becomes
            // "Manage Versions..." although InitializeLable sets "Manage Version...", so the first
            // UpdateLabel call changes it even with an empty dictionary.
            RevertToVersion = "Revert to Version...";
            ManageVersions = "Manage Versions...";
            // The @LBL188 text is shown here with "..." appended. NewPage and
            // DesktopRibbonNewPageButton take the same text without it.
            NewPageCommand = label.ContainsKey("@LBL188") ? string.Format("{0}...", label["@LBL188"]) : NewPageCommand;
            // @LBL68 also sets RenamePresentation, so both rename labels show the same dictionary
            // text. Their defaults differ: "Rename" and "Rename...".
            Rename = label.ContainsKey("@LBL68") ? label["@LBL68"] : Rename;
            // @LBL177 also sets DeletePresentation, and DeleteEllipsis is later built from the
            // Delete value settled here.
            Delete = label.ContainsKey("@LBL177") ? label["@LBL177"] : Delete;
            Close = "Close";
            // CopyTo adds "..." to the dictionary text, matching the ellipsis in its default "Copy
            // to...".
            CopyTo = label.ContainsKey("@LBL189") ? string.Format("{0}...", label["@LBL189"]) : CopyTo;
            ExportPages = label.ContainsKey("@LBL186") ? label["@LBL186"] : ExportPages;
            DeletePresentation = label.ContainsKey("@LBL177") ? label["@LBL177"] : DeletePresentation;
            RenamePresentation = label.ContainsKey("@LBL68") ? label["@LBL68"] : RenamePresentation;
            None = label.ContainsKey("@LBL93") ? label["@LBL93"] : None;
            // Rebuilt from Presentation, giving "Presentation type" by default.
            PresentationType = string.Format("{0} type", Presentation);
            DateModified = "Date modified";
            DateCreated = label.ContainsKey("@LBL207") ? label["@LBL207"] : DateCreated;
            FileNameContainsInvalidCharactersFormat = "'{0}' contains invalid characters";
            // The three title messages are rebuilt from Presentation on every call. The
            // placeholder is filled here, so callers get finished text such as "New Presentation
            // title cannot be empty" rather than a format string.
            PresentationTitleCannotByEmpty = string.Format("New {0} title cannot be empty", Presentation);
            PresentationTitleInvalidCharacters = "Title contains invalid characters";
            PresentationTitleAlreadyExists = string.Format("{0} with same title already exists", Presentation);
            PresentationName = "Presentation name";
            ImportPages = label.ContainsKey("@LBL187") ? label["@LBL187"] : ImportPages;
            DuplicateEllipsis = label.ContainsKey("@LBL175") ? string.Format("{0}...", label["@LBL175"]) : DuplicateEllipsis;
            ManageDataSourcesMenu = "Manage data sources...";
            ShowSystemNamesMenu = "Show system names";
            Open = label.ContainsKey("@LBL40") ? label["@LBL40"] : Open;
            Save = label.ContainsKey("@LBL41") ? label["@LBL41"] : Save;
            AllTables = label.ContainsKey("@LBL47") ? label["@LBL47"] : AllTables;
            FixDataSource = "Fix data source";
            OneOrMoreInvalidDataSources = "One or more data sources is invalid";
            ManageDataSources = "Manage data sources";
            DataSourcesInDocument = "Data sources in-use within the document";
            ManageWorkspaces = "Manage workspaces";
            // BrowseEllipsis takes the dictionary text as is, with no "..." added, while Browse
            // stays fixed as "Browse".
            BrowseEllipsis = label.ContainsKey("@LBL44") ? label["@LBL44"] : BrowseEllipsis;
            Browse = "Browse";
            Duplicate = label.ContainsKey("@LBL175") ? label["@LBL175"] : Duplicate;
            // Built from Delete as set earlier in this same pass, so it follows @LBL177: with
            // "Remove" under that key it becomes "Remove...". Keep this line after the Delete
            // assignment, or it would be built from the previous Delete text.
            DeleteEllipsis = Delete + "...";
            Title = label.ContainsKey("@LBL31") ? label["@LBL31"] : Title;
            Snippets = "Snippets";
            NewWorkspace = "New workspace: ";
            // Plain concatenation with Presentation, giving "Select Presentation" by default.
            SelectPresentation = "Select " + Presentation;
            SaveAsMenu = label.ContainsKey("@LBL179") ? label["@LBL179"] : SaveAsMenu;
            AddATitleAboveYourPageElement = "Add a title above your page element";
            InspectorEllipsis = "Inspector...";
            // @LBL8 sets Refresh, RibbonRefreshButton and DesktopRibbonRefreshButton. RefreshAll
            // and RibbonRefreshSelectionButton stay fixed.
            Refresh = label.ContainsKey("@LBL8") ? label["@LBL8"] : Refresh;
            DataInspector = "Data Inspector";
            Data = label.ContainsKey("@LBL1") ? label["@LBL1"] : Data;
            Filter = label.ContainsKey("@LBL2") ? label["@LBL2"] : Filter;
            Filters = label.ContainsKey("@LBL54") ? label["@LBL54"] : Filter;
            Update = label.ContainsKey("@LBL104") ? label["@LBL104"] : Update;
            Insert = label.ContainsKey("@LBL4") ? label["@LBL4"] : Insert;
            // @LBL3 sets StyleInspector, Style, RibbonStyleInspectorButton and
            // DesktopRibbonStyleButton, so one dictionary entry renames all four.
            StyleInspector = label.ContainsKey("@LBL3") ? label["@LBL3"] : StyleInspector;
            Style = label.ContainsKey("@LBL3") ? label["@LBL3"] : Style;
            SaveSnippetToolTip = "Save the query as a snippet";
            Replace = "Replace";
            Next = label.ContainsKey("@LBL28") ? label["@LBL28"] : Next;
            ToolBox = label.ContainsKey("@LBL19") ? label["@LBL19"] : ToolBox;
            NewElement = label.ContainsKey("@LBL17") ? label["@LBL17"] : NewElement;
            Table = label.ContainsKey("@LBL24") ? label["@LBL24"] : Table;
            DataSource = label.ContainsKey("@LBL33") ? label["@LBL33"] : DataSource;
            Fields = label.ContainsKey("@LBL23") ? label["@LBL23"] : Fields;
            // @LBL5 sets Cache, RibbonCacheButton and DesktopRibbonCacheButton. @LBL6 does the
            // same for Parameters and its two ribbon buttons.
            Cache = label.ContainsKey("@LBL5") ? label["@LBL5"] : Cache;
            Merge = "Merge";
            Parameters = label.ContainsKey("@LBL6") ? label["@LBL6"] : Parameters;
            RefreshAll = "Refresh all";
            Usages = "Usages";
            Import = "Import";
            Cancel = label.ContainsKey("@LBL200") ? label["@LBL200"] : Cancel;
            BrowseSnippetButtonToolTip = "Browse for snippet";
            ImportSnippet = "Import Snippet";
            ExistingSnippets = "Existing snippets";
            Workspace = "Workspace";
            SelectAFolder = "Select a folder";
            CreateANewFolder = "Create a new folder...";
            SnippetName = "Snippet name";
            PassThroughFilter = "Pass through filter as text";
            NoMatrixValueColumnPlaceholder = "No aggregation";
            NoMatrixTopColumnPlaceholder = "No column hierarchies added";
            // @LBL69 drives MatrixAggregatedColumns, AggregationColon and Aggregation. Only
            // AggregationColon adds a colon, and with no trailing space: "Agg" becomes "Agg:",
            // while the default is "Aggregation: ".
            MatrixAggregatedColumns = label.ContainsKey("@LBL69") ? label["@LBL69"] : MatrixAggregatedColumns;
            MatrixTopColumns = "Column Hierarchy";
            NoMatrixSideColumnPlaceholder = "No row hierarchies added";
            MatrixSideColumns = "Row Hierarchy";
            ReportColumns = label.ContainsKey("@LBL120") ? label["@LBL120"] : ReportColumns;
            GroupBy = label.ContainsKey("@LBL119") ? label["@LBL119"] : GroupBy;
            NoGroupByPlaceholder = "No groupings added";
            NoOutputColumnPlaceholder = "No output columns added";
            FormatColon = "Format: ";
            SortColon = "Sort: ";
            AggregationColon = label.ContainsKey("@LBL69") ? string.Format("{0}:", label["@LBL69"]) : AggregationColon;
            TotalAggregationColon = "Total aggregation: ";
            TotalUpToGroupColon = "Total up to group: ";
            TotalColumnColon = "Total column: ";
            TotalRowColon = "Total row: ";
            TotalColon = "Total: ";
            DesignChangesAtRuntime = "Design changes at runtime";
            GroupingOptions = label.ContainsKey("@LBL124") ? label["@LBL124"] : GroupingOptions;
            ShowHeaders = "Show headers";
            Revalidate = "Revalidate";
            PickValuesFromDocument = "Pick values from document";
            LookupFieldValuesOnServer = "Lookup field values on server";
            Source = label.ContainsKey("@LBL72") ? label["@LBL72"] : Source;
            MainTable = "Main Table";
            Remove = "Remove";
            PickMenuEllipsis = "_Pick...";
            MergeData = "Merge Data";
            CalculationColumn = label.ContainsKey("@LBL74") ? label["@LBL74"] : CalculationColumn;
            SaveSnippet = "Save Snippet";
            AlsoIncludeUploadQueries = "Also include upload queries";
            Select = "Select";
            SelectAContentToPreviewItsData = "Select a content to preview its data";
            InUse = "In Use";
            AddDrillDown = "Add Drill Down";
            DrillDownsName = "Drill Down's Name";
            ReplaceExisting = "Replace existing";
            ColumnBasedDrillDown = "Column-based drill down";
            ColumnColon = "Column: ";
            SelectFromLibrary = "Select from library";
            Apply = label.ContainsKey("@LBL208") ? label["@LBL208"] : Apply;
            Design = "Design";
            AddNew = "Add New";
            SelectUploadTemplate = "Select Upload Template";
            SplitByColumn = "Split by column";
            RefreshesTheDocument = "Refreshes the document";
            MessageToDisplay = "Message to display";
            ControlName = "Control name";
            TextToInsert = "Text to insert";
            AddStep = label.ContainsKey("@LBL162") ? label["@LBL162"] : AddStep;
            SetText = "Set Text";
            Display = "Display";
            ControlNameColon = "Control name:";
            TextColon = "Text:";
            MessageColon = "Message:";
            MenuPropertiesEllipsis = "_Properties...";
            MenuInspectEllipsis = "_Inspect...";
            BatchTitle = "Batch Title";
            // Instruction, Instructions, BatchSequence and BatchSeuenceToolTip each read their own
            // key. The run-control labels RunBatch, Resume, Skip and Reset stay fixed.
            Instruction = label.ContainsKey("@LBL158") ? label["@LBL158"] : Instruction;
            Instructions = label.ContainsKey("@LBL159") ? label["@LBL159"] : Instructions;
            BatchSequence = label.ContainsKey("@LBL160") ? label["@LBL160"] : BatchSequence;
            RunBatch = "Run Batch";
            Resume = "Resume";
            Skip = "Skip";
            Reset = "Reset";
            Details = "Details";
            WrapText = "Wrap text";
            BatchSeuenceToolTip = label.ContainsKey("@LBL161") ? label["@LBL161"] : BatchSeuenceToolTip;
            BatchTasksTitle = "Batch task's title";
            InstructionsForTheBatchTask = "Instructions/description for the batch task";
            InspectBatchTask = "Inspect batch task";
            ShowMoreDetails = "Show more details";
            ShowFewerDetails = "Show fewer details";
            ExpandCollapseDetails = "Expand/collapse details";
            HidesHorizontalScrollBarAndWrapText = "Hides the horizontal scroll bar and wrap text";
            SelectTemplate = "Select template";
            UploadProperties = "Upload properties";
            CacheHelpText = "In-memory result sets are used to reduce data traffic between the server and you";
            NewCache = "New cache";
            XAxis = label.ContainsKey("@LBL221") ? label["@LBL221"] : XAxis;
            YAxis = label.ContainsKey("@LBL220") ? label["@LBL220"] : YAxis;
            ChangeStyle = label.ContainsKey("@LBL224") ? label["@LBL224"] : ChangeStyle;
            DocumentCaches = "Document caches";
            FromAnAtlasDatasource = label.ContainsKey("@LBL35") ? label["@LBL35"] : FromAnAtlasDatasource;
            Local = "Local";
            RemoveFromList = label.ContainsKey("@LBL45") ? label["@LBL45"] : RemoveFromList;
            SearchInServer = "Search in server";
            AddToList = label.ContainsKey("@LBL46") ? label["@LBL46"] : AddToList;
            BrowseTableHelpText = "View All / Data Sample";
            ShowAllFields = label.ContainsKey("@LBL50") ? label["@LBL50"] : ShowAllFields;
            Relations = label.ContainsKey("@LBL56") ? label["@LBL56"] : Relations;
            Properties = label.ContainsKey("@LBL95") ? label["@LBL95"] : Properties;
            NoDrillDown = "There are currently no drill downs";
            AllowMultipleSelection = "Allow multiple selection";
            Ellipsis = "...";
            Clear = "Clear";
            Order = label.ContainsKey("@LBL57") ? label["@LBL57"] : Order;
            Aggregation = label.ContainsKey("@LBL69") ? label["@LBL69"] : Aggregation;
            DateRounding = "Date rounding";
            ColumnName = label.ContainsKey("@LBL108") ? label["@LBL108"] : ColumnName;
            Create = label.ContainsKey("@LBL199") ? label["@LBL199"] : Create;
            Calculation = label.ContainsKey("@LBL105") ? label["@LBL105"] : Calculation;
            ColumnTitle = "Column Title";
            Unsupported = "Unsupported";
            RunningBalanceOn = "Running balance on: ";
            PercentageOn = label.ContainsKey("@LBL113") ? label["@LBL113"] : PercentageOn;
            AddMoreFromEllipsis = "Add more from...";
            CalculatedColumns = "Calculated columns";
            PlusAddMoreEllipsis = label.ContainsKey("@LBL62") ? label["@LBL62"] : PlusAddMoreEllipsis;
            ColourPalette = "Colour Palette";
            Legend = "Legend";
            AxisGrid = "Axis grid";
            Formula = "Formula";
            NumberOfDecimals = "Number of decimals";
            ThousandsSeparator = "Thousands separator";
            InvertSign = "Invert sign";
            Columns = "Columns";
            Type = label.ContainsKey("@LBL116") ? label["@LBL116"] : Type;
            AllowUserChanges = label.ContainsKey("@LBL121") ? label["@LBL121"] : AllowUserChanges;
            Interactive = "Interactive";
            DataType = "Data Type";
            ParametersPaneHelpText = "Parameters defined here can be referenced when building report & visualization filters";
            AddMissingReferences = "Add missing references";
            NewParameterToolTip = "Type a new name and hit the Return key to insert a new parameter into the document";
            DataRefreshOptions = "Data refresh options";
            ExcludeFromRefresh = "Exclude from refresh";
            ManualRefreshOnly = "Manual refresh only";
            RefreshOnDocumentOpen = "Refresh on document open";
            Limitrecords = "Limit records";
            Manualribbonrefresh = "Manual ribbon refresh";
            Unsupporteduploadtype = "Unsupported upload type";
            NumberSequence = "Number sequence";
            // @LBL196 also sets PageName. Here the text gets a colon, so "Title" gives NameColon
            // "Title:" and PageName "Title".
            NameColon = label.ContainsKey("@LBL196") ? string.Format("{0}:", label["@LBL196"]) : NameColon;
            Voucher = label.ContainsKey("@LBL142") ? label["@LBL142"] : Voucher;
            UploadValueColon = "Upload value: ";
            AutoIncrementDate = "Auto increment date";
            ByColon = "By:";
            StartValue = label.ContainsKey("@LBL144") ? label["@LBL144"] : StartValue;
            // Unlike the other colon labels built with string.Format, this one keeps a space after
            // the colon. "Cols" gives "Cols: ", matching the default "Number of columns: ".
            NumberOfColumnsColon = label.ContainsKey("@LBL152") ? string.Format("{0}: ", label["@LBL152"]) : NumberOfColumnsColon;
            // The Ribbon and DesktopRibbon labels below reuse keys from earlier labels. For
            // instance, @LBL1 sets Data, RibbonDataInspectorButton and DesktopRibbonDataButton to
            // the same text.
            RibbonNewButton = label.ContainsKey("@LBL0") ? label["@LBL0"] : RibbonNewButton;
            RibbonDataInspectorButton = label.ContainsKey("@LBL1") ? label["@LBL1"] : RibbonDataInspectorButton;
            RibbonFilterButton = label.ContainsKey("@LBL2") ? label["@LBL2"] : RibbonFilterButton;
            RibbonStyleInspectorButton = label.ContainsKey("@LBL3") ? label["@LBL3"] : RibbonStyleInspectorButton;
            RibbonInsertGroup = label.ContainsKey("@LBL4") ? label["@LBL4"] : RibbonInsertGroup;
            RibbonHelpGroup = label.ContainsKey("@LBL11") ? label["@LBL11"] : RibbonHelpGroup;
            RibbonCacheButton = label.ContainsKey("@LBL5") ? label["@LBL5"] : RibbonCacheButton;
            RibbonParametersButton = label.ContainsKey("@LBL6") ? label["@LBL6"] : RibbonParametersButton;
            // RibbonNavigateButton is fixed to "Usages" here, replacing the "Navigate" from
            // InitializeLable. DesktopRibbonNavigateButton reads @LBL7 and keeps "Navigate" when
            // that key is absent.
            RibbonNavigateButton = "Usages";
            RibbonRefreshButton = label.ContainsKey("@LBL8") ? label["@LBL8"] : RibbonRefreshButton;
            RibbonRefreshSelectionButton = "Refresh selection";
            RibbonDrillDownButton = label.ContainsKey("@LBL9") ? label["@LBL9"] : RibbonDrillDownButton;
            RibbonToolsButton = label.ContainsKey("@LBL10") ? label["@LBL10"] : RibbonToolsButton;
            RibbonHelpButton = label.ContainsKey("@LBL11") ? label["@LBL11"] : RibbonHelpButton;
            RibbonAboutButton = "About Atlas";
            RibbonShowSystemNameButton = label.ContainsKey("@LBL13") ? label["@LBL13"] : RibbonShowSystemNameButton;
            RibbonUploadButton = label.ContainsKey("@LBL14") ? label["@LBL14"] : RibbonUploadButton;
            RibbonActionGroup = label.ContainsKey("@LBL15") ? label["@LBL15"] : RibbonActionGroup;
            RibbonPropertiesGroup = label.ContainsKey("@LBL95") ? label["@LBL95"] : RibbonPropertiesGroup;
            // @LBL20 sets both SingleCellValue and Value. @LBL25 and @LBL26 are likewise shared
            // with List and Summary further down.
            SingleCellValue = label.ContainsKey("@LBL20") ? label["@LBL20"] : SingleCellValue;
            SingleCellText = label.ContainsKey("@LBL21") ? label["@LBL21"] : SingleCellText;
            SingleCellLookup = label.ContainsKey("@LBL22") ? label["@LBL22"] : SingleCellLookup;
            SingleCellField = label.ContainsKey("@LBL23") ? label["@LBL23"] : SingleCellField;
            SingleCellList = label.ContainsKey("@LBL25") ? label["@LBL25"] : SingleCellList;
            SingleCellSummary = label.ContainsKey("@LBL26") ? label["@LBL26"] : SingleCellSummary;
            DocumentDataSource = label.ContainsKey("@LBL36") ? label["@LBL36"] : DocumentDataSource;
            Ascending = label.ContainsKey("@LBL42") ? label["@LBL42"] : Ascending;
            Descending = label.ContainsKey("@LBL43") ? label["@LBL43"] : Descending;
            SearchFor = label.ContainsKey("@LBL48") ? label["@LBL48"] : SearchFor;
            Search = label.ContainsKey("@LBL51") ? label["@LBL51"] : Search;
            // Average, Count, Database, Maximum, Minimum and MultipleFieldSum are fixed text; Sum
            // alone reads a key.
            Average = "Average";
            Count = "Count";
            Database = "Database";
            Maximum = "Maximum";
            Minimum = "Minimum";
            MultipleFieldSum = "MultipleFieldSum";
            Sum = label.ContainsKey("@LBL71") ? label["@LBL71"] : Sum;
            Day = "Day";
            LedgerPeriod = "Ledger period";
            Month = label.ContainsKey("@LBL88") ? label["@LBL88"] : Month;
            Quarter = label.ContainsKey("@LBL91") ? label["@LBL91"] : Quarter;
            Week = label.ContainsKey("@LBL87") ? label["@LBL87"] : Week;
            Year = label.ContainsKey("@LBL90") ? label["@LBL90"] : Year;
            CalculationExpression = label.ContainsKey("@LBL107") ? label["@LBL107"] : CalculationExpression;
            Rank = label.ContainsKey("@LBL114") ? label["@LBL114"] : Rank;
            Grid = label.ContainsKey("@LBL123") ? label["@LBL123"] : Grid;
            Tabular = label.ContainsKey("@LBL117") ? label["@LBL117"] : Tabular;
            // @LBL14 sets Upload, RibbonUploadButton and DesktopRibbonUploadButton. @LBL125
            // likewise sets BatchProcessing, UploadBatch and BatchProcressing, so those three end
            // up equal whenever the key is present.
            Upload = label.ContainsKey("@LBL14") ? label["@LBL14"] : Upload;
            BatchProcessing = label.ContainsKey("@LBL125") ? label["@LBL125"] : BatchProcessing;
            UploadType = label.ContainsKey("@LBL128") ? label["@LBL128"] : UploadType;
            UploadAppend = label.ContainsKey("@LBL130") ? label["@LBL130"] : UploadAppend;
            UploadUpdate = label.ContainsKey("@LBL131") ? label["@LBL131"] : UploadUpdate;
            UploadFindNReplace = label.ContainsKey("@LBL129") ? label["@LBL129"] : UploadFindNReplace;
            UploadJournalUpload = label.ContainsKey("@LBL133") ? label["@LBL133"] : UploadJournalUpload;
            UploadBatch = label.ContainsKey("@LBL125") ? label["@LBL125"] : UploadBatch;
            UploadTemplates = "Upload Templates";
            // JournalHeader and JournalLine read keys, while HeaderField, LineTable, HeaderTable
            // and LinesFields further down stay fixed.
            JournalHeader = label.ContainsKey("@LBL134") ? label["@LBL134"] : JournalHeader;
            JournalLine = label.ContainsKey("@LBL135") ? label["@LBL135"] : JournalLine;
            FieldType = label.ContainsKey("@LBL136") ? label["@LBL136"] : FieldType;
            Visible = label.ContainsKey("@LBL137") ? label["@LBL137"] : Visible;
            SkipZero = label.ContainsKey("@LBL138") ? label["@LBL138"] : SkipZero;
            Unique = label.ContainsKey("@LBL139") ? label["@LBL139"] : Unique;
            Mandatory = "Mandatory";
            Disable = label.ContainsKey("@LBL140") ? label["@LBL140"] : Disable;
            TableMethod = label.ContainsKey("@LBL141") ? label["@LBL141"] : TableMethod;
            Value = label.ContainsKey("@LBL20") ? label["@LBL20"] : Value;
            Incremental = label.ContainsKey("@LBL146") ? label["@LBL146"] : Incremental;
            Parent = label.ContainsKey("@LBL150") ? label["@LBL150"] : Parent;
            ReferenceField = label.ContainsKey("@LBL149") ? label["@LBL149"] : ReferenceField;
            Child = label.ContainsKey("@LBL151") ? label["@LBL151"] : Child;
            // @LBL226 sets both MultiColumn and Matrix, and both default to "Matrix", so they stay
            // equal with or without the key.
            MultiColumn = label.ContainsKey("@LBL226") ? label["@LBL226"] : MultiColumn;
            ParentFieldList = label.ContainsKey("@LBL147") ? label["@LBL147"] : ParentFieldList;
            ChildFieldList = label.ContainsKey("@LBL148") ? label["@LBL148"] : ChildFieldList;
            Map = label.ContainsKey("@LBL145") ? label["@LBL145"] : Map;
            // @LBL133 sets both Journal and UploadJournalUpload, and @LBL130 sets both Append and
            // UploadAppend.
            Journal = label.ContainsKey("@LBL133") ? label["@LBL133"] : Journal;
            Append = label.ContainsKey("@LBL130") ? label["@LBL130"] : Append;
            HeaderField = "Header Field";
            LineTable = "Line Table";
            HeaderTable = "Header Table";
            LinesFields = "Lines Fields";
            OnceOnly = label.ContainsKey("@LBL155") ? label["@LBL155"] : OnceOnly;
            InConnectionWithBalance = label.ContainsKey("@LBL157") ? label["@LBL157"] : InConnectionWithBalance;
            PerLine = label.ContainsKey("@LBL156") ? label["@LBL156"] : PerLine;
            BatchProcressing = label.ContainsKey("@LBL125") ? label["@LBL125"] : BatchProcressing;
            DesktopRibbonGroupButton = label.ContainsKey("@LBL169") ? label["@LBL169"] : DesktopRibbonGroupButton;
            DesktopRibbonSortByButton = label.ContainsKey("@LBL170") ? label["@LBL170"] : DesktopRibbonSortByButton;
            DesktopRibbonThumbnailButton = "Thumbnail";
            DesktopRibbonDetailsButton = label.ContainsKey("@LBL171") ? label["@LBL171"] : DesktopRibbonDetailsButton;
            DesktopRibbonNewButton = label.ContainsKey("@LBL0") ? label["@LBL0"] : DesktopRibbonNewButton;
            DesktopRibbonDataButton = label.ContainsKey("@LBL1") ? label["@LBL1"] : DesktopRibbonDataButton;
            DesktopRibbonFilterButton = label.ContainsKey("@LBL2") ? label["@LBL2"] : DesktopRibbonFilterButton;
            DesktopRibbonStyleButton = label.ContainsKey("@LBL3") ? label["@LBL3"] : DesktopRibbonStyleButton;
            DesktopRibbonCacheButton = label.ContainsKey("@LBL5") ? label["@LBL5"] : DesktopRibbonCacheButton;
            DesktopRibbonParametersButton = label.ContainsKey("@LBL6") ? label["@LBL6"] : DesktopRibbonParametersButton;
            DesktopRibbonNavigateButton = label.ContainsKey("@LBL7") ? label["@LBL7"] : DesktopRibbonNavigateButton;
            DesktopRibbonRefreshButton = label.ContainsKey("@LBL8") ? label["@LBL8"] : DesktopRibbonRefreshButton;
            DesktopRibbonUploadButton = label.ContainsKey("@LBL14") ? label["@LBL14"] : DesktopRibbonUploadButton;
            DesktopRibbonDrillDownButton = label.ContainsKey("@LBL9") ? label["@LBL9"] : DesktopRibbonDrillDownButton;
            DesktopRibbonNewPageButton = label.ContainsKey("@LBL188") ? label["@LBL188"] : DesktopRibbonNewPageButton;
            NewPage = label.ContainsKey("@LBL188") ? label["@LBL188"] : NewPage;
            SetAsDefaultThumbnail = "Thumbnail";
            WorkspaceHomePage = label.ContainsKey("@LBL194") ? label["@LBL194"] : WorkspaceHomePage;
            Layout = label.ContainsKey("@LBL118") ? label["@LBL118"] : Layout;
            PageOrientation = "Page Orientation";
            PageName = label.ContainsKey("@LBL196") ? label["@LBL196"] : PageName;
            Portrait = label.ContainsKey("@LBL198") ? label["@LBL198"] : Portrait;
            Landscape = label.ContainsKey("@LBL197") ? label["@LBL197"] : Landscape;
            Devices = label.ContainsKey("@LBL204") ? label["@LBL204"] : Devices;
            DeviceHelpText = label.ContainsKey("@LBL201") ? label["@LBL201"] : DeviceHelpText;
            Desktop = "Desktop";
            Tablet = "Tablet";
            // Phone reads @LBL202, while Desktop, Tablet and Sidebar are fixed text.
            Phone = label.ContainsKey("@LBL202") ? label["@LBL202"] : Phone;
            Sidebar = "Sidebar";
            Versions = label.ContainsKey("@LBL206") ? label["@LBL206"] : Versions;
            Export = label.ContainsKey("@LBL209") ? label["@LBL209"] : Export;
            List = label.ContainsKey("@LBL25") ? label["@LBL25"] : List;
            Summary = label.ContainsKey("@LBL26") ? label["@LBL26"] : Summary;
            Matrix = label.ContainsKey("@LBL226") ? label["@LBL226"] : Matrix;
            // Of the chart type names, all but AreaChart read keys; AreaChart stays "Area".
            ColumnChart = label.ContainsKey("@LBL212") ? label["@LBL212"] : ColumnChart;
            LineChart = label.ContainsKey("@LBL213") ? label["@LBL213"] : LineChart;
            AreaChart = "Area";
            PieChart = label.ContainsKey("@LBL210") ? label["@LBL210"] : PieChart;
            ScatterChart = label.ContainsKey("@LBL211") ? label["@LBL211"] : ScatterChart;
            // LayoutColon takes the dictionary text as is, without adding a colon, unlike the
            // colon labels built with string.Format above.
            LayoutColon = label.ContainsKey("@LBL216") ? label["@LBL216"] : LayoutColon;
            PageSize = label.ContainsKey("@LBL219") ? label["@LBL219"] : PageSize;
            Width = label.ContainsKey("@LBL217") ? label["@LBL217"] : Width;
            Height = label.ContainsKey("@LBL218") ? label["@LBL218"] : Height;
            // Only the X-axis tooltip reads a key; the Y-axis tooltip is written as fixed text on
            // every call.
            ChartXAxisButtonToolTip = label.ContainsKey("@LBL223") ? label["@LBL223"] : ChartXAxisButtonToolTip;
            ChartYAxisButtonToolTip = "Name of field which is plotted on Y axis";
            // Raised once, after every assignment, so bound views reread all labels in one pass.
            // The setters raise nothing themselves, so without this call the screen would keep
            // showing the old text.
            NotifyUpdated();
        }

        /// <summary>
        /// Like the larger block further down, these are plain auto-properties. InitializeLable
        /// gives them defaults, UpdateLabel may overwrite them, and none raises PropertyChanged
        /// when set.
        /// </summary>
        public string PresentationColon { get; set; }
        public string DesktopRibbonSortByButton { get; set; }
        public object Instruction { get; set; }
        public string LineTable { get; set; }
        public string HeaderField { get; set; }
        public string HeaderTable { get; set; }
        public string LinesFields { get; set; }
        public string ChildFieldList { get; set; }
        public string ParentFieldList { get; set; }
        public string JournalHeader { get; set; }
        public string JournalLine { get; set; }
        public string UploadTemplates { get; set; }
        public string Descending { get; set; }
        public string Ascending { get; set; }
        public string SingleCellList { get; set; }
        public string RibbonUploadButton { get; set; }
        public string RibbonShowSystemNameButton { get; set; }
        public string RibbonHelpButton { get; set; }
        public string RibbonToolsButton { get; set; }
        public string RibbonDrillDownButton { get; set; }
        public string RibbonRefreshButton { get; set; }
        public string RibbonNavigateButton { get; set; }
        public string RibbonCacheButton { get; set; }
        public string RibbonInsertGroup { get; set; }
        public string RibbonAboutButton { get; set; }
        public string RibbonStyleInspectorButton { get; set; }
        public string RibbonFilterButton { get; set; }

        /// <summary>
        /// Writes the built-in English text into the labels. It is the only place where several
        /// labels get a value (for example Links, Missing, Start, End and RetainsCacheIfExists),
        /// because UpdateLabel never assigns them. It raises no PropertyChanged, so calling it on
        /// an object already bound to a view resets the values without the view noticing.
        /// </summary>
        public void InitializeLable()
        {
            // Presentation is set first because the following lines build Presentations,
            // ThisPresentationOnly, PresentationType, SelectPresentation and the title messages
            // from it. On first construction, moving it lower would format those with null,
            // turning Presentations into "s".
            Presentation = "Presentation";
            PresentationColon = "Presentation:";
            Page = "Page";
            Presentations = Presentation + "s";            
            PresentationeMenu = "_PRESENTATION";
            FileMenu = "_FILE";
            PageMenu = "PAGE";
            ViewMenu = "VIEW";
            HelpMenu = "HELP";
            SaveMenu = "_Save";
            DuplicatePresentationMenu = "Duplicate...";
            PublishMenu = "Publish...";
            ExitMenu = "E_xit";
            ShowGridLinesMenu = "Grid view";
            SnapToGridMenu = "_Snap to grid";
            ShowItemHeaderMenu = "Show item _header";
            ShowRulerMenu = "Show ruler";            
            NewPresentation = "New...";
            LoadPresentation = "Import...";
            WorkspaceLabel = "Workspace: ";
            // These derived strings use the Presentation value assigned at the top of this method,
            // not a value left by an earlier call.
            ThisPresentationOnly = string.Format("This {0} only", Presentation);
            ShareAcrossAllPresentations = string.Format("Share across all {0}s", Presentation);
            AllPresentations = string.Format("All {0}s", Presentation);
            ViewAllPrresentations = "View all";
            CloseAndSave = "Save and Close";
            CloseAndDiscardChange = "Close and Discard Change";
            CreateToVersion = "New version";
            RevertToVersion = "Revert to Version...";
            ManageVersions = "Manage Version...";
            NewPageCommand = "New page...";
            Rename = "Rename";
            Delete = "Delete";
            Close = "Close";
            CopyTo = "Copy to...";
            ExportPages = "Export to a file";
            DeletePresentation = "Delete";
            RenamePresentation = "Rename...";
            None = "None";
            PresentationType = string.Format("{0} type", Presentation);
            DateModified = "Date modified";
            DateCreated = "Date created";
            FileNameContainsInvalidCharactersFormat = "'{0}' contains invalid characters";
            PresentationTitleCannotByEmpty = string.Format("New {0} title cannot be empty", Presentation);
            PresentationTitleInvalidCharacters = "Title contains invalid characters";
            PresentationTitleAlreadyExists = string.Format("{0} with same title already exists", Presentation);
            PresentationName = "Presentation name";
            ImportPages = "Import from a file";
            DuplicateEllipsis = "Duplicate...";
            ManageDataSourcesMenu = "Manage data sources...";
            ShowSystemNamesMenu = "Show system names";
            Open = "Open...";
            Save = "Save";
            AllTables = "All table";
            FixDataSource = "Fix data source";
            OneOrMoreInvalidDataSources = "One or more data sources is invalid";
            ManageDataSources = "Manage data sources";
            DataSourcesInDocument = "Data sources in-use within the document";
            ManageWorkspaces = "Manage workspaces";
            BrowseEllipsis = "Browse...";
            Browse = "Browse";
            Duplicate = "Duplicate";
            // Built from Delete just above, giving "Delete..."; it has to stay below the Delete
            // assignment.
            DeleteEllipsis = Delete + "...";
            Title = "Title";
            Snippets = "Snippets";
            NewWorkspace = "New workspace: ";
            SelectPresentation = "Select " + Presentation;
            SaveAsMenu = "Save As...";
            AddATitleAboveYourPageElement = "Add a title above your page element";
            InspectorEllipsis = "Inspector...";
            Refresh = "Refresh";
            DataInspector = "Data Inspector";
            Data = "Data";
            Filter = "Filter";
            Filters = "Filters";
            Update = "Update";
            Insert = "Insert";
            StyleInspector = "Style";
            Links = "Links";
            Style = "Style";
            SaveSnippetToolTip = "Save the query as a snippet";
            Replace = "Replace";
            Next = "Next";
            ToolBox = "ToolBox";
            NewElement = "New Object";
            Table = "Table";
            DataSource = "Data source";
            Fields = "Fields";
            Cache = "Cache";
            Merge = "Merge";
            Parameters = "Parameters";
            RefreshAll = "Refresh all";
            Usages = "Usages";
            Import = "Import";
            Cancel = "Cancel";
            BrowseSnippetButtonToolTip = "Browse for snippet";
            ImportSnippet = "Import Snippet";
            ExistingSnippets = "Existing snippets";
            Workspace = "Workspace";
            SelectAFolder = "Select a folder";
            CreateANewFolder = "Create a new folder...";
            SnippetName = "Snippet name";
            PassThroughFilter = "Pass through filter as text";
            NoMatrixValueColumnPlaceholder = "No aggregation";
            NoMatrixTopColumnPlaceholder = "No column hierarchies added";
            MatrixAggregatedColumns = "Aggregation";
            MatrixTopColumns = "Column Hierarchy";
            NoMatrixSideColumnPlaceholder = "No row hierarchies added";
            MatrixSideColumns = "Row Hierarchy";
            ReportColumns = "Report Columns";
            GroupBy = "Group by";
            NoGroupByPlaceholder = "No groupings added";
            NoOutputColumnPlaceholder = "No output columns added";
            FormatColon = "Format: ";
            SortColon = "Sort: ";
            AggregationColon = "Aggregation: ";
            TotalAggregationColon = "Total aggregation: ";
            TotalUpToGroupColon = "Total up to group: ";
            TotalColumnColon = "Total column: ";
            TotalRowColon = "Total row: ";
            TotalColon = "Total: ";
            DesignChangesAtRuntime = "Design changes at runtime";
            GroupingOptions = "Grouping options";
            ShowHeaders = "Show headers";
            Revalidate = "Revalidate";
            PickValuesFromDocument = "Pick values from document";
            LookupFieldValuesOnServer = "Lookup field values on server";
            Source = "Source";
            MainTable = "Main Table";
            Remove = "Remove";
            PickMenuEllipsis = "_Pick...";
            MergeData = "Merge Data";
            CalculationColumn = "Calculation column";
            SaveSnippet = "Save Snippet";
            AlsoIncludeUploadQueries = "Also include upload queries";
            Select = "Select";
            SelectAContentToPreviewItsData = "Select a content to preview its data";
            InUse = "In Use";
            AddDrillDown = "Add Drill Down";
            DrillDownsName = "Drill Down's Name";
            ReplaceExisting = "Replace existing";
            ColumnBasedDrillDown = "Column-based drill down";
            ColumnColon = "Column: ";
            SelectFromLibrary = "Select from library";
            Apply = "Apply";
            Design = "Design";
            AddNew = "Add New";
            SelectUploadTemplate = "Select Upload Template";
            SplitByColumn = "Split by column";
            RefreshesTheDocument = "Refreshes the document";
            MessageToDisplay = "Message to display";
            ControlName = "Control name";
            TextToInsert = "Text to insert";
            AddStep = "Add Step";
            SetText = "Set Text";
            Display = "Display";
            ControlNameColon = "Control name:";
            TextColon = "Text:";
            MessageColon = "Message:";
            MenuPropertiesEllipsis = "_Properties...";
            MenuInspectEllipsis = "_Inspect...";
            BatchTitle = "Batch Title";
            Instruction = "Instruction";
            Instructions = "Instructions";
            BatchSequence = "Sequence";
            RunBatch = "Run Batch";
            Resume = "Resume";
            Skip = "Skip";
            Reset = "Reset";
            Details = "Details";
            WrapText = "Wrap text";
            BatchSeuenceToolTip = "Edit";
            BatchTasksTitle = "Batch task's title";
            InstructionsForTheBatchTask = "Instructions/description for the batch task";
            InspectBatchTask = "Inspect batch task";
            ShowMoreDetails = "Show more details";
            ShowFewerDetails = "Show fewer details";
            ExpandCollapseDetails = "Expand/collapse details";
            HidesHorizontalScrollBarAndWrapText = "Hides the horizontal scroll bar and wrap text";
            SelectTemplate = "Select template";
            UploadProperties = "Upload properties";
            CacheHelpText = "In-memory result sets are used to reduce data traffic between the server and you";
            NewCache = "New cache";
            XAxis = "X-Axis";
            YAxis = "Y-Axis";
            ChangeStyle = "Change style";
            DocumentCaches = "Document caches";
            FromAnAtlasDatasource = "Source application";
            Local = "Local";
            RemoveFromList = "Remove the select table";
            SearchInServer = "Search in server";
            AddToList = "Add the selected table";
            BrowseTableHelpText = "View All / Data Sample";
            ShowAllFields = "Show all fields";
            Relations = "Relations";
            Properties = "Properties";
            NoDrillDown = "There are currently no drill downs";
            AllowMultipleSelection = "Allow multiple selection";
            Ellipsis = "...";
            Clear = "Clear";
            Order = "Order";
            Aggregation = "Aggregation";
            DateRounding = "Date rounding";
            ColumnName = "Column name";
            Create = "Create";
            Calculation = "Calculation";
            ColumnTitle = "Column Title";
            Unsupported = "Unsupported";
            RunningBalanceOn = "Running balance on: ";
            PercentageOn = "Percentage of total";
            AddMoreFromEllipsis = "Add more from...";
            CalculatedColumns = "Calculated columns";
            PlusAddMoreEllipsis = "+ Add More...";
            ColourPalette = "Colour Palette";
            Legend = "Legend";
            AxisGrid = "Axis grid";
            Formula = "Formula";
            NumberOfDecimals = "Number of decimals";
            ThousandsSeparator = "Thousands separator";
            InvertSign = "Invert sign";
            Columns = "Columns";
            Type = "Type";
            AllowUserChanges = "Allow user changes";
            Interactive = "Interactive";
            DataType = "Data Type";
            ParametersPaneHelpText = "Parameters defined here can be referenced when building report & visualization filters";
            AddMissingReferences = "Add missing references";
            NewParameterToolTip = "Type a new name and hit the Return key to insert a new parameter into the document";
            DataRefreshOptions = "Data refresh options";
            ExcludeFromRefresh = "Exclude from refresh";
            ManualRefreshOnly = "Manual refresh only";
            RefreshOnDocumentOpen = "Refresh on document open";
            Limitrecords = "Limit records";
            Manualribbonrefresh = "Manual ribbon refresh";
            Unsupporteduploadtype = "Unsupported upload type";
            NumberSequence = "Number sequence";
            NameColon = "Name: ";
            Voucher = "Voucher";
            UploadValueColon = "Upload value: ";
            AutoIncrementDate = "Auto increment date";
            ByColon = "By:";
            StartValue = "Start value";
            NumberOfColumnsColon = "Number of columns: ";
            // These ribbon defaults repeat the text of the matching plain labels. UpdateLabel
            // keeps the pairs together by reading the same key for both.
            RibbonNewButton = "New";
            RibbonDataInspectorButton = "Data";
            RibbonFilterButton = "Filter";
            RibbonStyleInspectorButton = "Style";
            RibbonInsertGroup = "Insert";
            RibbonCacheButton = "Cache";
            RibbonParametersButton = "Parameters";
            RibbonNavigateButton = "Navigate";
            RibbonRefreshButton = "Refresh";
            RibbonRefreshSelectionButton = "Refresh selection";
            RibbonDrillDownButton = "Drill down";
            RibbonToolsButton = "Tools";
            RibbonHelpButton = "Help";
            RibbonHelpGroup = "Help";
            RibbonAboutButton = "About Atlas";
            RibbonShowSystemNameButton = "Show system name";
            RibbonUploadButton = "Upload";
            RibbonPropertiesGroup = "Properties";
            RibbonActionGroup = "Action";
            SingleCellValue = "Value";
            SingleCellText = "Text";
            SingleCellLookup = "Lookup";
            SingleCellField = "Field";
            SingleCellList = "List";
            SingleCellSummary = "Summary";
            DocumentDataSource = "Document data sources";
            Ascending = "Ascending";
            Descending = "Descending";
            SearchFor = "Search for";
            Search = "Search";
            Mandatory = "Mandatory";
            // Missing, RemoveField, DisableValidation, Start, End, Elapsed, SourceField,
            // TargetTable, TargetField, JoinsTo, Join and Fetch are set only here; UpdateLabel
            // never changes them.
            Missing = "Missing";
            RemoveField = "_Remove field";
            DisableValidation = "_Disable validation";
            SkipZero = "Skip zero";
            Unique = "Unique";
            Visible = "Visible";
            Start = "Start";
            End = "End";
            Elapsed = "Elapsed";
            SourceField = "Source field";
            TargetTable = "Target table";
            TargetField = "Target field";
            JoinsTo = "Joins to";
            Join = "Join";
            Fetch = "Fetch";
            Average = "Average";
            Count = "Count";
            Database = "Database";
            Maximum = "Maximum";
            Minimum = "Minimum";
            MultipleFieldSum = "MultipleFieldSum";
            Sum = "Sum";
            Day = "Day";
            LedgerPeriod = "Ledger period";
            Month = "Month";
            Quarter = "Quarter";
            Week = "Week";
            Year = "Year";
            Rank = "Rank";
            CalculationExpression = "Calculate Expression";
            Grid = "Grid";
            Tabular = "Tabular";
            RelationName = "Relation name";
            // A format string with two placeholders: string.Format(SearchResultsFormat, 3,
            // "sales") yields "3 result(s) matching 'sales'". UpdateLabel leaves it unchanged.
            SearchResultsFormat = "{0} result(s) matching '{1}'";
            Upload = "Upload";            
            BatchProcessing = "Batch processing";
            UploadTemplates = "Upload Templates";
            // Batch, CopySnippet and PasteSnippet are likewise set only in this method.
            Batch = "Batch";            
            CopySnippet = "Copy snippet";
            PasteSnippet = "Paste snippet";
            UploadType = "Upload type";
            UploadAppend = "Append";
            UploadUpdate = "Update existing records";
            UploadFindNReplace = "Find and replace";
            UploadJournalUpload = "Journal";
            // UploadBatch and BatchProcressing start with different texts here. UpdateLabel sets
            // both, along with BatchProcessing, from @LBL125 whenever that key is present.
            UploadBatch = "Batch procressing";
            JournalHeader = "Journal header";
            JournalLine = "Journal line";
            FieldType = "Field type";
            Disable = "Disable";
            TableMethod = "Table methods";
            Value = "Value";
            Incremental = "Incremental";
            Parent = "Parent";
            ReferenceField = "Reference field";
            Child = "Child";
            MultiColumn = "Matrix"; 
            Map = "Map";
            ParentFieldList = "Parent field list";
            ChildFieldList = "Child field list";
            Journal = "Journal";
            Append = "Append";
            Create = "Create";
            HeaderField = "Header Field";
            LineTable = "Line Table";
            HeaderTable = "Header Table";
            LinesFields = "Lines Fields";
            OnceOnly = "Once only";
            InConnectionWithBalance = "In connection with balance";
            PerLine = "Per line";
            DesktopRibbonGroupButton = "Group";
            DesktopRibbonSortByButton = "Sort by";
            DesktopRibbonThumbnailButton = "Thumbnail";
            DesktopRibbonDetailsButton = "Details";
            BatchProcressing = "Batch inspector";
            DesktopRibbonNewButton = "New";
            DesktopRibbonDataButton = "Data";
            DesktopRibbonFilterButton = "Filter";
            DesktopRibbonStyleButton = "Style";
            DesktopRibbonCacheButton = "Cache";
            DesktopRibbonParametersButton = "Parameters";
            DesktopRibbonNavigateButton = "Navigate";
            DesktopRibbonRefreshButton = "Refresh";
            DesktopRibbonUploadButton = "Upload";
            DesktopRibbonDrillDownButton = "Drill down";
            DesktopRibbonNewPageButton = "New page";
            SetAsDefaultThumbnail = "Thumbnail";
            WorkspaceHomePage = "Workspace home page";
            Layout = "Layout";
            PageOrientation = "Page Orientation";
            NewPage = "New page";
            PageName = "Name";
            Desktop = "Desktop";
            Tablet = "Tablet";
            Phone = "Phone";
            Sidebar = "Sidebar";
            Portrait = "Portrait";
            Landscape = "Landscape";
            Devices = "Devices";
            // Fixed text rather than a string built from Presentation, unlike PresentationType, so
            // a changed Presentation does not alter it.
            DeviceHelpText = "Presentation type";
            Versions = "Versions";
            Export = "Export";
            List = "List";
            Summary = "Summary";
            Matrix = "Matrix";
            ColumnChart = "Column";
            LineChart = "Line with markers";
            AreaChart = "Area";
            PieChart = "Pie";
            ScatterChart = "Scatter";            
            LayoutColon = "Layout:";                        
            PageSize = "Page size";
            Width = "Width";
            Height = "Height";
            ChartXAxisButtonToolTip = "Name of field which is plotted on X axis";
            ChartYAxisButtonToolTip = "Name of field which is plotted on Y axis";
            // The labels from here to the end of the method are set only by InitializeLable;
            // UpdateLabel leaves them at these defaults.
            PreviewUploadData = "Preview upload data";
            ManageWorkspacesEllipsis = "Manage workspaces...";
            NewEllipsis = "New...";
            BasedOn = "Based on";
            // A format string with one placeholder: string.Format(RelationForQueryFormat,
            // "Orders") gives "Relation for query Orders".
            RelationForQueryFormat = "Relation for query {0}";
            Files = "Files";
            Image = "Image";
            PdfDocument = "Pdf Document";
            RichText = "Rich Text";
            Hidden = "Hidden";
            RetainFullFormating = "Retain full formatting";
            LoadSnippetEllipsis = "Load snippet...";
            ManageSnippetsEllipsis = "Manage snippets...";
            Name = "Name";
            EditOptions = "Options...";
            OptionsTitle = "Options";
            RetainsCacheIfExists = "Attempt to reuse cache";
        }        

        public string RelationForQueryFormat { get; set; }
        public string Search { get; set; }
        public string SingleCellSummary { get; set; }
        public string RibbonParametersButton { get; set; }

        /// <summary>
        /// The key list passed to getLabels in UpdateLabel. Every lookup there compares against the
        /// literal key text, so the returned dictionary has to use these same strings as keys. A
        /// label that starts reading a new key needs that key added here so getLabels receives it
        /// in the request. The field is readonly, so the reference cannot be swapped after
        /// construction.
        /// </summary>
        readonly string[] UILabel = { 
                "@LBL0",
                "@LBL1",
                "@LBL2",
                "@LBL3",
                "@LBL4",
                "@LBL5",
                "@LBL6",
                "@LBL7",
                "@LBL8",
                "@LBL9",
                "@LBL10",
                "@LBL11",
                "@LBL12",
                "@LBL13",
                "@LBL14",
                "@LBL15",
                "@LBL16",
                "@LBL17",
                "@LBL18",
                "@LBL19",
                "@LBL20",
                "@LBL21",
                "@LBL22",
                "@LBL23",
                "@LBL24",
                "@LBL25",
                "@LBL26",
                "@LBL27",
                "@LBL28",                
                "@LBL31",
                "@LBL33",
                "@LBL35",
                "@LBL36",
                "@LBL40",
                "@LBL41",
                "@LBL42",
                "@LBL43",
                "@LBL44",
                "@LBL45",
                "@LBL46",
                "@LBL47",
                "@LBL48",
                "@LBL50",
                "@LBL51",
                "@LBL54",
                "@LBL56",
                "@LBL56",
                "@LBL57",
                "@LBL62",
                "@LBL68",
                "@LBL69",
                "@LBL71",
                "@LBL72",
                "@LBL74",
                "@LBL87",
                "@LBL88",
                "@LBL90",
                "@LBL91",
                "@LBL93",
                "@LBL95",
                "@LBL104",
                "@LBL105",
                "@LBL107",
                "@LBL108",
                "@LBL113",
                "@LBL114",
                "@LBL116",
                "@LBL117",
                "@LBL118",
                "@LBL119",
                "@LBL120",
                "@LBL120",
                "@LBL121",
                "@LBL123",
                "@LBL124",
                "@LBL125",
                "@LBL128",
                "@LBL129",
                "@LBL130",
                "@LBL131",
                "@LBL133",
                "@LBL134",
                "@LBL135",
                "@LBL136",
                "@LBL137",
                "@LBL138",
                "@LBL139",
                "@LBL140",
                "@LBL141",
                "@LBL142",
                "@LBL144",
                "@LBL145",
                "@LBL147",
                "@LBL148",
                "@LBL149",
                "@LBL150",
                "@LBL151",
                "@LBL152",
                "@LBL155",                
                "@LBL156",
                "@LBL157",
                "@LBL158",
                "@LBL159",
                "@LBL160",
                "@LBL161",
                "@LBL162",
                "@LBL164",
                "@LBL165",
                "@LBL167",
                "@LBL169",
                "@LBL170",
                "@LBL171",                
                "@LBL172",
                "@LBL173",
                "@LBL174",
                "@LBL175",
                "@LBL176",
                "@LBL177",
                "@LBL178",
                "@LBL179",
                "@LBL180",                
                "@LBL182",                
                "@LBL185",                
                "@LBL186",                
                "@LBL187",                
                "@LBL188",                
                "@LBL189",                
                "@LBL190",                
                "@LBL191",                
                "@LBL192",                
                "@LBL194",                
                "@LBL195",                
                "@LBL196",                
                "@LBL197",                
                "@LBL198",                
                "@LBL199",                
                "@LBL200",                
                "@LBL201",                
                "@LBL202",                
                "@LBL204",                
                "@LBL206",                
                "@LBL207",                
                "@LBL208",
                "@LBL209",
                "@LBL210",
                "@LBL211",
                "@LBL212",
                "@LBL213",
                "@LBL216",
                "@LBL217",
                "@LBL218",
                "@LBL219",
                "@LBL220",
                "@LBL221",
                "@LBL223",
                "@LBL224",
                "@LBL226"
            };

        /// <summary>
        /// Runs InitializeLable so a new object starts with the English defaults. No handler can be
        /// attached during construction, so no change notification is needed here.
        /// </summary>
        public AtlasLabel()
        {
            InitializeLable();
        }

        /// <summary>
        /// Read by both methods to build Presentations and the other derived strings, but assigned
        /// only in InitializeLable. A caller who sets it directly sees those strings rebuilt on the
        /// next UpdateLabel call.
        /// </summary>
        public string Presentation { get; set; }
        public string Page { get; set; }
        public string Presentations { get; set; }
        public string PresentationeMenu { get; set; }
        public string FileMenu { get; set; }
        public string PageMenu { get; set; }
        public string ViewMenu { get; set; }
        public string HelpMenu { get; set; }
        public string SaveMenu { get; set; }
        public string DuplicatePresentationMenu { get; set; }
        public string PublishMenu { get; set; }
        public string ExitMenu { get; set; }
        public string ShowGridLinesMenu { get; set; }
        public string SnapToGridMenu { get; set; }
        public string ShowItemHeaderMenu { get; set; }
        public string ShowRulerMenu { get; set; }
        public string NewPresentation { get; set; }
        public string LoadPresentation { get; set; }
        public string WorkspaceLabel { get; set; }
        public string ThisPresentationOnly { get; set; }
        public string ShareAcrossAllPresentations { get; set; }
        public string AllPresentations { get; set; }
        public string ViewAllPrresentations { get; set; }
        public string CloseAndSave { get; set; }
        public string CloseAndDiscardChange { get; set; }
        public string CreateToVersion { get; set; }
        public string RevertToVersion { get; set; }
        public string ManageVersions { get; set; }
        public string NewPageCommand { get; set; }
        public string Rename { get; set; }
        public string Delete { get; set; }
        public string Close { get; set; }
        public string CopyTo { get; set; }
        public string ExportPages { get; set; }
        public string DeletePresentation { get; set; }
        public string RenamePresentation { get; set; }
        public string None { get; set; }
        public string PresentationType { get; set; }
        public string DateModified { get; set; }
        public string DateCreated { get; set; }
        /// <summary>
        /// A format string with one placeholder:
        /// string.Format(FileNameContainsInvalidCharactersFormat, "a/b") gives "'a/b' contains
        /// invalid characters".
        /// </summary>
        public string FileNameContainsInvalidCharactersFormat { get; set; }
        public string PresentationTitleCannotByEmpty { get; set; }
        public string PresentationTitleInvalidCharacters { get; set; }
        public string PresentationTitleAlreadyExists { get; set; }
        public string PresentationName { get; set; }
        public string ImportPages { get; set; }
        public string DuplicateEllipsis { get; set; }
        public string ManageDataSourcesMenu { get; set;  }
        public string ShowSystemNamesMenu { get; set; }
        public string Open { get; set; }
        public string Save { get; set; }
        public string AllTables { get; set; }
        public string FixDataSource { get; set; }
        public string OneOrMoreInvalidDataSources { get; set; }
        public string ManageDataSources { get; set; }
        public string DataSourcesInDocument { get; set; }
        public string ManageWorkspacesEllipsis { get; set; }
        public string ManageWorkspaces { get; set; }
        public string BrowseEllipsis { get; set; }
        public string Browse { get; set; }
        public string Duplicate { get; set; }
        public string DeleteEllipsis { get; set; }
        public string Title { get; set; }
        public string Snippets { get; set; }
        public string NewWorkspace { get; set; }
        public string SelectPresentation { get; set; }
        public string SaveAsMenu { get; set; }
        public string AddATitleAboveYourPageElement { get; set; }
        public string InspectorEllipsis { get; set; }
        public string Refresh { get; set; }
        public string DataInspector { get; set; }
        public string Data { get; set; }
        public string Filter { get; set; }
        public string Filters { get; set; }
        public string Update { get; set; }
        public string Insert { get; set; }
        public string StyleInspector { get; set; }
        public string Style { get; set; }
        public string SaveSnippetToolTip { get; set; }
        public string Replace { get; set; }
        public string Next { get; set; }
        public string ToolBox { get; set; }
        public string NewElement { get; set; }
        public string Table { get; set; }
        public string DataSource { get; set; }
        public string Fields { get; set; }
        public string Cache { get; set; }
        public string Merge { get; set; }
        public string Parameters { get; set; }
        public string RefreshAll { get; set; }
        public string Usages { get; set; }
        public string Import { get; set; }
        public string Cancel { get; set; }
        public string BrowseSnippetButtonToolTip { get; set; }
        public string ImportSnippet { get; set; }
        public string ExistingSnippets { get; set; }
        public string Workspace { get; set; }
        public string SelectAFolder { get; set; }
        public string CreateANewFolder { get; set; }
        public string SnippetName { get; set; }
        public string PassThroughFilter { get; set; }
        public string NoMatrixValueColumnPlaceholder { get; set; }
        public string NoMatrixTopColumnPlaceholder { get; set; }
        public string MatrixAggregatedColumns { get; set; }
        public string MatrixTopColumns { get; set; }
        public string NoMatrixSideColumnPlaceholder { get; set; }
        public string MatrixSideColumns { get; set; }
        public string ReportColumns { get; set; }
        public string GroupBy { get; set; }
        public string NoGroupByPlaceholder { get; set; }
        public string NoOutputColumnPlaceholder { get; set; }
        public string FormatColon { get; set; }
        public string SortColon { get; set; }
        public string AggregationColon { get; set; }
        public string TotalAggregationColon { get; set; }
        public string TotalUpToGroupColon { get; set; }
        public string TotalColumnColon { get; set; }
        public string TotalRowColon { get; set; }
        public string TotalColon { get; set; }
        public string DesignChangesAtRuntime { get; set; }
        public string GroupingOptions { get; set; }
        public string ShowHeaders { get; set; }
        public string Revalidate { get; set; }
        public string PickValuesFromDocument { get; set; }
        public string LookupFieldValuesOnServer { get; set; }
        public string Source { get; set; }
        public string MainTable { get; set; }
        public string Remove { get; set; }
        public string PickMenuEllipsis { get; set; }
        public string MergeData { get; set; }
        public string CalculationColumn { get; set; }
        public string SaveSnippet { get; set; }
        public string AlsoIncludeUploadQueries { get; set; }
        public string Select { get; set; }
        public string SelectAContentToPreviewItsData { get; set; }
        public string InUse { get; set; }
        public string AddDrillDown { get; set; }
        public string DrillDownsName { get; set; }
        public string ReplaceExisting { get; set; }
        public string ColumnBasedDrillDown { get; set; }
        public string ColumnColon { get; set; }
        public string SelectFromLibrary { get; set; }
        public string Apply { get; set; }
        public string Design { get; set; }
        public string AddNew { get; set; }
        public string SelectUploadTemplate { get; set; }
        public string SplitByColumn { get; set; }
        public string RefreshesTheDocument { get; set; }
        public string MessageToDisplay { get; set; }
        public string ControlName { get; set; }
        public string TextToInsert { get; set; }
        public string AddStep { get; set; }
        public string SetText { get; set; }
        public string Display { get; set; }
        public string ControlNameColon { get; set; }
        public string TextColon { get; set; }
        public string MessageColon { get; set; }
        public string MenuPropertiesEllipsis { get; set; }
        public string MenuInspectEllipsis { get; set; }
        public string BatchTitle { get; set; }
        public string Instructions { get; set; }
        public string BatchSequence { get; set; }
        public string RunBatch { get; set; }
        public string Resume { get; set; }
        public string Skip { get; set; }
        public string Reset { get; set; }
        public string Details { get; set; }
        public string WrapText { get; set; }
        public string BatchSeuenceToolTip { get; set; }
        public string BatchTasksTitle { get; set; }
        public string InstructionsForTheBatchTask { get; set; }
        public string InspectBatchTask { get; set; }
        public string ShowMoreDetails { get; set; }
        public string ShowFewerDetails { get; set; }
        public string ExpandCollapseDetails { get; set; }
        public string HidesHorizontalScrollBarAndWrapText { get; set; }
        public string SelectTemplate { get; set; }
        public string UploadProperties { get; set; }
        public string CacheHelpText { get; set; }
        public string NewCache { get; set; }
        public string XAxis { get; set; }
        public string YAxis { get; set; }
        public string ChangeStyle { get; set; }
        public string DocumentCaches { get; set; }
        public string FromAnAtlasDatasource { get; set; }
        public string Local { get; set; }
        public string RemoveFromList { get; set; }
        public string SearchInServer { get; set; }
        public string AddToList { get; set; }
        public string BrowseTableHelpText { get; set; }
        public string ShowAllFields { get; set; }
        public string Relations { get; set; }
        public string Properties { get; set; }
        public string NoDrillDown { get; set; }
        public string AllowMultipleSelection { get; set; }
        public string Ellipsis { get; set; }
        public string Clear { get; set; }
        public string Order { get; set; }
        public string Aggregation { get; set; }
        public string DateRounding { get; set; }
        public string ColumnName { get; set; }
        public string Create { get; set; }
        public string Calculation { get; set; }
        public string ColumnTitle { get; set; }
        public string Unsupported { get; set; }
        public string RunningBalanceOn { get; set; }
        public string PercentageOn { get; set; }
        public string AddMoreFromEllipsis { get; set; }
        public string CalculatedColumns { get; set; }
        public string PlusAddMoreEllipsis { get; set; }
        public string ColourPalette { get; set; }
        public string Legend { get; set; }
        public string AxisGrid { get; set; }
        public string Formula { get; set; }
        public string NumberOfDecimals { get; set; }
        public string ThousandsSeparator { get; set; }
        public string InvertSign { get; set; }
        public string Columns { get; set; }
        public string Type { get; set; }
        public string AllowUserChanges { get; set; }
        public string Interactive { get; set; }
        public string DataType { get; set; }
        public string ParametersPaneHelpText { get; set; }
        public string AddMissingReferences { get; set; }
        public string NewParameterToolTip { get; set; }
        public string DataRefreshOptions { get; set; }
        public string ExcludeFromRefresh { get; set; }
        public string ManualRefreshOnly { get; set; }
        public string RefreshOnDocumentOpen { get; set; }
        public string Limitrecords { get; set; }
        public string Manualribbonrefresh { get; set; }
        public string Unsupporteduploadtype { get; set; }
        public string NumberSequence { get; set; }
        public string NameColon { get; set; }
        public string Voucher { get; set; }
        public string UploadValueColon { get; set; }
        public string AutoIncrementDate { get; set; }
        public string ByColon { get; set; }
        public string StartValue { get; set; }
        public string NumberOfColumnsColon { get; set; }
        public string DocumentDataSource { get; set; }
        public string RibbonNewButton { get; set; }
        public string RibbonNewSnippets { get; set; }
        public string RibbonDataInspectorButton { get; set; }
        public string RibbonActionGroup { get; set; }
        public string RibbonPropertiesGroup { get; set; }
        public string RibbonHelpGroup { get; set; }
        public string SingleCellValue { get; set; }
        public string SingleCellText { get; set; }
        public string SingleCellLookup { get; set; }
        public string SingleCellField { get; set; }
        public string SearchFor { get; set; }
        public string Mandatory { get; set; }
        public string Missing { get; set; }
        public string RemoveField { get; set; }
        public string DisableValidation { get; set; }
        public string SkipZero { get; set; }
        public string Unique { get; set; }
        public string Visible { get; set; }
        public string Start { get; set; }
        public string End { get; set; }
        public string Elapsed { get; set; }
        public string Average { get; set; }
        public string Count { get; set; }
        public string Database { get; set; }
        public string Maximum { get; set; }
        public string Minimum { get; set; }
        public string MultipleFieldSum { get; set; }
        public string Sum { get; set; }
        public string Day { get; set; }
        public string LedgerPeriod { get; set; }
        public string Month { get; set; }
        public string Quarter { get; set; }
        public string Week { get; set; }
        public string Year { get; set; }
        public string CalculationExpression { get; set; }
        public string Rank { get; set; }        
        public string Grid { get; set; }
        public string Tabular { get; set; }
        public string SourceField { get; set; }
        public string TargetTable { get; set; }
        public string TargetField { get; set; }
        public string JoinsTo { get; set; }
        public string Join { get; set; }
        public string Fetch { get; set; }
        public string SearchResultsFormat { get; set; }
        public string RelationName { get; set; }
        public string Upload { get; set; }
        public string BatchProcessing { get; set; }
        public string UploadType { get; set; }
        public string UploadAppend { get; set; }
        public string UploadUpdate { get; set; }
        public string UploadFindNReplace { get; set; }
        public string UploadJournalUpload { get; set; }
        public string UploadBatch { get; set; }
        public string FieldType { get; set; }
        public string Disable { get; set; }
        public string TableMethod { get; set; }
        public string Value { get; set; }
        public string Incremental { get; set; }
        public string Parent { get; set; }
        public string ReferenceField { get; set; }
        public string Child { get; set; }
        public string MultiColumn { get; set; }
        public string Map { get; set; }
        public string Journal { get; set; }
        public string Append { get; set; }
        public string OnceOnly { get; set; }
        public string PerLine { get; set; }
        public string InConnectionWithBalance { get; set; }
        public string BatchProcressing { get; set; }
        public string DesktopRibbonGroupButton { get; set; }
        public string DesktopRibbonThumbnailButton { get; set; }
        public string DesktopRibbonDetailsButton { get; set; }
        public string DesktopRibbonNewButton { get; set; }
        public string DesktopRibbonDataButton { get; set; }
        public object DesktopRibbonFilterButton { get; set; }
        public string DesktopRibbonStyleButton { get; set; }
        public string DesktopRibbonCacheButton { get; set; }
        public string DesktopRibbonParametersButton { get; set; }
        public string DesktopRibbonNavigateButton { get; set; }
        public string DesktopRibbonRefreshButton { get; set; }
        public string DesktopRibbonUploadButton { get; set; }
        public string DesktopRibbonDrillDownButton { get; set; }
        public string DesktopRibbonNewPageButton { get; set; }
        public string SetAsDefaultThumbnail { get; set; }
        public string WorkspaceHomePage { get; set; }
        public string Layout { get; set; }
        public string PageOrientation { get; set; }
        public string NewPage { get; set; }
        public string PageName { get; set; }
        public string Desktop { get; set; }
        public string Phone { get; set; }
        public string Sidebar { get; set; }
        public string Tablet { get; set; }
        public string Portrait { get; set; }
        public string Landscape { get; set; }
        public string Devices { get; set; }
        public string DeviceHelpText { get; set; }
        public string Versions { get; set; }
        public string Export { get; set; }
        public string List { get; set; }
        public string Summary { get; set; }
        public string Matrix { get; set; }
        public string ColumnChart { get; set; }
        public string LineChart { get; set; }
        public string AreaChart { get; set; }
        public string PieChart { get; set; }
        public string ScatterChart { get; set; }
        public string LayoutColon { get; set; }
        public string PageSize { get; set; }
        public string Height { get; set; }
        public string Width { get; set; }
        public string ChartXAxisButtonToolTip { get; set; }
        public string ChartYAxisButtonToolTip { get; set; }
        public string PreviewUploadData { get; set; }
        public string NewEllipsis { get; set; }
        public string BasedOn { get; set; }
        public string Files { get; set; }
        public string Image { get; set; }
        public string RichText { get; set; }
        public string PdfDocument { get; set; }
        public string CopySnippet { get; set; }
        public string PasteSnippet { get; set; }
        public string Batch { get; set; }
        public string Hidden { get; set; }
        public string RetainFullFormating { get; set; }
        public string RibbonRefreshSelectionButton { get; set; }
        public string Links { get; set; }
        public string LoadSnippetEllipsis { get; set; }
        public string ManageSnippetsEllipsis { get; set; }
        public string Name { get; set; }
        public string EditOptions { get; set; }
        public string OptionsTitle { get; set; }
        public string RetainsCacheIfExists { get; set; }

        /// <summary>
        /// Subscribers are notified only from NotifyUpdated, once per UpdateLabel call, never once
        /// per property.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Signals a change to all properties at once. A PropertyChangedEventArgs with a null name
        /// is the INotifyPropertyChanged convention for "all properties changed", so listeners
        /// reread each property instead of receiving hundreds of separate events.
        /// </summary>
        void NotifyUpdated()
        {
            // Copying the delegate to a local first makes the null check and the invocation use
            // the same handler list, so a handler removed on another thread between the two cannot
            // turn the call into a null dereference.
            var updated = PropertyChanged;
            // With no subscribers the event field is null and nothing is raised.
            if (updated != null)
                updated(this, new PropertyChangedEventArgs(null));
        }
    }
}
