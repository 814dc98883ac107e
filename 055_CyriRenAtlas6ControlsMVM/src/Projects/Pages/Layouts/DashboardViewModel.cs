/*
 * Keeps a dashboard page's panes in an observable list and converts between the stored Dashboard
 * model and pane view models. Load appends a pane view model for each stored pane, sets the layout
 * string and selects the first pane. BuildDashboard goes the other way, turning each pane back
 * into a DashboardPane. A collection-changed handler, attached in the constructor, ties parent
 * linking and query cleanup to adds and removes, so every path that adds a pane (Load, the add and
 * drop commands, CreateContainer) goes through Panes.Add.
 */
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Containers;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Layouts
{
    public class DashboardViewModel : LayoutViewModelBase
    {
        private string _layout;
        private RelayCommand _addPaneCommand;
        private readonly ObservableCollection<DashboardPaneViewModel> _panes = new ObservableCollection<DashboardPaneViewModel>();

        public DashboardViewModel(PageViewModel page)
        {
            this.LinkLogicalParent(page);
            // The handler is attached here, before any Load, so panes added by Load are already
            // linked to this view model as their logical parent.
            Panes.CollectionChanged += PanesOnCollectionChanged;
        }

        public override void Load(LayoutBase layout)
        {
            var dashboard = layout as Dashboard;
            if (dashboard != null)
            {
                if (dashboard.DashboardPanes != null)
                {
                    // Loaded panes are appended after any panes already in the list, because
                    // nothing clears the list first.
                    foreach (var pane in dashboard.DashboardPanes)
                    {
                        var content = ContentModelToViewModel(pane.Content);
                        Panes.Add(new DashboardPaneViewModel
                        {
                            PaneId = pane.PaneId,
                            DisplayedContent = content,
                            Title = pane.Title
                        });
                    }
                }
                SetLayout(dashboard.DashboardLayout);
            }
            // This runs even when layout isn't a Dashboard, and with no panes SelectedItem becomes
            // null.
            SelectedItem = Panes.FirstOrDefault();
        }

        private void PanesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs eventArgs)
        {
            switch (eventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    var panes = eventArgs.NewItems.OfType<DashboardPaneViewModel>();
                    foreach (var pane in panes)
                    {
                        pane.LinkLogicalParent(this);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // ToArray takes a snapshot, so the same removed panes are unlinked from this
                    // parent and then passed to CleanupQueries.
                    var removedPanes = eventArgs.OldItems.OfType<DashboardPaneViewModel>().ToArray();
                    foreach (var pane in removedPanes)
                    {
                        pane.UnlinkLogicalParent();
                    }
                    CleanupQueries(removedPanes);
                    break;
                // These actions do no linking or cleanup, and any other action value throws.
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                case NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public ObservableCollection<DashboardPaneViewModel> Panes
        {
            get { return _panes; }
        }

        public string Layout
        {
            get { return _layout; }
            set
            {
                // Null and empty are treated as the same value, so assigning null over "" or the
                // reverse is ignored, and a null that does get through is stored as an empty
                // string.
                if ((_layout ?? "").Equals(value ?? ""))
                {
                    return;
                }
                SetLayout(value ?? "");
            }
        }

        /// <summary>
        /// Unlike the Layout setter, this stores the value as given, null included, and Load calls
        /// it directly with the model's string.
        /// </summary>
        public void SetLayout(string value)
        {
            Set(() => Layout, ref _layout, value);
        }

        public RelayCommand AddPaneCommand
        {
            get
            {
                return _addPaneCommand ?? (_addPaneCommand = new RelayCommand(ExecuteAddPaneCommand, CanExecuteAddPaneCommand));
            }
        }

        public RelayCommand<DashboardPaneViewModel> RenamePaneCommand
        {
            get
            {
                // A new command is built on each get. It runs only when the parameter is a pane,
                // and it switches that pane into rename mode.
                return new RelayCommand<DashboardPaneViewModel>(cmd =>
                {
                    cmd.IsInRenameMode = true;
                }, pane => pane != null);
            }
        }

        public RelayCommand DropCommand
        {
            get { return new RelayCommand(() =>
        {
            // The new pane is handed to DropContainer first and joins Panes only when that returns
            // true; otherwise it is discarded.
            var newPane = CreateNewPane();
            if (DropContainer(newPane))
            {
                InsertPane(newPane);
            }
        }); }
        }

        private void ExecuteAddPaneCommand()
        {
            AddNewPane();
        }

        private DashboardPaneViewModel AddNewPane()
        {
            var newPane = CreateNewPane();
            InsertPane(newPane);
            return newPane;
        }

        private void InsertPane(DashboardPaneViewModel newPane)
        {
            Panes.Add(newPane);
        }

        private static DashboardPaneViewModel CreateNewPane()
        {
            // Each new pane gets a fresh GUID string as its id and no title or content.
            return new DashboardPaneViewModel
            {
                PaneId = Guid.NewGuid().ToString()
            };
        }

        private bool CanExecuteAddPaneCommand()
        {
            return true;
        }

        private IList<DashboardPane> GetPaneModelList()
        {
            // Panes are saved in list order with their id, their title and content converted by
            // ContentViewModelToModel.
            return Panes.Select(dashboardPaneViewModel => new DashboardPane
            {
                Content = ContentViewModelToModel(dashboardPaneViewModel),
                PaneId = dashboardPaneViewModel.PaneId,
                Title = dashboardPaneViewModel.Title
            }).ToList();
        }

        internal override void CleanupQueries()
        {
            CleanupQueries(Panes);
        }

        public override IEnumerable<IContentContainer> GetContents()
        {
            return Panes;
        }

        public override IContentContainer CreateContainer()
        {
            // This reuses the first pane that has no displayed content, and only if every pane has
            // content is a new pane appended and returned.
            var nullTitlePane = Panes.FirstOrDefault(pane => pane.DisplayedContent == null);
            if (nullTitlePane == null)
            {
                nullTitlePane = AddNewPane();

            }
            return nullTitlePane;
        }

        public override LayoutBase BuildModel()
        {
            return BuildDashboard();
        }

        public Dashboard BuildDashboard()
        {
            // DashboardLayout takes the current Layout string, which may be null or empty.
            var dashboard = new Dashboard
            {
                DashboardPanes = GetPaneModelList(),
                DashboardLayout = Layout
            };
            return dashboard;
        }
    }
}
