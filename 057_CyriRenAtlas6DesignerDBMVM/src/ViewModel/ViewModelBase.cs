// The view models were written against a forked MVVM Light ViewModelBase that carried busy and
// validation state (IsBusy, UIValidationErrorCount, Errors, IsValid, EventCompleted). This base adds those members on top of MvvmLightLibs' ViewModelBase; the view
// models of this namespace find it before the one of GalaSoft.MvvmLight.

using System.Collections.Generic;
using System.Threading;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel
{
    public abstract class ViewModelBase : GalaSoft.MvvmLight.ViewModelBase
    {
        public const string IsBusyPropertyName = "IsBusy";
        public const string UIValidationErrorCountPropertyName = "UIValidationErrorCount";
        private bool _isBusy;
        private int _uiValidationErrorCount;
        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();
        private readonly ManualResetEvent _eventCompleted = new ManualResetEvent(false);

        /// <summary>
        /// Signalled when the model's background operation has finished (callers Reset it before starting one).
        /// </summary>
        public ManualResetEvent EventCompleted
        {
            get { return _eventCompleted; }
        }

        /// <summary>
        /// The last IDataErrorInfo message of each column that failed validation.
        /// </summary>
        protected Dictionary<string, string> Errors
        {
            get { return _errors; }
        }

        /// <summary>
        /// True while a long operation runs (see WaitCursor).
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                {
                    return;
                }
                _isBusy = value;
                RaisePropertyChanged(IsBusyPropertyName);
            }
        }

        /// <summary>
        /// Number of binding validation errors the view currently shows for this model.
        /// </summary>
        public int UIValidationErrorCount
        {
            get { return _uiValidationErrorCount; }
            set
            {
                if (_uiValidationErrorCount == value)
                {
                    return;
                }
                _uiValidationErrorCount = value;
                RaisePropertyChanged(UIValidationErrorCountPropertyName);
            }
        }

        /// <summary>
        /// Valid while the view reports no validation errors; models add their own rules.
        /// </summary>
        public virtual bool IsValid
        {
            get { return UIValidationErrorCount == 0; }
        }
    }
}
