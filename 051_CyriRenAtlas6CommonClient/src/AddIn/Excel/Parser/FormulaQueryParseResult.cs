using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser
{
    /// <summary>
    /// a query built from one ATLAS function call found in a cell formula
    /// </summary>
    public class FormulaQueryParseResult
    {
        public FormulaQueryParseResult(ClientQuery query, IAtlasFormulaParseResult parseResult)
        {
            Query = query;
            ParseResult = parseResult;
        }

        public ClientQuery Query { get; }

        public IAtlasFormulaParseResult ParseResult { get; }
    }
}
