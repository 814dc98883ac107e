/*
 * Marks a view model busy for the span of a using block, then restores the IsBusy value it found.
 * Nested WaitCursors therefore leave the outer one's state intact.
 */
using System;
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel
{
    public class WaitCursor : IDisposable
    {
        private bool _isBusy;
        private ViewModelBase _model;

        public WaitCursor(ViewModelBase model)
        {
            _isBusy = model.IsBusy;
            _model = model;
            model.IsBusy = true;
        }

        #region IDisposable Members

        public void Dispose()
        {
            _model.IsBusy = _isBusy;
        }

        #endregion
    }
}
