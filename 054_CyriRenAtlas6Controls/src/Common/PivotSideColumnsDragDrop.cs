/*
 * Adds drag-and-drop to list box items through an attached IsEnabled property: setting it on a
 * ListBoxItem wires Telerik DragDropManager handlers onto that item and its parent ListBox.
 * Dragging an item packs a DragInfo under the SideColumn format, and dropping it reorders within
 * the source list box through that list box's DragMoveCommand. Payloads in the TopColumn and
 * ValueColumn formats are also accepted and routed to the target list box's MoveFromTopCommand or
 * MoveFromValueCommand. Drag-over handlers ask the command's CanExecute to choose Move or None,
 * and drop handlers call Execute with a DragMoveParameter holding source and target indexes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;

using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;

using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.Panes.Inspectors;
using Telerik.Windows.Data;
using System.Windows.Controls.Primitives;

using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;

namespace CyriRen.Atlas6.Controls.Common
{
	public class PivotSideColumnsDragDrop : IDragDropBehaviour
	{
		/// <summary>
		/// Any change of value runs OnSet, which wires the handlers, so the item must already have
		/// a ListBox ancestor when the property is set.
		/// </summary>
		public static readonly DependencyProperty IsEnabledProperty =
		 DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(PivotSideColumnsDragDrop),
			 new PropertyMetadata(OnSet));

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
			// The cast throws if the property is attached to anything other than a ListBoxItem.
			var item = (ListBoxItem)d;

			var listBox = d.ParentOfType<ListBox>();

			listBox.AllowDrop = true;

			// A tap starts a drag on touch input, and the list box is made touch hit-testable so
			// touch drags can reach its handlers.
			DragDropManager.SetTouchDragTrigger(d, TouchDragTrigger.TapDown);
			Telerik.Windows.Input.Touch.TouchManager.SetIsTouchHitTestVisible(listBox, true);

			DragDropManager.SetAllowDrag(item, true);
			DragDropManager.SetAllowCapturedDrag(item, true);
			item.AllowDrop = true;
			DragDropManager.AddDragInitializeHandler(item, OnDragInitialized);
			DragDropManager.AddDragOverHandler(item, OnDragOverItem);
			DragDropManager.AddDropHandler(item, OnDropItem);

            listBox.AllowDrop = true;

            // Every enabled item runs OnSet against the same ListBox, so removing before adding
            // keeps a single pair of list-box handlers however many items are enabled.
            DragDropManager.RemoveDragOverHandler(listBox, OnDragOverListBox);
            DragDropManager.RemoveDropHandler(listBox, OnListBoxDrop);
            DragDropManager.AddDragOverHandler(listBox, OnDragOverListBox);
			DragDropManager.AddDropHandler(listBox, OnListBoxDrop);
		}

        /// <summary>
        /// Handles drops on the list box that no item handled, appending the dragged column: the
        /// target index is the item count, so with three items the parameter is To = 3. Only
        /// TopColumn and ValueColumn payloads are acted on; the command comes from this list box,
        /// while the source index is looked up in the list box the drag started from.
        /// </summary>
        private static void OnListBoxDrop(object sender, DragEventArgs e)
        {
            var lsb = (ListBox)sender;

            if (e.AllowedEffects.HasFlag(DragDropEffects.Move))
            {
                var currentData = (DataObject)e.Data;

                if (currentData.GetDataPresent(ColumnDragDataFormats.TopColumn))
                {
                    var info = (DragInfo)currentData.GetData(ColumnDragDataFormats.TopColumn);
                    var dragMoveCommand = GetMoveFromTopCommand(lsb);
                    if (dragMoveCommand != null)
                    {
                        var srcIndex = info.ListBox
                            .ItemContainerGenerator.IndexFromContainer(info.SourceItem);
                        var targetIndex = lsb.ItemContainerGenerator.Items.Count;
                        // IndexFromContainer gives -1 when the source container is not found in
                        // its list, and the move is then skipped.
                        if (srcIndex >= 0 && targetIndex >= 0)
                        {
                            dragMoveCommand.Execute(
                                new DragMoveParameter { From = srcIndex, To = targetIndex });
                        }
                    }
                }
                else if (currentData.GetDataPresent(ColumnDragDataFormats.ValueColumn))
                {
                    var info = (DragInfo)currentData.GetData(ColumnDragDataFormats.ValueColumn);
                    var dragMoveCommand = GetMoveFromValueCommand(lsb);
                    if (dragMoveCommand != null)
                    {
                        var srcIndex = info.ListBox
                            .ItemContainerGenerator.IndexFromContainer(info.SourceItem);
                        var targetIndex = lsb.ItemContainerGenerator.Items.Count;
                        if (srcIndex >= 0 && targetIndex >= 0)
                        {
                            dragMoveCommand.Execute(
                                new DragMoveParameter { From = srcIndex, To = targetIndex });
                        }
                    }
                }
               
            }
        }

        /// <summary>
        /// Chooses the effect over the list box outside any item, testing the same append-at-end
        /// target as OnListBoxDrop; it passes info.SourceIndex rather than looking the container up
        /// again as the drop does. Any other payload, SideColumn included, is refused.
        /// </summary>
        private static void OnDragOverListBox(object sender, DragEventArgs e)
        {
            var lsb = (ListBox)sender;
            var currentData = (DataObject)e.Data;

            if (currentData.GetDataPresent(ColumnDragDataFormats.TopColumn))
            {
                var info = (DragInfo)currentData.GetData(ColumnDragDataFormats.TopColumn);
                var dragMoveCommand = GetMoveFromTopCommand(lsb);
                e.Effects = dragMoveCommand != null && dragMoveCommand.CanExecute(
                    new DragMoveParameter { From = info.SourceIndex, To = lsb.ItemContainerGenerator.Items.Count }) ?
                    DragDropEffects.Move : DragDropEffects.None;
            }
            else if (currentData.GetDataPresent(ColumnDragDataFormats.ValueColumn))
            {
                var info = (DragInfo)currentData.GetData(ColumnDragDataFormats.ValueColumn);
                var dragMoveCommand = GetMoveFromValueCommand(lsb);
                e.Effects = dragMoveCommand != null && dragMoveCommand.CanExecute(
                    new DragMoveParameter { From = info.SourceIndex, To = lsb.ItemContainerGenerator.Items.Count }) ?
                    DragDropEffects.Move : DragDropEffects.None;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Handles a drop onto a specific item, whose index becomes the target so the moved column
        /// takes that item's position.
        /// </summary>
        private static void OnDropItem(object sender, DragEventArgs e)
		{
			var lbItem = (ListBoxItem)sender;

			if (e.AllowedEffects.HasFlag(DragDropEffects.Move))
			{
                var currentData = (DataObject)e.Data;

                if (currentData.GetDataPresent(ColumnDragDataFormats.SideColumn))
                {
				    var info = (DragInfo)currentData.GetData(ColumnDragDataFormats.SideColumn);
				    // Reordering uses the DragMoveCommand attached to the list box the drag
				    // started from, and the target index is looked up there too; an item belonging
				    // to a different list box gives -1 and nothing moves.
				    var dragMoveCommand = GetDragMoveCommand(info.ListBox);
				    if (dragMoveCommand != null)
				    {
					    var srcIndex = info.ListBox
						    .ItemContainerGenerator.IndexFromContainer(info.SourceItem);
					    var targetIndex = info.ListBox
						    .ItemContainerGenerator.IndexFromContainer(lbItem);
					    if (srcIndex >= 0 && targetIndex >= 0)
					    {
						    dragMoveCommand.Execute(
							    new DragMoveParameter { From = srcIndex, To = targetIndex });
					    }
				    }
                }
                else if (currentData.GetDataPresent(ColumnDragDataFormats.TopColumn))
                {
                    var lsb = lbItem.ParentOfType<ListBox>();
                    if (lsb != null)
                    {
                        var info = (DragInfo)currentData.GetData(ColumnDragDataFormats.TopColumn);
                        // Marking the drop handled keeps it from bubbling to OnListBoxDrop, which
                        // would otherwise run a move command again with the end-of-list index.
                        e.Handled = true;
                        var dragMoveCommand = GetMoveFromTopCommand(lsb);
                        if (dragMoveCommand != null)
                        {
                            var srcIndex = info.ListBox.ItemContainerGenerator.IndexFromContainer(info.SourceItem);
                            var targetIndex = lsb.ItemContainerGenerator.IndexFromContainer(lbItem);
                            if (srcIndex >= 0 && targetIndex >= 0)
                            {
                                dragMoveCommand.Execute(
                                    new DragMoveParameter { From = srcIndex, To = targetIndex });
                            }
                        }
                    }
                }
                else if (currentData.GetDataPresent(ColumnDragDataFormats.ValueColumn))
                {
                    var lsb = lbItem.ParentOfType<ListBox>();
                    if (lsb != null)
                    {
                        var info = (DragInfo)currentData.GetData(ColumnDragDataFormats.ValueColumn);
                        e.Handled = true;
                        var dragMoveCommand = GetMoveFromValueCommand(lsb);
                        if (dragMoveCommand != null)
                        {
                            var srcIndex = info.ListBox.ItemContainerGenerator.IndexFromContainer(info.SourceItem);
                            var targetIndex = lsb.ItemContainerGenerator.IndexFromContainer(lbItem);
                            if (srcIndex >= 0 && targetIndex >= 0)
                            {
                                dragMoveCommand.Execute(
                                    new DragMoveParameter { From = srcIndex, To = targetIndex });
                            }
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Starts a drag from an item: a rendered image of the item follows the pointer, and a
		/// DataObject carries a DragInfo with the item's index at drag start, the item itself and
		/// its ListBox under the SideColumn format.
		/// </summary>
		private static void OnDragInitialized(object sender, DragInitializeEventArgs e)
		{
			var lbItem = (ListBoxItem)sender;
			var listBox = lbItem.ParentOfType<ListBox>();

			var dragindicator = ViewHelper.RenderVisual(lbItem);

			e.DragVisual = dragindicator;
			var currentData = new DataObject();
			var info = new DragInfo(listBox.ItemContainerGenerator.IndexFromContainer(lbItem))
			{
				SourceItem = lbItem,
				ListBox = listBox
			};
			currentData.SetData(ColumnDragDataFormats.SideColumn, info);
			// Offering every effect lets the Move check in both drop handlers pass.
			e.AllowedEffects = DragDropEffects.All;
			e.Data = currentData;
		}

		private static void OnDragOverItem(object sender, DragEventArgs e)
		{
			var lbItem = (ListBoxItem)sender;
			var listBox = lbItem.ParentOfType<ListBox>();
			var currentData = (DataObject)e.Data;

            // prevent dragging a item over itself
            if (currentData.GetDataPresent(ColumnDragDataFormats.SideColumn))
            {
                var info = (DragInfo)currentData.GetData(ColumnDragDataFormats.SideColumn);
                // Hovering over the dragged item itself is refused outright, without consulting
                // the command.
                if (info.SourceItem == lbItem)
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }
                var dragMoveCommand = GetDragMoveCommand(info.ListBox);
                e.Effects = dragMoveCommand != null && dragMoveCommand.CanExecute(
                    new DragMoveParameter { From = info.SourceIndex, To = info.ListBox.ItemContainerGenerator.IndexFromContainer(lbItem) }) ?
                    DragDropEffects.Move : DragDropEffects.None;
                // Each handled branch stops the event before OnDragOverListBox, which refuses
                // SideColumn and tests only the end-of-list index, could overwrite the effect
                // chosen here.
                e.Handled = true;
            }
            else if (listBox != null)
            {
                if (currentData.GetDataPresent(ColumnDragDataFormats.TopColumn))
                {
                    var info = (DragInfo)currentData.GetData(ColumnDragDataFormats.TopColumn);
                    var dragMoveCommand = GetMoveFromTopCommand(listBox);
                    e.Effects = dragMoveCommand != null && dragMoveCommand.CanExecute(
                        new DragMoveParameter { From = info.SourceIndex, To = listBox.ItemContainerGenerator.IndexFromContainer(lbItem) }) ?
                        DragDropEffects.Move : DragDropEffects.None;
                    e.Handled = true;
                }
                else if (currentData.GetDataPresent(ColumnDragDataFormats.ValueColumn))
                {
                    var info = (DragInfo)currentData.GetData(ColumnDragDataFormats.ValueColumn);
                    var dragMoveCommand = GetMoveFromValueCommand(listBox);
                    e.Effects = dragMoveCommand != null && dragMoveCommand.CanExecute(
                        new DragMoveParameter { From = info.SourceIndex, To = listBox.ItemContainerGenerator.IndexFromContainer(lbItem) }) ?
                        DragDropEffects.Move : DragDropEffects.None;
                    e.Handled = true;
				}
                else {
                    // Unknown formats are refused and handled here so the list box handler does
                    // not re-evaluate them.
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                }
            }
        }

        public static ICommand GetDragMoveCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(DragMoveCommandProperty);
        }

        public static void SetDragMoveCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(DragMoveCommandProperty, value);
        }

        /// <summary>
        /// Set on the ListBox, not on items, since the handlers read it from the DragInfo's list
        /// box; its DragMoveParameter holds From and To indexes within that one list.
        /// </summary>
        public static readonly DependencyProperty DragMoveCommandProperty =
            DependencyProperty.RegisterAttached("DragMoveCommand", typeof(ICommand),
                typeof(PivotSideColumnsDragDrop), new PropertyMetadata());

        public static ICommand GetMoveFromTopCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(MoveFromTopCommandProperty);
        }

        public static void SetMoveFromTopCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(MoveFromTopCommandProperty, value);
        }

        /// <summary>
        /// Read from the list box being dropped onto; From is the index in the source list and To
        /// the insertion index in this list, equal to the item count for a drop past the last item.
        /// </summary>
        public static readonly DependencyProperty MoveFromTopCommandProperty =
            DependencyProperty.RegisterAttached("MoveFromTopCommand", typeof(ICommand),
                typeof(PivotSideColumnsDragDrop), new PropertyMetadata());

        public static ICommand GetMoveFromValueCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(MoveFromValueCommandProperty);
        }

        public static void SetMoveFromValueCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(MoveFromValueCommandProperty, value);
        }

        /// <summary>
        /// Same contract as MoveFromTopCommand, used when the payload carries the ValueColumn
        /// format.
        /// </summary>
        public static readonly DependencyProperty MoveFromValueCommandProperty =
            DependencyProperty.RegisterAttached("MoveFromValueCommand", typeof(ICommand),
                typeof(PivotSideColumnsDragDrop), new PropertyMetadata());
    }
}
