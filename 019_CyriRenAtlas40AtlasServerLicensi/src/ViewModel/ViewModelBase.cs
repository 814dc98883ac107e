namespace CyriRen.Atlas40.AtlasServerLicensingApp.ViewModel
{
    /// <summary>
    /// MVVM Light's view model base with the busy flag the views show while a call runs.
    /// </summary>
    public abstract class ViewModelBase : GalaSoft.MvvmLight.ViewModelBase
    {
        private bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }
    }
}
