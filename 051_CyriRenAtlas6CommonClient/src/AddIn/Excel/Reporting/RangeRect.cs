/*
 * Wraps a WPF Rect as an inclusive block of worksheet cells, with X as column, Y as row, and width
 * and height each one less than the column and row counts. The properties convert back to integer
 * cell coordinates, and GetAddress builds an A1 address from the top-left and bottom-right cells.
 */
using System;
using System.Windows;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting
{
    public struct RangeRect
    {
        #region ReadOnly Fields

        private Rect Rect { get; }

        #endregion

        #region Constructors

        public RangeRect(Rect rect)
        {
            Rect = rect;
        }

        #endregion

        #region Methods

        public string GetAddress()
        {
            // A single-cell block gives two equal addresses and returns just one; otherwise it
            // returns "first:last".
            string address = ExcelAddress.GetA1Address(this.Row, this.Column);
            string secondAddress = ExcelAddress.GetA1Address(this.Bottom, this.Right);

            if (address == secondAddress)
                return address;
            return address + ":" + secondAddress;
        }

        public override string ToString()
        {
            return GetAddress();
        }

        public RangeRect(int row, int column, int rowCount, int columnCount)
        {
            // A struct constructor must assign every field before it can set an auto-property
            // through this, so the value is zeroed first.
            this = new RangeRect();
            // Counts are stored minus one, so row 3, column 2, 4 rows, 5 columns gives Rect(2, 3,
            // 4, 3), with Bottom 6 and Right 6 as the last cells. A zero count gives a negative
            // Size, which throws.
            this.Rect = new Rect(new Point((double)column, (double)row), new Size(columnCount - 1, rowCount - 1));
        }

        public bool IntersectsWith(RangeRect other)
        {
            return this.Rect.IntersectsWith(other.Rect);
        }

        #endregion

        #region Properties

        public int Left
        {
            get { return this.Column; }
        }

        public int Top
        {
            get { return this.Row; }
        }

        public int Right
        {
            get { return (int)this.Rect.Right; }
        }

        public int Bottom
        {
            get { return (int)this.Rect.Bottom; }
        }

        public int Row
        {
            get { return (int)this.Rect.Top; }
        }

        public int RowCount
        {
            get { return (int)(this.Rect.Height + 1); }
        }

        public int Column
        {
            get { return (int)this.Rect.Left; }
        }

        public int ColumnCount
        {
            get { return (int)(this.Rect.Width + 1); }
        }

        public override int GetHashCode()
        {
            // Equality and hashing use only the Rect, so blocks with the same origin and counts
            // are equal.
            return this.Rect.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is RangeRect)
            {
                return this.Rect.Equals(((RangeRect)obj).Rect);
            }
            return false;
        }

        #endregion
    }
}
