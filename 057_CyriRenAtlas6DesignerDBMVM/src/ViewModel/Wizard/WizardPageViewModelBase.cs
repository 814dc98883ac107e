using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Wizard
{
    /// <summary>
    /// Base for one wizard page. IsValid is the cheap check that enables Next, and Validate is the
    /// full check run when Next is clicked.
    /// </summary>
    public abstract class WizardPageViewModelBase : ViewModelBase
    {
        private bool _isCurrentPage;
        private WizardViewModelBase _wizardVm;

        public abstract string DisplayName { get; }
        internal abstract bool IsValid();

        public WizardPageViewModelBase(WizardViewModelBase wizardVm)
        {
            _wizardVm = wizardVm;
        }

        public bool IsCurrentPage
        {
            get { return _isCurrentPage; }
            set
            {
                // Guards against repeated sets so PageActivated runs only on a real switch to
                // true.
                if (value == _isCurrentPage)
                {
                    return;
                }
                _isCurrentPage = value;
                if (_isCurrentPage)
                {
                    // PageActivated runs before the change notification, so state it loads is
                    // already in place when bindings react.
                    PageActivated();
                }
                RaisePropertyChanged(() => IsCurrentPage);
            }
        }

        public WizardViewModelBase WizardVm
        {
            get { return _wizardVm; }
        }

        /// <summary>
        /// The default accepts the page. Override it to add checks that may show UI.
        /// </summary>
        internal virtual bool Validate()
        {
            return true;
        }

        /// <summary>When overridden in a derived class, performs the required actions for the current page of the wizard when the page has been activated.</summary>
        internal virtual void PageActivated()
        {
        }

        /// <summary>
        ///     When overridden in a derived class, indicates the text to use for the "next page" button.
        ///     This should normally be either "Next >" or "Finish", depending on the value of the isOnLastPage
        ///     parameter.
        /// </summary>
        /// <param name="isOnLastPage">
        ///     True if the wizard if on its last page; otherwise false.  If this value is true,
        ///     a derived class of this type should usually return the text "Finish".
        /// </param>
        internal virtual string GetNextBtnText(bool isOnLastPage)
        {
            return isOnLastPage
                ? "Finish"
                : "Next >";
        }
    }
}
