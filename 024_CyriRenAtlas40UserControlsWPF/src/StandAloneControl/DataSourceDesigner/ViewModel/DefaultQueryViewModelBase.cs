/*
 * Tree node that holds a connection's saved queries for one category and keeps a single one of
 * them checked as the default. Subclasses supply the query list, the current default and the
 * reaction to a new default. Load builds one SavedQueryViewModel per saved query, passing this
 * node as its check-change manager, then checks the one that matches the current default.
 * OnCheckChanged keeps the selection single whenever a check box changes.
 */
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;
using System.IO;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl.DataSourceDesigner.ViewModel
{
    /// <summary>
    /// yeeeah, it's a VM that will give into existing funcionality by host
    /// </summary>
    public abstract class DefaultQueryViewModelBase : NodeViewModel, ICheckChangeManager
    {
        private readonly List<SavedQueryViewModel> _savedQueries = new List<SavedQueryViewModel>();

        protected DataSourceEntry DataSourceEntry;

        private bool _checking;

        public List<SavedQueryViewModel> SavedQueries
        {
            get
            {
                return _savedQueries;
            }
        }

        public string Label { get; set; }

        private SavedQueryViewModel _defaultQueryViewModel;
        public SavedQueryViewModel DefaultQueryViewModel
        {
            get
            {
                return _defaultQueryViewModel;
            }
            // Every assignment, null included, is passed on to OnDefaultQueryChanged.
            set
            {
                _defaultQueryViewModel = value;
                OnDefaultQueryChanged(value);
            }
        }

        public abstract void OnDefaultQueryChanged(SavedQueryViewModel queryViewModel);

        protected abstract AtlasSavedQuery GetDefaultQuery();

        protected abstract List<AtlasSavedQuery> GetSavedQueries(string connectionName);

        /// <summary>
        /// Matches on the file-name part of QueryName, so a QueryName of reports\Sales matches a
        /// view model named Sales; the first match wins and a null input gives null.
        /// </summary>
        public SavedQueryViewModel FindQuery(AtlasSavedQuery defaultQuery)
        {
            if (defaultQuery == null) return null;
            return SavedQueries
                        .Where(viewModel => viewModel.Name.Equals(Path.GetFileName(defaultQuery.QueryName)))
                        .FirstOrDefault();
        }
        public void OnCheckChanged(ICheckable target)
        {
            // If unchecking the previous default below calls back into this method, that nested
            // call returns at once and leaves DefaultQueryViewModel alone.
            if (_checking)
            {
                return;
            }
            _checking = true;

            if (target.IsChecked)
            {
                if (DefaultQueryViewModel != null && DefaultQueryViewModel != target)
                {
                    DefaultQueryViewModel.IsChecked = false;
                }
                DefaultQueryViewModel = target as SavedQueryViewModel;
            }
            else
            {
                // Unchecking any query clears the default.
                DefaultQueryViewModel = null;
            }
            _checking = false;
        }

        /// <summary>
        /// saved queries and default queries need to be reloaded every time connection changes
        /// </summary>
        /// <param name="connectionName"></param>
        public void Load(string connectionName)
        {
            // SavedQueries is emptied first so that repeated loads do not pile up entries.
            SavedQueries.Clear();
            var savedQueries = GetSavedQueries(connectionName);
            foreach (var savedQuery in savedQueries)
            {
                var item = new SavedQueryViewModel(savedQuery, this);
                SavedQueries.Add(item);
            }
            var defaultQuery = GetDefaultQuery();
            if (defaultQuery != null)
            {
                var defaultQueryViewModel = FindQuery(defaultQuery);
                if (defaultQueryViewModel != null)
                {
                    defaultQueryViewModel.IsChecked = true;
                }
            }
        }
    }
}
