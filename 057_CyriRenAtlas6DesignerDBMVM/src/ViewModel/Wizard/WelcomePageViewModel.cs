/*
 * Introductory wizard page titled "Process Overview". It is always valid, so it never blocks
 * moving on to the next page.
 */
namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Wizard
{
    public class WelcomePageViewModel : WizardPageViewModelBase
    {
        public WelcomePageViewModel(WizardViewModelBase wizardVm) : base(wizardVm)
        {
            
        }

        public override string DisplayName
        {
            get { return "Process Overview"; }
        }

        /// <summary>
        /// Always true, because the page has no input to check.
        /// </summary>
        internal override bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Required for binding - assigned by xaml
        /// </summary>
        public WelcomePageViewModel ViewModel { get { return this; } set { RaisePropertyChanged(() => ViewModel); } }
    }
}
