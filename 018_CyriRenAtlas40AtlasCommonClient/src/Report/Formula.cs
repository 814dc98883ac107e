namespace CyriRen.Atlas40.AtlasCommonClient.Report
{
    /// <summary>
    /// Position (row, output column) of a total cell whose formula holds list-object references and
    /// is completed once the report is in place.
    /// </summary>
    public class Formula
    {
        private int _row;
        private int _column;

        public Formula(int row, int column)
        {
            _row = row;
            _column = column;
        }

        public int Row
        {
            get { return _row; }
        }

        public int Column
        {
            get { return _column; }
        }
    }
}
