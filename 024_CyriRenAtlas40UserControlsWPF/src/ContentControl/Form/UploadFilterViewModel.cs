/*
 * Pairs an upload field view model, fixed at construction, with an editable criteria string that
 * raises a "Criteria" change notification on each set.
 */
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    public class UploadFilterViewModel : ViewModelBase
    {
        private readonly UploadFieldViewModel _field;
        private string _criteria;

        public UploadFilterViewModel(UploadFieldViewModel field)
        {
            _field = field;
        }

        public UploadFieldViewModel Field { get { return _field; } }

        public string Criteria
        {
            get
            {
                return _criteria;
            }
            set
            {
                // The notification fires even when the new value equals the old one.
                _criteria = value;
                RaisePropertyChanged("Criteria");
            }
        }
    }
}
