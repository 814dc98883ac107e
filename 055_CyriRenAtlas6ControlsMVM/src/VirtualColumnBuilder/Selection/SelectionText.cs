/*
 * Splits an editor's text around a selection into prefix, selected text and postfix, for use by
 * copy and paste.
 */
namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Selection
{
    public class SelectionRange
    {
        public int Start { get; }
        public int End { get; }
        /// <summary>
        /// End is exclusive, so (2, 4) covers two characters.
        /// </summary>
        public int Length => End - Start;
        public string Text { get; set; }

        public SelectionRange(int start, int end)
        {
            Start = start;
            End = end;
        }

        public override string ToString()
        {
            return $"({Start}, {End})";
        }
    }

    public class SelectionText
    {
        /// <summary>
        /// For abcdef and (2, 4) this gives ab, cd and ef. Start and End must lie within the text,
        /// with Start not after End, or Substring throws; End at the text length gives an empty
        /// postfix.
        /// </summary>
        public static SelectionText Create(string text, SelectionRange selection)
        {
            return new SelectionText(
                text.Substring(0, selection.Start),
                text.Substring(selection.Start, selection.Length),
                selection.End < text.Length ? text.Substring(selection.End) : string.Empty);
        }

        public string Prefix { get; }
        public string Postfix { get; }
        public string Text { get; set; }

        public SelectionText(string prefix, string text, string postfix)
        {
            Prefix = prefix;
            Postfix = postfix;
            Text = text;
        }

        public override string ToString()
        {
            return $"({Prefix}) - ({Text}) - ({Postfix})";
        }
    }
}
