/*
 * List object that gives its data body as a control range and its columns by name or index.
 */
namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver
{
	public interface IControlListObject : IListObject
	{
		IControlRange DataBodyRange { get; }
		IControlListColumn GetColumnByName(string columnName);
		IControlListColumn GetColumnByIndex(int columnIndex);
	}
}
