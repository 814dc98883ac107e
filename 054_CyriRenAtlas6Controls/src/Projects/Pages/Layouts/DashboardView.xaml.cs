/*
 * Keeps a RadDocking control in step with a bound collection of DashboardPaneViewModel items and
 * with a serialized layout string. Setting PanesSource subscribes to its change notifications and
 * compares the old and new contents, so only panes that differ are created or removed. Each
 * collection change, like each user rearrangement, saves the docking arrangement back into Layout,
 * and setting Layout from outside loads it into the docking control; the shared _isUpdatingLayout
 * flag stops each direction from re-triggering the other. Activating a pane can push its view
 * model into DashboardViewModel.SelectedItem, and closing a pane removes its view model from that
 * view model's Panes collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Containers;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Layouts;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;

namespace CyriRen.Atlas6.Controls.Projects.Pages.Layouts
{
    /// <summary>
    /// Interaction logic for DashBoardView.xaml
    /// </summary>
    public partial class DashboardView
    {
        public static readonly DependencyProperty IsAllowRemovePaneProperty = DependencyProperty.Register(
          "IsAllowRemovePane", typeof(bool), typeof(DashboardView), new PropertyMetadata(true));

        /// <summary>
        /// Registered without a default, so it reads false until OnLayoutupdated first counts the
        /// panes.
        /// </summary>
        public static readonly DependencyProperty MoreThanOnePaneProperty = DependencyProperty.Register(
          "MoreThanOnePane", typeof(bool), typeof(DashboardView), new PropertyMetadata());

        /// <summary>
        /// Run with a null parameter when a drop carrying "AtlasSnippet" data reaches this view.
        /// </summary>
        public static readonly DependencyProperty DropCommandProperty =
            DependencyProperty.Register("DropCommand", typeof (ICommand), typeof (DashboardView),
                                        new PropertyMetadata());

        /// <summary>
        /// False by default, so activating a pane leaves the view model's selection alone unless
        /// this is turned on.
        /// </summary>
        public static readonly DependencyProperty IsRaiseSelectionEventsProperty =
          DependencyProperty.Register("IsRaiseSelectionEvents", typeof(bool), typeof(DashboardView),
                                      new PropertyMetadata(false));

        /// <summary>
        /// The callback moves the collection subscription from the old value to the new one and
        /// then rebuilds only the panes that differ.
        /// </summary>
        public static readonly DependencyProperty PanesSourceProperty =
          DependencyProperty.Register("PanesSource", typeof(IEnumerable), typeof(DashboardView),
                                      new PropertyMetadata((sender, e) =>
                                                           ((DashboardView)sender).OnPanesSourcePropertyChanged(sender, e)));

        /// <summary>
        /// Holds the text produced by RadDocking.SaveLayout; assigning it loads that arrangement,
        /// and the view also writes to it after layout and pane changes.
        /// </summary>
        public static readonly DependencyProperty LayoutProperty =
          DependencyProperty.Register("Layout", typeof(string), typeof(DashboardView),
                                      new PropertyMetadata((sender, e) =>
                                                           ((DashboardView)sender).OnLayoutPropertyChanged(sender, e)));
        /// <summary>
        /// Set while saving or loading a layout: writing Layout in UpdateLayoutProperty fires
        /// OnLayoutPropertyChanged, and this flag makes that call return instead of loading the
        /// text that was just saved.
        /// </summary>
        private bool _isUpdatingLayout;
        /// <summary>
        /// Set during RebuildPanes so that the ActivePane assignments in AddPanes do not change the
        /// view model's SelectedItem.
        /// </summary>
        private bool _isRebuildingPanes;

        public DashboardView()
        {
            InitializeComponent();
            // LayoutUpdated is raised after every layout pass, so the pane count behind
            // MoreThanOnePane is refreshed often.
            _radDocking.LayoutUpdated += OnLayoutupdated;

            _radDocking.Close += RadDockingOnClose;
            _radDocking.ActivePaneChanged += RadDockingOnActivePaneChanged;

            _radDocking.LayoutChangeEnded += RadDockingOnLayoutChangeEnded;

            // Loaded and Unloaded attach and detach the collection subscription, so an unloaded
            // view does not keep reacting to pane changes.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            DataContextChanged += DashboardViewOnDataContextChanged;

            // PreviewDrop tunnels, so this view sees a drop before its child elements do, and
            // marking it handled keeps them from acting on it.
            PreviewDrop += OnDashboardDrop;
        }

        private void OnLayoutupdated(object sender, EventArgs e)
        {
            // IEnumerable has no Count, so items are counted one by one; for example, two items
            // make MoreThanOnePane true. A null PanesSource leaves the previous value unchanged.
            var paneCountLocal = 0;
            if (PanesSource != null)
            {
                foreach (var item in PanesSource)
                {
                    paneCountLocal++;
                }

                MoreThanOnePane = paneCountLocal > 1;
            }
        }

        private void OnDashboardDrop(object sender, DragEventArgs e)
        {
            // Drops in any other data format are left unhandled and continue to other handlers.
            if (e.Data.GetDataPresent("AtlasSnippet"))
            {
                if (DropCommand != null)
                {
                    DropCommand.Execute(null);
                }
                else
                {
                    // With no command bound, the drop is refused by setting no effect, but it is
                    // still marked handled.
                    e.Effects = DragDropEffects.None;
                }
                e.Handled = true;
            }
        }

        public ICommand DropCommand
        {
            get { return (ICommand)GetValue(DropCommandProperty); }
            set { SetValue(DropCommandProperty, value); }
        }

        /// <summary>
        /// Attaches to the pane collection again when the view is loaded again.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var paneList = PanesSource as INotifyCollectionChanged;
            if (paneList != null)
            {
                // Removing the handler before adding it means repeated Loaded events leave exactly
                // one subscription.
                paneList.CollectionChanged -= OnPanesSourceCollectionChanged;
                paneList.CollectionChanged += OnPanesSourceCollectionChanged;
            }
        }

        /// <summary>
        /// Detaches from the pane collection so the collection no longer holds this view. OnLoaded
        /// subscribes again if the view is loaded again.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var paneList = PanesSource as INotifyCollectionChanged;
            if (paneList != null)
            {
                paneList.CollectionChanged -= OnPanesSourceCollectionChanged;
            }
        }

        private void DashboardViewOnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void RadDockingOnLayoutChangeEnded(object sender, EventArgs eventArgs)
        {
            // Fires once the user finishes dragging or docking panes, so Layout follows manual
            // rearrangements.
            UpdateLayoutProperty();
        }

        private void UpdateLayoutProperty()
        {
            if (!_isUpdatingLayout)
            {
                _isUpdatingLayout = true;
                using (var memoryStream = new MemoryStream())
                {
                    // SaveLayout leaves the stream position at the end, so the Seek is needed;
                    // without it ReadToEnd would return an empty string. StreamReader reads UTF-8
                    // by default, which matches the encoding LoadLayoutIntoRadDocking uses.
                    _radDocking.SaveLayout(memoryStream);
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    var streamReader = new StreamReader(memoryStream);
                    Layout = streamReader.ReadToEnd();
                }
                _isUpdatingLayout = false;
            }
        }

        private void RadDockingOnActivePaneChanged(object sender, ActivePangeChangedEventArgs activePangeChangedEventArgs)
        {
            // Requires all of these: no rebuild in progress, selection events enabled, a
            // DashboardViewModel DataContext and a new pane. A pane whose DataContext is not a
            // DashboardPaneViewModel sets SelectedItem to null.
            if (!_isRebuildingPanes && (IsRaiseSelectionEvents && DataContext is DashboardViewModel) &&
                (activePangeChangedEventArgs.NewPane != null))
            {
                ((DashboardViewModel)DataContext).SelectedItem = ((activePangeChangedEventArgs.NewPane as FrameworkElement)
                                                                   .DataContext as DashboardPaneViewModel);
            }
        }

        private void RadDockingOnClose(object sender, StateChangeEventArgs stateChangeEventArgs)
        {
            // Only the first pane in the closed set is looked at; its view model is removed from
            // the DashboardViewModel's Panes collection.
            var radPane = stateChangeEventArgs.Panes.FirstOrDefault();
            if (radPane != null)
            {
                ((DashboardViewModel)DataContext).Panes.Remove((radPane as FrameworkElement).DataContext as DashboardPaneViewModel);
            }
        }

        public bool IsRaiseSelectionEvents
        {
            get { return (bool)GetValue(IsRaiseSelectionEventsProperty); }
            set { SetValue(IsRaiseSelectionEventsProperty, value); }
        }

        public IEnumerable PanesSource
        {
            get { return (IEnumerable)GetValue(PanesSourceProperty); }
            set { SetValue(PanesSourceProperty, value); }
        }

        public string Layout
        {
            get { return (string)GetValue(LayoutProperty); }
            set { SetValue(LayoutProperty, value); }
        }

        private void OnLayoutPropertyChanged(DependencyObject sender,
          DependencyPropertyChangedEventArgs eventArgs)
        {
            // Null or empty text is ignored, so clearing Layout keeps the current arrangement.
            LoadLayoutIntoRadDocking(eventArgs.NewValue as string);
        }

        private void LoadLayoutIntoRadDocking(string layout)
        {
            if (!string.IsNullOrEmpty(layout) && !_isUpdatingLayout)
            {
                _isUpdatingLayout = true;
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(layout)))
                {
                    // The serialization tags that CreatePane sets from PaneId tie the panes in the
                    // saved text to the live panes.
                    _radDocking.LoadLayout(stream);
                }
                _isUpdatingLayout = false;
            }
        }

        private void OnPanesSourcePropertyChanged(DependencyObject sender,
          DependencyPropertyChangedEventArgs eventArgs)
        {
            // The old collection is detached first, so a replaced collection no longer drives this
            // view.
            var oldinpc = eventArgs.OldValue as INotifyCollectionChanged;
            if (oldinpc != null)
            {
                oldinpc.CollectionChanged -= OnPanesSourceCollectionChanged;
            }

            var newinpc = eventArgs.NewValue as INotifyCollectionChanged;
            if (newinpc != null)
            {
                newinpc.CollectionChanged += OnPanesSourceCollectionChanged;
            }

            RebuildPanes(eventArgs.OldValue as IEnumerable, eventArgs.NewValue as IEnumerable);
        }

        private void RebuildPanes(IEnumerable oldEnumerable, IEnumerable newEnumerable)
        {
            // Only DashboardPaneViewModel items are considered; a null source counts as empty.
            var oldPanes = oldEnumerable == null
              ? Enumerable.Empty<DashboardPaneViewModel>()
              : oldEnumerable.OfType<DashboardPaneViewModel>();

            var newPanes = newEnumerable == null
              ? Enumerable.Empty<DashboardPaneViewModel>()
              : newEnumerable.OfType<DashboardPaneViewModel>();

            // Set difference in both directions: for example, old {A, B} and new {B, C} remove A
            // and add C, and B's pane is left untouched. Duplicate entries collapse, so a view
            // model listed twice gets one pane.
            var panesToRemove = new HashSet<DashboardPaneViewModel>(oldPanes);
            panesToRemove.ExceptWith(newPanes);

            var panesToAdd = new HashSet<DashboardPaneViewModel>(newPanes);
            panesToAdd.ExceptWith(oldPanes);

            _isRebuildingPanes = true;
            RemovePanes(panesToRemove);
            AddPanes(panesToAdd);
            _isRebuildingPanes = false;
        }

        private void RemovePanes(IEnumerable<DashboardPaneViewModel> panesToRemove)
        {
            foreach (var paneViewModel in panesToRemove)
            {
                // Matched by reference on DataContext; a view model with no pane gives null, which
                // RemovePane ignores.
                RemovePane(_radDocking.Panes.FirstOrDefault(pane => pane.DataContext == paneViewModel));
            }
        }

        private void RemovePane(RadPane pane)
        {
            if (pane != null)
            {
                // Header, content and DataContext are cleared before detaching so the removed pane
                // no longer refers to the view model; clearing Header also replaces the Title
                // binding.
                pane.Header = null;
                pane.Content = null;
                pane.DataContext = null;
                pane.RemoveFromParent();
            }
        }

        /// <summary>
        /// Add, Remove, Replace, Move and Reset are handled. After each handled change the
        /// arrangement is saved back to Layout.
        /// </summary>
        private void OnPanesSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Move makes no change, because pane placement comes from the docking layout and not
            // from list order. Reset compares the panes the docking control actually holds with
            // the collection's current contents, since a Reset notification carries no item lists.
            // Any other action throws.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        AddPanes(e.NewItems.Cast<DashboardPaneViewModel>());

                        break;
                    }

                case NotifyCollectionChangedAction.Remove:
                    {
                        RemovePanes(e.OldItems.Cast<DashboardPaneViewModel>());

                        break;
                    }

                case NotifyCollectionChangedAction.Replace:
                    {
                        RemovePanes(e.OldItems.Cast<DashboardPaneViewModel>());
                        AddPanes(e.NewItems.Cast<DashboardPaneViewModel>());

                        break;
                    }

                case NotifyCollectionChangedAction.Move:
                    {
                        break;
                    }

                case NotifyCollectionChangedAction.Reset:
                    {
                        var currentPanes = _radDocking.Panes.Select(pane => pane.DataContext)
                                                            .OfType<DashboardPaneViewModel>().ToList();
                        RebuildPanes(currentPanes, sender as IEnumerable);

                        break;
                    }

                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Runs after every handled action, including Move, so Layout always reflects the
            // latest pane set.
            UpdateLayoutProperty();
        }

        private void AddPanes(IEnumerable<DashboardPaneViewModel> paneViewModelList)
        {
            // Each view model gets its own split container and pane group, initially docked left,
            // and becomes the active pane, so the last one added ends up active.
            foreach (var paneViewModel in paneViewModelList)
            {
                var radPane = CreatePane(paneViewModel);
                var splitContainer = _radDocking.GeneratedItemsFactory.CreateSplitContainer();
                var paneGroup = _radDocking.GeneratedItemsFactory.CreatePaneGroup();
                splitContainer.Items.Add(paneGroup);
                paneGroup.Items.Add(radPane);
                splitContainer.InitialPosition = DockState.DockedLeft;
                _radDocking.Items.Add(splitContainer);
                _radDocking.ActivePane = radPane;
            }
        }

        private RadPane CreatePane(DashboardPaneViewModel dashboardPaneViewModel)
        {
            // Users can close panes but cannot pin or float them; the view model itself is the
            // content, so templates decide how it is shown.
            var radPane = new RadPane
            {
                CanUserClose = true,
                CanUserPin = false,
                CanFloat = false,
                DataContext = dashboardPaneViewModel,
                Content = dashboardPaneViewModel,
            };

            // The header follows the view model's Title through a binding instead of being copied
            // once.
            var binding = new Binding("Title") { Source = radPane.DataContext };
            radPane.SetBinding(HeaderedContentControl.HeaderProperty, binding);

            // The tag from PaneId is what lets a saved Layout string restore this pane's position.
            RadDocking.SetSerializationTag(radPane, dashboardPaneViewModel.PaneId);

            return radPane;
        }

        public bool IsAllowRemovePane
        {
            get { return (bool)GetValue(IsAllowRemovePaneProperty); }
            set { SetValue(IsAllowRemovePaneProperty, value); }
        }

        public bool MoreThanOnePane
        {
            get { return (bool)GetValue(MoreThanOnePaneProperty); }
            set { SetValue(MoreThanOnePaneProperty, value); }
        }

    }
}
