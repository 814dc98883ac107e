/*
 * Immutable pair of start and end row numbers, set once by the constructor and exposed through
 * read-only properties.
 */
namespace CyriRen.Atlas40.AtlasCommonClient.Report
{
    public class ReportListObject
    {
        int _startRow = 0;
        int _endRow = 0;
        public ReportListObject(int startRow, int endRow)
        {
            _startRow = startRow;
            _endRow = endRow;
        }

        public int StartRow
        {
            get { return _startRow ;}
         
        }

        public int EndRow
        {
            get { return _endRow; }
        }
    }
}
