/*
 * Plain data holder for a report's name, its start and end columns and an object number; the
 * constructor sets all four and each can be reassigned later, with no checks on the values.
 */
namespace CyriRen.Atlas6.AddIn.Excel
{
    public class ReportReference
    {
        public ReportReference(string name, int colStart, int colEnd, int objectNo)
        {
            Name = name;
            ColStart = colStart;
            ColEnd = colEnd;
            ObjectNo = objectNo;
        }

        /// <summary>
        /// Starts empty rather than null, though the constructor overwrites it with whatever is
        /// passed.
        /// </summary>
        private string _name = string.Empty;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        
        private int _colStart;
        public int ColStart
        {
            get { return _colStart; }
            set { _colStart = value; }
        }

        private int _colEnd;
        public int ColEnd
        {
            get { return _colEnd; }
            set { _colEnd = value; }
        }

        private int _objectNo;

        public int ObjectNo
        {
            get { return _objectNo; }
            set { _objectNo = value; }
        }
    }
}
