/*
 * Disposable manager whose Add accepts and returns a formula range.
 */
using System;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Formula
{
	public interface ILifeTimeManager : IDisposable
	{
		IFormulaRange Add(IFormulaRange cell);
	}
}
