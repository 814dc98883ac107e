/*
 * Immutable tag that gives a report line number a line style: one of five heading levels or a
 * total.
 */
namespace CyriRen.Atlas40.AtlasCommonClient.Report
{
    public class ReportLineStyle
    {
        public enum LineStyleType { Heading_1, Heading_2, Heading_3, Heading_4, Heading_5, Total };

        private LineStyleType _lineStyle;
        private int _lineNo = 0;

        public ReportLineStyle(int lineNo, LineStyleType lineStyle)
        {
            _lineNo = lineNo;
            _lineStyle = lineStyle;
        }

        public int LineNo 
        { 
            get { return _lineNo; }
        }

        public LineStyleType LineStyle
        {
            get { return _lineStyle; }
        }
    }
}
