// Stand-in for Infragistics WPF 12.2 (InfragisticsWPF4.Ribbon.v12.2): a window with a ribbon over
// its content. The ribbon is a plain WPF TabControl of tabs holding captioned groups of tools;
// the application menu is a plain menu; tools are plain buttons and menu items.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Infragistics.Windows.Ribbon.Events;

namespace Infragistics.Windows.Ribbon
{
    /// <summary>
    /// A window whose content is a RibbonWindowContentHost.
    /// </summary>
    public class XamRibbonWindow : Window
    {
    }

    /// <summary>
    /// Shows the ribbon above the window's content.
    /// </summary>
    public class RibbonWindowContentHost : ContentControl
    {
        private readonly DockPanel _panel = new DockPanel();
        private readonly ContentPresenter _body = new ContentPresenter();
        private XamRibbon _ribbon;

        public RibbonWindowContentHost()
        {
            _panel.Children.Add(_body);
            base.Content = _panel;
        }

        public XamRibbon Ribbon
        {
            get { return _ribbon; }
            set
            {
                if (_ribbon != null) _panel.Children.Remove(_ribbon);
                _ribbon = value;
                if (_ribbon != null)
                {
                    DockPanel.SetDock(_ribbon, Dock.Top);
                    _panel.Children.Insert(0, _ribbon);
                }
            }
        }

        public new object Content
        {
            get { return _body.Content; }
            set { _body.Content = value; }
        }
    }

    /// <summary>
    /// The ribbon: its tabs and the application menu shown as the first tab.
    /// </summary>
    public class XamRibbon : TabControl
    {
        private readonly ObservableCollection<RibbonTabItem> _tabs = new ObservableCollection<RibbonTabItem>();
        private readonly TabItem _applicationMenuTab = new TabItem { Header = "File" };

        public XamRibbon()
        {
            _tabs.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                    foreach (RibbonTabItem tab in e.NewItems) Items.Add(tab);
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                    foreach (RibbonTabItem tab in e.OldItems) Items.Remove(tab);
            };
        }

        public ObservableCollection<RibbonTabItem> Tabs { get { return _tabs; } }

        /// <summary>
        /// The name of the look of the ribbon.
        /// </summary>
        public string Theme { get; set; }

        public ApplicationMenu ApplicationMenu
        {
            get { return (ApplicationMenu)_applicationMenuTab.Content; }
            set
            {
                _applicationMenuTab.Content = value;
                if (!Items.Contains(_applicationMenuTab)) Items.Insert(0, _applicationMenuTab);
            }
        }
    }

    /// <summary>
    /// The ribbon's application (file) menu: a list of tools.
    /// </summary>
    public class ApplicationMenu : StackPanel
    {
    }

    /// <summary>
    /// A ribbon tab holding groups.
    /// </summary>
    [ContentProperty("Groups")]
    public class RibbonTabItem : TabItem
    {
        private readonly StackPanel _panel = new StackPanel { Orientation = Orientation.Horizontal };
        private readonly ObservableCollection<RibbonGroup> _groups = new ObservableCollection<RibbonGroup>();

        public RibbonTabItem()
        {
            Content = _panel;
            _groups.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                    foreach (RibbonGroup group in e.NewItems) _panel.Children.Add(group);
            };
        }

        public ObservableCollection<RibbonGroup> Groups { get { return _groups; } }
    }

    /// <summary>
    /// A captioned group of tools.
    /// </summary>
    public class RibbonGroup : HeaderedItemsControl
    {
        public string Caption
        {
            get { return Header as string; }
            set { Header = value; }
        }
    }

    /// <summary>
    /// A ribbon button.
    /// </summary>
    public class ButtonTool : Button
    {
        public string Caption
        {
            get { return Content as string; }
            set { Content = value; }
        }
    }

    /// <summary>
    /// A ribbon drop-down of tools; Opening is raised before its items show.
    /// </summary>
    public class MenuTool : MenuItem
    {
        public event System.EventHandler<ToolOpeningEventArgs> Opening;

        public string Caption
        {
            get { return Header as string; }
            set { Header = value; }
        }

        protected override void OnSubmenuOpened(RoutedEventArgs e)
        {
            if (Opening != null) Opening(this, new ToolOpeningEventArgs());
            base.OnSubmenuOpened(e);
        }
    }

    /// <summary>
    /// A line between the tools of a menu.
    /// </summary>
    public class SeparatorTool : Separator
    {
    }
}

namespace Infragistics.Windows.Ribbon.Events
{
    public class ToolOpeningEventArgs : RoutedEventArgs
    {
    }
}
