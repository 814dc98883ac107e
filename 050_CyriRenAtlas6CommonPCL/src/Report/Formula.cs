/*
 * Holds a row and column pair, set once in the constructor and read-only after.
 */
namespace CyriRen.Atlas6.Common.PCL.Report
{
    public class Formula
    {
        private int _row;
        private int _col;

        public Formula(int row, int col)
        {
            _row = row;
            _col = col;
        }

        public int Row
        {
            get
            {
                return _row;
            }
        }

        public int Column
        {
            get
            {
                return _col;
            }
        }
    }
}
