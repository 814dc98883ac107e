/*
 * Result of a formula parse, exposing the parsed formula range.
 */
namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser
{
	public interface IAtlasFormulaParseResult
	{
		AtlasFormulaRange Formula { get; }
	}
}
