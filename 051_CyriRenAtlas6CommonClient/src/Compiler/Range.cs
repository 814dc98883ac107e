using System.Collections.Generic;
using System.Linq;

namespace CyriRen.Atlas6.CommonClient.Compiler
{
    /// <summary>
    /// inclusive character range of a node in the text that was parsed; Offset is where that text
    /// starts in the whole formula
    /// </summary>
    public class Range
    {
        public Range(int start, int end, int offset = 0)
        {
            Start = start;
            End = end;
            Offset = offset;
        }

        public int Start { get; }

        public int End { get; }

        public int Offset { get; }

        public Range ApplyOffset()
        {
            return new Range(Start + Offset, End + Offset);
        }

        public static Range Union(IEnumerable<Range> ranges)
        {
            var list = ranges.ToList();
            return new Range(list.Min(r => r.Start), list.Max(r => r.End), list[0].Offset);
        }

        public string GetText(string text)
        {
            return text.Substring(Start, End - Start + 1);
        }
    }
}
