// Stand-in for Telerik UI for WPF docking (Telerik.Windows.Controls.Docking): the docking host, an
// ItemsControl of split containers holding pane groups (tab controls) of panes. The layout it saves
// and loads is the order of its split containers, each named by its pane's serialization tag. A
// pane that may close reports the Close command to the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Telerik.Windows.Controls.Docking;

namespace Telerik.Windows.Controls
{
    public class RadDocking : ItemsControl
    {
        public static readonly DependencyProperty SerializationTagProperty =
            DependencyProperty.RegisterAttached("SerializationTag", typeof(string), typeof(RadDocking), new PropertyMetadata());

        private RadPane _activePane;

        public RadDocking()
        {
            GeneratedItemsFactory = new DefaultGeneratedItemsFactory();
        }

        public event EventHandler<StateChangeEventArgs> Close;

        public event EventHandler<ActivePangeChangedEventArgs> ActivePaneChanged;

        public event EventHandler LayoutChangeEnded;

        public DefaultGeneratedItemsFactory GeneratedItemsFactory { get; set; }

        public IEnumerable<RadPane> Panes
        {
            get { return Items.OfType<ItemsControl>().SelectMany(PanesOf).ToList(); }
        }

        public RadPane ActivePane
        {
            get { return _activePane; }
            set
            {
                var old = _activePane;
                _activePane = value;
                var handler = ActivePaneChanged;
                if (handler != null && old != value)
                    handler(this, new ActivePangeChangedEventArgs(value));
            }
        }

        public static void SetSerializationTag(DependencyObject element, string value)
        {
            element.SetValue(SerializationTagProperty, value);
        }

        public static string GetSerializationTag(DependencyObject element)
        {
            return (string)element.GetValue(SerializationTagProperty);
        }

        public void SaveLayout(Stream stream)
        {
            var layout = new XElement("RadDocking",
                Items.OfType<ItemsControl>().Select(container => new XElement("RadSplitContainer",
                    PanesOf(container).Select(pane => new XElement("RadPane", new XAttribute("SerializationTag", GetSerializationTag(pane) ?? ""))))));
            layout.Save(stream);
        }

        /// <summary>
        /// This stub only puts the existing split containers back in order. Each one is ranked by
        /// the last saved position of any of its panes' tags, and containers with unknown tags keep
        /// their order at the end. Telerik's docking instead rebuilds panes, groups and sizes from
        /// the layout.
        /// </summary>
        public void LoadLayout(Stream stream)
        {
            var tags = XElement.Load(stream).Descendants("RadPane")
                .Select(p => (string)p.Attribute("SerializationTag")).ToList();
            var ordered = Items.OfType<ItemsControl>()
                .OrderBy(container =>
                {
                    var index = PanesOf(container).Select(p => tags.IndexOf(GetSerializationTag(p))).DefaultIfEmpty(-1).Max();
                    return index < 0 ? int.MaxValue : index;
                })
                .ToList();
            Items.Clear();
            foreach (var container in ordered)
                Items.Add(container);
        }

        /// <summary>
        /// Closing raises Close and LayoutChangeEnded but leaves the pane where it is, whereas
        /// Telerik's docking also hides the closed pane.
        /// </summary>
        internal void OnPaneClosed(RadPane pane)
        {
            var handler = Close;
            if (handler != null)
                handler(this, new StateChangeEventArgs(new[] { pane }));
            var changed = LayoutChangeEnded;
            if (changed != null)
                changed(this, EventArgs.Empty);
        }

        private static IEnumerable<RadPane> PanesOf(ItemsControl container)
        {
            return container.Items.OfType<RadPane>()
                .Concat(container.Items.OfType<ItemsControl>().SelectMany(PanesOf));
        }
    }

    public class RadSplitContainer : ItemsControl
    {
        public DockState InitialPosition { get; set; }
    }

    public class RadPaneGroup : TabControl
    {
    }

    public class RadPane : TabItem
    {
        public RadPane()
        {
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, (s, e) =>
            {
                var docking = this.ParentOfType<RadDocking>();
                if (CanUserClose && docking != null)
                    docking.OnPaneClosed(this);
            }));
        }

        public bool CanUserClose { get; set; }

        public bool CanUserPin { get; set; }

        public bool CanFloat { get; set; }

        public void RemoveFromParent()
        {
            var parent = ItemsControl.ItemsControlFromItemContainer(this) ?? Parent as ItemsControl;
            if (parent != null)
                parent.Items.Remove(this);
        }
    }

    public class DefaultGeneratedItemsFactory
    {
        public virtual RadSplitContainer CreateSplitContainer()
        {
            return new RadSplitContainer();
        }

        public virtual RadPaneGroup CreatePaneGroup()
        {
            return new RadPaneGroup();
        }
    }
}

namespace Telerik.Windows.Controls.Docking
{
    /// <summary>
    /// This stub has only DockedLeft; Telerik's DockState also has right, top, bottom and floating
    /// states.
    /// </summary>
    public enum DockState
    {
        DockedLeft
    }

    public class StateChangeEventArgs : RoutedEventArgs
    {
        public StateChangeEventArgs(IEnumerable<RadPane> panes)
        {
            Panes = panes;
        }

        public IEnumerable<RadPane> Panes { get; private set; }
    }

    public class ActivePangeChangedEventArgs : EventArgs
    {
        public ActivePangeChangedEventArgs(RadPane newPane)
        {
            NewPane = newPane;
        }

        public RadPane NewPane { get; private set; }
    }
}
