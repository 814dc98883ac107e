/*
 * Disposable manager whose Add overloads accept and return ranges, list objects and list columns.
 */
using System;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver
{
	public interface IControlLifeTimeManager : IDisposable
	{
		IControlRange Add(IControlRange cell);
		IControlListObject Add(IControlListObject listObject);
		IControlListColumn Add(IControlListColumn column);
	}
}
