/*
 * List column that exposes its data body as a control range.
 */
namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver
{
	public interface IControlListColumn : IListColumn
	{
		IControlRange DataBodyRange { get; }
	}
}
