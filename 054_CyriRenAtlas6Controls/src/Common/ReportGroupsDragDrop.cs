/*
 * Attached behaviour for the report's group list: its ListBoxItems can be reordered by drag and
 * drop, and columns dragged from the column list can be dropped in as groups. A drag started here
 * puts a DragInfo under the GroupColumn format, the counterpart of the OutputColumn data that the
 * column list produces, so each list recognises drags from the other. Each drop becomes a
 * DragMoveParameter with From/To indexes. These go to DragMoveCommand (on the source ListBox) for
 * reordering, or to MoveColumnToGroupCommand (on the target ListBox) for columns.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyriRen.Atlas6.Controls.Common;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.Panes.Inspectors;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;
using Telerik.Windows.Input.Touch;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;

namespace CyriRen.Atlas6.Controls.Common
{
    public class ReportGroupsDragDrop : IDragDropBehaviour
    {
        /// <summary>
        /// Set on the ListBox itself, so it takes column drops even while it has no items to carry
        /// IsEnabled.
        /// </summary>
        public static readonly DependencyProperty IsDropFromColumnsProperty =
            DependencyProperty.RegisterAttached("IsDropFromColumns", typeof(bool), typeof(ReportGroupsDragDrop), new PropertyMetadata(OnSetIsDropFromColumns));

        public static bool GetIsDropFromColumns(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDropFromColumnsProperty);
        }

        public static void SetIsDropFromColumns(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDropFromColumnsProperty, value);
        }

        private static void OnSetIsDropFromColumns(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Runs on any change of the value and expects the target to be a ListBox.
            ListBox listBox = (ListBox)d;
            listBox.AllowDrop = true;
            DragDropManager.AddDropHandler(listBox, OnListBoxDrop);
        }

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(ReportGroupsDragDrop), new PropertyMetadata(OnSet));

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// Runs on any change of the value and always enables dragging; it expects a ListBoxItem
        /// that already sits inside a ListBox.
        /// </summary>
        private static void OnSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ListBoxItem listBoxItem = (ListBoxItem) d;

            ListBox listbox = listBoxItem.ParentOfType<ListBox>();

            // Touch starts a drag only on a hold followed by a move.
            DragDropManager.SetTouchDragTrigger(listBoxItem, TouchDragTrigger.TouchHoldAndMove);
            TouchManager.SetIsTouchHitTestVisible(listbox, true);

            DragDropManager.SetAllowDrag(listBoxItem, true);
            DragDropManager.SetAllowCapturedDrag(listBoxItem, true);

            listBoxItem.AllowDrop = true;
            DragDropManager.AddDragInitializeHandler(listBoxItem, OnDragInitialized);
            DragDropManager.AddDragOverHandler(listBoxItem, OnDragOver);
            DragDropManager.AddDropHandler(listBoxItem, OnItemDrop);

            listbox.AllowDrop = true;
            // Every item runs this for the same ListBox. Removing before adding keeps a single
            // OnListBoxDrop subscription, so three items still leave one handler.
            DragDropManager.RemoveDropHandler(listbox, OnListBoxDrop);
            DragDropManager.AddDropHandler(listbox, OnListBoxDrop);
        }

        /// <summary>
        /// Handles a column dropped on the list surface rather than on an item. The column is
        /// appended: with 2 groups the command gets To = 2, and From is the column's index in its
        /// own list.
        /// </summary>
        private static void OnListBoxDrop(object sender, DragEventArgs e)
        {
            ListBox listBox = (ListBox) sender;
            DataObject data = (DataObject) e.Data;
            if (data.GetDataPresent(ColumnDragDataFormats.OutputColumn))
            {
                DragInfo arg = (DragInfo)data.GetData(ColumnDragDataFormats.OutputColumn);
                ICommand command = (ICommand)GetMoveColumnToGroupCommand(listBox);
                if (command != null)
                {
                    int indBefore = arg.ListBox.ItemContainerGenerator.IndexFromContainer((DependencyObject)arg.SourceItem);
                    int indAfter = listBox.ItemContainerGenerator.Items.Count;
                    if (indBefore >= 0 && indAfter >= 0)
                        command.Execute(new DragMoveParameter() { From = indBefore, To = indAfter });
                }
            }
        }

        /// <summary>
        /// Handles a drop on a group item. A group from this list is reordered through the source
        /// ListBox's DragMoveCommand. A column is inserted at this item's index through the
        /// ListBox's MoveColumnToGroupCommand.
        /// </summary>
        private static void OnItemDrop(object sender, DragEventArgs e)
        {
            ListBoxItem element = (ListBoxItem) sender;
            
            // Drags started here or in the column list offer all effects, so Move is present for
            // them.
            if (e.AllowedEffects.HasFlag(DragDropEffects.Move))
            {
                DataObject data = (DataObject)e.Data;
                DragInfo arg;

                if (data.GetDataPresent(ColumnDragDataFormats.GroupColumn))
                {
                    arg = (DragInfo)data.GetData(ColumnDragDataFormats.GroupColumn);
                    ICommand command = (ICommand)GetDragMoveCommand(arg.ListBox);
                    if (command != null)
                    {
                        int indBefore = arg.ListBox.ItemContainerGenerator.IndexFromContainer((DependencyObject)arg.SourceItem);
                        int indAfter = arg.ListBox.ItemContainerGenerator.IndexFromContainer(element);
                        command.Execute(new DragMoveParameter() { From = indBefore, To = indAfter });
                    }
                }
                else if (data.GetDataPresent(ColumnDragDataFormats.OutputColumn))
                {
                    ListBox listBox = element.ParentOfType<ListBox>();
                    if (listBox != null)
                    {
                        arg = (DragInfo)data.GetData(ColumnDragDataFormats.OutputColumn);
                        // Handled is set for column drops so OnListBoxDrop does not also append
                        // the column. Group reorders do not need it, because that handler ignores
                        // GroupColumn data.
                        e.Handled = true;
                        ICommand command = (ICommand)GetMoveColumnToGroupCommand(listBox);
                        if (command != null)
                        {
                            int indBefore = arg.ListBox.ItemContainerGenerator.IndexFromContainer((DependencyObject)arg.SourceItem);
                            int indAfter = listBox.ItemContainerGenerator.IndexFromContainer(element);
                            command.Execute(new DragMoveParameter() { From = indBefore, To = indAfter });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Command that turns a dropped column into a group, read from the ListBox receiving it.
        /// </summary>
        public static readonly DependencyProperty MoveColumnToGroupCommandProperty =
            DependencyProperty.RegisterAttached("MoveColumnToGroupCommand", typeof(ICommand), typeof(ReportGroupsDragDrop), new PropertyMetadata());

        public static ICommand GetMoveColumnToGroupCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(MoveColumnToGroupCommandProperty);
        }

        public static void SetMoveColumnToGroupCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(MoveColumnToGroupCommandProperty, value);
        }

        /// <summary>
        /// Starts a drag from a group item. The rendered element becomes the drag visual, and the
        /// DataObject holds the item, its ListBox and its index under GroupColumn.
        /// </summary>
        private static void OnDragInitialized(object sender, DragInitializeEventArgs e)
        {
            ListBoxItem elem = (ListBoxItem)sender;
            ListBox listBox = elem.ParentOfType<ListBox>();

            var visualRepresentation = ViewHelper.RenderVisual(elem);
            e.DragVisual = visualRepresentation;
            DataObject data = new DataObject();

            DragInfo info = new DragInfo(listBox.ItemContainerGenerator.IndexFromContainer(elem))
            {
                SourceItem = elem,
                ListBox = listBox
            };
            data.SetData(ColumnDragDataFormats.GroupColumn, info);

            e.AllowedEffects = DragDropEffects.All;
            e.Data = data;
        }

        /// <summary>
        /// Refuses a group dropped on itself and allows Move for columns. For any other group item,
        /// or for other data, the effects are left as they come.
        /// </summary>
        private static void OnDragOver(object sender, DragEventArgs e)
        {
            ListBoxItem el = (ListBoxItem) sender;
            DataObject dataObject = (DataObject)e.Data;
            if (dataObject.GetDataPresent(ColumnDragDataFormats.GroupColumn))
            {
                DragInfo arg = (DragInfo)dataObject.GetData(ColumnDragDataFormats.GroupColumn);
                // The object cast makes this a reference comparison, so only the dragged container
                // itself is refused.
                if ((object)arg.SourceItem == el)
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }
            }
            else if (dataObject.GetDataPresent(ColumnDragDataFormats.OutputColumn))
            {
                DragInfo arg = (DragInfo)dataObject.GetData(ColumnDragDataFormats.OutputColumn);
                e.Effects = DragDropEffects.Move;
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Reorder command, read from the ListBox that the dragged group came from.
        /// </summary>
        public static readonly DependencyProperty DragMoveCommandProperty =
            DependencyProperty.RegisterAttached("DragMoveCommand", typeof(ICommand), typeof(ReportGroupsDragDrop), new PropertyMetadata());

        public static ICommand GetDragMoveCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(DragMoveCommandProperty);
        }

        public static void SetDragMoveCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(DragMoveCommandProperty, value);
        }

    }
}
