/*
 * Attached properties that make list box items reorderable pivot value columns and let the list
 * accept columns dragged in from a side list and a top list. Setting IsEnabled on an item wires
 * drag-start, drag-over and drop handlers on the item and drag-over and drop handlers on its
 * parent ListBox. IsDropListBox wires only the list drop handler. A drag started here carries a
 * DragInfo under the ValueColumn format. Each drop turns DragInfo into a DragMoveParameter with
 * From/To indexes and runs the ICommand attached to a ListBox, while drag-over handlers ask
 * CanExecute to choose Move or None.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;
using Telerik.Windows.Input.Touch;
using CyriRen.Atlas6.Controls.Panes.Inspectors;
using CyriRen.Atlas6.Controls.MVM.Common;

namespace CyriRen.Atlas6.Controls.Common
{
    /// <summary>
    /// All behaviour lives in static attached properties and static handlers, and no instance state
    /// is kept.
    /// </summary>
    public class PivotValueColumnsDragDrop : IDragDropBehaviour
    {
        /// <summary>
        /// Must be set on a ListBoxItem that already has a ListBox ancestor, because the callback
        /// casts the target and uses the parent list without a null check.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(PivotValueColumnsDragDrop), new PropertyMetadata(new PropertyChangedCallback(OnSet)));
        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }
        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }
        private static void OnSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ListBoxItem item = (ListBoxItem)d;
            ListBox list = item.ParentOfType<ListBox>();
            list.AllowDrop = true;

            // Enable TouchDragTrigger.
            DragDropManager.SetTouchDragTrigger(d, TouchDragTrigger.TapDown);
            // Touch hit testing is enabled on the whole list so touch drags can be picked up over
            // it.
            TouchManager.SetIsTouchHitTestVisible(list, true);

            // The item becomes both a drag source and a drop target, so value columns can be
            // dropped onto one another to reorder.
            DragDropManager.SetAllowDrag(item, true);
            DragDropManager.SetAllowCapturedDrag(item, true);
            item.AllowDrop = true;
            DragDropManager.AddDragInitializeHandler(item, OnDragInitialized);
            DragDropManager.AddDragOverHandler(item, OnDragOverItem);
            DragDropManager.AddDropHandler(item, OnDropItem);

            list.AllowDrop = true;
            // OnSet runs once per enabled item but attaches to the shared parent list, so handlers
            // are removed before being added. This keeps one registration per list. Without it, a
            // list of five items would run the move command five times per drop.
            DragDropManager.RemoveDragOverHandler(list, OnDragOverListBox);
            DragDropManager.RemoveDropHandler(list, OnListBoxDrop);
            DragDropManager.AddDragOverHandler(list, OnDragOverListBox);
            DragDropManager.AddDropHandler(list, OnListBoxDrop);
        }

        /// <summary>
        /// Drops onto a specific item; the dragged format picks which command runs and which list
        /// supplies the indexes.
        /// </summary>
        private static void OnDropItem(object sender, DragEventArgs e)
        {
            var item = (ListBoxItem)sender;

            // Drags started by OnDragInitialized allow All effects, which includes Move, so they
            // always pass this check.
            if (e.AllowedEffects.HasFlag(DragDropEffects.Move))
            {
                var data = (DataObject)e.Data;
                if (data.GetDataPresent(ColumnDragDataFormats.ValueColumn))
                {
                    DragInfo dragInfo = (DragInfo)data.GetData(ColumnDragDataFormats.ValueColumn);

                    // The reorder command is read from the list the drag started in, not from the
                    // list under the pointer.
                    var cmd = GetDragMoveCommand(dragInfo.ListBox);
                    if (cmd != null)
                    {
                        int sourceIndex = dragInfo.ListBox.ItemContainerGenerator.IndexFromContainer(dragInfo.SourceItem);
                        // Both indexes come from the source list's generator, so dropping onto an
                        // item of another list yields -1 and the guard below skips the move.
                        // Example: dragging the first item onto the third gives From = 0, To = 2.
                        int destIndex = dragInfo.ListBox.ItemContainerGenerator.IndexFromContainer(item);

                        // This branch leaves the event unhandled, so it can bubble to the list
                        // drop handler, which ignores the ValueColumn format.
                        if (sourceIndex >= 0 && destIndex >= 0)
                            cmd.Execute(new DragMoveParameter { From = sourceIndex, To = destIndex });
                    }
                }
                else if (data.GetDataPresent(ColumnDragDataFormats.SideColumn))
                {
                    var parentListbox = item.ParentOfType<ListBox>();
                    if (parentListbox != null)
                    {
                        DragInfo dragInfo = (DragInfo)data.GetData(ColumnDragDataFormats.SideColumn);
                        // Marking it handled keeps the list-level drop handler from treating the
                        // same drop again as an append at the end.
                        e.Handled = true;

                        var cmd = GetMoveFromSideCommand(parentListbox);
                        if (cmd != null)
                        {
                            // The source index comes from the list the column was dragged from,
                            // and the destination comes from the list being dropped on.
                            int sourceIndex = dragInfo.ListBox.ItemContainerGenerator.IndexFromContainer(dragInfo.SourceItem);
                            int destIndex = parentListbox.ItemContainerGenerator.IndexFromContainer(item);

                            if (sourceIndex >= 0 && destIndex >= 0)
                                cmd.Execute(new DragMoveParameter { From = sourceIndex, To = destIndex });
                        }
                    }
                }
                else if (data.GetDataPresent(ColumnDragDataFormats.TopColumn))
                {
                    var parentListbox = item.ParentOfType<ListBox>();
                    if (parentListbox != null)
                    {
                        DragInfo dragInfo = (DragInfo)data.GetData(ColumnDragDataFormats.TopColumn);
                        e.Handled = true;

                        var cmd = GetMoveFromTopCommand(parentListbox);
                        if (cmd != null)
                        {
                            int sourceIndex = dragInfo.ListBox.ItemContainerGenerator.IndexFromContainer(dragInfo.SourceItem);
                            int destIndex = parentListbox.ItemContainerGenerator.IndexFromContainer(item);

                            if (sourceIndex >= 0 && destIndex >= 0)
                                cmd.Execute(new DragMoveParameter { From = sourceIndex, To = destIndex });
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Handles drops on the list itself rather than on an item, so side and top columns are
        /// appended after the last entry. ValueColumn drops are not handled here.
        /// </summary>
        private static void OnListBoxDrop(object sender, DragEventArgs e)
        {
            var list = (ListBox)sender;

            if (e.AllowedEffects.HasFlag(DragDropEffects.Move))
            {
                var data = (DataObject)e.Data;
                if (data.GetDataPresent(ColumnDragDataFormats.SideColumn))
                {
                    DragInfo dragInfo = (DragInfo)data.GetData(ColumnDragDataFormats.SideColumn);

                    var cmd = GetMoveFromSideCommand(list);
                    if (cmd != null)
                    {
                        int sourceIndex = dragInfo.ListBox.ItemContainerGenerator.IndexFromContainer(dragInfo.SourceItem);
                        // The destination is one past the last index. With three items, To = 3, so
                        // the guard below can only fail on the source index.
                        int destIndex = list.ItemContainerGenerator.Items.Count;

                        if (sourceIndex >= 0 && destIndex >= 0)
                            cmd.Execute(new DragMoveParameter { From = sourceIndex, To = destIndex });
                    }
                }
                else if (data.GetDataPresent(ColumnDragDataFormats.TopColumn))
                {
                    DragInfo dragInfo = (DragInfo)data.GetData(ColumnDragDataFormats.TopColumn);

                    var cmd = GetMoveFromTopCommand(list);
                    if (cmd != null)
                    {
                        int sourceIndex = dragInfo.ListBox.ItemContainerGenerator.IndexFromContainer(dragInfo.SourceItem);
                        int destIndex = list.ItemContainerGenerator.Items.Count;

                        if (sourceIndex >= 0 && destIndex >= 0)
                            cmd.Execute(new DragMoveParameter { From = sourceIndex, To = destIndex });
                    }
                }
            }
        }

        /// <summary>
        /// Read from the source ListBox when value columns are reordered, so it must be set on the
        /// list and not on the items.
        /// </summary>
        public static readonly DependencyProperty DragMoveCommandProperty = DependencyProperty.RegisterAttached("DragMoveCommand", typeof(ICommand), typeof(PivotValueColumnsDragDrop), new PropertyMetadata());
        public static ICommand GetDragMoveCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(DragMoveCommandProperty);
        }
        public static void SetDragMoveCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(DragMoveCommandProperty, value);
        }

        /// <summary>
        /// Gives drag feedback over empty list space using the same append destination as
        /// OnListBoxDrop. From uses the SourceIndex captured when the drag began, while the drop
        /// recomputes it from the container. Drags with neither format leave Effects unchanged.
        /// </summary>
        private static void OnDragOverListBox(object sender, DragEventArgs e)
        {
            var list = (ListBox)sender;

            var data = (DataObject)e.Data;
            if (data.GetDataPresent(ColumnDragDataFormats.SideColumn))
            {
                DragInfo dragInfo = (DragInfo)data.GetData(ColumnDragDataFormats.SideColumn);

                var cmd = GetMoveFromSideCommand(list);
                e.Effects = cmd != null && cmd.CanExecute(new DragMoveParameter { From = dragInfo.SourceIndex, To = list.ItemContainerGenerator.Items.Count }) ? DragDropEffects.Move : DragDropEffects.None;
            }
            else if (data.GetDataPresent(ColumnDragDataFormats.TopColumn))
            {
                DragInfo dragInfo = (DragInfo)data.GetData(ColumnDragDataFormats.TopColumn);

                var cmd = GetMoveFromTopCommand(list);
                e.Effects = cmd != null && cmd.CanExecute(new DragMoveParameter { From = dragInfo.SourceIndex, To = list.ItemContainerGenerator.Items.Count }) ? DragDropEffects.Move : DragDropEffects.None;
            }
        }

        /// <summary>
        /// Starts a drag from an enabled item. The item's position is captured once, here, in
        /// DragInfo.
        /// </summary>
        private static void OnDragInitialized(object sender, DragInitializeEventArgs e)
        {
            var item = (ListBoxItem)sender;
            var list = item.ParentOfType<ListBox>();

            Rectangle dragVisual = item.RenderVisual();
            e.DragVisual = dragVisual;

            DataObject data = new DataObject();

            // SourceIndex is fixed at drag start. SourceItem and ListBox let drop handlers look up
            // the index again from the live container.
            DragInfo info = new DragInfo(list.ItemContainerGenerator.IndexFromContainer(item))
            {
                SourceItem = item,
                ListBox = list
            };

            data.SetData(ColumnDragDataFormats.ValueColumn, info);

            // Allowing every effect is what lets the Move check in both drop handlers succeed.
            e.AllowedEffects = DragDropEffects.All;
            e.Data = data;
        }
        /// <summary>
        /// Sets per-item drag feedback. Side and top columns get Move only when the list's command
        /// accepts a drop at this item's index.
        /// </summary>
        private static void OnDragOverItem(object sender, DragEventArgs e)
        {
            var item = (ListBoxItem)sender;
            var list = item.ParentOfType<ListBox>();
            DataObject data = (DataObject)e.Data;

            if (data.GetDataPresent(ColumnDragDataFormats.ValueColumn))
            {
                var sourceSetting = (DragInfo)data.GetData(ColumnDragDataFormats.ValueColumn);
                // Dropping a value column onto itself is refused. Over any other value item the
                // event stays unhandled and keeps its current effects.
                if (sourceSetting.SourceItem == item)
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }
            }
            else if (list != null)
            {
                if (data.GetDataPresent(ColumnDragDataFormats.SideColumn))
                {
                    var dragInfo = (DragInfo)data.GetData(ColumnDragDataFormats.SideColumn);

                    var cmd = GetMoveFromSideCommand(list);
                    // The destination is this item's index, matching what OnDropItem passes on a
                    // real drop.
                    e.Effects = cmd != null && cmd.CanExecute(new DragMoveParameter { From = dragInfo.SourceIndex, To = list.ItemContainerGenerator.IndexFromContainer(item) }) ? DragDropEffects.Move : DragDropEffects.None;

                    e.Handled = true;
                    return;
                }
                else if (data.GetDataPresent(ColumnDragDataFormats.TopColumn))
                {
                    var dragInfo = (DragInfo)data.GetData(ColumnDragDataFormats.TopColumn);

                    var cmd = GetMoveFromTopCommand(list);
                    e.Effects = cmd != null && cmd.CanExecute(new DragMoveParameter { From = dragInfo.SourceIndex, To = list.ItemContainerGenerator.IndexFromContainer(item) }) ? DragDropEffects.Move : DragDropEffects.None;

                    e.Handled = true;
                    return;
                }
                else
                {
                    // Unknown formats are refused over an item and marked handled, so the
                    // list-level drag-over does not override this.
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                }
            }
        }

        #region MoveFromSideCommand
        /// <summary>
        /// Read from the ListBox receiving the drop, so it must be set on the target list for side
        /// columns to be accepted.
        /// </summary>
        public static readonly DependencyProperty MoveFromSideCommandProperty = DependencyProperty.RegisterAttached("MoveFromSideCommand", typeof(ICommand), typeof(PivotValueColumnsDragDrop), new PropertyMetadata());
        public static ICommand GetMoveFromSideCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(MoveFromSideCommandProperty);
        }
        public static void SetMoveFromSideCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(MoveFromSideCommandProperty, value);
        }
        #endregion

        #region MoveFromTopCommand
        /// <summary>
        /// Read from the ListBox receiving the drop, so it must be set on the target list for top
        /// columns to be accepted.
        /// </summary>
        public static readonly DependencyProperty MoveFromTopCommandProperty =
                            DependencyProperty.RegisterAttached("MoveFromTopCommand", typeof(ICommand), typeof(PivotValueColumnsDragDrop), new PropertyMetadata());
        public static ICommand GetMoveFromTopCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(MoveFromTopCommandProperty);
        }
        public static void SetMoveFromTopCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(MoveFromTopCommandProperty, value);
        }
        #endregion

        /// <summary>
        /// Lets a ListBox accept appended side or top columns even when none of its items have
        /// IsEnabled set, as with an empty list.
        /// </summary>
        public static readonly DependencyProperty IsDropListBoxProperty =
                            DependencyProperty.RegisterAttached("IsDropListBox", typeof(bool), typeof(PivotValueColumnsDragDrop), new PropertyMetadata(new PropertyChangedCallback(OnSetIsDropListBox)));
        public static bool GetIsDropListBox(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDropListBoxProperty);
        }
        public static void SetIsDropListBox(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDropListBoxProperty, value);
        }
        /// <summary>
        /// Attaches only the list drop handler. It does not add the drag-over handler or touch
        /// setup that OnSet adds.
        /// </summary>
        private static void OnSetIsDropListBox(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ListBox list = (ListBox)d;
            list.AllowDrop = true;
            DragDropManager.AddDropHandler(list, OnListBoxDrop);

        }
    }
}
