using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Wizard
{
    /// <summary>
    /// Drives a list of pages: Next validates and advances or finishes, Previous steps back, and
    /// Cancel closes with false.
    /// </summary>
    public abstract class WizardViewModelBase : ViewModelBase
    {
        protected WizardPageViewModelBase _currentPage;
        protected RelayCommand _cancelCommand;
        protected RelayCommand _moveNextCommand;
        protected RelayCommand _movePreviousCommand;
        protected ReadOnlyCollection<WizardPageViewModelBase> _pages;

        public delegate void RequestWizardCloseHandler(bool result);

        public event RequestWizardCloseHandler RequestCloseWizard;

        protected WizardViewModelBase()
        {
        }

        /// <summary>Gets the command by which the user can cancel the operation performed by the wizard.</summary>
        public ICommand CancelCommand
        {
            get
            {
                // Commands are created lazily on first read and reused afterwards, so their
                // CanExecute lambdas always see current state.
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand(this.RequestCancel);
                }

                return _cancelCommand;
            }
        }

        /// <summary>Gets the command which moves the wizard to its previous page.</summary>
        public ICommand MovePreviousCommand
        {
            get
            {
                if (_movePreviousCommand == null)
                {
                    _movePreviousCommand = new RelayCommand(
                        this.MoveToPreviousPage,
                        () => this.CanMoveToPreviousPage);
                }

                return _movePreviousCommand;
            }
        }

        /// <summary>Gets the command which moves the wizard to its next page, or which performs the wizard's final data-processing action.</summary>
        public ICommand MoveNextCommand
        {
            get
            {
                if (_moveNextCommand == null)
                {
                    _moveNextCommand = new RelayCommand(
                        this.MoveToNextPage,
                        () => this.CanMoveToNextPage);
                }

                return _moveNextCommand;
            }
        }

        public WizardPageViewModelBase CurrentPage
        {
            get { return _currentPage; }
            protected set
            {
                if (value == _currentPage)
                {
                    return;
                }
                
                // The old page is deactivated before the new one is activated. As a result, the
                // new page's PageActivated runs while it is the only current page.
                if (_currentPage != null)
                {
                    _currentPage.IsCurrentPage = false;
                }
                _currentPage = value;
                if (_currentPage != null)
                {
                    _currentPage.IsCurrentPage = true;
                }
                base.RaisePropertyChanged(() => this.CurrentPage);
                // These properties depend on the current page, so they are raised along with it.
                base.RaisePropertyChanged(() => this.IsOnLastPage);
                base.RaisePropertyChanged(() => this.NextBtnText);
                base.RaisePropertyChanged(() => this.CancelBtnText);
            }
        }

        /// <summary>Gets a value indicating whether this wizard is on the last page.</summary>

        public bool IsOnLastPage
        {
            get
            {
                // With no current page, the index is -1. A wizard with no pages therefore counts
                // as being on its last page.
                return this.CurrentPageIndex == (this.Pages.Count - 1);
            }
        }

        /// <summary>Gets the text to display on the wizard's "move next" button.</summary>
        public string NextBtnText
        {
            get
            {
                // With no pages, this returns the default text, because indexing Pages would
                // throw.
                if (Pages == null || Pages.Count == 0) return "Next >";
                // Assumes CurrentPage is set whenever pages exist, since index -1 would throw
                // here.
                return this.Pages[this.CurrentPageIndex].GetNextBtnText(this.IsOnLastPage);
            }
        }

        /// <summary>Gets the text to display on the wizard's "cancel" button.</summary>
        public virtual string CancelBtnText
        {
            get { return "Cancel"; }
        }

        public ReadOnlyCollection<WizardPageViewModelBase> Pages
        {
            get
            {
                // Pages are built on first access. CreatePages must assign _pages, or this returns
                // null.
                if (_pages == null)
                {
                    this.CreatePages();
                }

                return _pages;
            }
        }

        /// <summary>
        ///     When overridden in a derived class, creates the viewmodels representing the pages of the wizard and stores
        ///     them in the strongly-typed Pages property.
        /// </summary>
        protected abstract void CreatePages();

        /// <summary>
        ///     Gets the index of the current page in the backing collection of pages represented by the wizard.  This is
        ///     frequently used to support the paging operation between one page and the next / previous.
        /// </summary>
        private int CurrentPageIndex
        {
            get
            {
                if (CurrentPage == null)
                {
                    return -1;
                }
                return this.Pages.IndexOf(this.CurrentPage);
            }
        }

        /// <summary>
        ///     Requests that the wizard cancel its operation in its entirety.  This simulates the same action that would be performed if the
        ///     wizard's "cancel" button were clicked in the UI.
        /// </summary>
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
            // The delegate is copied so that a handler removed between the check and the call
            // cannot cause a null call.
            var handler = RequestCloseWizard;
            if (handler != null) handler(result);
        }

        private bool CanMoveToPreviousPage
        {
            // This is false on the first page (index 0) and when there is no current page (-1).
            get { return 0 < this.CurrentPageIndex; }
        }

        private void MoveToPreviousPage()
        {
            if (this.CanMoveToPreviousPage)
            {
                this.CurrentPage = this.Pages[this.CurrentPageIndex - 1];
            }
        }

        private bool CanMoveToNextPage
        {
            // Only the cheap IsValid is used here, so command refresh never triggers dialogs.
            get { return CurrentPage != null && CurrentPage.IsValid(); }
        }

        private void MoveToNextPage()
        {
            if (this.CanMoveToNextPage)
            {
                // Validate may show message boxes and stops the move when it fails. On the last
                // page, a successful validation finishes the wizard with true.
                if (this.CurrentPage.Validate())
                {
                    if (this.CurrentPageIndex < (this.Pages.Count - 1))
                    {
                        this.CurrentPage = this.Pages[this.CurrentPageIndex + 1];
                    }
                    else
                    {
                        RequestFinish();
                    }
                }
            }
        }
    }
}
