/*
 * Builds the document settings pane as three tabs (cache list, parameters and usages navigation),
 * each wrapping a child view model and its toolbar commands. The constructor adds them to Items in
 * that order and selects the first. Selecting a tab re-announces Help and IsCacheTabActive, which
 * are derived from the active tab's content, and then calls Update. Update goes to the active tab,
 * and from there to its content if that content implements IUpdateListener.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using GalaSoft.MvvmLight;

using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.DocumentProperties.CacheHub;
using CyriRen.Atlas6.Controls.MVM.DocumentProperties.Navigation;
using CyriRen.Atlas6.Controls.MVM.DocumentProperties.Parameters;
using CyriRen.Atlas6.Controls.MVM.Panes;

namespace CyriRen.Atlas6.Controls.MVM.DocumentProperties.PropertiesContainer
{
    public class DocumentSettingsPaneViewModel : ViewModelBase, IUpdateListener
    {
        /// <summary>
        /// The three child view models must be non-null, because their commands are read here. The
        /// atlas argument may be null, as Sample passes it; in that case the New Cache command is
        /// left out.
        /// </summary>
        public DocumentSettingsPaneViewModel(
            IAtlasController atlas,
            CacheListViewModel cacheList,
            ParametersPaneViewModel parameters,
            DocumentNavigationViewModel navigation)
        {
            Atlas = atlas;
            Navigation = navigation;
            Parameters = parameters;
            CacheList = cacheList;

            var newCache = new CommandViewModel(CacheList.NewCacheCommand)
            {
                Label = "New Cache",
                ToolTip = "Creates a new cache"
            };
            var forceRefresh = new CommandViewModel(CacheList.ForceRefreshCommand)
            {
                Label = AtlasLabel.Instance.RefreshAll,
                ToolTip = "Force refresh caches and queries based on caches"

            };
            // New Cache is offered only when a controller exists and its state allows creating
            // caches. For example, with a null atlas the cache tab shows just Refresh All.
            var cacheTabCommands = Atlas != null && Atlas.State.CanCreateCache
                ? new List<CommandViewModel> { newCache, forceRefresh }
                : new List<CommandViewModel> { forceRefresh };

            // Tabs are added in display order, so the Items.First() call at the end of the
            // constructor selects this cache tab.
            Items.Add(CacheListTab = new PropertiesTabItemViewModel()
            {
                Title = AtlasLabel.Instance.Cache,
                Content = CacheList,
                Commands = cacheTabCommands
            });
            // This nested Commands initializer adds to the list created by
            // PropertiesTabItemViewModel's constructor instead of replacing it, unlike the cache
            // tab, which assigns a ready-made list.
            Items.Add(ParametersTab = new PropertiesTabItemViewModel()
            { 
                Title = AtlasLabel.Instance.Parameters,
                Content = Parameters,
                Commands =
                {
                    new CommandViewModel(Parameters.AddMissingReferenceCommand)
                    {
                        Label = "Add missing references",
                        ToolTip = "Adds all missing references as parameters"
                    },
                    new CommandViewModel(Parameters.ForceRefreshCommand)
                    {
                        Label = AtlasLabel.Instance.RefreshAll,
                        ToolTip = "Force refresh queries that reference parameters"
                    }
                }
            });
            Items.Add(NavigationTab = new PropertiesTabItemViewModel()
            {
                Title = AtlasLabel.Instance.Usages,
                Content = Navigation,
                Commands =
                {
                    new CommandViewModel(Navigation.RefreshCommand)
                    {
                        Label = AtlasLabel.Instance.Refresh,
                        ToolTip = "Refreshes the navigation pane"
                    }

                }
            });

            // Assigning through the property rather than the field fires the Help and
            // IsCacheTabActive notifications and gives the first tab's content its initial Update.
            ActiveItem = Items.First();
        }
        public PropertiesTabItemViewModel ActiveItem
        {
            get { return _activeItem; }
            set
            {
                // Set returns true only when the value actually changed, so the dependent
                // properties are re-announced only then. Update runs on every assignment, so
                // reselecting the same tab still refreshes it.
                if (Set(() => ActiveItem, ref _activeItem, value))
                {
                    RaisePropertyChanged(() => Help);
                    RaisePropertyChanged(() => IsCacheTabActive);
                }
                Update();
            }
        }
        /// <summary>
        /// The tab references are kept so callers can select a specific tab directly, as Sample
        /// does with NavigationTab.
        /// </summary>
        public PropertiesTabItemViewModel CacheListTab { get; set; }
        public ObservableCollection<PropertiesTabItemViewModel> Items { get { return _items; } }
        public PropertiesTabItemViewModel NavigationTab { get; set; }

        public PropertiesTabItemViewModel ParametersTab { get; set; }

        private IAtlasController Atlas { get; set; }
        private CacheListViewModel CacheList { get; set; }

        private DocumentNavigationViewModel Navigation { get; set; }
        private ParametersPaneViewModel Parameters { get; set; }
        private PropertiesTabItemViewModel _activeItem;
        private readonly ObservableCollection<PropertiesTabItemViewModel> _items = new ObservableCollection<PropertiesTabItemViewModel>();

        /// <summary>
        /// Only the active tab is refreshed; the other tabs get their Update when they are
        /// selected.
        /// </summary>
        public void Update()
        {
            if (ActiveItem != null)
            {
                ActiveItem.Update();
            }
        }
        /// <summary>
        /// Design-time instance built from each child's Sample with no controller, so the cache tab
        /// gets only Refresh All, and the usages tab is selected afterwards. Any failure is
        /// rethrown with the inner exception's text in the message.
        /// </summary>
        public static DocumentSettingsPaneViewModel Sample
        {
            get
            {
                try
                {
                    var cacheList = CacheListViewModel.Sample;
                    var parameters = ParametersPaneViewModel.Sample;
                    var navigation = DocumentNavigationViewModel.Sample;

                    var vm = new DocumentSettingsPaneViewModel(atlas: null, cacheList: cacheList, parameters: parameters, navigation: navigation);
                    vm.ActiveItem = vm.NavigationTab;
                    return vm;
                }
                catch (Exception exc)
                {
                    throw new Exception("Sample Exception: " + exc);
                }
            }
        }

        public bool IsCacheTabActive
        {
            // Reads ActiveItem without a null check, so it depends on a tab being selected, which
            // the constructor does.
            get { return ActiveItem.Content is CacheListViewModel; }
        }


        public HelpViewModel Help
        {
            get
            {
                // Uses the content's help when the content implements IHelpSource and returns
                // non-null help. Otherwise it falls back to HelpViewModel.Empty instead of giving
                // bindings null.
                return ((ActiveItem.Content as IHelpSource) != null ? (ActiveItem.Content as IHelpSource).Help : null)
                    ?? HelpViewModel.Empty;
            }
        }
    }

    /// <summary>
    /// One tab of the pane: its title, the view model shown as its content and the commands for its
    /// toolbar.
    /// </summary>
    public class PropertiesTabItemViewModel : ViewModelBase, IUpdateListener
    {
        public PropertiesTabItemViewModel()
        {
            // The list is created up front so object initializers can fill it with the nested
            // collection syntax.
            Commands = new List<CommandViewModel>();
        }
        public List<CommandViewModel> Commands { get; set; }

        public ViewModelBase Content
        {
            get { return _content; }
            set
            {
                Set(() => Content, ref _content, value);
            }
        }

        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }

        public void Update()
        {
            // Content that does not implement IUpdateListener is skipped without error.
            var listener = Content as IUpdateListener;
            if (listener != null)
                listener.Update();
        }

        private ViewModelBase _content;
        private string _title;
    }
}
