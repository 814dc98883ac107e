/*
 * Reads the column index from the text's first column-pattern match.
 */
using System.Text.RegularExpressions;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.CommonClient.Compiler
{
    /// <summary>
    /// column reference such as [C12]
    /// </summary>
    public class ColumnValueNode : AstNode
    {
        public ColumnValueNode(string text)
        {
            var match = Regex.Match(text, FormulaConstants.COLUMN_REGEX_PATTERN);
            // The parser passes only text it has already matched, with any "@" or "%" removed.
            ColumnIndex = int.Parse(match.Groups[FormulaConstants.COLUMN_REGEX_GROUP].Value);
        }

        public int ColumnIndex { get; }
    }
}
