/*
 * Parses reference text, optionally starting with "=", into one of three shapes: a plain name, a
 * table plus column, or a column relative to the current table row. ParseAddIn tries
 * table-and-column and then plain name. ParseExcel puts the relative-column pattern between those
 * two. The order matters because NameRegex accepts any non-empty text, so it has to be tried last
 * or it would swallow the other forms. Both parsers return null for null or whitespace input.
 */
using System.Text.RegularExpressions;

namespace CyriRen.Atlas6.CommonClient.AddIn.Common
{
	public enum AddressFormat
	{
		Raw,
		TableAndColumn,
		RelativeColumn
	}

	public class AtlasReference
	{
		public string Name { get; set; }
		public string ColumnName { get; set; }
		public bool IsTableColumn
		{
			// Raw references are the only format that is not a table column.
			get { return Format == AddressFormat.RelativeColumn || Format == AddressFormat.TableAndColumn; }
		}
		private string RefersTo { get; set; }
		public AddressFormat Format { get; set; }

		/// <summary>
		/// For example, "=Sales.Amount" gives table "Sales" and column "Amount". The table part
		/// cannot contain quotes or dots, so the first dot splits the text: "A.B.C" gives table "A"
		/// and column "B.C". Text without a dot fails to match.
		/// </summary>
		private static readonly Regex TableColumnRegex = new Regex(@"^=?(?<TableName>[^"".]+)\.(?<ColumnName>.+)$",
		                                                           RegexOptions.Compiled);
		private static readonly Regex NameRegex = new Regex(@"^=?(?<Name>.+)$", RegexOptions.Compiled);
		private static readonly Regex ExcelRelativeColumnRegex = new Regex(@"^=?(?:(\[@\[(?<ColumnName>[^\]]+)\]\])|(\[@(?<ColumnName>[^\]]+)\]))$", RegexOptions.Compiled);

		public static AtlasReference CreateName(string refersTo, string controlName)
		{
			return new AtlasReference { RefersTo= refersTo, Name = controlName, Format = AddressFormat.Raw};
		}

		private static AtlasReference CreateTableColumn(string refersTo, string tableName, string columnName)
		{
			return new AtlasReference { RefersTo = refersTo, Name = tableName, ColumnName = columnName, Format = AddressFormat.TableAndColumn};
		}

		private static AtlasReference CreateRelativeColumn(string refersTo, string columnName)
		{
			// A relative column names no table, so Name stays null.
			return new AtlasReference { RefersTo = refersTo, Name = null, ColumnName = columnName, Format = AddressFormat.RelativeColumn};
		}

		public static AtlasReference ParseAddIn(string refersTo)
		{
			if (string.IsNullOrWhiteSpace(refersTo))
			{
				return null;
			}

			var match = TableColumnRegex.Match(refersTo);
			if (match.Success)
			{
				string tableName = match.Groups["TableName"].Value;
				string columnName = match.Groups["ColumnName"].Value;
				return CreateTableColumn(refersTo, tableName, columnName);
			}

			match = NameRegex.Match(refersTo);
			if (match.Success)
			{
				string name = match.Groups["Name"].Value;
				return CreateName(refersTo, name);
			}

			return null;
		}

		public static AtlasReference ParseExcel(string refersTo)
		{
			if (string.IsNullOrWhiteSpace(refersTo))
			{
				return null;
			}

			var match = TableColumnRegex.Match(refersTo);
			if (match.Success)
			{
				string tableName = match.Groups["TableName"].Value;
				string columnName = match.Groups["ColumnName"].Value;
				return CreateTableColumn(refersTo, tableName, columnName);
			}

			match = ExcelRelativeColumnRegex.Match(refersTo);
			if (match.Success)
			{
				string columnName = match.Groups["ColumnName"].Value;
				return CreateRelativeColumn(refersTo, columnName);
			}

			match = NameRegex.Match(refersTo);
			if (match.Success)
			{
				string name = match.Groups["Name"].Value;
				return CreateName(refersTo, name);
			}

			return null;
		}
	}
}
