/*
 * List column that exposes its data body as a formula range.
 */
namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Formula
{
	public interface IFormulaListColumn : IListColumn
	{
		IFormulaRange DataBodyRange { get; }
	}
}
