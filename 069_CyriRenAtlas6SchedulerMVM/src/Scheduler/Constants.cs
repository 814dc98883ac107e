/*
 * Supplies the user-facing text for the scheduler UI, with most strings built from APP_TITLE.
 * Field values are fixed once at type initialization, while the two version titles are properties
 * that query AtlasVersion on each read. Static initializers run in declaration order, so APP_TITLE
 * must stay above every field that interpolates it.
 */
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler
{
	public static class Constants
	{
		public static readonly string APP_TITLE = "Automation";
		/// <summary>
		/// Evaluates to "Automation Schedule"; if APP_TITLE were declared below this line, it would
		/// still be null here and the result would be " Schedule".
		/// </summary>
		public static readonly string SCHEDULED_BOTS = $"{APP_TITLE} Schedule";

		/// <summary>
		/// Expression-bodied, so the version text is rebuilt from AtlasVersion on each access
		/// rather than captured once.
		/// </summary>
		public static string APP_TITLE_VERSION_LONG => $"{APP_TITLE} {AtlasVersion.VersionNumber()}";
		public static string APP_TITLE_VERSION_SHORT => $"{APP_TITLE} {AtlasVersion.Release}";

		/// <summary>
		/// Getter-only, so unlike the plain static fields below, this value cannot be reassigned
		/// after initialization.
		/// </summary>
		public static string SCHEDULE_NAME { get; } = "SCHEDULE NAME";

		public static string NEW_PROFILE_TOOLTIP = "Create a new profile";
		public static string COPY_PROFILE_TOOLTIP = "Create a copy of the selected profile";
		public static string DELETE_PROFILE_TOOLTIP = "Delete the selected profile";

		public static string UP_NEXT = "UP NEXT";
		public static string RECENTLY_PROCESSED = "RECENTLY PROCESSED";

		//settings
		public static string APP_SETTINGS_TITLE = $"{APP_TITLE} Settings";
		public static string RESET_FACTORY_SETTINGS = $"Reset {APP_TITLE} to default settings";
		public static string OPEN_TEMP_FOLDER = "Open Temp folder";
		public static string OPEN_LOGS_FOLDER = "Open Logs folder";
		public static string OPEN_PROFILES_FOLDER = "Open Profiles folder";
		public static string OPEN_APP_SETTINGS_FOLDER = $"Open {APP_TITLE} settings folder";

		//navigation
		public static string NAV_DASHBOARD = "Dashboard";
		public static string NAV_ON_DEMAND = "On-Demand";

		//tool bar
		public static string TOOLBAR_ADD_FILES = "Add files...";
		public static string TOOLBAR_PROCESS_NOW = "Process now";
		public static string TOOLBAR_STOP_PROCESS = "Stop";
		public static string TOOLBAR_JOB_SETTINGS = "Schedule settings";

		//workbook logs
		public static string WORKBOOK_DETAILS_SUMMARY = "Output Summary";
		public static string WORKBOOK_DETAILS_NO_HISTORY = "No history";
		public static string WORKBOOK_DETAILS_HISTORY = "History";
		public static string CLEAR_ON_DEMAND_MESSAGE = $"Do you want to clear all history for your On-Demand {APP_TITLE}";
		public static string CLEAR_HISTORY = "Clear history";
		public static string CLEAR_WORKBOOK_CONFIRMATION = "Do you want to clear all history for this workbook?";
		public static string WORKBOOK_LOG_NO_HISTORY = "No history";
		public static string WORKBOOK_LOG_NO_OUTPUT_FILE = "No output file";

		//notification bar
		public static string APP_SERVICE = $"{APP_TITLE} Service";

		//dashboard screen
		public static string CLEAR_HOME_HISTORY_CONFIRMATION = "Do you want to clear the recently-processed history?";
		public static string CLEAR = "Clear";
		public static string MENU_SHOW_SCHEDULER = $"Open {APP_TITLE}";
		public static string SETTINGS_OPEN_SCHEDULER_FOLDER = $"Open {APP_TITLE} settings folder";
		public static string DASHBOARD_NO_SCHEDULED_TASKS = $"No scheduled tasks or processing history";
		/// <summary>
		/// Joined from three parts with embedded newline breaks, so the help screen shows three
		/// lines; the first reads "Automation is your on-demand Atlas 6.1 assistant."
		/// </summary>
		public static string HELP_SCREEN_DESCRIPTION = $"{APP_TITLE} is your on-demand Atlas 6.1 assistant.\n"
			+ $"Use {APP_TITLE} to process files on-demand or add them\n"
			+ "to a scheduled queue to process in the background.";
	}
}
