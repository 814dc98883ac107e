/*
 * Supplies named string codes grouped in nested static classes by area. Each value is a dotted
 * code that usually starts with its group's name, but a field's name does not always predict its
 * value, so search by value when tracing where a code comes from.
 */
namespace CyriRen.Atlas6.Controls.MVM
{
    public static class HelpFeatureCodes
    {
        /// <summary>
        /// These are plain static fields, not const or readonly, so any code can reassign them and
        /// they cannot serve as case labels or attribute arguments.
        /// </summary>
        public static string DrillDown = "DrillDown";

        public static string FieldProperties = "Field.Data.Properties";
        public static string UploadFieldProperties = "UploadField.Properties";
        public static string FilterProperties = "Filter.Properties";
        public static string StyleProperties = "Field.Style.Properties";

        public static class New
        {
            public static string Snippets = "New.Snippets";
            /// <summary>
            /// ToolBox holds "New.Options", not a code built from its own name.
            /// </summary>
            public static string ToolBox = "New.Options";
            public static string Cache = "New.Cache";
        }

        public static class ReportWizard
        {
            public static string Fields = "Wizard.Fields";
            public static string Filters = "Wizard.Filters";
        }

        public static class Properties
        {
            public static string Caches = "Properties.Caches";
            public static string Usages = "Properties.Usages";
            public static string Parameters = "Properties.Parameters";
        }

        public static class Upload
        {
            public static string Hub = "Upload.Hub";
            /// <summary>
            /// Upload codes can add a segment: the toolbox code sits under "Upload.New".
            /// </summary>
            public static string ToolBox = "Upload.New.ToolBox";
            public static string Snippets = "Upload.New.Snippets";
            public static string Inspector = "Upload.Inspector";
            public static string Runtime = "Upload.Runtime";
            public static string Properties = "Upload.Properties";
        }

        public static class Batch
        {
            public static string Inspector = "Batch.Inspector";
            public static string Runtime = "Batch.Runtime";
            public static string RefreshStep = "Batch.Step.Refresh";
            public static string UploadStep = "Batch.Step.Upload";
            public static string SetTextStep = "Batch.Step.SetText";
            /// <summary>
            /// Step codes share "Batch.Step."; this one ends in DisplayMessage rather than
            /// ShowMessage.
            /// </summary>
            public static string ShowMessageStep= "Batch.Step.DisplayMessage";
        }

        public static class Inspector
        {
            public static string Main = "Inspector";
            /// <summary>
            /// Main is the bare "Inspector" code, which the other inspector codes extend.
            /// </summary>
            public static string Calculation = "Inspector.ColumnCalculation";
            public static string CellFormula = "Inspector.FormulaCalculation";
        }

        public static class AddMore
        {
            public static string Fields = "AddMore.Fields";
            public static string Manual = "AddMore.ManualJoin";
            public static string Relations = "AddMore.Relations";
        }

        public static class SnippetsManager
        {
            public static string Snippets = "Snippets.Manager.Snippets";
            public static string Folders = "Snippets.Manager.Folders";
            public static string Share = "Snippets.Manager.Share";
            /// <summary>
            /// The move and copy codes use a "Snippets.MoveCopy." prefix rather than the manager's
            /// "Snippets.Manager.".
            /// </summary>
            public static string MoveCopy = "Snippets.MoveCopy.Options";
            public static string MoveCopyLocation = "Snippets.MoveCopy.Location";
        }

        public static class ImportSnippets
        {
            /// <summary>
            /// These codes start with "Snippets.Import.", not with the class name.
            /// </summary>
            public static string Browse = "Snippets.Import.Browse";
            public static string MapDataSources = "Snippets.Import.MapDataSources";
            public static string WorkspaceSelector = "Snippets.Import.WorkspaceSelector";
        }

        public static class SuggestionList
        {
            /// <summary>
            /// The prefix here is "Suggestion.", not the class name.
            /// </summary>
            public static string List = "Suggestion.List";
            public static string Tables = "Suggestion.Tables";
            public static string ImportTables = "Suggestion.ImportTables";
        }

        public static class Scheduler
        {
            /// <summary>
            /// Scheduler codes use three second segments: Screen, Settings and Workbook.
            /// </summary>
            public static string Dashboard = "Scheduler.Screen.Dashboard";
            public static string OnDemand = "Scheduler.Screen.OnDemand";
            public static string WorkbookList = "Scheduler.Screen.Workbooks";
            public static string ProfileSettings = "Scheduler.Settings.Profiles";
            public static string ProfileSelectionSettings = "Scheduler.Settings.ProfileSelection";
            public static string JobTriggerSettings = "Scheduler.Settings.Schedule";
            public static string JobSummarySettings = "Scheduler.Settings.Summary";

            public static string WorkbookHistory = "Scheduler.Workbook.History";
        }
    }
}
