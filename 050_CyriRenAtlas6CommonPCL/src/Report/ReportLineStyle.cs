/*
 * Pairs a report line number with a fixed heading or total style.
 */
namespace CyriRen.Atlas6.Common.PCL.Report
{
    public class ReportLineStyle
    {
        /// <summary>
        /// Each heading level's value is one less than its level, so Heading_1 is 0, and Total is
        /// 5.
        /// </summary>
        public enum LineStyleType
        {
            Heading_1 = 0,
            Heading_2 = 1,
            Heading_3 = 2,
            //
            // Summary:
            //     The fourth level of heading.
            Heading_4 = 3,
            //
            // Summary:
            //     The fifth level of heading.
            Heading_5 = 4,
            //
            // Summary:
            //     The total line.
            Total = 5,
        }

        private int _lineNo;
        public int LineNo
        {
            get { return _lineNo; }
        }

        private LineStyleType _lineStyle;
        public LineStyleType LineStyle
        {
            get { return _lineStyle; }
        }

        /// <summary>
        /// Both values are set once here and exposed read-only.
        /// </summary>
        public ReportLineStyle(int lineNo, LineStyleType lineStyle)
        {
            _lineNo = lineNo;
            _lineStyle = lineStyle;
        }
    }
}
