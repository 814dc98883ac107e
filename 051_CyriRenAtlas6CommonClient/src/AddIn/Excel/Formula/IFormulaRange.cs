/*
 * Range for formula work: reading and setting its formula, wrapping text, clearing content, and
 * reaching its list column and native formula cells.
 */
using System.Collections.Generic;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Formula
{
	public interface IFormulaRange : IRange
	{
		void SetWrapText(bool isWrap);
		string Formula { get; set; }
		bool IsInListObject { get; }
		IFormulaListColumn GetListColumn();
		IEnumerable<IFormulaRange> GetNativeFormulaCells();
		void ClearContent();
	}
}
