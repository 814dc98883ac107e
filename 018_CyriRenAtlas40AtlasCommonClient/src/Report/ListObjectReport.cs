/*
 * Holds one list object's place in a report: start and end row, group number, a Reference built
 * from an int array, and total text. StartRow, GroupNo and Reference are fixed at construction,
 * while EndRow and TotalText can be changed later.
 */
using System;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.AtlasCommonClient.Report
{
    public class ListObjectReport
    {
        #region Private Data Members
        private Reference _reference;
        private int _startRow = 0;
        private int _endRow = 0;
        private int _groupNo = 0;
        /// <summary>
        /// Starts empty rather than null, so reading TotalText before it is set returns an empty
        /// string.
        /// </summary>
        private string _totalText = String.Empty;
        #endregion
        #region Constructors
        public ListObjectReport(int startRow,int endRow,int groupNo,int[] reference)
        {
            _startRow = startRow;
            _endRow = endRow;
            _groupNo = groupNo;
            _reference = new Reference(reference);
            
        }
        #endregion

        #region Getter / Setter
        public int StartRow
        {
            get { return _startRow; }
        }

        public int EndRow
        {
            get { return _endRow; }
            set { _endRow = value; }
        }

        public int GroupNo
        {
            get { return _groupNo; }
        }

        public string TotalText
        {
            get { return _totalText; }
            set { _totalText = value; }
        }

        public Reference Reference
        {
            get { return _reference; }
        }
        #endregion
    }
}
