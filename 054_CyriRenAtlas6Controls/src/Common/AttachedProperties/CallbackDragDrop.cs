/*
 * Lets a ListBox hand drag-and-drop of its items to an IDragDropCallback through Telerik's
 * DragDropManager. The Callback property is set on the ListBox, and IsEnabled is set on each
 * ListBoxItem. Enabling an item hooks its drag-start and drag-completed events. When a drag
 * starts, the ListBox's callback builds the drag data from the item's DataContext, and a rendered
 * image of the item becomes the drag visual. When the drag ends, the callback learns whether the
 * drop was cancelled or completed.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas6.Controls.MVM.Common;
using PropertyDescriptor = System.ComponentModel.PropertyDescriptor;
using Telerik.Windows.DragDrop;
using Telerik.Windows.Controls;
using CyriRen.Atlas6.Controls.Panes.Inspectors;

namespace CyriRen.Atlas6.Controls.Common.AttachedProperties
{
    public static class CallbackDragDrop
    {
        /// <summary>
        /// Handlers read this from the item's enclosing ListBox, not from the item, so one callback
        /// serves every item in that list.
        /// </summary>
        public static readonly DependencyProperty CallbackProperty =
            DependencyProperty.RegisterAttached("Callback", typeof(IDragDropCallback), typeof(CallbackDragDrop),
                new PropertyMetadata());

        public static IDragDropCallback GetCallback(DependencyObject obj)
        {
            return (IDragDropCallback)obj.GetValue(CallbackProperty);
        }

        public static void SetCallback(DependencyObject obj, IDragDropCallback value)
        {
            obj.SetValue(CallbackProperty, value);
        }
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(CallbackDragDrop), new PropertyMetadata(OnEnabledChanged));

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// Because of the cast, IsEnabled works only on a ListBoxItem; any other element throws
        /// InvalidCastException. Handlers are removed before any are added, so setting true again
        /// still leaves a single subscription, and setting false leaves dragging off.
        /// </summary>
        private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (ListBoxItem)d;
            DragDropManager.SetAllowDrag(item, false);
            DragDropManager.SetAllowCapturedDrag(item, false);
            DragDropManager.RemoveDragInitializeHandler(item, OnDragInitialized);
            DragDropManager.RemoveDragDropCompletedHandler(item, OnDragCompleted);
            if ((bool)e.NewValue)
            {
                DragDropManager.SetAllowDrag(item, true);
                DragDropManager.SetAllowCapturedDrag(item, true);
                DragDropManager.AddDragInitializeHandler(item, OnDragInitialized);
                DragDropManager.AddDragDropCompletedHandler(item, OnDragCompleted);
            }
        }

        private static void OnDragCompleted(object sender, DragDropCompletedEventArgs e)
        {
            var item = (ListBoxItem)sender;
            var callback = GetCallback(item.ParentOfType<ListBox>());
            if (callback != null)
            {
                // Effects of None means the drag ended without an accepted drop, so the callback
                // is told to cancel rather than finish.
                if (e.Effects == DragDropEffects.None)
                {
                    callback.CancelDrag();
                }
                else
                {
                    callback.EndDrag();
                }
            }
        }


        private static void OnDragInitialized(object sender, DragInitializeEventArgs e)
        {
            var item = (ListBoxItem)sender;
            var callback = GetCallback(item.ParentOfType<ListBox>());
            if (callback != null)
            {
                var visual = Panes.Inspectors.ViewHelper.RenderVisual(item);
                // The callback turns the item's DataContext into the drag payload, and only Move
                // is offered to drop targets. If the enclosing ListBox has no callback, the drag
                // arguments keep their defaults.
                var data = callback.BeginDrag(item.DataContext);
                e.Data = data;
                e.DragVisual = visual;
                e.AllowedEffects = DragDropEffects.Move;
            }
        }
    }
}
