/*
 * Hosts two tabs for starting an upload: the new-upload options at index 0 and the snippets
 * library at any other index. It routes one shared Next button, its label and the help panel to
 * whichever tab is active. Changing ActiveTabIndex is the one trigger: it refreshes every bound
 * property and asks WPF to re-check command availability, so the Next button's enabled state and
 * its label follow the tab. Next runs either the options view model's ActionCommand or the
 * library's LoadSnippetCommand, and any exception is reported through the controller's view.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.NewOptions
{
    public class NewUploadContainerViewModel : ViewModelBase
    {
        private int _activeTabIndex;
        public NewUploadContainerViewModel(IAtlasController atlas, NewUploadOptionsViewModel newOptions,
            SnippetsLibrarySelectorViewModel snippetsLibrary)
        {
            Atlas = atlas;
            NewOptions = newOptions;
            SnippetsLibrary = snippetsLibrary;
        }

        public IAtlasController Atlas { get; set; }
        public NewUploadOptionsViewModel NewOptions { get; set; }
        public SnippetsLibrarySelectorViewModel SnippetsLibrary { get; set; }

        /// <summary>
        /// Builds an instance with no controller, the child view models' own sample instances and a
        /// Back command that does nothing. Any failure during construction is rethrown as a plain
        /// Exception whose message is the original exception's full text.
        /// </summary>
        public static NewUploadContainerViewModel Sample
        {
            get
            {
                try
                {
                    return new NewUploadContainerViewModel(
                            null
                            , NewUploadOptionsViewModel.Sample
                            , SnippetsLibrarySelectorViewModel.SampleNormal
                        )
                        { BackCommand = new RelayCommand(() => { }) };
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        public int ActiveTabIndex
        {
            get { return _activeTabIndex; }
            set
            {
                Set(() => ActiveTabIndex, ref _activeTabIndex, value);
                // An empty property name tells binding listeners that every property changed,
                // which refreshes Help and NextButtonLabel because both derive from the tab index.
                RaisePropertyChanged(string.Empty);
                // Makes WPF re-query CanExecute, so the Next button picks up the newly active
                // tab's command state.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public HelpViewModel Help
        {
            get
            {
                var result = ActiveTabIndex == 0 ? NewOptions.Help : SnippetsLibrary.Help;
                // Falls back to HelpViewModel.Empty when the active tab has no help; for example,
                // options built without a controller leave Help null.
                return result ?? HelpViewModel.Empty;
            }
        }

        public string NextButtonLabel
        {
            get
            {
                return ActiveTabIndex == 0 ? "Next" : "Load";
            }
        }

        public RelayCommand NextCommand
        {
            get
            {
                // A new command is created on each read. Both its action and its CanExecute check
                // the tab index at call time, so index 0 goes to the options view model and any
                // other value goes to the snippets library.
                return new RelayCommand(() =>
                    {
                        try
                        {
                            if (ActiveTabIndex == 0)
                            {
                                NewOptions.ActionCommand.Execute(null);
                            }
                            else
                            {
                                SnippetsLibrary.LoadSnippetCommand.Execute(null);
                            }
                        }
                        catch (Exception e)
                        {
                            Atlas.View.ShowErrorMessage("Unable to continue", e);
                        }
                    }
                    , () =>
                    {
                        return ActiveTabIndex == 0 ?
                            NewOptions.ActionCommand.CanExecute(null) :
                            SnippetsLibrary.LoadSnippetCommand.CanExecute(null);
                    }
                    );
            }
        }

        
        public RelayCommand BackCommand { get; set; }
    }
}
