/*
 * Holds an immutable start and end row, with no check that start is at most end.
 */
namespace CyriRen.Atlas6.Common.PCL.Report
{
    public class ReportListObject
    {
        private int _startRow;
        public int StartRow
        {
            get { return _startRow; }
        }

        private int _endRow;
        public int EndRow
        {
            get { return _endRow; }
        }

        public ReportListObject(int startRow, int endRow)
        {
            _startRow = startRow;
            _endRow = endRow;
        }
    }
}
