/*
 * Lets list box items be dragged onto one another to reorder parameters, through attached
 * properties set from markup. Setting IsEnabled on a ListBoxItem wires three Telerik drag-drop
 * handlers to it. Drag start packs a DragInfo holding the item and its ListBox under a private
 * data format. Drag over refuses a drop onto the item being dragged. Drop turns the source and
 * target positions into a DragMoveParameter for the DragMoveCommand attached to the ListBox.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyriRen.Atlas6.Controls.Common;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.Panes.Inspectors;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;

namespace CyriRen.Atlas6.Controls.DocumentProperties.Parameters
{
    /// <summary>
    /// Provides drag and drop functionality for moving parameters around
    /// </summary>
    public class ParameterDragDrop : IDragDropBehaviour
    {

        /// <summary>
        /// Key under which the DragInfo travels. Drag over and drop ignore data lacking it, so
        /// drags begun elsewhere do nothing here.
        /// </summary>
        private const string ParameterDataFormat = "Parameter";
        public static readonly DependencyProperty IsEnabledProperty =
          DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(ParameterDragDrop),
            new PropertyMetadata(OnSet));

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        static void OnSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // IsEnabled must be set on a ListBoxItem that already sits inside a ListBox, because
            // both the cast and the list lookup depend on it.
            var item = (ListBoxItem)d;
            var list = d.ParentOfType<ListBox>();
            if (e.NewValue is bool)
            {
                if ((bool)e.NewValue)
                {
                    // Enabling marks the whole list as a drop target, and disabling any single
                    // item below clears that flag again for the list.
                    list.AllowDrop = true;
                    DragDropManager.SetAllowDrag(item, true);
                    DragDropManager.SetAllowCapturedDrag(item, true);
                    item.AllowDrop = true;
                    DragDropManager.AddDragInitializeHandler(item, OnDragInitialized);
                    DragDropManager.AddDragOverHandler(item, OnDragOverItem);
                    DragDropManager.AddDropHandler(item, OnDropItem);
                    
                }
                else
                {
                    list.AllowDrop = false;
                    DragDropManager.SetAllowDrag(item, false);
                    DragDropManager.SetAllowCapturedDrag(item, false);
                    item.AllowDrop = false;
                    DragDropManager.RemoveDragInitializeHandler(item, OnDragInitialized);
                    DragDropManager.RemoveDragOverHandler(item, OnDragOverItem);
                    DragDropManager.RemoveDropHandler(item, OnDropItem);
                }
            }
        }

        static void OnDropItem(object sender, DragEventArgs e)
        {
            var control = (ListBoxItem)((FrameworkElement)sender);
            // Drag start offers All effects, which include Move, so drags begun by this class pass
            // this check.
            if (e.AllowedEffects.HasFlag(DragDropEffects.Move))
            {
                var dataObject = (DataObject)e.Data;
                if (dataObject.GetDataPresent(ParameterDataFormat))
                {
                    var dragInfo = (DragInfo)dataObject.GetData(ParameterDataFormat);
                    // The command is read from the list the drag started in, not from the list
                    // under the drop. With no command attached, the drop does nothing.
                    var moveCommand = GetDragMoveCommand(dragInfo.ListBox);
                    if (moveCommand != null)
                    {
                        var from = dragInfo.ListBox.ItemContainerGenerator.IndexFromContainer(dragInfo.SourceItem);
                        // Both indices come from the source list's generator, so a target item
                        // from another list yields -1 and the move is skipped. Example: dropping
                        // the item at index 3 onto the one at index 1 sends From 3, To 1.
                        var to = dragInfo.ListBox.ItemContainerGenerator.IndexFromContainer(control);
                        if (from >= 0 && to >= 0)
                        {
                            moveCommand.Execute(new DragMoveParameter
                            {
                                From = @from,
                                To = to,
                            });
                        }
                    }
                }
            }
        }

        static void OnDragInitialized(object sender, DragInitializeEventArgs e)
        {
            var control = (ListBoxItem)((FrameworkElement)sender);
            var listBox = control.ParentOfType<ListBox>();
            // A rendered image of the item follows the pointer during the drag.
            var dragVisual = ViewHelper.RenderVisual(control);
            e.DragVisual = dragVisual;
            var data = new DataObject();
            var dragInfo = new DragInfo(listBox.ItemContainerGenerator.IndexFromContainer(control))
            {
                SourceItem = control, ListBox = listBox
            };
            data.SetData(ParameterDataFormat, dragInfo);
            e.AllowedEffects = DragDropEffects.All;
            e.Data = data;
        }

        static void OnDragOverItem(object sender, DragEventArgs e)
        {
            var control = (ListBoxItem)((FrameworkElement)sender);
            var dataObject = (DataObject)e.Data;
            if (dataObject.GetDataPresent(ParameterDataFormat))
            {
                var dragInfo = (DragInfo)dataObject.GetData(ParameterDataFormat);
                // Hovering over the dragged item itself shows no drop effect and stops further
                // handling. Other items keep whatever effects are already set.
                if (dragInfo.SourceItem == control)
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Attach this to the ListBox. The command receives a DragMoveParameter carrying the From
        /// and To indices.
        /// </summary>
        public static readonly DependencyProperty DragMoveCommandProperty = DependencyProperty.RegisterAttached("DragMoveCommand", typeof (ICommand), typeof (ParameterDragDrop), new PropertyMetadata());

        public static ICommand GetDragMoveCommand(DependencyObject obj)
        {
            return (ICommand) obj.GetValue(DragMoveCommandProperty);
        }

        public static void SetDragMoveCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(DragMoveCommandProperty, value);
        }
    }
}
