/*
 * Marks a span of a string by start and end offsets, and can splice new text into that span.
 */
namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser
{
    public class TextRange
    {
        /// <summary>
        /// End is exclusive: range 2..5 on "abcdefg" gives Text "cde".
        /// </summary>
        public TextRange(int start, int end, string input)
        {
            Start = start;
            End = end;
            Text = GetText(input);
        }

        public string Text { get; set; }

        public int Start { get; }

        public int End { get; }

        private string GetPrefix(string input)
        {
            return input.Substring(0, Start);
        }

        private string GetPostfix(string input)
        {
            return input.Substring(End);
        }

        /// <summary>
        /// Keeps the text before Start and from End on: range 2..5 on "abcdefg" with "X" gives
        /// "abXfg".
        /// </summary>
        public string ReplaceText(string input, string text)
        {
            return GetPrefix(input) + text + GetPostfix(input);
        }

        public string GetText(string input)
        {
            var length = End - Start;
            return input.Substring(Start, length);
        }

        public override string ToString()
        {
            return $"{Start}:{End} ({End - Start})";
        }
    }
}
