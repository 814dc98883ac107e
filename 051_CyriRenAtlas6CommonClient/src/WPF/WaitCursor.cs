using System;
using System.Windows.Input;
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.CommonClient.WPF
{
    /// <summary>
    /// Shows the wait cursor while the given view model works (a using block, or disposed when its
    /// task ends) and, on dispose, puts back the cursor shown before, so nested use keeps the outer
    /// wait cursor.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private readonly Cursor _previous;

        public WaitCursor(ViewModelBase model)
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
