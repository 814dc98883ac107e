/*
 * Holds shared string constants: the title text, folder and sharing labels, composite format
 * patterns for file searches and paths, and the extensions of saved items.
 */
namespace CyriRen.Atlas40.UserControlsWPF.Common
{
	internal class Constants
	{
		// Application
		public const string APPLICATION_TITLE = "CyriRen - Atlas 5.0";
		public const string FOLDER_OPEN = "FolderOpen";
		public const string FOLDER_CLOSED = "FolderClose";
		public const string PRIVATE = "Private";
		public const string SHARED = "Shared";
		public const string ASTERISK_DOT_ASTERISK = "*.*";
		public const string ASTERISK_DOT_P0 = "*.{0}";
		// string format.
		public const string P0_SPACE_P1 = "{0} {1}";
		/// <summary>
		/// Verbatim string, so the backslash is literal; formatting with "Queries" and
		/// "Atlas_4_Table" gives "Queries\*.Atlas_4_Table".
		/// </summary>
		public const string P0_SLASH_ASTERISK_DOT_P1 = @"{0}\*.{1}";
		/// <summary>
		/// Takes folder, file name and extension in order; "Queries", "Q1" and "Atlas_4_Filter"
		/// give "Queries\Q1.Atlas_4_Filter".
		/// </summary>
		public const string P0_SLASH_P1_DOT_P2 = @"{0}\{1}.{2}";
		public const string TRUE = "true";
		/// <summary>
		/// Extensions have no leading dot because the patterns above supply it.
		/// </summary>
		public const string FILE_EXTENSION_SAVED_QUERY = "Atlas_4_Saved_Query";
		public const string FILE_EXTENSION_SNAPSHOT_QUERY_EXTENSION = "Atlas_4_Snapshot";
		public const string FILE_EXTENSION_SAVED_FILTER = "Atlas_4_Filter";
		public const string FILE_EXTENSION_SAVED_CALCULATION = "Atlas_4_Calc";
		public const string FILE_EXTENSION_SAVED_TABLE = "Atlas_4_Table";
		public const string FILE_EXTENSION_PREFIX = "Atlas4";
	}
}
