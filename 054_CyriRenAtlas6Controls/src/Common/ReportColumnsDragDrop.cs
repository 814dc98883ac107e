/*
 * Attached behaviour that lets the items of a report's column list be reordered by drag and drop,
 * and that accepts group fields dragged in from the group list. Setting IsEnabled on an item
 * container wires Telerik DragDropManager handlers on the item and on its enclosing ItemsControl.
 * A drag started here carries a DragInfo under the OutputColumn format. Each drop becomes a
 * DragMoveParameter with From/To indexes, passed to the command attached through DragMoveCommand
 * (on the source list) or MoveGroupToColumnCommand (on the target list), which does the actual
 * move.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.Panes.Inspectors;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;
using Telerik.Windows.Input.Touch;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;

namespace CyriRen.Atlas6.Controls.Common
{
    public class ReportColumnsDragDrop : IDragDropBehaviour
    {
        /// <summary>
        /// Set on each item container; true hooks the drag handlers and false unhooks them.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(ReportColumnsDragDrop), new PropertyMetadata(OnSet));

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
            FrameworkElement elem = (FrameworkElement) d;

            // The ItemsControl is looked up when the value changes; if the item is not yet in a
            // visual tree it is null, and only the item itself gets wired.
            ItemsControl itemsControl = d.GetVisualParent<ItemsControl>();

            // Everything is first switched off and unhooked, so setting true twice does not stack
            // duplicate handlers, and setting false leaves nothing attached.
            DragDropManager.SetAllowDrag(elem, false);
            DragDropManager.SetAllowCapturedDrag(elem, false);
            elem.AllowDrop = false;
            DragDropManager.RemoveDragInitializeHandler(elem, OnDragInitialized);
            DragDropManager.RemoveDragOverHandler(elem, OnDragOverItem);
            DragDropManager.RemoveDropHandler(elem, OnDropItem);

            if (itemsControl != null)
            {
                TouchManager.SetIsTouchHitTestVisible(itemsControl, false);
                itemsControl.AllowDrop = false;
                DragDropManager.RemoveDragOverHandler(itemsControl, OnDragOverListBox);
                DragDropManager.RemoveDropHandler(itemsControl, OnListBoxDrop);
            }


            if ((bool) e.NewValue)
            {
                // A touch drag starts only after a hold followed by movement.
                DragDropManager.SetTouchDragTrigger(d, TouchDragTrigger.TouchHoldAndMove);

                DragDropManager.SetAllowDrag(elem, true);
                DragDropManager.SetAllowCapturedDrag(elem, true);
                elem.AllowDrop = true;
                DragDropManager.AddDragInitializeHandler(elem, OnDragInitialized);
                DragDropManager.AddDragOverHandler(elem, OnDragOverItem);
                DragDropManager.AddDropHandler(elem, OnDropItem);

                if (itemsControl != null)
                {
                    TouchManager.SetIsTouchHitTestVisible(itemsControl, true);
                    itemsControl.AllowDrop = true;
                    DragDropManager.AddDragOverHandler(itemsControl, OnDragOverListBox);
                    DragDropManager.AddDropHandler(itemsControl, OnListBoxDrop);
                }
            }
        }


        /// <summary>
        /// Handles a drop on the list surface outside any item. Only a group field is accepted, and
        /// it is inserted at the end: with 4 columns the command gets To = 4. From is the field's
        /// index in the group list it came from.
        /// </summary>
        private static void OnListBoxDrop(object sender, DragEventArgs e)
        {
            ItemsControl itemsControl = (ItemsControl) sender;

            if (e.AllowedEffects.HasFlag(DragDropEffects.Move))
            {
                DataObject data = (DataObject) e.Data;

                if (data.GetDataPresent(ColumnDragDataFormats.GroupColumn))
                {
                    DragInfo arg = (DragInfo)data.GetData(ColumnDragDataFormats.GroupColumn);
                    ICommand command = (ICommand)GetMoveGroupToColumnCommand(itemsControl);
                    if (command != null)
                    {
                        int indBefore = arg.ListBox.ItemContainerGenerator.IndexFromContainer((DependencyObject)arg.SourceItem);
                        int indAfter = itemsControl.ItemContainerGenerator.Items.Count;
                        // IndexFromContainer gives -1 when the source item is not a container of
                        // that list; in that case nothing runs.
                        if (indBefore >= 0 && indAfter >= 0)
                            command.Execute(new DragMoveParameter() { From = indBefore, To = indAfter });
                    }
                }
            }
        }

        /// <summary>
        /// Allows Move over the list surface only for group-field data.
        /// </summary>
        private static void OnDragOverListBox(object sender, DragEventArgs e)
        {
            DataObject dataObject = (DataObject)e.Data;
            if (dataObject.GetDataPresent(ColumnDragDataFormats.GroupColumn))
            {
                e.Effects = DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Handles a drop on a column item. A column from the same list is reordered through the
        /// source list's DragMoveCommand: dragging item 0 onto item 2 gives From = 0, To = 2. A
        /// group field is inserted at this item's position through the ItemsControl's
        /// MoveGroupToColumnCommand.
        /// </summary>
        private static void OnDropItem(object sender, DragEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;

            if (e.AllowedEffects.HasFlag(DragDropEffects.Move))
            {
                DataObject data = (DataObject)e.Data;
                DragInfo arg;

                if (data.GetDataPresent(ColumnDragDataFormats.OutputColumn))
                {
                    arg = (DragInfo)data.GetData(ColumnDragDataFormats.OutputColumn);
                    ICommand command = (ICommand)GetDragMoveCommand(arg.ListBox);
                    if (command != null)
                    {
                        int indBefore = arg.ListBox.ItemContainerGenerator.IndexFromContainer((DependencyObject)arg.SourceItem);
                        // Both indexes come from the source list, so a target item from another
                        // list yields -1 and the move is skipped.
                        int indAfter = arg.ListBox.ItemContainerGenerator.IndexFromContainer(element);
                        if (indBefore >= 0 && indAfter >= 0)
                            command.Execute(new DragMoveParameter() { From = indBefore, To = indAfter });
                    }
                }
                else if (data.GetDataPresent(ColumnDragDataFormats.GroupColumn))
                {
                    ItemsControl itemsControl = element.ParentOfType<ItemsControl>();
                    if (itemsControl != null)
                    {
                        arg = (DragInfo)data.GetData(ColumnDragDataFormats.GroupColumn);
                        ICommand command = (ICommand)GetMoveGroupToColumnCommand(itemsControl);
                        if (command != null)
                        {
                            int indBefore = arg.ListBox.ItemContainerGenerator.IndexFromContainer((DependencyObject)arg.SourceItem);
                            int indAfter = itemsControl.ItemContainerGenerator.IndexFromContainer(element);
                            if (indBefore >= 0 && indAfter >= 0)
                                command.Execute(new DragMoveParameter() { From = indBefore, To = indAfter });
                        }
                    }
                }
            }

            // The event is marked handled even when nothing moved, so the list's own drop handler
            // does not also append the group field at the end.
            e.Handled = true;

        }

        /// <summary>
        /// Starts a drag from a column item. A rendered image of the element becomes the drag
        /// visual, and the DataObject carries the item, its list and its index under OutputColumn.
        /// </summary>
        private static void OnDragInitialized(object sender, DragInitializeEventArgs e)
        {
            FrameworkElement elem = (FrameworkElement)sender;
            ItemsControl listBox = elem.ParentOfType<ItemsControl>();

            var visualRepresentation = ViewHelper.RenderVisual(elem);
            e.DragVisual = visualRepresentation;
            DataObject data = new DataObject();

            DragInfo info = new DragInfo(listBox.ItemContainerGenerator.IndexFromContainer(elem))
            {
                SourceItem = elem,
                ListBox = listBox
            };
            data.SetData(ColumnDragDataFormats.OutputColumn, info);

            // All effects are offered; the drop handlers act only when Move is among them.
            e.AllowedEffects = DragDropEffects.All;
            e.Data = data;
        }

        /// <summary>
        /// Dropping an item onto itself is refused, and group fields always move. Other column
        /// items move as well.
        /// </summary>
        private static void OnDragOverItem(object sender, DragEventArgs e)
        {
            FrameworkElement el = (FrameworkElement)sender;
            DataObject dataObject = (DataObject)e.Data;
            if (dataObject.GetDataPresent(ColumnDragDataFormats.OutputColumn))
            {
                DragInfo arg = (DragInfo)dataObject.GetData(ColumnDragDataFormats.OutputColumn);
                // The object cast makes this a reference check, so only the container being
                // dragged refuses the drop.
                if ((object)arg.SourceItem == el)
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }
                e.Effects = DragDropEffects.Move;
                e.Handled = true;
                return;
            }
            else if (dataObject.GetDataPresent(ColumnDragDataFormats.GroupColumn))
            {

                e.Effects = DragDropEffects.Move;
                e.Handled = true;
                return;
            }
            else
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Reorder command, read from the list that the dragged column came from.
        /// </summary>
        public static readonly DependencyProperty DragMoveCommandProperty =
            DependencyProperty.RegisterAttached("DragMoveCommand", typeof(ICommand), typeof(ReportColumnsDragDrop), new PropertyMetadata());

        public static ICommand GetDragMoveCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(DragMoveCommandProperty);
        }

        public static void SetDragMoveCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(DragMoveCommandProperty, value);
        }

        /// <summary>
        /// Command that turns a dropped group field into a column, read from the ItemsControl the
        /// field is dropped on.
        /// </summary>
        public static readonly DependencyProperty MoveGroupToColumnCommandProperty =
            DependencyProperty.RegisterAttached("MoveGroupToColumnCommand", typeof(ICommand), typeof(ReportColumnsDragDrop), new PropertyMetadata());

        public static ICommand GetMoveGroupToColumnCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(MoveGroupToColumnCommandProperty);
        }

        public static void SetMoveGroupToColumnCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(MoveGroupToColumnCommandProperty, value);
        }
    }
}
