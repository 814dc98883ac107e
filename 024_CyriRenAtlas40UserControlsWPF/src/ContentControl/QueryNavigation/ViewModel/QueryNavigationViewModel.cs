/*
 * Builds the query navigation tree from a fixed list of document contents. Changing FilterText or
 * the selected filter type refilters those contents and passes them to the injected BuildMethod,
 * whose nodes replace the items in BindingSource. GroupNodeViewModel is a labelled node that
 * starts expanded.
 */
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyriRen.Atlas40.AtlasCommonClient;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.QueryNavigation.ViewModel
{
    public class QueryNavigationViewModel : ViewModelBase
    {
        // Fields...
        #region fields

        private string _filterText;
        private NavigationFilterType _selectedNavigationFilterType;

        /// <summary>
        /// Copied once in the constructor; filtering never changes it.
        /// </summary>
        private readonly List<DocumentContent> _contents = new List<DocumentContent>();
        private readonly ObservableCollection<NodeViewModel> _bindingSource = new ObservableCollection<NodeViewModel>();
        private readonly ObservableCollection<NavigationFilterType> _filterTypes = new ObservableCollection<NavigationFilterType>();

        #endregion fields

        // Constructors...
        #region constructors

        public QueryNavigationViewModel(IEnumerable<DocumentContent> contents, Func<IEnumerable<DocumentContent>, IEnumerable<NodeViewModel>> buildMethod)
        {
            _contents.AddRange(contents);
            // BuildMethod must be set before the next line, because assigning
            // SelectedNavigationFilterType builds the binding source at once.
            BuildMethod = buildMethod;
            // predefined the Treelist query filter
            FilterTypes.Add(SelectedNavigationFilterType = NavigationFilterType.CreateShowAll()); // Set ShowAll as the 'default' filter

            // One filter per listed query type after ShowAll, six filters in all.
            FilterTypes.Add(NavigationFilterType.CreateQueryTypeFilter(QueryType.None));
            FilterTypes.Add(NavigationFilterType.CreateQueryTypeFilter(QueryType.Workbook));
            FilterTypes.Add(NavigationFilterType.CreateQueryTypeFilter(QueryType.Lookup));
            FilterTypes.Add(NavigationFilterType.CreateQueryTypeFilter(QueryType.Aggregation));
            FilterTypes.Add(NavigationFilterType.CreateQueryTypeFilter(QueryType.Query));
        }

        #endregion constructors

        // Properties...
        #region properties

        public Func<IEnumerable<DocumentContent>, IEnumerable<NodeViewModel>> BuildMethod { get; set; }

        public ObservableCollection<NodeViewModel> BindingSource {
            get { return _bindingSource; }
        }

        public string FilterText {
            // Null reads as empty, which every name contains, so clearing the text shows all
            // contents.
            get { return _filterText ?? string.Empty; }
            set {
                _filterText = value;
                BuildBindingSource();
                RaisePropertyChanged("FilterText");
            }
        }

        /// <summary>
        /// Names are matched case-insensitively through ToLower. A type filter also drops contents
        /// that have no query. For example, the text "inv" with the Lookup filter keeps only lookup
        /// contents whose name contains "inv" in any case.
        /// </summary>
        public void BuildBindingSource()
        {
            var query = _contents.Where(c => c.Name.ToLower().Contains(FilterText.ToLower()));
            
            if (SelectedNavigationFilterType != null && !SelectedNavigationFilterType.IsShowAll)
            {
                query = query.Where(c => c.Query != null && c.Query.QueryType.Equals(SelectedNavigationFilterType.QueryType));
            }
            var result = BuildMethod(query);

            // Cleared and refilled in place, so bindings keep the same collection instance.
            _bindingSource.Clear();
            _bindingSource.AddRange(result);
        }

        public ObservableCollection<NavigationFilterType> FilterTypes {
            get {
                return _filterTypes;
            }
        }

        public NavigationFilterType SelectedNavigationFilterType {
            get { return _selectedNavigationFilterType; }
            set {
                // Every assignment rebuilds the list, even when the value is unchanged.
                _selectedNavigationFilterType = value;
                BuildBindingSource();
                RaisePropertyChanged("SelectedNavigationFilterType");
            }
        }

        #endregion properties
    }

    public class GroupNodeViewModel : NodeViewModel
    {
        public string Label { get; set; }

        // Constructors...
        #region constructors

        public GroupNodeViewModel(string label)
        {
            Label = label;
            IsExpanded = true;
        }

        #endregion constructors
    }
}
