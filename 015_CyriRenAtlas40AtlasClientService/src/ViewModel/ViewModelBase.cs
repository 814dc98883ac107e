using System.Collections.Generic;

namespace CyriRen.Atlas40.AtlasClientServiceApp.ViewModel
{
    /// <summary>
    /// MVVM Light's view model base with the validation state the editing view models keep: the
    /// binding errors the view reports and the last error message of each property.
    /// </summary>
    public abstract class ViewModelBase : GalaSoft.MvvmLight.ViewModelBase
    {
        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();
        private int _uiValidationErrorCount;

        protected Dictionary<string, string> Errors
        {
            get { return _errors; }
        }

        public int UIValidationErrorCount
        {
            get { return _uiValidationErrorCount; }
            set
            {
                _uiValidationErrorCount = value;
                RaisePropertyChanged("UIValidationErrorCount");
            }
        }

        public virtual bool IsValid
        {
            get { return UIValidationErrorCount == 0; }
        }
    }
}
