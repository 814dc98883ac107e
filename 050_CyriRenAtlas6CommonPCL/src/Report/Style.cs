/*
 * A line number with a style name and a total-row flag. Only LineNo can change after construction.
 */
namespace CyriRen.Atlas6.Common.PCL.Report
{
    public class Style
    {
        private int _lineNo;
        public int LineNo
        {
            get { return _lineNo; }
            set { _lineNo = value; }
        }

        private string _styleName;
        public string StyleName
        {
            get { return _styleName; }
        }

        private bool _totalRow;
        public bool TotalRow
        {
            get { return _totalRow; }
        }

        /// <summary>
        /// The two-argument form leaves TotalRow false.
        /// </summary>
        public Style(int lineNo, string styleName)
        {
            _lineNo = lineNo;
            _styleName = styleName;
        }

        public Style(int lineNo, string styleName, bool totalRow)
        {
            _lineNo = lineNo;
            _styleName = styleName;
            _totalRow = totalRow;
        }
    }
}
