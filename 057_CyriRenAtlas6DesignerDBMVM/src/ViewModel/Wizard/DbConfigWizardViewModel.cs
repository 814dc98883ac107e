/*
 * Holds the five wizard pages and the ProjectProperties object they share through their WizardVm
 * reference. The constructor stores the service name, starts with an empty ProjectProperties and
 * shows the first page. It then records the dispatcher and whether a unit-test runner is detected,
 * both in static fields. Typed accessors cast fixed indices that match the order used in
 * CreatePages.
 */
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;
using System.Collections.Generic;
using System.Windows.Threading;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Wizard
{
    public class DbConfigWizardViewModel : WizardViewModelBase
    {
        private string _serviceName;
        /// <summary>
        /// Static, so every instance shares these values and the most recently constructed wizard
        /// sets them.
        /// </summary>
        private static Dispatcher _applicationDispatcher = null;
        private static bool _isRunningUnitTest = false;

        public static Dispatcher ApplicationDispatcher 
        { 
            get 
            { 
                return _applicationDispatcher; 
            } 
        }

        /// <summary>
        /// True when no dispatcher has been recorded, including before any wizard is constructed,
        /// or when a test runner was detected.
        /// </summary>
        internal static bool IsRunningUnitTest
        {
            get
            {
                return _applicationDispatcher == null || _isRunningUnitTest;
            }
        }

        public DbConfigWizardViewModel(string serviceName, Dispatcher applicationDispatcher)
        {
            _serviceName = serviceName;
            ProjectProperties = new ProjectProperties();

            // The first page in CreatePages order, the welcome page.
            CurrentPage = Pages[0];

            // The static dispatcher and test flag are written after CurrentPage is set.
            _applicationDispatcher = applicationDispatcher;
            _isRunningUnitTest = Utils.IsInUnitTestRunner.TestInUnitTestRunner();
        }

        protected override void CreatePages()
        {
            var pages = new List<WizardPageViewModelBase>();

            // For individual tabs/pages:

            pages.Add(new WelcomePageViewModel(this));
            pages.Add(new DbConfigDetailsPageViewModel(this));

            pages.Add(new DbLabelsPageViewModel(this));

            pages.Add(new GenerateCodePageViewModel(this));
            pages.Add(new PublishAssemblyPageViewModel(this));

            // The read-only list fixes the page order that the index-based accessors below rely
            // on.
            _pages = new System.Collections.ObjectModel.ReadOnlyCollection<WizardPageViewModelBase>(pages);
        }

        public override void Cleanup()
        {  
            // Each page is cleaned up before the base cleanup runs.
            foreach (var page in Pages)
            {
                page.Cleanup();
            }

            base.Cleanup();
        }

        public ProjectProperties ProjectProperties
        {
            get;
            set;
        }

        public string ServiceName
        {
            get { return _serviceName; }
        }

        public override string CancelBtnText
        {
            get { return "Exit"; }
        }

        /// <summary>
        /// The indices must match the Add order in CreatePages. After any reordering, these casts
        /// would throw InvalidCastException.
        /// </summary>
        public WelcomePageViewModel WelcomePageVm
        {
            get { return (WelcomePageViewModel)_pages[0]; }
        }

        public DbConfigDetailsPageViewModel DbConfigDetailsPageVm
        {
            get { return (DbConfigDetailsPageViewModel)_pages[1]; }
        }

        public DbLabelsPageViewModel DbLabelsPageVm
        {
            get { return (DbLabelsPageViewModel)_pages[2]; }
        }

        public GenerateCodePageViewModel GenerateCodePageVm
        {
            get { return (GenerateCodePageViewModel)_pages[3]; }
        }

        public PublishAssemblyPageViewModel PublishAssemblyPageVm
        {
            get { return (PublishAssemblyPageViewModel)_pages[4]; }
        }
    }
}
