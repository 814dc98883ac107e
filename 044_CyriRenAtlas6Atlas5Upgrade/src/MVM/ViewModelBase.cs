namespace CyriRen.Atlas6.Atlas5Upgrade.MVM
{
    /// <summary>
    /// MVVM Light's view model base with the busy flag the window shows while an upgrade runs.
    /// </summary>
    public abstract class ViewModelBase : GalaSoft.MvvmLight.ViewModelBase
    {
        private bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set { Set(() => IsBusy, ref _isBusy, value); }
        }
    }
}
