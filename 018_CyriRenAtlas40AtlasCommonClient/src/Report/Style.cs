/*
 * Associates a line number with a style name and a total-row flag; only the line number can change
 * after construction.
 */
namespace CyriRen.Atlas40.AtlasCommonClient.Report
{
    public class Style
    {
        #region Private Data Members
        private string _styleName;
        private int _lineNo = 0;
        private bool _totalRow = false;
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves TotalRow false, the same as calling the three-argument constructor with false.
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
        #endregion

        #region Getter / Setter
        public int LineNo
        {
            get { return _lineNo; }
            set { _lineNo = value; }
        }

        public string StyleName
        {
            get { return _styleName; }
        }

        public bool TotalRow
        {
            get { return _totalRow; }
        }
        #endregion
    }
}
