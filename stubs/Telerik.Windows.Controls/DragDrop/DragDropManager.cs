// Stand-in for Telerik UI for WPF drag and drop (Telerik.Windows.Controls, namespace
// Telerik.Windows.DragDrop): lets an element start a drag when the mouse moves with the left
// button down (its DragInitialize handlers supply the data, WPF's DragDrop carries it) and hands
// WPF's DragOver and Drop to the handlers added here.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Telerik.Windows.DragDrop
{
    public static class DragDropManager
    {
        public static readonly DependencyProperty AllowDragProperty =
            DependencyProperty.RegisterAttached("AllowDrag", typeof(bool), typeof(DragDropManager), new PropertyMetadata(false, OnAllowDragChanged));

        /// <summary>
        /// This stub stores the value but never reads it, so unlike Telerik it has no effect on
        /// drags from elements that capture the mouse.
        /// </summary>
        public static readonly DependencyProperty AllowCapturedDragProperty =
            DependencyProperty.RegisterAttached("AllowCapturedDrag", typeof(bool), typeof(DragDropManager), new PropertyMetadata(false));

        /// <summary>
        /// Never read either, since this stub starts drags only from the mouse and not from touch.
        /// </summary>
        public static readonly DependencyProperty TouchDragTriggerProperty =
            DependencyProperty.RegisterAttached("TouchDragTrigger", typeof(TouchDragTrigger), typeof(DragDropManager), new PropertyMetadata(TouchDragTrigger.TapHoldAndMove));

        private static readonly DependencyProperty HandlersProperty =
            DependencyProperty.RegisterAttached("Handlers", typeof(Handlers), typeof(DragDropManager), new PropertyMetadata());

        public static void SetAllowDrag(DependencyObject element, bool value)
        {
            element.SetValue(AllowDragProperty, value);
        }

        public static void SetAllowCapturedDrag(DependencyObject element, bool value)
        {
            element.SetValue(AllowCapturedDragProperty, value);
        }

        public static void SetTouchDragTrigger(DependencyObject element, TouchDragTrigger value)
        {
            element.SetValue(TouchDragTriggerProperty, value);
        }

        /// <summary>
        /// Handlers here run only when added to the dragged element itself, whereas in Telerik
        /// DragInitialize is a routed event that also reaches handlers on its ancestors.
        /// </summary>
        public static void AddDragInitializeHandler(DependencyObject element, DragInitializeEventHandler handler)
        {
            GetHandlers(element).DragInitialize.Add(handler);
        }

        public static void RemoveDragInitializeHandler(DependencyObject element, DragInitializeEventHandler handler)
        {
            GetHandlers(element).DragInitialize.Remove(handler);
        }

        public static void AddDragDropCompletedHandler(DependencyObject element, DragDropCompletedEventHandler handler)
        {
            GetHandlers(element).DragDropCompleted.Add(handler);
        }

        public static void RemoveDragDropCompletedHandler(DependencyObject element, DragDropCompletedEventHandler handler)
        {
            GetHandlers(element).DragDropCompleted.Remove(handler);
        }

        public static void AddDragOverHandler(DependencyObject element, DragEventHandler handler)
        {
            var wrapper = Wrap(handler);
            GetHandlers(element).Wrappers[handler] = wrapper;
            ((UIElement)element).DragOver += wrapper;
        }

        public static void RemoveDragOverHandler(DependencyObject element, DragEventHandler handler)
        {
            var wrapper = Unwrap(element, handler);
            if (wrapper != null)
                ((UIElement)element).DragOver -= wrapper;
        }

        public static void AddDropHandler(DependencyObject element, DragEventHandler handler)
        {
            var wrapper = Wrap(handler);
            GetHandlers(element).DropWrappers[handler] = wrapper;
            ((UIElement)element).Drop += wrapper;
        }

        public static void RemoveDropHandler(DependencyObject element, DragEventHandler handler)
        {
            var handlers = GetHandlers(element);
            System.Windows.DragEventHandler wrapper;
            if (handlers.DropWrappers.TryGetValue(handler, out wrapper))
            {
                handlers.DropWrappers.Remove(handler);
                ((UIElement)element).Drop -= wrapper;
            }
        }

        private static System.Windows.DragEventHandler Wrap(DragEventHandler handler)
        {
            return (sender, e) =>
            {
                var args = new DragEventArgs(e);
                handler(sender, args);
                e.Handled = args.Handled;
            };
        }

        private static System.Windows.DragEventHandler Unwrap(DependencyObject element, DragEventHandler handler)
        {
            var handlers = GetHandlers(element);
            System.Windows.DragEventHandler wrapper;
            if (!handlers.Wrappers.TryGetValue(handler, out wrapper))
                return null;
            handlers.Wrappers.Remove(handler);
            return wrapper;
        }

        private static Handlers GetHandlers(DependencyObject element)
        {
            var handlers = (Handlers)element.GetValue(HandlersProperty);
            if (handlers == null)
            {
                handlers = new Handlers();
                element.SetValue(HandlersProperty, handlers);
            }
            return handlers;
        }

        private static void OnAllowDragChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (element == null)
                return;
            element.PreviewMouseLeftButtonDown -= OnMouseDown;
            element.PreviewMouseMove -= OnMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += OnMouseDown;
                element.PreviewMouseMove += OnMouseMove;
            }
        }

        private static void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var element = (UIElement)sender;
            GetHandlers(element).StartPoint = e.GetPosition(element);
        }

        private static void OnMouseMove(object sender, MouseEventArgs e)
        {
            var element = (UIElement)sender;
            var handlers = GetHandlers(element);
            if (e.LeftButton != MouseButtonState.Pressed || handlers.StartPoint == null || handlers.IsDragging)
                return;

            var moved = e.GetPosition(element) - handlers.StartPoint.Value;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            handlers.StartPoint = null;
            var args = new DragInitializeEventArgs { AllowedEffects = DragDropEffects.All };
            foreach (var handler in handlers.DragInitialize.ToArray())
                handler(element, args);
            if (args.Cancel || args.Data == null)
                return;

            handlers.IsDragging = true;
            DragDropEffects effects;
            try
            {
                // The DragVisual that handlers set is ignored in this stub, so only WPF's cursor
                // feedback shows, whereas Telerik draws the visual beside the cursor.
                effects = System.Windows.DragDrop.DoDragDrop(element, args.Data, args.AllowedEffects);
            }
            finally
            {
                handlers.IsDragging = false;
            }

            var completed = new DragDropCompletedEventArgs(effects);
            foreach (var handler in handlers.DragDropCompleted.ToArray())
                handler(element, completed);
        }

        private class Handlers
        {
            public readonly List<DragInitializeEventHandler> DragInitialize = new List<DragInitializeEventHandler>();
            public readonly List<DragDropCompletedEventHandler> DragDropCompleted = new List<DragDropCompletedEventHandler>();
            public readonly Dictionary<DragEventHandler, System.Windows.DragEventHandler> Wrappers = new Dictionary<DragEventHandler, System.Windows.DragEventHandler>();
            public readonly Dictionary<DragEventHandler, System.Windows.DragEventHandler> DropWrappers = new Dictionary<DragEventHandler, System.Windows.DragEventHandler>();
            public Point? StartPoint;
            public bool IsDragging;
        }
    }
}
