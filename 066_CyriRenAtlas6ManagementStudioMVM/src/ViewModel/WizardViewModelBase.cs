/*
 * Drives a multi-page wizard. Derived classes fill the page list in CreatePages, and the Next,
 * Back and Cancel commands move CurrentPage through that list or end the wizard. Changing
 * CurrentPage flips IsCurrentPage on the old and new pages and raises the button-state properties.
 * RequestCloseWizard reports the outcome: true for finish, false for cancel. Pages are located by
 * position through IndexOf on the current page, so the list order is the navigation order.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel
{
    public abstract class WizardViewModelBase : ViewModelBase
    {
        public delegate void RequestWizardCloseHandler(bool result);
        /// <summary>
        /// Raised with false by Cancel, and with true when Next is used on the last page.
        /// </summary>
        public event RequestWizardCloseHandler RequestCloseWizard;

        protected WizardPageViewModelBase _currentPage;

        protected RelayCommand _cancelCommand;
        protected RelayCommand _moveNextCommand;
        protected RelayCommand _movePreviousCommand;

        protected ReadOnlyCollection<WizardPageViewModelBase> _pages;

        private bool _helpBtnVisibility =  true;


        protected WizardViewModelBase()
        {
            ShowHelpCommand = new RelayCommand(OpenHelp);
        }

        /// <summary>
        /// Must assign _pages. The Pages getter calls this whenever _pages is still null and
        /// returns whatever it left there.
        /// </summary>
        protected abstract void CreatePages();

        protected virtual void OpenHelp()
        {
        }

        #region Public properties
        public System.Windows.Input.ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand(RequestCancel);
                }

                return _cancelCommand;
            }
        }

        public System.Windows.Input.ICommand MovePreviousCommand
        {
            get
            {
                if (_movePreviousCommand == null)
                {
                    _movePreviousCommand = new RelayCommand(MoveToPreviousPage, () => CanMoveToPreviousPage);
                }

                return _movePreviousCommand;
            }
        }

        private bool CanMoveToPreviousPage
        {
            get
            {
                // Back is disabled both at index -1, when there is no current page, and at index
                // 0, on the first page.
                return 0 < CurrentPageIndex;
            }
        }

        private void MoveToPreviousPage()
        {
            if (CanMoveToPreviousPage)
            {
                CurrentPage = Pages[CurrentPageIndex - 1];
            }
        }

        public System.Windows.Input.ICommand MoveNextCommand
        {
            get
            {
                if (_moveNextCommand == null)
                {
                    _moveNextCommand = new RelayCommand(MoveToNextPage, () => CanMoveToNextPage);
                }

                return _moveNextCommand;
            }
        }

        private bool CanMoveToNextPage
        {
            get
            {
                return (CurrentPage != null && CurrentPage.IsValid());
            }
        }

        private void MoveToNextPage()
        {
            // Validate runs only after IsValid has passed. Either one returning false keeps the
            // wizard on the current page.
            if (CanMoveToNextPage && CurrentPage.Validate())
            {
                // With three pages, index 0 or 1 moves forward. Index 2 equals Count - 1, so Next
                // finishes the wizard instead.
                if (CurrentPageIndex < Pages.Count - 1)
                {
                    CurrentPage = Pages[CurrentPageIndex + 1];
                }
                else
                {
                    RequestFinish();
                }
            }
        }

        public RelayCommand ShowHelpCommand { get; private set; }

        public System.Collections.Generic.Dictionary<string, object> PropertyBag
        {
            // Returns the same dictionary on every read, so entries written through it last as
            // long as the wizard does.
            get { return _propertyBag; }
        }

        public WizardPageViewModelBase CurrentPage
        {
            get
            {
                return _currentPage;
            }

            protected set
            {
                // Reassigning the current page does nothing, so PageActivated is not run again.
                if (value == _currentPage) return;

                if (_currentPage != null)
                {
                    // The old page is turned off before the new one is turned on, so the old page
                    // is no longer current when the new page's PageActivated runs.
                    _currentPage.IsCurrentPage = false;
                }

                _currentPage = value;

                if (_currentPage != null)
                {
                    _currentPage.IsCurrentPage = true;
                }

                RaisePropertyChanged(() => CurrentPage);
                // These properties are derived from CurrentPage and have no notifying setters, so
                // they are raised here to refresh the buttons.
                RaisePropertyChanged(() => IsOnLastPage);
                RaisePropertyChanged(() => NextBtnText);
                RaisePropertyChanged(() => CancelBtnText);
            }
        }

        protected System.Collections.Generic.Dictionary<string, object> _propertyBag = new System.Collections.Generic.Dictionary<string, object>();

        public bool IsOnLastPage
        {
            // With no current page the index is -1, so an empty page list also counts as being on
            // the last page.
            get { return CurrentPageIndex == (Pages.Count - 1); }
        }

        public string NextBtnText
        {
            get
            {
                // When pages exist, a current page must be set before this is read, because an
                // index of -1 is not a valid position in Pages.
                return (Pages == null || Pages.Count == 0)
                    ? "Next >"
                    : Pages[CurrentPageIndex].GetNextBtnText(IsOnLastPage);
            }
        }

        public virtual string CancelBtnText
        {
            get { return "Cancel"; }
        }

        public bool HelpBtnVisibility
        {
            get { return _helpBtnVisibility; }
            set
            {
                if (_helpBtnVisibility != value)
                {
                    _helpBtnVisibility = value;
                    RaisePropertyChanged(()=>HelpBtnVisibility);
                }
            }
        }

        public ReadOnlyCollection<WizardPageViewModelBase> Pages
        {
            get
            {
                if (_pages == null)
                {
                    CreatePages();
                }
                return _pages;
            }
        }

        #endregion

        #region Private properties
        private int CurrentPageIndex
        {
            get
            {
                // A current page that is not found in Pages also yields -1.
                return CurrentPage == null ? -1 : Pages.IndexOf(CurrentPage);
            }
        }
        #endregion

        #region Private methods
        private void RequestCancel()
        {
            RequestClose(false);
        }

        private void RequestFinish()
        {
            RequestClose(true);
        }

        private void RequestClose(bool result)
        {
            // Copying the event to a local makes the null check and the call use the same delegate
            // list. With no subscriber, the request is dropped.
            var handler = RequestCloseWizard;
            if (handler != null)
            {
                handler(result);
            }
        }
        #endregion
    }
}
