/*
 * Defines the text formats for column references and hyperlinks used in formulas, with helpers to
 * test and split hyperlink text. A column reference is "[C<n>]", with n captured in the "index"
 * group. A hyperlink is stored as one string: the label, "%%%", then the URL.
 * GenerateHyperlinkData builds it and the shared HyperlinkRegex splits it.
 */
using System;
using System.Text.RegularExpressions;

namespace CyriRen.Atlas6.Common.PCL
{
  public static class FormulaConstants
  {
    public static String COLUMN_REGEX_GROUP = "index";
    /// <summary>
    /// "[C12]" matches with index "12"; "[c12]" and "[C]" do not match.
    /// </summary>
    public static String COLUMN_REGEX_PATTERN = String.Format(@"\[C(?<{0}>\d+)\]", COLUMN_REGEX_GROUP);
    public static String COLUMN_FORMAT = "[C{0}]";

    public static String HYPERLINK_LABEL_REGEX_GROUP = "label";
    public static String HYPERLINK_URL_REGEX_GROUP = "urls";
    /// <summary>
    /// The lazy label group stops at the first "%%%", so "a%%%b%%%c" gives label "a" and URL
    /// "b%%%c". Text with no "%%%" does not match.
    /// </summary>
    public static string HYPERLINK_REGEX_PATTERN = String.Format(@"^(?<{0}>.*?)%%%(?<{1}>.*?)$", HYPERLINK_LABEL_REGEX_GROUP, HYPERLINK_URL_REGEX_GROUP);
    /// <summary>
    /// Static field initializers run in textual order, so this field must stay below the pattern
    /// and group-name fields; otherwise it would be built from null.
    /// </summary>
    static Regex HyperlinkRegex = new Regex(HYPERLINK_REGEX_PATTERN, RegexOptions.IgnorePatternWhitespace);

    public static bool IsHyperlink(this string text)
    {
      // A null text counts as not a hyperlink.
      return HyperlinkRegex.IsMatch(text ?? String.Empty);
    }

    /// <summary>
    /// Returns HyperlinkData.Empty (IsEmpty true) for null or non-matching text. A match produces a
    /// new value whose IsEmpty is false.
    /// </summary>
    public static HyperlinkData MatchHyperlink(string text)
    {
      var result = HyperlinkData.Empty;
      if (text != null)
      {
        var match = HyperlinkRegex.Match(text);
        if (match.Success)
        {
          result = new HyperlinkData
          {
            Label = match.Groups[HYPERLINK_LABEL_REGEX_GROUP].Value,
            Url = match.Groups[HYPERLINK_URL_REGEX_GROUP].Value
          };
        }
      }
      return result;
    }

    public static string GetHyperlinkLabel(string text)
    {
      if (text != null)
      {
        var match = HyperlinkRegex.Match(text);
        if (match.Success)
          return match.Groups[HYPERLINK_LABEL_REGEX_GROUP].Value;
      }

      // Null and non-hyperlink text are returned unchanged.
      return text;
    }

    public static bool IsHyperlinkFormatColumn(Query.Column column)
    {
      var formatColumn = column as Query.FormatColumn;
      // A null column, or any column that is not a FormatColumn, gives false.
      return formatColumn != null && IsHyperlink(formatColumn.Formula);
    }

    public static string GenerateHyperlinkData(object label, string url)
    {
      // Concatenation writes a null label or URL as nothing: (null, "u") gives "%%%u", which still
      // matches, with an empty label.
      return label + "%%%" + url;
    }
  }
}
