/*
 * Base for one page of a wizard. Each page keeps a reference to its owning wizard, reports through
 * IsValid whether it may be left, and is told by the wizard when it becomes current.
 */
namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel
{
    public abstract class WizardPageViewModelBase : ViewModelBase
    {
        private bool _isCurrentPage;
        private readonly WizardViewModelBase _wizardVm;

        public WizardPageViewModelBase(WizardViewModelBase wizardVm)
        {
            _wizardVm = wizardVm;
        }

        public abstract string DisplayName { get; }

        public bool IsCurrentPage
        {
            get { return _isCurrentPage; }
            set
            {
                // Setting the same value again does nothing, so PageActivated runs once per
                // activation.
                if (value == _isCurrentPage) return;
                _isCurrentPage = value;

                if (_isCurrentPage)
                {
                    // PageActivated runs before the change notification, so any state it prepares
                    // is in place when bindings react. Deactivation calls no hook.
                    PageActivated();
                }

                RaisePropertyChanged(() => IsCurrentPage);
            }
        }

        public WizardViewModelBase WizardVm
        {
            get {  return _wizardVm; }
        }

        public abstract bool IsValid();

        /// <summary>
        /// The wizard calls this only after IsValid returns true. Returning false keeps the wizard
        /// on this page.
        /// </summary>
        internal virtual bool Validate()
        {
            return true;
        }

        internal virtual void PageActivated()
        { }

        internal virtual string GetNextBtnText(bool isOnLastPage)
        {
            return isOnLastPage ? "Finish" : "Next >";
        }
    }
}
