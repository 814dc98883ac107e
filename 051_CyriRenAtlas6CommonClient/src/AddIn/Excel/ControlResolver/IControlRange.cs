/*
 * Range used to read control values; it can be offset, resized, mapped to its list object, and
 * read as formatted or raw values.
 */
using System.Collections.Generic;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver
{
	public interface IControlRange : IRange
	{
		IControlRange Offset(int? row, int? column = null);
		IControlRange Resize(int? numRows, int? numColumns);
		IControlListObject GetListObject();
		int Row { get; }
		IEnumerable<object> GetValues(bool isFormatted);
	}
}
