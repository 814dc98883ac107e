using System;
using System.Windows.Input;

namespace CyriRen.Atlas6.CommonClient.WPF
{
	/// <summary>
	/// Shows the wait cursor for a using block and, on dispose, puts back the cursor that was
	/// shown before, so nested use keeps the outer wait cursor.
	/// </summary>
	public class BusyCursor : IDisposable
	{
		private readonly Cursor _previous;

		public BusyCursor()
		{
			_previous = Mouse.OverrideCursor;
			Mouse.OverrideCursor = Cursors.Wait;
		}

		public void Dispose()
		{
			Mouse.OverrideCursor = _previous;
		}
	}
}
