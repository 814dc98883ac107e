/*
 * Holds an output kind from the nested enum together with an integer. Both are fixed at
 * construction and exposed read-only, the integer through the property i.
 */
namespace CyriRen.Atlas6.Common.PCL.Report
{
    public class OutputObject
    {
        public enum OutputObjectType
        {
            Paragraph,
            ListObject,
            BlankLine,
            GroupTotal,
            PageBreak
        } 

        private OutputObjectType _outputType;
        private int _i;

        public OutputObject(OutputObjectType outputType, int i)
        {
            _outputType = outputType;
            _i = i;
        }

        public OutputObjectType OutputType
        {
            get
            {
                return _outputType;
            }
        }

        public int i
        {
            get
            {
                return _i;
            }
        }
    }
}
