/*
 * Pairs a report output kind with an integer; both are set by the constructor and are read-only
 * afterwards.
 */
namespace CyriRen.Atlas40.AtlasCommonClient.Report
{
    public class OutputObject
    {
        #region Private Data Members
        private OutputObjectType _outputType;
        private int _i;
        #endregion
        public OutputObject(OutputObjectType outputType,int i)
        {
            _outputType = outputType;
            _i = i;
        }

        public OutputObjectType OutputType
        {
            get { return _outputType; }
        }

        public int i
        {
            get { return _i; }
        }

        /// <summary>
        /// Has no explicit values, so Paragraph is 0 through PageBreak at 4; reordering the members
        /// changes those numbers.
        /// </summary>
        public enum OutputObjectType
        {
            Paragraph,
            ListObject,
            BlankLine,
            GroupTotal,
            PageBreak
        }
    }
}
