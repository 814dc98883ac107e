/*
 * Marks a view model busy for a using block and restores the earlier IsBusy on Dispose, so a
 * nested WaitCursor leaves the outer one busy.
 */
using GalaSoft.MvvmLight;
using System;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel
{
    public class WaitCursor : IDisposable
    {
        bool _isBusy;
        ViewModelBase _model;

        public WaitCursor(ViewModelBase model)
        {
            _isBusy = model.IsBusy;
            _model = model;
            model.IsBusy = true;
        }

        public void Dispose()
        {
            _model.IsBusy = _isBusy;
        }
    }
}
