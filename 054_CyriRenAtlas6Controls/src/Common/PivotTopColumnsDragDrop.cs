/*
 * Attached properties turn the items of a ListBox of top pivot columns into drag sources, and let
 * those items and their ListBox accept side-column and value-column data by running a move
 * command. Setting IsEnabled on a ListBoxItem wires drag-start, drag-over and drop handlers on
 * that item, plus drag-over and drop handlers on its parent ListBox. During a drag, the over
 * handlers pick the command attached to the ListBox by data format, ask it whether the move can
 * run, and show Move or None. The drop handlers then run it with a DragMoveParameter of source and
 * target indices. A drop on an item targets that item's index, while a drop on free ListBox space
 * targets the end of the list.
 */
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.Panes.Inspectors;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;
using Telerik.Windows.Input.Touch;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;

namespace CyriRen.Atlas6.Controls.Common
{
   /// <summary>
   /// All state lives in attached properties on the items and the ListBox, and every handler is
   /// static, so one set of delegates serves every list that uses this behaviour.
   /// </summary>
   public class PivotTopColumnsDragDrop : IDragDropBehaviour
   {
        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        // Using a DependencyProperty as the backing store for IsEnabled.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(PivotTopColumnsDragDrop), new PropertyMetadata(OnSet));

        #region private static void OnSet(DependencyObject d, DependencyPropertyChangedEventArgs e)

        /// <summary>
        /// The target must be a ListBoxItem already inside a ListBox when the value is set. The
        /// ListBox handlers are attached from here, removed first so the owner holds them once.
        /// </summary>
        private static void OnSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws if IsEnabled is set on anything other than a ListBoxItem.
            ListBoxItem item = (ListBoxItem)d;

            // The owner is found by walking up from the item; the move commands are read from it,
            // and it hosts the end-of-list drop handling.
            var owner = d.ParentOfType<ListBox>();
            owner.AllowDrop = true;

            // On touch input a drag starts only after a tap-and-hold followed by movement, so a
            // plain tap does not begin a drag.
            DragDropManager.SetTouchDragTrigger(d, TouchDragTrigger.TapHoldAndMove);
            TouchManager.SetIsTouchHitTestVisible(owner, true);

            DragDropManager.SetAllowDrag(item, true);
            DragDropManager.SetAllowCapturedDrag(item, true);
            item.AllowDrop = true;

            // The drag-start handler packs the item, its ListBox and its index into the drag data.
            DragDropManager.AddDragInitializeHandler(item, OnDragInitialized);

            // These item handlers see the routed events before the ListBox handlers do, and they
            // mark the events handled so the item's index wins over the end-of-list target.
            DragDropManager.AddDragOverHandler(item, OnDragOverItem);
            DragDropManager.AddDropHandler(item, OnDropItem);

            owner.AllowDrop = true;

            // With five enabled items OnSet runs five times against the same owner, and each run
            // leaves exactly one copy of each ListBox handler.
            DragDropManager.RemoveDragOverHandler(owner, OnDragOverListBox);
            DragDropManager.RemoveDropHandler(owner, OnListBoxDrop);
            DragDropManager.AddDragOverHandler(owner, OnDragOverListBox);
            DragDropManager.AddDropHandler(owner, OnListBoxDrop);
        }

        private static void OnDropItem(object sender, DragEventArgs e)
        {
            ListBoxItem item = (ListBoxItem)sender;

            // Only drags whose allowed effects include Move are acted on; any other drop passes
            // through unhandled.
            if (e.AllowedEffects.HasFlag(DragDropEffects.Move))
            {
                DataObject data = (DataObject)e.Data;
                // SideColumn is tested before ValueColumn, so data carrying both formats is
                // treated as a side-column move.
                if (data.GetDataPresent(ColumnDragDataFormats.SideColumn))
                {
                    var owner = item.ParentOfType<ListBox>();
                    if (owner != null)
                    {
                        DragInfo ci = (DragInfo)data.GetData(ColumnDragDataFormats.SideColumn);
                        // Marking the drop handled before the command check stops it from bubbling
                        // to OnListBoxDrop, which would otherwise also run a move that appends to
                        // the end.
                        e.Handled = true;

                        var command = GetMoveFromSideCommand(owner);
                        if (command != null)
                        {
                            // The source index is recomputed from the source container rather than
                            // read from the drag data; IndexFromContainer gives -1 if that
                            // container is no longer in its list, and the guard then skips the
                            // move. For example, dropping side column 2 onto top item 0 executes
                            // From 2, To 0.
                            int from = ci.ListBox.ItemContainerGenerator.IndexFromContainer(ci.SourceItem);
                            int to = owner.ItemContainerGenerator.IndexFromContainer(item);
                            if (from >= 0 && to >= 0)
                            {
                                command.Execute(new DragMoveParameter { From = from, To = to });
                            }
                        }
                    }
                }
                else if (data.GetDataPresent(ColumnDragDataFormats.ValueColumn))
                {
                    var owner = item.ParentOfType<ListBox>();
                    if (owner != null)
                    {
                        DragInfo ci = (DragInfo)data.GetData(ColumnDragDataFormats.ValueColumn);
                        e.Handled = true;

                        var command = GetMoveFromValueCommand(owner);
                        if (command != null)
                        {
                            int from = ci.ListBox.ItemContainerGenerator.IndexFromContainer(ci.SourceItem);
                            int to = owner.ItemContainerGenerator.IndexFromContainer(item);
                            if (from >= 0 && to >= 0)
                            {
                                command.Execute(new DragMoveParameter { From = from, To = to });
                            }
                        }
                    }
                }
            }
        }

        private static void OnListBoxDrop(object sender, DragEventArgs e)
        {
            // This handler is reached for drops on ListBox space that no item handler has marked
            // handled, such as below the last item or on an empty list.
            ListBox owner = (ListBox)sender;

            if (e.AllowedEffects.HasFlag(DragDropEffects.Move))
            {
                DataObject data = (DataObject)e.Data;
                if (data.GetDataPresent(ColumnDragDataFormats.SideColumn))
                {
                    DragInfo ci = (DragInfo)data.GetData(ColumnDragDataFormats.SideColumn);

                    var command = GetMoveFromSideCommand(owner);
                    if (command != null)
                    {

                        int from = ci.ListBox.ItemContainerGenerator.IndexFromContainer(ci.SourceItem);
                        // The target is the item count, one past the last index, so the column is
                        // appended: with 3 top columns To is 3.
                        int to = owner.ItemContainerGenerator.Items.Count;
                        if (from >= 0 && to >= 0)
                        {
                            command.Execute(new DragMoveParameter { From = from, To = to });
                        }
                    }
                }
                else if (data.GetDataPresent(ColumnDragDataFormats.ValueColumn))
                {
                    DragInfo ci = (DragInfo)data.GetData(ColumnDragDataFormats.ValueColumn);

                    var command = GetMoveFromValueCommand(owner);
                    if (command != null)
                    {
                        int from = ci.ListBox.ItemContainerGenerator.IndexFromContainer(ci.SourceItem);
                        int to = owner.ItemContainerGenerator.Items.Count;
                        if (from >= 0 && to >= 0)
                        {
                            command.Execute(new DragMoveParameter { From = from, To = to });
                        }
                    }
                }
            }
        }

        private static void OnDragOverListBox(object sender, DragEventArgs e)
        {
            ListBox owner = (ListBox)sender;

            DataObject data = (DataObject)e.Data;
            if (data.GetDataPresent(ColumnDragDataFormats.SideColumn))
            {
                DragInfo ci = (DragInfo)data.GetData(ColumnDragDataFormats.SideColumn);
                var command = GetMoveFromSideCommand(owner);

                // CanExecute receives the index stored at drag start and the end-of-list target,
                // and its answer picks Move or None. With no command attached, the effect is None.
                e.Effects = command != null && command.CanExecute(new DragMoveParameter { From = ci.SourceIndex, To = owner.ItemContainerGenerator.Items.Count }) ? DragDropEffects.Move : DragDropEffects.None;
            }
            else if (data.GetDataPresent(ColumnDragDataFormats.ValueColumn))
            {
                DragInfo ci = (DragInfo)data.GetData(ColumnDragDataFormats.ValueColumn);

                var command = GetMoveFromValueCommand(owner);
                e.Effects = command != null && command.CanExecute(new DragMoveParameter { From = ci.SourceIndex, To = owner.ItemContainerGenerator.Items.Count }) ? DragDropEffects.Move : DragDropEffects.None;
            }
        }

        /// <summary>
        /// Builds the drag payload when a drag starts from an enabled item.
        /// </summary>
        private static void OnDragInitialized(object sender, DragInitializeEventArgs e)
        {
            ListBoxItem item = (ListBoxItem)sender;
            var owner = item.ParentOfType<ListBox>();

            var visual = ViewHelper.RenderVisual(item);
            e.DragVisual = visual;
            DataObject data = new DataObject();
            // DragInfo takes the item's index at drag start and keeps the item and its ListBox,
            // from which the drop handlers recompute the source index.
            DragInfo dragInfo = new DragInfo(owner.ItemContainerGenerator.IndexFromContainer(item)) { SourceItem = item, ListBox = owner };

            // The payload is stored only under the TopColumn format, which the over and drop
            // handlers here do not test for; over an item of this kind such a drag falls into the
            // final else branch and shows None.
            data.SetData(ColumnDragDataFormats.TopColumn, dragInfo);

            // All includes Move, so receivers that require Move can accept this drag.
            e.AllowedEffects = DragDropEffects.All;
            e.Data = data;
        }

        private static void OnDragOverItem(object sender, DragEventArgs e)
        {
            ListBoxItem item = (ListBoxItem)sender;
            var owner = item.ParentOfType<ListBox>();
            DataObject data = (DataObject)e.Data;

            // If the item has no ListBox parent, the effect is left as it is and the event stays
            // unhandled, so it keeps bubbling.
            if (owner != null)
            {
                if (data.GetDataPresent(ColumnDragDataFormats.SideColumn))
                {
                    DragInfo ci = (DragInfo)data.GetData(ColumnDragDataFormats.SideColumn);
                    var command = GetMoveFromSideCommand(owner);

                    // The target is the hovered item's own index, the same value the drop handler
                    // will compute for this item.
                    e.Effects = command != null && command.CanExecute(new DragMoveParameter { From = ci.SourceIndex, To = owner.ItemContainerGenerator.IndexFromContainer(item) }) ? DragDropEffects.Move : DragDropEffects.None;
                    e.Handled = true;
                }
                else if (data.GetDataPresent(ColumnDragDataFormats.ValueColumn))
                {
                    DragInfo ci = (DragInfo)data.GetData(ColumnDragDataFormats.ValueColumn);

                    var command = GetMoveFromValueCommand(owner);
                    e.Effects = command != null && command.CanExecute(new DragMoveParameter { From = ci.SourceIndex, To = owner.ItemContainerGenerator.IndexFromContainer(item) }) ? DragDropEffects.Move : DragDropEffects.None;
                    e.Handled = true;
                }
                else
                {
                    // Any other data is refused over an item and marked handled, so the ListBox
                    // drag-over handler is not invoked and cannot show a different effect.
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// This command is read from the owning ListBox, not from the item. When it is null,
        /// side-column drags show None, and a drop on an item is still marked handled but moves
        /// nothing.
        /// </summary>
        public static ICommand GetMoveFromSideCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(MoveFromSideCommandProperty);
        }

        public static void SetMoveFromSideCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(MoveFromSideCommandProperty, value);
        }

        // Using a DependencyProperty as the backing store for MoveFromSideCommand.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MoveFromSideCommandProperty =
            DependencyProperty.RegisterAttached("MoveFromSideCommand", typeof(ICommand), typeof(PivotTopColumnsDragDrop), new PropertyMetadata());

        /// <summary>
        /// This is the value-column counterpart, also read from the owning ListBox, with the same
        /// behaviour when null.
        /// </summary>
        public static ICommand GetMoveFromValueCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(MoveFromValueCommandProperty);
        }

        public static void SetMoveFromValueCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(MoveFromValueCommandProperty, value);
        }

        // Using a DependencyProperty as the backing store for MoveFromValueCommand.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MoveFromValueCommandProperty =
            DependencyProperty.RegisterAttached("MoveFromValueCommand", typeof(ICommand), typeof(PivotTopColumnsDragDrop), new PropertyMetadata());

        public static bool GetIsDropListBox(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDropListBoxProperty);
        }

        public static void SetIsDropListBox(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDropListBoxProperty, value);
        }

        // Using a DependencyProperty as the backing store for IsDropListBox.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsDropListBoxProperty =
            DependencyProperty.RegisterAttached("IsDropListBox", typeof(bool), typeof(PivotTopColumnsDragDrop), new PropertyMetadata(OnSetIsDropListBox));

        /// <summary>
        /// This handler adds only OnListBoxDrop, with no drag-over handler. Drops on this list
        /// append through the commands attached to it, even if none of its items are wired with
        /// IsEnabled.
        /// </summary>
        private static void OnSetIsDropListBox(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = (ListBox)d;
            owner.AllowDrop = true;

            DragDropManager.AddDropHandler(owner, OnListBoxDrop);
        }
    }
}
