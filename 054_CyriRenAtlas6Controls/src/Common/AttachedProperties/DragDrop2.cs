/*
 * Provides channel-based drag-and-drop between list boxes on top of Telerik's DragDropManager. A
 * ListBoxItem with DragEnabled starts drags that put a DragInfo2 into a DataObject under a private
 * key; the DragInfo2 holds the item's DragChannel, its index, its container and its list. An
 * element with a DropChannel accepts drags whose channel is in its comma-separated list, or drags
 * on every channel when the list holds "*". On drop, the DropCommand found on the element or on
 * its ItemsControl runs with a DragMoveParameter2 holding both indexes, the channel and both
 * DataContexts, and the command performs the move.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;
using Telerik.Windows.Input.Touch;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;

namespace CyriRen.Atlas6.Controls.Common.AttachedProperties
{
    public class DragDrop2
    {
        public static readonly DependencyProperty DropCommandProperty =
            DependencyProperty.RegisterAttached("DropCommand", typeof(ICommand), typeof(DragDrop2), new PropertyMetadata(OnSetDropCommand));

        private static void OnSetDropCommand(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        public static ICommand GetDropCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(DropCommandProperty);
        }

        public static void SetDropCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(DropCommandProperty, value);
        }


        public static readonly DependencyProperty DragChannelProperty =
            DependencyProperty.RegisterAttached("DragChannel", typeof(string), typeof(DragDrop2), new PropertyMetadata(OnSetDragChannel));

        private static void OnSetDragChannel(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        public static string GetDragChannel(DependencyObject obj)
        {
            return (string)obj.GetValue(DragChannelProperty);
        }

        public static void SetDragChannel(DependencyObject obj, string value)
        {
            obj.SetValue(DragChannelProperty, value);
        }

        public static readonly DependencyProperty DropChannelProperty =
          DependencyProperty.RegisterAttached("DropChannel", typeof(string), typeof(DragDrop2), new PropertyMetadata(OnSetDropChannel));

        /// <summary>
        /// Each change to DropChannel re-registers the handlers, and removing them first keeps one
        /// subscription per element. The channel list itself is read again on every drag-over, so a
        /// new value takes effect at once.
        /// </summary>
        private static void OnSetDropChannel(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (UIElement)d;
            DragDropManager.RemoveDragOverHandler(item, OnDragOverItem);
            DragDropManager.RemoveDropHandler(item, OnDropOnItem);
            item.AllowDrop = true;
            DragDropManager.AddDragOverHandler(item, OnDragOverItem);
            DragDropManager.AddDropHandler(item, OnDropOnItem);
        }

        public static string GetDropChannel(DependencyObject obj)
        {
            return (string)obj.GetValue(DropChannelProperty);
        }

        public static void SetDropChannel(DependencyObject obj, string value)
        {
            obj.SetValue(DropChannelProperty, value);
        }

        public static readonly DependencyProperty DragEnabledProperty =
            DependencyProperty.RegisterAttached("DragEnabled", typeof(bool), typeof(DragDrop2), new PropertyMetadata(OnDragEnabled));

        public static bool GetDragEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(DragEnabledProperty);
        }

        public static void SetDragEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(DragEnabledProperty, value);
        }

        /// <summary>
        /// Only ListBoxItems are accepted. Drag is switched back on only when the new value is true,
        /// so setting false disables dragging.
        /// </summary>
        private static void OnDragEnabled(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ListBoxItem item = d as ListBoxItem;
            if (d != null && item == null)
            {
                throw new Exception($"DragEnabled can only be applied to ListBoxItems ({d.GetType()})");
            }

            var target = d.ParentOfType<ListBox>();

            // These two settings apply for both true and false: a drag starts from a plain touch,
            // and the enclosing ListBox is made hit-test visible to touch.
            DragDropManager.SetTouchDragTrigger(d, TouchDragTrigger.Touch);
            TouchManager.SetIsTouchHitTestVisible(target, true);

            // Resetting everything before re-adding means that setting true more than once still
            // leaves a single drag-start handler.
            DragDropManager.SetAllowDrag(item, false);
            DragDropManager.SetAllowCapturedDrag(item, false);
            item.AllowDrop = false;
            DragDropManager.RemoveDragInitializeHandler(item, OnDragInitialized);
            if (!(bool)e.NewValue)
            {
                return;
            }
            DragDropManager.SetAllowDrag(item, true);
            DragDropManager.SetAllowCapturedDrag(item, true);
            item.AllowDrop = true;
            DragDropManager.AddDragInitializeHandler(item, OnDragInitialized);
        }

        private static void OnDragInitialized(object sender, DragInitializeEventArgs e)
        {
            ListBoxItem item = (ListBoxItem)sender;
            var listbox = ItemsControl.ItemsControlFromItemContainer(item);
            var channel = GetDragChannel(item);
            var visual = Panes.Inspectors.ViewHelper.RenderVisual(item);
            e.DragVisual = visual;
            var data = new DataObject();
            // The source index is the item's position among the containers of its ItemsControl.
            // OnDropOnItem does not use this stored value; it computes the position again at drop
            // time.
            var sourceindex = listbox.ItemContainerGenerator.IndexFromContainer(item);
            DragInfo2 info = new DragInfo2(channel, sourceindex) { SourceItem = item, ListBox = listbox };
            data.SetData(DRAG_DATA_KEY, info);
            // All effects are offered here, but OnDropOnItem acts only when Move is among them.
            e.AllowedEffects = DragDropEffects.All;
            e.Data = data;
        }

        /// <summary>
        /// Key under which DragInfo2 travels in the DataObject; drag data without this key is
        /// ignored by the handlers here.
        /// </summary>
        private const string DRAG_DATA_KEY = "AtlasDrag";
        /// <summary>
        /// When this appears in a DropChannel value, drags from every channel are accepted.
        /// </summary>
        public const string ALL_CHANNELS = "*";
        /// <summary>
        /// If the channel matches and the element under the pointer is the dragged item itself,
        /// Effects becomes None, so an item can't be dropped on itself. If the channel matches
        /// otherwise, Effects is left as it is. If it doesn't match, Effects becomes None, and on a
        /// ListBox the event is also marked handled so it stops routing. Example: DropChannel
        /// "steps,params" accepts a drag on channel "steps" but refuses one on "files".
        /// </summary>
        private static void OnDragOverItem(object sender, DragEventArgs e)
        {
            var itemsctl = (UIElement)sender;
            var channels = GetDropChannels(itemsctl);
            bool allowAllChannels = channels.Contains(ALL_CHANNELS);
            var data = (DataObject)e.Data;
            if(!data.GetDataPresent(DRAG_DATA_KEY))
            {
                return;
            }
            var info = (DragInfo2)data.GetData(DRAG_DATA_KEY);
            if (allowAllChannels || channels.Contains(info.Channel))
            {
                if (info.SourceItem == itemsctl)
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            else
            {
                e.Effects = DragDropEffects.None;
                if (itemsctl is ListBox)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Splits on commas only: "a,b" gives a and b, and a value with no comma gives a one-entry
        /// list.
        /// </summary>
        private static List<string> GetDropChannels(DependencyObject obj)
        {
            var val = GetDropChannel(obj);
            return val.Split(',').ToList();
        }

        private static void OnDropOnItem(object sender, DragEventArgs e)
        {
            var item = (UIElement)sender;
            if (e.AllowedEffects.HasFlag(DragDropEffects.Move))
            {
                var data = (DataObject)e.Data;
                if (data.GetDataPresent(DRAG_DATA_KEY))
                {
                    DragInfo2 info = (DragInfo2)data.GetData(DRAG_DATA_KEY);
                    ItemsControl dropper;
                    // A drop on the ListBox itself uses that ListBox; a drop on an item uses the
                    // ItemsControl that generated the item's container.
                    if(item is ListBox lb)
                    {
                        dropper = lb;
                    }
                    else
                    {
                        dropper = ItemsControl.ItemsControlFromItemContainer(item);
                    }
                    // A command set on the element itself is used first; otherwise the one on its
                    // ItemsControl is used.
                    var dropCommand = GetDropCommand(item);
                    if (dropCommand == null && dropper != null)
                    {
                        dropCommand = GetDropCommand(dropper);
                    }
                    if (dropCommand != null)
                    {
                        // Both indexes are read from the current containers, so they reflect the
                        // list as it is when the drop happens.
                        var sourceIndex = info.ListBox.ItemContainerGenerator.IndexFromContainer(info.SourceItem);
                        // -1 stays when no ItemsControl was found, or when the drop landed on the
                        // ListBox itself, since IndexFromContainer returns -1 for an element that
                        // isn't one of the list's containers. Example: dropping the third item
                        // onto empty list space gives From = 2 and To = -1.
                        int target = -1;
                        if (dropper != null)
                        {
                            target = dropper.ItemContainerGenerator.IndexFromContainer(item);
                        }
                        var dropTarget = (item as FrameworkElement)?.DataContext;
                        var dragSource = info.SourceItem?.DataContext;
                        dropCommand.Execute(new MVM.Common.DragMoveParameter2() { From = sourceIndex, To = target, DragChannel = info.Channel, DragSourceDataContext=dragSource, DropTargetDataContext=dropTarget });
                    }
                    // The event is marked handled whenever AtlasDrag data was present, even if no
                    // command was found, so the drop does not route on to parent elements.
                    e.Handled = true;
                }
            }
        }
    }

    /// <summary>
    /// Payload carried through a DragDrop2 drag; OnDragInitialized sets SourceItem and ListBox
    /// after construction.
    /// </summary>
    public class DragInfo2 
    {
        public ItemsControl ListBox { get; set; }
        public FrameworkElement SourceItem { get; set; }
        public string Channel { get; set; }
        public int SourceIndex { get; set; }

        public DragInfo2(string channel, int sourceIndex)
        {
            Channel = channel;
            SourceIndex = sourceIndex;
        }
    }
}
