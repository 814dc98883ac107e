/*
 * Drives the new-cache dialog, where the user names a cache and then either picks a connection
 * (tab 0) or loads a snippet (any other tab). Both paths check the name first: it must be present,
 * well formed, and not already in use, ignoring case. The Next command forwards to whichever tab
 * is active, and its can-execute check also sets ErrorMessage. A valid connection choice goes to
 * SelectConnectionAction. A valid snippet is cloned and its connection verified. It is then turned
 * into a cache query and handed to SelectedSnippetForNewCacheCallback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.NewCacheOptions
{
    public class NewCacheOptionsViewModel : ViewModelBase, ISnippetsLibraryManagerCallback, IDataErrorInfo, IHelpSource
    {
        public NewCacheOptionsViewModel(IAtlasController atlas,
                                        string connectionName,
                                        Action<string, ServiceViewModel> selectConnectionAction,
                                        Action<ClientQuery> selectedSnippetForNewCacheCallback,
                                        Action<ShowDialogParameter> showDialogAction,
                                        List<string> usedCachedNames)
        {
            Atlas = atlas;
            // With no controller, as in Sample, there is no help content.
            if (Atlas != null)
            {
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.New.Cache);
            }

            SelectConnectionAction = selectConnectionAction;
            SelectedSnippetForNewCacheCallback = selectedSnippetForNewCacheCallback;
            ShowDialogAction = showDialogAction;
            // Names are lower-cased once here so the duplicate check can compare
            // case-insensitively; usedCachedNames and its entries must not be null.
            UsedCachedNames = usedCachedNames.Select(name => name.ToLowerInvariant()).ToList();

            // The service supplier falls back to an empty list when there is no controller, so the
            // selector still builds. OnSelectConnection receives the user's choice.
            ConnectionSelector = new ConnectionSelectorViewModel(Atlas, OnSelectConnection, null, () => Atlas != null ? Atlas.Services : new List<ServiceViewModel>(), false, connectionName);
            // The filter accepts every snippet, this object handles library popups, and
            // OnLoadSnippet receives the snippet the user loads.
            var library = new SnippetsLibrarySelectorViewModel(Atlas, (snippet) => true, this, OnLoadSnippet) {CanBrowseAndLoadSnippet = true};
            // Restricts the library to snippet types that can be switched to a cache presentation.
            library.SupportedSnippetTypes = SnippetsLibrarySelectorViewModel.GetSwitchableTypes(QueryPresentationType.Cache);
            library.LoadSnippets();
            SnippetsLibrary = library;
        }

        IAtlasController Atlas { get; }
        private Action<ClientQuery> SelectedSnippetForNewCacheCallback { get; }
        private Action<string, ServiceViewModel> SelectConnectionAction { get; }

        Action<ShowDialogParameter> ShowDialogAction { get; }
        List<string> UsedCachedNames { get; }

        private void OnLoadSnippet(AtlasSnippet snippet)
        {
            try
            {
                // Does nothing when the name is invalid or no snippet was given; only the first
                // ClientQuery in the snippet is used, and a snippet without one is silently
                // ignored.
                if (string.IsNullOrEmpty(GetCacheNameError()) && snippet != null)
                {
                    var query = snippet.Queries.OfType<ClientQuery>().FirstOrDefault();
                    if (query != null)
                    {
                        if (query.Presentation is FormulaPresentation)
                        {
                            Atlas.View.ShowErrorMessage("Cannot create cache from Formula snippets");
                            return;
                        }

                        // Later changes apply to the object Clone returns, not to the query held
                        // by the snippet.
                        query = query.Clone();
                        // Conversion happens only after the connection is confirmed valid. The
                        // presentation becomes a cache presentation named after CacheName, and the
                        // query goes to the caller.
                        VerifyConnectionViewModel.VerifyConnection(new[] { query }, (isConnectionValid) =>
                        {
                            if (isConnectionValid)
                            {
                                query.Presentation = new CachePresentation();
                                CacheOperationsBase.SetCacheName(query, CacheName);
                                SelectedSnippetForNewCacheCallback(query);
                            }
                        }, Atlas);
                    }
                }
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to create cache from snippet", ex);
            }
        }

        private void OnSelectConnection(ServiceViewModel connection)
        {
            try
            {
                // The name is checked again here because the selector can report a choice without
                // going through CanExecuteNext.
                if (string.IsNullOrEmpty(GetCacheNameError()) && connection != null)
                {
                    SelectConnectionAction(CacheName, connection);
                }
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to select connection for cache", ex);
            }
        }

        private string _cacheName;
        public string CacheName
        {
            get { return _cacheName; }
            set { Set(() => CacheName, ref _cacheName, value); }
        }

        public SnippetsLibrarySelectorViewModel SnippetsLibrary { get; set; }
        public ConnectionSelectorViewModel ConnectionSelector { get; set; }

        public string NextLabel
        {
            get
            {
                // Reads the active tab, and is refreshed by the ActiveTabIndex setter because it
                // has no backing field.
                return GetIsConnectionsActiveTab() ? AtlasLabel.Instance.Next : "Create from snippet";
            }
        }

        public RelayCommand NextCommand
        {
            get
            {
                // A new command is built on each read. Its CanExecute is CanExecuteNext, which
                // also updates ErrorMessage.
                return new RelayCommand(() =>
                {
                    try
                    {
                        if (GetIsConnectionsActiveTab())
                        {
                            // Tab 0 delegates to the connection selector's own Next; any other tab
                            // runs the library's load command.
                            ConnectionSelector.NextCommand.Execute(null);
                        }
                        else
                        {
                            SnippetsLibrary.LoadSnippetCommand.Execute(null);
                        }
                    }
                    catch (Exception ex)
                    {
                        Atlas.View.ShowErrorMessage("Unable to continue", ex);
                    }
                }, CanExecuteNext);
            }
        }

        /// <summary>
        /// Runs whenever WPF re-queries the command. As a side effect it writes the current name
        /// error into ErrorMessage, which drives the error banner. Only with no error does it ask
        /// the active tab's own command.
        /// </summary>
        bool CanExecuteNext()
        {
            try
            {
                ErrorMessage = GetCacheNameError();
                if (HasErrorMessage)
                {
                    return false;
                }

                return GetIsConnectionsActiveTab() ? ConnectionSelector.NextCommand.CanExecute(null) : SnippetsLibrary.LoadSnippetCommand.CanExecute(null);
            }
            catch (Exception ex)
            {
                // Errors are logged and reported as false so a failed check never reaches the
                // command manager.
                AtlasEventLog.Write("Unexpected error in Add Cache when attempting to validate state", ex, EventLogEntryType.Error);
                return false;
            }
        }

        private bool HasErrorMessage
        {
            get
            {
                return !string.IsNullOrWhiteSpace(ErrorMessage);
            }
        }

        public Visibility ErrorMessageVisibility
        {
            get
            {
                if (!HasErrorMessage)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        bool GetIsConnectionsActiveTab()
        {
            // Index 0 is the connections tab; every other index counts as the snippets tab.
            return ActiveTabIndex == 0;
        }

        private int _activeTabIndex;
        public int ActiveTabIndex
        {
            get { return _activeTabIndex; }
            set
            {
                Set(() => ActiveTabIndex, ref _activeTabIndex, value);
                // NextLabel is derived from the tab, so it gets its own notification.
                RaisePropertyChanged(() => NextLabel);
                // The active sub-command changes with the tab, so WPF is asked to re-evaluate
                // CanExecuteNext.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public RelayCommand BackCommand { get; set; }

        public void ShowPopup(ShowDialogParameter parameter)
        {
            ShowDialogAction(parameter);
        }

        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                // Only CacheName is validated; any other column returns null, meaning no error.
                if (GetPropertyName(() => CacheName).Equals(columnName))
                {
                    return GetCacheNameError();
                }

                return null;
            }
        }

        /// <summary>
        /// Checks run in order: empty, then format, then duplicate; null means the name is
        /// acceptable. The name is standardised before lookup. For example, if "Sales" is in use,
        /// it is stored as "sales", so "SALES" is rejected. The message then lists "1: sales",
        /// numbering from 1 in lower case.
        /// </summary>
        private string GetCacheNameError()
        {
            string error = null;
            if (string.IsNullOrEmpty(CacheName))
            {
                error = "Cache name must be provided";
            }
            else if (!CacheOperationsBase.IsValidCacheName(CacheName))
            {
                error = "Invalid cache name";
            }
            else
            {
                var standardizedName = CacheOperationsBase.ValidateCacheName(CacheName);
                if (UsedCachedNames.Contains(standardizedName.ToLowerInvariant()))
                {
                    error = "Cache name already in-use\r\n" + string.Join("\r\n", UsedCachedNames.Select((name, i) => (i + 1) + ": " + name));
                }
            }
            return error;
        }

        public string Error { get; private set; }

        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                // HasErrorMessage and ErrorMessageVisibility derive from this value, so both are
                // announced as changed too.
                Set(() => ErrorMessage, ref _errorMessage, value);
                RaisePropertyChanged(() => HasErrorMessage);
                RaisePropertyChanged(() => ErrorMessageVisibility);
            }
        }

        public static NewCacheOptionsViewModel Sample
        {
            get
            {
                try
                {
                    // Design-time instance with no controller, no-op callbacks and no used names.
                    // The selectors the constructor built are replaced by their sample versions.
                    return new NewCacheOptionsViewModel(null, "Ax2012", (a, b) => { }, (a) => { }, (a) => { }, new List<string>()) { SnippetsLibrary = SnippetsLibrarySelectorViewModel.SampleNormal, ConnectionSelector = ConnectionSelectorViewModel.Sample };
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        public HelpViewModel Help { get; set; }
    }
}
