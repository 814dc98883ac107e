/*
 * Static helpers over the Word interop object model for content controls, tables, selections and
 * ranges. Content controls are found by title, and the table of a control is its first top-level
 * table. Columns are addressed either by zero-based index, converted to Word's 1-based index, or
 * by their first-cell text. All cell and range text passes through GetRangeText, which strips
 * Word's end-of-cell marks. Many helpers catch COM failures and return a fallback such as false,
 * null, -1 or an empty list, while others write the failure to the event log.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using CyriRen.Atlas6.Common;
using Microsoft.Office.Interop.Word;
using CyriRen.Atlas6.AddIn.Base;
using Task = System.Threading.Tasks.Task;

namespace CyriRen.Atlas6.AddIn.Word
{
	public static partial class WordCore
	{
		/// <summary>
		/// Probes the control by writing its own Title and LockContents back to it. Any exception
		/// from these writes yields false, so the result tells whether the control still accepts
		/// property changes.
		/// </summary>
		[DebuggerStepThrough]
		public static bool IsContentControlWorking(ContentControl content)
		{
			try
			{
				content.Title = content.Title;
				content.LockContents = content.LockContents;
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Adds a rich-text control over the range. The range is boxed into an object because the
		/// interop call takes it by reference. Any failure surfaces as an exception with the fixed
		/// message below.
		/// </summary>
		public static ContentControl AddContentControl(ref Range range)
		{
			try
			{
				object range2 = range;
				return range.Document.ContentControls.Add(WdContentControlType.wdContentControlRichText, ref range2);
			}
			catch (Exception)
			{
				throw new Exception("Failed to create content control");
			}
		}

		/// <summary>
		/// Appends each control in the collection whose title is non-empty, walking Word's 1-based
		/// indices. A control that fails to read is skipped, and a null collection adds nothing.
		/// </summary>
		private static void GetContentControls(List<ContentControl> result, ContentControls contentControls)
		{
			try
			{
				if (contentControls != null)
					for (var i = 1; i <= contentControls.Count; i++)
					{
						try
						{
							var content = GetContentControlByIndex(contentControls, i);
							if (!string.IsNullOrEmpty(content.Title))
								result.Add(content);
						}
						catch
						{
						}
					}
			}
			catch
			{
			}
		}

		/// <summary>
		/// When Word does not give each window its own taskbar entry, every window counts as
		/// active. Otherwise the window is compared by reference with the application's active
		/// window. Any COM error also answers true.
		/// </summary>
		public static bool IsActiveWindow(Application application, object window)
		{
			try
			{
				if (!application.ShowWindowsInTaskbar)
					return true;

				return (object)application.ActiveWindow == window;
			}
			catch
			{
				return true;
			}
		}

		public static object GetActiveWindow(Application application)
		{
			return application.ActiveWindow;
		}

		/// <summary>
		/// A null style leaves the table unchanged. A failure is logged together with the style
		/// value instead of being thrown.
		/// </summary>
		public static void SetTableStyle(Table table, object style)
		{
			try
			{
				if (style != null)
				{
					table.set_Style(ref style);
				}
			}
			catch (Exception exception)
			{
				AtlasEventLog.Write("Failed to set Word table's style: " + style, exception, System.Diagnostics.EventLogEntryType.Error);
			}
		}

		public static void RepeatHeaderRowsPerPage(Table table, bool isRepeatPerPage)
		{
			// Word uses -1 for true and 0 for false here. Only the first row is marked to repeat
			// as a heading on each page.
			table.Rows[1].HeadingFormat = isRepeatPerPage ? -1 : 0;	//https://msdn.microsoft.com/en-us/library/microsoft.office.interop.word.row.heading.aspx
		}

		/// <summary>
		/// Only the separator, column count and heading flag are passed to Word; every other
		/// optional argument is Type.Missing, so Word applies its defaults. Each value is boxed
		/// because the interop signature takes all arguments by reference.
		/// </summary>
		public static Table ConvertToTable(Range range, WdTableFieldSeparator separator, int numColumns, bool showHeading)
		{
			object separator2 = separator;
			object numColumns2 = numColumns;
			object showHeading2 = showHeading;
			object missingValue = Type.Missing;

			return range.ConvertToTable(ref separator2,
						ref missingValue, ref numColumns2, ref missingValue, ref missingValue, ref missingValue, ref missingValue,
						ref missingValue, ref missingValue, ref showHeading2, ref missingValue, ref missingValue, ref missingValue,
						ref missingValue, ref missingValue, ref missingValue);
		}

		/// <summary>
		/// Titles are matched case-insensitively in the invariant culture, and the COM wrapper of
		/// each non-matching control is released. If several titles match, the last one in the list
		/// is returned.
		/// </summary>
		public static ContentControl GetContentControlByTitle(Application application, string controlName)
		{
			var controls = GetContentControlList(application);
			ContentControl content = null;
			foreach (var c in controls)
			{
				if (c.Title.Equals(controlName, StringComparison.InvariantCultureIgnoreCase))
					content = c;
				else
					System.Runtime.InteropServices.Marshal.ReleaseComObject(c);
			}
			return content;
		}

		public static void SetContentControlTitle(this ContentControl content, string title)
		{
			content.Title = title;
		}

		/// <summary>
		/// Finds the first free title by appending or advancing a numeric suffix. Example with
		/// titles {"Sales_2", "Sales_3"}: "Sales_2" splits into prefix "Sales" and i=2, then tries
		/// Sales_2, Sales_3 and Sales_4, returning "Sales_4". Because .+ is greedy, "a_b_7" splits
		/// into prefix "a_b" and number 7. A digit run too large for int makes int.Parse throw.
		/// </summary>
		public static string GenerateUniqueTitle(string title, List<string> titles)
		{
			var match = Regex.Match(title, @"^(?<Prefix>.+)_(?<Num>\d+)$");
			string prefix = title;
			int i = 1;
			if (match.Success)
			{
				prefix = match.Groups["Prefix"].Value;
				i = int.Parse(match.Groups["Num"].Value);
				while (titles.Contains(title))
					title = string.Format("{0}_{1}", prefix, i++);
			}
			// For a title without a numeric suffix, numbering starts at 1 on the whole title, so
			// "Sales" with {"Sales", "Sales_1"} gives "Sales_2". After the branch above, this loop
			// always finds the title already free.
			while (titles.Contains(title))
				title = string.Format("{0}_{1}", prefix, i++);
			return title;
		}

		/// <summary>
		/// index is zero-based. An empty string is returned when the table has no columns or no
		/// rows, and the label is the text of the column's first cell.
		/// </summary>
		public static string GetTableColumnLabel(Table table, int index)
		{
			if (table.Columns.Count > 0 && table.Rows.Count > 0)
				return GetTableColumnLabel(table.Columns[index + 1]);
			else
				return string.Empty;
		}

		public static string GetTableColumnLabel(Column column)
		{
			return GetRangeText(column.Cells[1].Range);
        }

		/// <summary>
		/// Maps a 1-based column name to each column's cell texts; a format of "Col{0}" gives
		/// "Col1", "Col2" and so on. The first row is skipped when the table style applies heading
		/// formatting, and the last row when it applies last-row formatting. Range, cell and row
		/// wrappers are released after each cell is read. A format without {0} gives every column
		/// the same name, so the second Add throws.
		/// </summary>
		public static Dictionary<string, List<string>> GetTableColumnValues(Table table, string columnNameFormat)
		{
			var result = new Dictionary<string, List<string>>();
			bool hasHeader = table.ApplyStyleHeadingRows;
			bool hasFooter = table.ApplyStyleLastRow;
			int i = 1;
			for (var j = 1; j <= table.Columns.Count; j++)
			{
				var col = table.Columns[j];
				var name = string.Format(columnNameFormat, i);
				var values = new List<string>();
				foreach (Cell cell in col.Cells)
				{
					var row = cell.Row;
					if (!(hasFooter && row.IsLast) && !(hasHeader && row.IsFirst))
					{
						Range range = cell.Range;
						var str = GetRangeText(range);
						values.Add(str);
						System.Runtime.InteropServices.Marshal.ReleaseComObject(range);
					}
					System.Runtime.InteropServices.Marshal.ReleaseComObject(cell);
					System.Runtime.InteropServices.Marshal.ReleaseComObject(row);
				}
				result.Add(name, values);
				i++;
			}
			return result;
		}

		/// <summary>
		/// True only when the selection touches at least one table and at least one row; any COM
		/// error gives false.
		/// </summary>
		[DebuggerStepThrough]
		public static bool IsTableRowSelected(Selection selection)
		{
			try
			{
				return selection.Tables.Count > 0 && selection.Rows.Count > 0;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Accepts null, a Selection (its parent content control is returned) or a ContentControl
		/// (returned as is). Any other type throws with the object's string form.
		/// </summary>
		public static ContentControl GetContentControlFromSelection(object selection)
		{
			return selection == null
				? null
				: selection is Selection
					? ((Selection)selection).ParentContentControl
					: selection is ContentControl
						? (ContentControl)selection
						: throw new Exception($"Unknown selection object type : '{selection}'");
		}

		/// <summary>
		/// Returns the texts of every cell in the row of the first selected cell. An empty list is
		/// returned when no rows are selected or on any error.
		/// </summary>
		public static List<string> GetRowValuesFromSelection(Selection selection)
		{
			try
			{
				if (selection.Rows.Count > 0)
				{
					return selection.Cells[1].Row.Cells.Cast<Cell>().Select(c => GetRangeText(c.Range)).ToList();
				}
				else
					return new List<string>();
			}
			catch (Exception)
			{
				return new List<string>();
			}
		}

		/// <summary>
		/// Returns the zero-based column index of the first selected cell, or -1 when reading it
		/// fails.
		/// </summary>
		public static int GetSelectedColumnIndex(Selection selection)
		{
			try
			{
				return selection.Cells[1].ColumnIndex - 1;
			}
			catch (Exception)
			{ return -1; }
		}

		public static int GetTableColumnIndex(Table table, Column column)
		{
			return column.Index - 1;	// -1 because this is zero-based index of the column
		}

		/// <summary>
		/// Groups columns by their exact first-cell text and keeps the first column of each group,
		/// then looks up the label ignoring case. The found column is passed to manager.Remove
		/// before it is returned. Null comes back when the table has no rows or columns, or when no
		/// label matches.
		/// </summary>
		public static Column GetTableColumnByLabel(Table table, string columnLabel)
		{
			using (var manager = new ComManager())
			{
				var columns = table.Columns.Cast<Column>().ToList();
				var rows = manager.Add(table.Rows);
				if (columns.Count > 0 && rows.Count > 0)
				{
					var dictionary = columns.Select((col, i) => new { label = GetTableColumnLabel(table, i), col = col })
						.GroupBy(pair => pair.label)
						.Select(group => group.First())
						.ToDictionary(p => p.label, p => p.col, StringComparer.InvariantCultureIgnoreCase);

					if (dictionary.ContainsKey(columnLabel))
					{
						var column = dictionary[columnLabel];
						manager.Remove(column);
						return column;
					}
				}
			}
			return null;
		}

		public static Column GetTableColumnByIndex(this Table table, int columnIndex)
		{
			// Converts the zero-based index to Word's 1-based collection index.
			return table.Columns[columnIndex + 1];
		}

		public static Table GetTableAtSelection(Selection selection)
		{
			// Returns null when the selection is outside a content control or its control holds no
			// top-level table.
			return GetTableInContent(GetContentControlFromSelection(selection));
		}

		/// <summary>
		/// A locked control is unlocked just long enough to replace its text, because Word rejects
		/// edits to locked contents, and then it is locked again. A null value writes an empty
		/// string, and failures are logged.
		/// </summary>
		public static void SetContentValue(ContentControl content, object value)
		{
			if (content != null)
			{
				try
				{
					var isLocked = content.LockContents;
					if (isLocked)
						content.LockContents = false;
					content.Range.Text = (value ?? "").ToString();
					if (isLocked)
						content.LockContents = true;
				}
				catch (Exception exception)
				{
					AtlasEventLog.Write(exception);
				}
            }
		}

		public static string GetTableCellText(Cell cell)
		{
			var range = cell.Range;
			return GetRangeText(range);
		}

		public static Document GetActiveDocument(Application application)
		{
			try
			{
				// Checking Count first avoids reading ActiveDocument when no document is open.
				// Null is also returned on any error.
				return application.Documents.Count > 0 ? application.ActiveDocument : null;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Returns the first top-level table in the control's range, or null when there is no
		/// control, no table, or the read fails.
		/// </summary>
		public static Table GetTableInContent(ContentControl content)
		{
			try
			{
				if (content != null && content.Range.TopLevelTables.Count > 0)
					return content.Range.TopLevelTables[1];

				return null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Skips cell 1 when the style has heading rows and the last cell when it has a last row;
		/// with 5 cells and both flags, cells 2 to 4 are returned.
		/// </summary>
		public static List<string> GetTableColumnValues(Table table, Column column)
		{
			var hasHeader = HasHeader(table);
			var hasFooter = HasFooter(table);
			var values = new List<string>();
			for (var i = 1; i <= column.Cells.Count; i++)
			{
				var cell = column.Cells[i];
				if (i == 1 && hasHeader) continue;
				if (i == column.Cells.Count && hasFooter) continue;
				values.Add(GetTableCellText(cell));
			}
			return values;
		}

		/// <summary>
		/// Each selected cell contributes only its row index, and the text is read from the given
		/// column in that row. Selecting cells in any column therefore returns values from this
		/// column. Header and footer rows are skipped as above, and on an error the values
		/// collected so far are returned.
		/// </summary>
		public static List<string> GetTableColumnSelectionValues(Table table, Column column, Selection selection)
		{
			var values = new List<string>();
			try
			{
				var cells = selection.Cells;
				var hasHeader = HasHeader(table);
				var hasFooter = HasFooter(table);
				foreach (Cell cell in cells)
				{
					int rowIndex = cell.RowIndex;
					if (rowIndex == 1 && hasHeader) continue;
					if (rowIndex == column.Cells.Count && hasFooter) continue;
					values.Add(GetTableCellText(column.Cells[rowIndex]));
				}
			}
			catch (Exception)
			{
			}
			return values;
		}

		/// <summary>
		/// Here "header" and "footer" mean the table style's heading-row and last-row formatting
		/// flags, not the rows' content.
		/// </summary>
		private static bool HasFooter(Table table)
		{
			return table.ApplyStyleLastRow;
		}

		private static bool HasHeader(Table table)
		{
			return table.ApplyStyleHeadingRows;
		}

		public static string GetContentControlText(ContentControl content)
        {
			return GetRangeText(content.Range);
        }

        public static string GetRangeText(Range range)
        {
			// Word ends each table cell's text with "\r\a", the end-of-cell mark, and every
			// occurrence is removed. Null text becomes empty.
			return (range.Text ?? string.Empty).Replace("\r\a", string.Empty);
		}

        /// <summary>
        /// Returns the control's title, or an empty string when reading it throws.
        /// </summary>
        public static string GetContentControlTitle(ContentControl content)
		{
			try
			{
				return content.Title;
			}
			catch (Exception)
            {
				return string.Empty;
			}
		}

		public static void SetPlaceholderText(ContentControl container, string text)
		{
			try
			{
				// Nulls for the building block and range arguments leave only the text to be used.
				// Failures are logged.
				container.SetPlaceholderText(null, null, text);
			}
			catch (Exception exception)
			{
				AtlasEventLog.Write("Failed to set ContentControl's placeholder text", exception, System.Diagnostics.EventLogEntryType.Error);
			}
		}

		public static void AddHyperlink(Document document, Range range, object url, object label)
		{
			try
			{
				var hyperlinks = document.Hyperlinks;
				object missingValue = Type.Missing;
				// url becomes the hyperlink address and label its display text. Sub-address,
				// screen tip and target are left to Word's defaults.
				hyperlinks.Add(range, ref url, ref missingValue, ref missingValue, ref label, ref missingValue);
			}
			catch (Exception exception)
			{
				AtlasEventLog.Write("Failed to create hyperlink", exception, System.Diagnostics.EventLogEntryType.Error);
			}
		}

		/// <summary>
		/// An empty title does nothing. Otherwise the range of the control returned by
		/// GetContentControlByTitle is selected, and any error is ignored.
		/// </summary>
		public static void SelectContentControl(Application application, string contentControlTitle)
		{
			try
			{
				if (!string.IsNullOrEmpty(contentControlTitle))
				{
					var control = GetContentControlByTitle(application, contentControlTitle);
					if (control != null)
						control.Range.Select();
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
