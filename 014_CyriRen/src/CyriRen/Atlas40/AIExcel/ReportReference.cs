namespace CyriRen.Atlas40.AIExcel
{
    /// <summary>
    /// Structure to record a reference to an cell or row
    /// on an Atlas report object
    /// </summary>
    public class ReportReference
    {
        /// <summary>
        /// All fields start at zero or empty and are only set through the constructor or the
        /// setters.
        /// </summary>
        private int _colStart = 0;
        private int _colEnd = 0;
        private int _objectNo = 0;

        private string _name = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name"></param>
        /// <param name="colStart"></param>
        /// <param name="colEnd"></param>
        /// <param name="objectNo"></param>
        public ReportReference(string name, int colStart, int colEnd, int objectNo)
        {
            // Values are stored as given; nothing checks that colStart is not greater than colEnd.
            this.Name = name;
            this.ColStart = colStart;
            this.ColEnd = colEnd;
            this.ObjectNo = objectNo;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// The first column of the range
        /// </summary>
        public int ColStart
        {
            get { return _colStart; }
            set { _colStart = value; }
        }

        /// <summary>
        /// The last column of the range
        /// </summary>
        public int ColEnd
        {
            get { return _colEnd; }
            set { _colEnd = value; }
        }

        /// <summary>
        /// The object return( row or column)
        /// </summary>
        public int ObjectNo
        {
            get { return _objectNo; }
            set { _objectNo = value; }

        }
    }
}
