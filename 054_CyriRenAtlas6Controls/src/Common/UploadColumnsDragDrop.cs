/*
 * Lets the user reorder the item containers of an ItemsControl by drag and drop, using the Telerik
 * drag-drop and touch managers. Setting the IsEnabled attached property on an item container
 * attaches three handlers and enables dropping on the nearest ItemsControl ancestor. The
 * drag-initialize handler packs the source container and its ItemsControl into a DragInfo under
 * DragDataFormat. The drag-over handler rejects drops onto the dragged item itself and onto items
 * of another ItemsControl. The drop handler turns both containers into indices and runs the
 * DragMoveCommand that is attached to the ItemsControl, not to the item.
 */
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.Panes.Inspectors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;
using Telerik.Windows.Input.Touch;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;

namespace CyriRen.Atlas6.Controls.Common
{
    /// <summary>
    /// DragDrop helper for the upload fields.
    /// </summary>
    public class UploadColumnsDragDrop : IDragDropBehaviour
    {
        /// <summary>
        /// Whether the drop is enabled.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled",
            typeof(bool), typeof(UploadColumnsDragDrop),
            new PropertyMetadata(OnSet));

        /// <summary>
        /// Gets the drag move command.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static ICommand GetDragMoveCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(DragMoveCommandProperty);
        }

        /// <summary>
        /// Sets the drag move command.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetDragMoveCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(DragMoveCommandProperty, value);
        }

        /// <summary>
        /// Drag move command property.
        /// </summary>
        public static readonly DependencyProperty DragMoveCommandProperty =
            DependencyProperty.RegisterAttached("DragMoveCommand", typeof(ICommand), typeof(UploadColumnsDragDrop),
                new PropertyMetadata());

        /// <summary>
        /// Gets if the drag-drop is enabled.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        /// <summary>
        /// Sets if the drag-drop is enabled.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// The drag-drop data format.
        /// </summary>
        public static string DragDataFormat = "UploadColumn";

        /// <summary>
        /// Every change first turns drag and drop off and removes the handlers, then turns them on
        /// again only when the new value is true. Toggling to true twice therefore never subscribes
        /// a handler twice, and false leaves the element fully disabled.
        /// </summary>
        private static void OnSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)(d);
            // The ancestor is looked up when the value changes, so if none is found (null) the
            // ItemsControl's AllowDrop and touch hit testing are left as they were.
            ItemsControl parent = d.GetVisualParent<ItemsControl>();

            DragDropManager.SetAllowDrag(element, false);
            DragDropManager.SetAllowCapturedDrag(element, false);

            element.AllowDrop = false;

            DragDropManager.RemoveDragInitializeHandler(element, OnDragInitialized);
            DragDropManager.RemoveDragOverHandler(element, OnDragOverItem);
            DragDropManager.RemoveDropHandler(element, OnDropItem);

            if (parent != null)
            {
                TouchManager.SetIsTouchHitTestVisible(parent, false);
                parent.AllowDrop = false;
            }

            // The cast assumes the property holds a bool, which holds for values set through
            // SetIsEnabled.
            if ((bool)e.NewValue)
            {
                DragDropManager.SetTouchDragTrigger(d, TouchDragTrigger.TapHoldAndMove);

                DragDropManager.SetAllowDrag(element, true);
                DragDropManager.SetAllowCapturedDrag(element, true);

                element.AllowDrop = true;

                DragDropManager.AddDragInitializeHandler(element, OnDragInitialized);
                DragDropManager.AddDragOverHandler(element, OnDragOverItem);
                DragDropManager.AddDropHandler(element, OnDropItem);

                if (parent != null)
                {
                    TouchManager.SetIsTouchHitTestVisible(parent, true);
                    parent.AllowDrop = true;
                }
            }
        }

        /// <summary>
        /// The drop is acted on only when Move is among the allowed effects; OnDragInitialized
        /// offers All, which includes it.
        /// </summary>
        private static void OnDropItem(object sender, DragEventArgs e)
        {
            FrameworkElement draggedIntoElement = (FrameworkElement)(sender);
            if (e.AllowedEffects.HasFlag(DragDropEffects.Move))
            {
                DataObject information = (DataObject)(e.Data);
                if (information.GetDataPresent(DragDataFormat))
                {
                    DragInfo dragInfo = (DragInfo)information.GetData(DragDataFormat);

                    // The command is read from the ItemsControl recorded at drag start, so it must
                    // be attached there and not on the item containers.
                    var command = GetDragMoveCommand(dragInfo.ListBox);
                    if (command != null)
                    {
                        int source = dragInfo.ListBox.ItemContainerGenerator.IndexFromContainer(dragInfo.SourceItem);
                        // IndexFromContainer returns -1 for an element that is not a container of
                        // this ItemsControl, and the check below then skips the command. For
                        // example, dropping the item at index 3 onto the item at index 1 executes
                        // the command with From = 3 and To = 1.
                        int target = dragInfo.ListBox.ItemContainerGenerator.IndexFromContainer(draggedIntoElement);

                        if (source >= 0 && target >= 0)
                        {
                            command.Execute(new DragMoveParameter { From = source, To = target });
                        }
                    }
                }
            }

            // The drop is marked handled even when nothing ran, so it is not processed further
            // along the route.
            e.Handled = true;
        }

        private static void OnDragInitialized(object sender, DragInitializeEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)(sender);
            ItemsControl parent = (element.ParentOfType<ItemsControl>());
            // The drag visual is a rendered picture of the item being dragged, not the live
            // element.
            var visual = ViewHelper.RenderVisual(element);

            e.DragVisual = visual;

            DataObject dataObject = new DataObject();
            // The DragInfo keeps the source container and its ItemsControl so that the drop
            // handler can recompute both indices at drop time.
            DragInfo dragInfo = new DragInfo(parent.ItemContainerGenerator.IndexFromContainer(element)) { SourceItem = element, ListBox = parent };
            dataObject.SetData(DragDataFormat, dragInfo);

            e.AllowedEffects = DragDropEffects.All;
            e.Data = dataObject;
        }

        private static void OnDragOverItem(object sender, DragEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)(sender);
            ItemsControl parent = (element.ParentOfType<ItemsControl>());

            DataObject information = (DataObject)(e.Data);
            if (information.GetDataPresent(DragDataFormat))
            {
                DragInfo dragInfo = (DragInfo)information.GetData(DragDataFormat);
                // Hovering over the dragged item itself, or over an item of a different
                // ItemsControl, shows no effect and stops the drop. In every other case the
                // effects are left as they are.
                if (dragInfo.SourceItem == element || dragInfo.ListBox != parent)
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                }
            }
        }
    }
}
